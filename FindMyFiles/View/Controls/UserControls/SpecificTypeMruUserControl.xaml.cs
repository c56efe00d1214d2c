/*
 * Shows recent files for the media type given by the MruType dependency property. Right-click and
 * double-click both go to OpenCommandOnMruItem, which opens the shell context menu or runs the
 * file for the selected row. While the TipScreen feature is on, only row 0 gets through. Mouse
 * moves pass the selected paths to a shared drag handler.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MinoDor;
using FindMyFiles.Model;
using FindMyFiles.View.Windows;
using OpenAbExtension.GUI.Command;
using OpenAbExtension.GUI.EventHandlers;
using NorlaVex.FileSystemScanner;

namespace FindMyFiles.View.Controls.UserControls
{
    public partial class SpecificTypeMruUserControl
    {
        /// <summary>
        /// Defaults to null, so the type is unset until a binding or setter supplies one.
        /// </summary>
        public static readonly DependencyProperty MruTypeProperty = DependencyProperty.Register(nameof(MruType), typeof(FileMediaTypeInformation), typeof(SpecificTypeMruUserControl), new PropertyMetadata(null));
        private readonly GeneralEventHandlers _handler = new();


        public FileMediaTypeInformation MruType
        {
            get => (FileMediaTypeInformation)GetValue(MruTypeProperty);
            set => SetValue(MruTypeProperty, value);
        }

        public SpecificTypeMruUserControl()
        {
            InitializeComponent();
        }

        private void RightClickListViewItemEventHandler(object sender, ContextMenuEventArgs e)
        {
            OpenCommandOnMruItem(e, new OpenShellContextMenuCommand());
        }

        private void DoubleClickListViewItemEventHandler(object sender, MouseButtonEventArgs e)
        {
            OpenCommandOnMruItem(e, new ExecuteFileCommand());
        }

        private static void OpenCommandOnMruItem(RoutedEventArgs e, ICommand cmd)
        {
            // Handling the event stops the ListView's own context menu, and it keeps the
            // double-click from reaching handlers further up the tree.
            e.Handled = true;
            int itemIndex = ((ListView)e.Source).SelectedIndex;

            // only the most recent item is available in lite version
            if (AbstractApplication.AppInformation.Features.TipScreen && itemIndex != 0)
            {
                LiteVersionLimitationDialog alert = new();
                _ = alert.ShowDialog();
                return;
            }

            // The command receives the selected FileEntry's FullPath.
            if (((ListView)e.Source).SelectedItem == null) return;
            string? cmdParameter = ((FileEntry)((ListView)e.Source).SelectedItem).FullPath;
            cmd.Execute(cmdParameter);
        }

        private void DragAndDropEventHandler(object sender, MouseEventArgs e)
        {
            _handler.DragAndDropEventHandler(sender, e, ((ListView)e.Source).SelectedItems?.Cast<FileEntry>().Select(p => p.FullPath).ToArray());
        }

    }
}
