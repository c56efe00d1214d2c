using AbCommons.ViewModels;
using FindMyFiles.Model;

namespace FindMyFiles.ViewModel.ViewModels
{
    /// <summary>
    /// ToString returns Name so lists without a template display the drive name.
    /// </summary>
    public class DriveFilterViewModel : BaseViewModel
    {
        public string Name { get; set; }
        public string Type { get; set; }

        public DriveFilterViewModel(string name, string type)
        {
            this.Name = name;
            this.Type = type;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
