using NorlaVex.FileSystemScanner;
using FindMyFiles.Model;
using FindMyFiles.View.Controls.UserControls;
using FindMyFiles.View.Windows;
using FindMyFiles.ViewModel;
using OpenAbExtension.GUI.Command;
using OpenAbExtension.GUI.EventHandlers;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FindMyFiles.View.Controls.UserControls
{
    /// <summary>
    /// Interaktionslogik für SearchResultListUserControl.xaml
    /// </summary>
    public partial class SearchResultListUserControl : UserControl
    {
        /// <summary>
        /// One shared helper handles every drag started from this control.
        /// </summary>
        private GeneralEventHandlers _handler=new GeneralEventHandlers();

        public SearchResultListUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event for sorting of ListView with GridView by clicking on header
        /// </summary>
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Suppresses the WPF context menu and opens the shell menu for the selected entry. With
        /// nothing selected, no menu appears at all.
        /// </summary>
        private void RightClickListViewItemEventHandler(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            e.Handled = true;

            if (e.Source != null && ((ListView)e.Source).SelectedItem != null)
            {
                OpenShellContextMenuCommand command = new OpenShellContextMenuCommand();
                string path = ((NorlaVex.FileSystemScanner.FileEntry)((System.Windows.Controls.ListView)e.Source).SelectedItem).FullPath;

                command.Execute(path);
            }
        }

        /// <summary>
        /// Double-click opens the selected file. Without a selection the click is consumed and
        /// nothing happens.
        /// </summary>
        private void DoubleClickListViewItemEventHandler(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;

            if (e.Source != null && ((ListView)e.Source).SelectedItem != null)
            {
                ExecuteFileCommand command = new ExecuteFileCommand();
                string path = ((NorlaVex.FileSystemScanner.FileEntry)((System.Windows.Controls.ListView)e.Source).SelectedItem).FullPath;
                
                command.Execute(path);
            }
        }

        /// <summary>
        /// Registers a PreviewKeyDown class handler for every Window, so the Down key arrives
        /// before any focused element can handle it.
        /// </summary>
        private void FocusListViewOnKeyboardDownEvents(object sender, System.Windows.RoutedEventArgs e)
        {
            EventManager.RegisterClassHandler(typeof(System.Windows.Window),
              Keyboard.PreviewKeyDownEvent, new RoutedEventHandler(UpKeyDownHandler));
        }

        private void UpKeyDownHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            // The class handler fires for all windows, so hidden instances and windows other than
            // MainWindow are ignored.
            if (this.Visibility != Visibility.Visible)
                return;

            if (!(sender is MainWindow))
                return;

            if (((KeyEventArgs)e).Key != Key.Down)
                return;

            if (fileList == null)
                return;

            // Only a Down press with nothing selected is taken. It selects the first row and
            // focuses it so later arrow keys move inside the list.
            if (fileList.HasItems && fileList.SelectedIndex == -1)
            {
                e.Handled = true;

                fileList.SelectedIndex = 0;
                // The container can be null when the row has not been generated yet. The selection
                // still applies in that case.
                ListViewItem item = fileList.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
                if (item != null)
                {
                    item.Focus();
                }
            }
        }

        private void dragLeaveEventHandler(object sender, DragEventArgs e)
        {
            String path = ((NorlaVex.FileSystemScanner.FileEntry)((System.Windows.Controls.ListView)e.Source).SelectedItem).FullPath;

            string format = DataFormats.FileDrop;
            var data = new DataObject(format, new string[] { path });

            // Offers the selected path as a FileDrop copy that file drop targets accept.
            DragDrop.DoDragDrop((DependencyObject)fileList, data, DragDropEffects.Copy);
        }

        private void DragAndDropEventHandler(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Passes the full paths of all selected entries, or null when SelectedItems is null.
            _handler.DragAndDropEventHandler(sender, e, ((System.Windows.Controls.ListView)e.Source).SelectedItems?.Cast<FileEntry>().Select(p=>p.FullPath).ToArray());
        }
    }
}
