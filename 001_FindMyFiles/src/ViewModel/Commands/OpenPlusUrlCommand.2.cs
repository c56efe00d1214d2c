using System;
using System.Windows.Input;
using MinoDor;
using MinoDor.Helper;
using AbCommons.Helper;

namespace FindMyFiles.ViewModel.Commands
{
    public class OpenPlusUrlCommand : ICommand
    {
        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Opens the offer page only when a non-empty URL is returned.
        /// </summary>
        public void Execute(object parameter)
        {
            string url = DiscountAndUrlHelper.GetOfferUrl(AbstractApplication.AppInformation, DiscountAndUrlHelper.Dialog.Browse_Finder);
            if (!string.IsNullOrEmpty(url))
            {
                InternetHelper.OpenUrl(url);
            }
        }

        #endregion
    }

    public class OpenSettingsDialogCommand : ICommand
    {
        #region ICommand Members


        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            View.Windows.SettingsDialog dlg = new View.Windows.SettingsDialog();
            var owner = System.Windows.Application.Current.MainWindow;
            
            // Owning the dialog by the main window keeps it above that window while it is shown
            // modally.
            dlg.Owner = owner;
            try
            {
                dlg.ShowDialog();
            }
            catch (Exception)
            {
                // throws an exception when shutting down
                // whenever the dialog is opened
            }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }
        #endregion
    }


    public class ShutdownApplicationCommand : ICommand
    {
        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // The cast throws InvalidCastException if the current main window is not
            // View.Windows.MainWindow.
            var window = (View.Windows.MainWindow)System.Windows.Application.Current.MainWindow;
            window.SysTrayIcon.ShutDownProgram();
        }

        #endregion
    }

    public class MinimizeApplicationCommand : ICommand
    {
        #region ICommand Members

        public void Execute(object parameter)
        {
            System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Minimized;

            // Raising CanExecuteChanged lets bound controls requery CanExecute, which is now false
            // while the window is minimized.
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            return (System.Windows.Application.Current.MainWindow.WindowState != System.Windows.WindowState.Minimized);
        }

        public event EventHandler CanExecuteChanged;
        #endregion
    }
}
