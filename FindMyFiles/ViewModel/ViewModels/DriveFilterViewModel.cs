/*
 * Holds a drive's Name and Type. ToString returns Name, which item controls show when no template
 * is set.
 */
using AbCommons.ViewModels;

namespace FindMyFiles.ViewModel.ViewModels
{
    public class DriveFilterViewModel(string name, string type) : BaseViewModel
    {
        public string Name { get; set; } = name;
        public string Type { get; set; } = type;

        public override string? ToString()
        {
            return Name;
        }
    }
}
