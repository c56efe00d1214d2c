using NorlaVex.FileSystemScanner;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace FindMyFiles.View.Converter
{
    /// <summary>
    /// Limits the UI list/collection to 10 000 items due internal limits of the .NET framework
    /// </summary>
    public class LimitListConverter : IValueConverter
    {
        /// <summary>
        /// Lists of 10000 entries or fewer are returned unchanged. Longer lists keep the first 5000
        /// and last 5000 entries, so 12000 entries keep indexes 0-4999 and 7000-11999.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IList<FileEntry> fileEntry = value as IList<FileEntry>;
            const int ui_limit = 10000;

            if (fileEntry.Count > ui_limit)
            {
                //Remove some from the middle
                List<FileEntry> newFileEntry = fileEntry.Take(ui_limit / 2).ToList();

                //Add some from the end
                newFileEntry.AddRange(fileEntry.Skip(fileEntry.Count - (ui_limit / 2)).Take(ui_limit / 2));

                fileEntry = newFileEntry;
            }

            return fileEntry;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
