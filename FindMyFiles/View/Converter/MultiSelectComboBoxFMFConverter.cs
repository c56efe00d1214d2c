/*
 * Joins the checked items of a multi-select combo box into one display string, using the key of
 * each extension-information pair and ToString for any other item.
 */
using FindMyFiles.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace FindMyFiles.View.Converter
{
    public class MultiSelectComboBoxFMFConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            IList checkedItems = value as IList;
            List<string> retVal = new List<string>();
            // A null, non-list or empty value returns null rather than an empty string.
            if (checkedItems != null && checkedItems.Count > 0)
            {
                foreach (Object o in checkedItems)
                {
                    if (o is KeyValuePair<string, FileMediaTypeInformation>)
                    {
                        retVal.Add(((KeyValuePair<string, FileMediaTypeInformation>)o).Key.ToString());
                    }
                    else
                    {
                        retVal.Add(o.ToString());
                    }

                }
            }
            else
            {
                return null;
            }

            // The converter parameter sets the separator; without one ", " is used, so pairs keyed
            // "jpg" and "png" give "jpg, png".
            if (parameter == null)
                parameter = ", ";

            return String.Join(parameter.ToString(), retVal);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
