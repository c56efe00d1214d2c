/*
 * Sets or clears the keyboard hotkey on an existing FindMyFilesSmall.lnk shortcut. It finds the
 * shortcut through the application's file index and edits it through the Windows Script Host COM
 * library.
 */
using MinoDor;
using NorlaVex.FileSystemScanner;
using OpenAbExtension.Sys.Input;
using System;
using System.Linq;

using IWshRuntimeLibrary;

using File = System.IO.File;

namespace FindMyFiles.Model.Shortcut
{
    public class HandleShortcut
    {
        /// <summary>
        /// Writing a shortcut to the smallest search GUI. 
        /// </summary>
        public void CreateShortcut(Hotkey hotkey)
        {
            var shortcutEntries = App.GetFileSearchViewModel().FileIndex.GetFileEntry("FindMyFilesSmall.lnk");
            if (shortcutEntries == null || shortcutEntries.Count == 0)
            {
                return;
            }

            // Matches whose path contains `recent` in any casing are skipped, and the first
            // remaining match is edited.
            var entries = shortcutEntries.Where(p => !p.Path.ToLowerInvariant().Contains("recent"));
            var smallestVersion = entries.FirstOrDefault();
            if (smallestVersion == null)
            {
                return;
            }

            WshShell wsh = new WshShell();

            var fileName = smallestVersion.FullPath;

            try
            {
                // For an existing .lnk path, WSH `CreateShortcut` loads that shortcut for editing
                // instead of making a new one.
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(fileName);
                if (hotkey == null)
                {
                    // A null hotkey removes any hotkey assigned to the shortcut.
                    shortcut.Hotkey = string.Empty;
                }
                else
                {
                    shortcut.Hotkey = hotkey.ToString();
                }

                shortcut.Save();
            }
            catch (Exception ex)
            {
                // COM or file errors are logged and swallowed, so callers get no failure signal.
                AbstractApplication.Log.Error(ex);
            }
        }
    }
}
