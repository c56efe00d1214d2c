/*
 * A ContextMenu that marks its Opened routed event handled before the base handling runs, and
 * exposes a settable Command property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FindMyFiles.View.Controls.UserControls {
    public class RightClickCommand : ContextMenu
    {
        public RightClickCommand()
        {
        }

        protected override void OnOpened(RoutedEventArgs e)
        {
            e.Handled = true;
            base.OnOpened(e);
        }

        public ICommand Command { get; set; }
    }
}
