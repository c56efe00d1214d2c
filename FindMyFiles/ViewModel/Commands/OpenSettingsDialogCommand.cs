/*
 * Shows the settings dialog modally with the application's main window as owner, so it stays above
 * that window. ShowDialog blocks until the dialog closes. Any exception it throws is swallowed, so
 * the caller carries on. CanExecute is always true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using FindMyFiles.View.Windows;

namespace FindMyFiles.ViewModel.Commands
{
    public class OpenSettingsDialogCommand : ICommand
    {
        public event EventHandler? CanExecuteChanged;

        public void Execute(object? commandParameter)
        {
            SettingsDialog settingsDialog = new();
            settingsDialog.Owner = Application.Current.MainWindow;
            try
            {
                _ = settingsDialog.ShowDialog();
            }
            catch (Exception)
            {
                // No window to show, continuing
            }
        }

        public bool CanExecute(object? commandParameter)
        {
            return true;
        }

    }
}
