using FindMyFiles.Model.Enums;
using System.Collections.Generic;

namespace FindMyFiles.Model
{
    /// <summary>
    /// Plain settings holder. Enum properties start at their first members (Overview, AnyTime,
    /// AllSizes); Extensions stays null until assigned.
    /// </summary>
    public class FilterSettings
    {
        public DocumentType TabFilterType { get; set; }
        public DateFilter DateFilterType { get; set; }
        public SizeFilter SizeFilterType { get; set; }
        public string DriveFilterName { get; set; }
        public string DriveFilterType { get; set; }
        public List<string> Extensions { get; set; }
    }
}
