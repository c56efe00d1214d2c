/*
 * Code-behind for a column header control. The constructor only loads the XAML content.
 */
using System.Windows.Controls;

namespace FindMyFiles.View.Controls.UserControls
{
    public partial class GridViewColumnHeaderUserControl : UserControl
    {
        public GridViewColumnHeaderUserControl()
        {
            InitializeComponent();
        }
    }
}
