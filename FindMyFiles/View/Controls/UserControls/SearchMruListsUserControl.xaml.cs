/*
 * The code-behind has no logic beyond loading the control's XAML layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace FindMyFiles.View.Controls.UserControls
{
    public partial class SearchMruListsUserControl : UserControl
    {
        public SearchMruListsUserControl()
        {
            InitializeComponent();
        }
    }
}
