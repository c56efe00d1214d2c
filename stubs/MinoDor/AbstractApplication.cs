// Stand-in for the MinoDor application base: the services every screen reaches statically.
// The program's App sets them at start.
using AbCommons.Helper;
using AbCommons.Models;
using AbLanguage;

namespace MinoDor
{
    public static class AbstractApplication
    {
        public static Log Log { get; set; }
        public static Language Language { get; set; }
        public static AppInformation AppInformation { get; set; }
    }
}
