/*
 * Handles a right-click on the search result list by passing the selected FileEntry's full path to
 * an OpenShellContextMenuCommand rather than letting the WPF context menu open.
 */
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
    public partial class SearchResultListUserControl
    {
        private void RightClickListViewItemEventHandler(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Setting Handled cancels the WPF context menu for every right-click here, even when
            // no item is selected.
            e.Handled = true;

            if (e.Source != null && ((ListView)e.Source).SelectedItem != null)
            {
                OpenShellContextMenuCommand command = new OpenShellContextMenuCommand();
                // e.Source is cast to ListView and its selected item to FileEntry.
                string path = ((NorlaVex.FileSystemScanner.FileEntry)((System.Windows.Controls.ListView)e.Source).SelectedItem).FullPath;

                command.Execute(path);
            }
        }
    }
}
