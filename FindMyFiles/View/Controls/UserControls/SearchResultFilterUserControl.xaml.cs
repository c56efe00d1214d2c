/*
 * Keeps typing in the main window directed at the search box. On load the control registers a
 * PreviewKeyDown class handler on Window. That handler sends focus back to the search box for
 * every key except Up, Down, PageUp and PageDown. Up on a list's first row first clears the
 * selection and then focuses the box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FindMyFiles.View.Controls.UserControls
{
    public partial class SearchResultFilterUserControl
    {
        public SearchResultFilterUserControl()
        {
            InitializeComponent();
        }

        // PreviewKeyDown will in contrast to KeyDown not cause problems if you hold down a key
        private void FocusSearchBoxOnKeyboardEvents(object sender, RoutedEventArgs e)
        {
            EventManager.RegisterClassHandler(typeof(Window), PreviewKeyDownEvent, new RoutedEventHandler(KeyDownHandler));
        }

        private void KeyDownHandler(object sender, RoutedEventArgs e)
        {
            // A class handler runs for every Window, so keys in other windows and keys while this
            // control is hidden are ignored.
            if (Visibility != Visibility.Visible) return;
            if (!(sender is Windows.MainWindow)) return;
            var item = e.OriginalSource as ListViewItem;
            ListView? parent = null;
            if (item != null)
            {
                parent = ItemsControl.ItemsControlFromItemContainer(item) as ListView; // Find the parent ListView
            }

            if (parent?.SelectedIndex == 0 && ((KeyEventArgs)e).Key == Key.Up)
            {
                parent.SelectedIndex = -1;
                searchTextBox.Focus();
            }

            if (((KeyEventArgs)e).Key == Key.Down || ((KeyEventArgs)e).Key == Key.Up || ((KeyEventArgs)e).Key == Key.PageUp || ((KeyEventArgs)e).Key == Key.PageDown) return;
            searchTextBox.Focus();
        }
    }
}
