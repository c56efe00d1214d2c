using AbCommons.Models;
using OpenAbExtension.Sys.Input;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace FindMyFiles.Model
{
    /// <summary>
    /// This enum defines the document that will be displayed as default when the window is opened
    /// </summary>
    public enum DocumentType
    {
        Recent,
        AllFiles
    }

    public class AppSettings : BaseSettings
    {
        public DateTime LastStartingDay { get; set; } = DateTime.Now;

        /// <summary>
        /// Define the drives are used for indexing at startup
        /// </summary>
        public ObservableCollection<object> DrivesToIndex { get; internal set; } = new ObservableCollection<object> { "C:\\" };

        public AppSettings(string path) : base(path)
        {

        }

        private Hotkey _hotkey = new Hotkey(Key.F, ModifierKeys.Control | ModifierKeys.Alt); // The default hotkey is CTRL + ALT + F
        public Hotkey Hotkey { get => _hotkey; set => _hotkey = value; }

        public DocumentType StartingTab { get; set; }

        /// <summary>
        /// The number of times the program was started
        /// </summary>
        public int StartCount { get; set; }

        /// <summary>
        /// A null result from the base loader is passed through unchanged.
        /// </summary>
        public static new AppSettings Load(string filePath)
        {
            var settings = BaseSettings.Load<AppSettings>(filePath);

            // The new defined value shall be replaced
            if (settings != null && settings.DrivesToIndex.Count > 1)
            {
                settings.DrivesToIndex.RemoveAt(0);
            }

            return settings;
        }
    }
}
