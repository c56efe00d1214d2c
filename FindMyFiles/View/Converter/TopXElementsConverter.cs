using NorlaVex.FileSystemScanner;
using OpenAbExtension.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace FindMyFiles.View.Converter
{
    /// <summary>
    /// Gives the first 4 entries whose name ends with one of the filter's extensions. Beyond them
    /// a "+" sign is shown on the GUI.
    /// </summary>
    public class TopXElementsConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            IList<string> filter = (IList<string>)value.FirstOrDefault(p => p is IList<string>);
            IList<FileEntry> fileEntry = (IList<FileEntry>)value.FirstOrDefault(p => p is IList<FileEntry>);

            // Without a file list the binding gets null.
            if (fileEntry == null)
                return null;

            // Names are lower-cased before EndsWith, so a filter entry containing upper-case
            // letters never matches. 4 is the count shown before the "+" sign.
            return fileEntry.Take(p => filter.Any(fil => p.Name.ToLowerInvariant().EndsWith(fil)), 4);
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
