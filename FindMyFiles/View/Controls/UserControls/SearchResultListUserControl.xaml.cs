/*
 * Code-behind of the result list. It runs the double-clicked file, hands the selected paths to a
 * shared drag handler on mouse moves, and shows the shell menu in place of the list's context
 * menu (SearchResultListUserControl.ShellContextMenu.cs). A Window-wide
 * PreviewKeyDown class handler, registered on load, selects and focuses the first row when Down is
 * pressed and no row is selected. This pairs with the filter control, which returns Up on the
 * first row to the search box.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FindMyFiles.Model;
using FindMyFiles.View.Windows;
using OpenAbExtension.GUI.Command;
using OpenAbExtension.GUI.EventHandlers;
using NorlaVex.FileSystemScanner;
using Button = System.Windows.Controls.Button;
using ContextMenuEventArgs = System.Windows.Controls.ContextMenuEventArgs;
using DataFormats = System.Windows.DataFormats;
using DragDrop = System.Windows.DragDrop;
using DragEventArgs = System.Windows.DragEventArgs;
using DragDropEffects = System.Windows.DragDropEffects;
using DataObject = System.Windows.DataObject;

namespace FindMyFiles.View.Controls.UserControls
{
    public partial class SearchResultListUserControl
    {
        /// <summary>
        /// One instance per control, reused for every MouseMove on the list.
        /// </summary>
        private readonly GeneralEventHandlers _handler = new();

        public SearchResultListUserControl()
        {
            InitializeComponent();
        }

        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
        }

        private void DoubleClickListViewItemEventHandler(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // With no selected row nothing happens. Otherwise the selected FileEntry's FullPath is
            // passed to ExecuteFileCommand.
            if (e.Source == null || ((ListView)e.Source).SelectedItem == null) return;

            // Source = System.Windows.Controls.ListView
            ExecuteFileCommand cmd = new();
            string? cmdParameter = ((FileEntry)((ListView)e.Source).SelectedItem).FullPath;
            cmd.Execute(cmdParameter);
        }

        private void FocusListViewOnKeyboardDownEvents(object sender, RoutedEventArgs e)
        {
            EventManager.RegisterClassHandler(typeof(Window), PreviewKeyDownEvent, new RoutedEventHandler(DownKeyHandler));
        }

        private void DownKeyHandler(object sender, RoutedEventArgs e)
        {
            if (Visibility != Visibility.Visible) return;
            if (!(sender is Windows.MainWindow)) return;
            // Only Down is acted on here.
            if (((KeyEventArgs)e).Key != Key.Down) return;
            if (fileList is null) return; // Prevents occassional errors

            // Down selects row 0 only when there are rows and none is selected, and marking it
            // handled keeps the same keystroke from being processed further. ContainerFromIndex
            // returns null when row 0 has no generated container, and then focusing is skipped.
            if (fileList.HasItems && fileList.SelectedIndex == -1)
            {
                e.Handled = true;
                fileList.SelectedIndex = 0;
                if (fileList.ItemContainerGenerator.ContainerFromIndex(0) is ListViewItem item) item.Focus();
            }
        }

       

        private void dragLeaveEventHandler(object sender, DragEventArgs e)
        {
            if (((ListView)e.Source).SelectedItem == null) return;
            string? fullpath = ((FileEntry)((ListView)e.Source).SelectedItem).FullPath;
            string filedrop = DataFormats.FileDrop;
            string[] droplist = new[]
            {
                fullpath
            };
            DataObject data = new(filedrop, droplist); // Create Dataset from File-Drop
            // Create the Drag & Drop of a Copy Action on the fileList
            _ = DragDrop.DoDragDrop(fileList, data, DragDropEffects.Copy);
        }

        private void DragAndDropEventHandler(object sender, MouseEventArgs e)
        {
            // SelectedItems includes every selected row, so a multi-row selection becomes an array
            // of full paths. The null-conditional passes null when the collection is null.
            _handler.DragAndDropEventHandler(sender, e, ((ListView)e.Source).SelectedItems?.Cast<FileEntry>().Select(p => p.FullPath).ToArray());
        }

    }
}
