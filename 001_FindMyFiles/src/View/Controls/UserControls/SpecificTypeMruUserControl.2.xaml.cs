using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MinoDor;
using MinoDor.AppData;
using NorlaVex.FileSystemScanner;
using FindMyFiles.Model;
using FindMyFiles.Model.FileTypes;
using FindMyFiles.View.Windows;
using FindMyFiles.ViewModel.ViewModels;
using OpenAbExtension;
using OpenAbExtension.GUI.Command;
using OpenAbExtension.GUI.EventHandlers;

namespace FindMyFiles.View.Controls.UserControls
{
    /// <summary>
    /// Interaktionslogik für SpecificTypeMruUserControl.xaml
    /// </summary>
    public partial class SpecificTypeMruUserControl : UserControl
    {
        public static readonly DependencyProperty MruTypeProperty = DependencyProperty.Register("MruType", typeof(FileMediaTypeInformation), typeof(SpecificTypeMruUserControl), new PropertyMetadata(null));

        private readonly GeneralEventHandlers _handler = new GeneralEventHandlers();
        
        public FileMediaTypeInformation MruType
        {
            get => (FileMediaTypeInformation) GetValue(MruTypeProperty);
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

        private static void OpenCommandOnMruItem(RoutedEventArgs e,
            ICommand cmd)
        {
            // Marked handled before any check, so the shell menu, the limitation dialog or a blank
            // selection all stop the ListView's own context menu.
            e.Handled = true;
            var selectedIndex = ((ListView) e.Source).SelectedIndex;
            // With TipScreen on, only the first item may be opened. Nothing selected (index -1)
            // also shows the dialog here.
            if (AbstractApplication.AppInformation.Features.TipScreen && selectedIndex != 0)
            {
                new LiteVersionLimitationDialog().ShowDialog();
                return;
            }

            // Without TipScreen, a click on empty space opens nothing.
            if (((ListView)e.Source).SelectedItem == null)
            {
                return;
            }

            // Every item in the list must be a FileEntry, or this cast throws.
            var f = (FileEntry)((ListView)e.Source).SelectedItem;
            cmd.Execute(f.FullPath);
        }

        private void DragAndDropEventHandler(object sender, MouseEventArgs e)
        {
            // Runs on every mouse move and passes all selected paths; with no selection list the
            // paths are null.
            _handler.DragAndDropEventHandler(sender, e, ((ListView) e.Source).SelectedItems?.Cast<FileEntry>().Select(p => p.FullPath).ToArray());
        }
    }
}
