/*
 * The main window: search box and filters, a tab per document type, the recent files and the
 * result list, all bound to the one FileSearchViewModel. Closing only hides it to the tray; the
 * global hotkey and the tray icon bring it back.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using FindMyFiles.Helper;
using FindMyFiles.Model.Enums;
using FindMyFiles.ViewModel.ViewModels;
using OpenAbExtension.Sys.Input;

namespace FindMyFiles.View.Windows
{
    public partial class MainWindow : Window
    {
        public static MainWindow Instance { get; private set; }

        public HotkeyHandler HotkeyHandler { get; }

        public SysTrayIcon SysTrayIcon { get; }

        public static FileSearchViewModel FileSearchVM() => App.GetFileSearchViewModel();

        public MainWindow()
        {
            InitializeComponent();
            Instance = this;
            DataContext = FileSearchVM();
            SysTrayIcon = new SysTrayIcon();
            HotkeyHandler = new HotkeyHandler(this);
            HotkeyHandler.HotkeyPressed += (sender, e) => CommandHelper.ShowApplication.Execute(null);
            if (!HotkeyHandler.Init(App.Settings.Hotkey))
            {
                App.Log.Error("Could not assign hotkey");
            }
            TheTabControl.SelectedIndex = (int)App.Settings.StartingTab;
        }

        private void TheTabControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source == TheTabControl)
            {
                FileSearchVM().TabChangedCommand.Execute((DocumentType)TheTabControl.SelectedIndex);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
