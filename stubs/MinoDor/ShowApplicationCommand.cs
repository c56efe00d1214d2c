// Stand-in for MinoDor's ShowApplicationCommand: brings the main window back (shown, restored
// from minimized, activated), for example from the tray icon.
using System;
using System.Windows;
using System.Windows.Input;

namespace MinoDor.ViewModel.Commands
{
    public class ShowApplicationCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            var window = Application.Current?.MainWindow;
            if (window == null)
                return;
            window.Show();
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
        }
    }
}
