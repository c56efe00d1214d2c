/*
 * Turns a file name or path into its extension without the leading dot for display, and replaces
 * any extension longer than four characters with a dash.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace FindMyFiles.View.Converter
{
    public class CapitalFileExtensionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string fileExtension = (string)value;

            fileExtension = Path.GetExtension(fileExtension);
            // Example: "report.docx" gives ".docx", then "docx"; "data.backup" gives "backup",
            // which exceeds four characters and becomes "-".
            if (!string.IsNullOrWhiteSpace(fileExtension))
                fileExtension = fileExtension.Substring(1);

            if (fileExtension.Length > 4)
                fileExtension = "-";

            return fileExtension;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
