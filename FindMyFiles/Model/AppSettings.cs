/*
 * Settings stored through BaseSettings: the autostart flag, drives to index, last start day,
 * global hotkey, starting tab, start count and filter settings. Load hands the path to the generic
 * BaseSettings.Load.
 */
using AbCommons.Models;
using FindMyFiles.Model.Enums;
using OpenAbExtension.Sys.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace FindMyFiles.Model
{
    public partial class AppSettings : BaseSettings
    {
        /// <summary>
        /// Ctrl+Alt+F is the default until a loaded or assigned value replaces it.
        /// </summary>
        private Hotkey _hotkey = new Hotkey(Key.F, ModifierKeys.Alt | ModifierKeys.Control);
        public bool StartOnWindowsBoot { get; set; } = true;

        /// <summary>
        /// DateTime.Now keeps the time of day as well as the date of construction.
        /// </summary>
        public DateTime LastStartingDay { get; set; } = DateTime.Now;

        public AppSettings(string path) : base(path)
        {
        }

        public AppSettings()
        {
        }

        public Hotkey Hotkey { get { return _hotkey; } set { _hotkey = value; } }

        public DocumentType StartingTab { get; set; }

        public int StartCount { get; set; }

        /// <summary>
        /// Has no initialiser, so it is null unless it is set or loaded.
        /// </summary>
        public List<FilterSettings> FilterSettingList { get; set; }
    }
}
