/*
 * The settings dialog over SettingsViewModel: drives to index, hotkey, autostart, starting tab and
 * the filter reset. OK writes the settings file; the changed drives are indexed at once.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FindMyFiles.ViewModel.ViewModels;
using OpenAbExtension.Sys.Input;

namespace FindMyFiles.View.Windows
{
    public partial class SettingsDialog : Window
    {
        /// <summary>
        /// Every dialog shares the one SettingsViewModel that App creates on first use, so edits
        /// left by a dialog closed without OK stay in it.
        /// </summary>
        private readonly SettingsViewModel _viewModel = App.GetSettingsViewModel();

        public SettingsDialog()
        {
            InitializeComponent();
            DataContext = _viewModel;
            foreach (var drive in DriveInfo.GetDrives().Select(p => p.Name))
            {
                DriveList.Items.Add(drive);
                if (_viewModel.DrivesToIndex.Contains(drive))
                {
                    DriveList.SelectedItems.Add(drive);
                }
            }
        }

        private void DriveList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // List items are the drive name strings added in the constructor, so each removed or
            // added item maps straight to an entry of DrivesToIndex.
            foreach (var drive in e.RemovedItems)
            {
                _viewModel.DrivesToIndex.Remove(drive);
            }
            foreach (var drive in e.AddedItems)
            {
                _viewModel.DrivesToIndex.Add(drive);
            }
        }

        private void HotkeyBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so Alt+F
            // is stored as F with the Alt modifier rather than as System.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            _viewModel.Hotkey = new Hotkey(key, Keyboard.Modifiers);
            HotkeyBox.Text = _viewModel.Hotkey.ToString();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The settings are saved before the shared search view model is initialised again, and
            // setting DialogResult then closes the dialog.
            _viewModel.Save();
            App.GetFileSearchViewModel().Init();
            DialogResult = true;
        }
    }
}
