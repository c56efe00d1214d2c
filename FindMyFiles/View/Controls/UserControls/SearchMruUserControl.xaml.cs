/*
 * The code-behind has no logic beyond loading the XAML in its constructor.
 */
using System.Windows.Controls;

namespace FindMyFiles.View.Controls.UserControls
{
    public partial class SearchMruUserControl
    {

        public SearchMruUserControl()
        {
            InitializeComponent();
        }


    }
}
