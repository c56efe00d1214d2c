using System.Windows.Controls;

namespace FindMyFiles.View.Controls.UserControls
{
    public partial class SearchSpecificTypeUserControl
    {
        public SearchSpecificTypeUserControl()
        {
            InitializeComponent();
        }
    }
}
