/*
 * Extends the WPF GridView with one IsBusy dependency property, false by default, which the IsBusy
 * CLR property reads and writes through GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace FindMyFiles.View.Controls
{
    public class BusyGridView : GridView
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyGridView), new PropertyMetadata(false));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
    }
}
