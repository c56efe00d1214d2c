/*
 * Pairs a drive's name with its type as a view-model object, and its text form is the name alone.
 */
using AbCommons.ViewModels;
using FindMyFiles.Annotations;

namespace FindMyFiles.Model.FilterTypes
{
    public class DriveFilter : BaseViewModel
    {
        public string Name;
        public string Type;

        public DriveFilter(string name, string type)
        {
            Name = name;
            Type = type;
        }

        /// <summary>
        /// toString method
        /// </summary>
        public override string ToString()
        {
            // Type is left out, so anything that turns this object into text shows only the name.
            return Name;
        }
    }
}
