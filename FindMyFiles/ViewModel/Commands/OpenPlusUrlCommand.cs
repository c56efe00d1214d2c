/*
 * Opens the upgrade offer. The URL comes from DiscountAndUrlHelper for the Upgrade dialog and goes
 * to InternetHelper.OpenUrl only when it is non-empty. CanExecute is always true, and
 * CanExecuteChanged is never raised.
 */
using System;
using System.Windows.Input;

namespace FindMyFiles.ViewModel.Commands
{
    public class OpenPlusUrlCommand : ICommand
    {
        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? commandParameter)
        {
            return true;
        }

        public void Execute(object? parameter)
        {
            var offerUrl = MinoDor.Helper.DiscountAndUrlHelper.GetOfferUrl(MinoDor.AbstractApplication.AppInformation, MinoDor.Model.Pricing.Remote.Enums.Dialog.Upgrade, -1);
            if (!string.IsNullOrEmpty(offerUrl))
            {
                AbCommons.Helper.InternetHelper.OpenUrl(offerUrl);
            }
        }

    }
}
