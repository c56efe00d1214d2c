/*
 * Formats a byte count as text with units, dividing by 1024 per step.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FindMyFiles.View.Converter
{
    public class ByteSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String[] sizes = { "B", "KB", "MB", "GB", "TB" };
            double len = (long)value;
            int order = 0;
            // Example: 1536 divides once to 1.5 and shows as "1.5 KB"; the loop stops at TB, so
            // larger counts stay in TB.
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024;
            }

            return String.Format("{0:0.##} {1}", len, sizes[order]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
