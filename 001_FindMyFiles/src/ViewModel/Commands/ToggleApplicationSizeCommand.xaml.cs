using System;
using System.Windows;
using System.Windows.Input;

namespace FindMyFiles.ViewModel.Commands
{
    public class ToggleApplicationSizeCommand : ICommand
    {
        #region public events

        public event EventHandler CanExecuteChanged;

        #endregion

        #region public function

        public void Execute(object parameter)
        {
            // Any state other than Maximized, including Minimized, becomes Maximized.
            Application.Current.MainWindow.WindowState = Application.Current.MainWindow.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            // Prompts bound controls to query CanExecute again.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        #endregion
    }
}
