using AbCommons.Models;
using System.Collections.ObjectModel;

namespace FindMyFiles.Model
{
    public partial class AppSettings : BaseSettings
    {
        /// <summary>
        /// Define the drives are used for indexing at startup
        /// </summary>
        public ObservableCollection<object> DrivesToIndex { get; internal set; } = new ObservableCollection<object> { "C:\\" };

        /// <summary>
        /// A null result from the base loader is passed through unchanged.
        /// </summary>
        public static new AppSettings Load(string filePath)
        {
            var settings = BaseSettings.Load<AppSettings>(filePath);

            // The serializer adds the stored drives after the default C:\ entry, so that
            // default is dropped when drives were loaded
            if (settings != null && settings.DrivesToIndex.Count > 1)
            {
                settings.DrivesToIndex.RemoveAt(0);
            }

            return settings;
        }
    }
}
