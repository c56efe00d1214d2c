/*
 * Computes the width left for a ListView's last GridView column by subtracting the widths of the
 * other columns from the list's ActualWidth.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace FindMyFiles.View.Converter
{
    public class WidthConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            ListView list = o as ListView;
            GridView view = list.View as GridView;

            double width = 0;
            // The loop stops before the last column; example: a 500-wide list with 100 and 150
            // before it leaves 250.
            for (int i = 0; i < view.Columns.Count - 1; i++)
            {
                width += view.Columns[i].Width;
            }
            return list.ActualWidth - width;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
