/*
 * Selects the entries of an extension-to-media-type dictionary that match the current document
 * type and mirrors that selection into the search view model's ExtensionFilter collection. Convert
 * finds its two inputs by type rather than by position, maps each specific DocumentType to a
 * FileMediaType and delegates to UpdateSearchVMAndFilterTypeInformations. Overview, or any
 * unlisted value, returns the whole dictionary and empties ExtensionFilter. Every time the binding
 * is re-evaluated, Convert therefore changes shared view-model state as a side effect.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using FindMyFiles;
using FindMyFiles.Model;
using FindMyFiles.Model.Enums;

namespace FindMyFiles.View.Converter
{
    public class MediaTypeFilterMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            DocumentType documentType = (DocumentType)value.FirstOrDefault(p => p is DocumentType);
            Dictionary<string, FileMediaTypeInformation> typeInfoList=(Dictionary <string, FileMediaTypeInformation>)value.FirstOrDefault(p => p is Dictionary<string, FileMediaTypeInformation>);

            // A missing dictionary returns null before ExtensionFilter is touched.
            if(typeInfoList==null)
                return null;

            switch (documentType)
            {
                case DocumentType.Documents:
                    return UpdateSearchVMAndFilterTypeInformations(typeInfoList, FileMediaType.Documents);

                case DocumentType.Pictures:
                    return UpdateSearchVMAndFilterTypeInformations(typeInfoList, FileMediaType.Pictures);

                case DocumentType.Music:
                    return UpdateSearchVMAndFilterTypeInformations(typeInfoList, FileMediaType.Music);

                case DocumentType.Videos:
                    return UpdateSearchVMAndFilterTypeInformations(typeInfoList, FileMediaType.Videos);

                case DocumentType.Overview:
                default:
                    ObservableCollection<Object> viewModelTypeInformations = App.GetFileSearchViewModel().ExtensionFilter;
                    // Clearing only when non-empty avoids a reset notification to
                    // ExtensionFilter's listeners when there is nothing to remove.
                    if (viewModelTypeInformations.Count != 0)
                        viewModelTypeInformations.Clear();

                    return typeInfoList;
            }
        }

        /// <summary>
        /// With updateSearchVM, clears ExtensionFilter before filling it, so it holds only the
        /// current media type's pairs, in the same order as the returned list.
        /// </summary>
        public static Object UpdateSearchVMAndFilterTypeInformations(Dictionary<string, FileMediaTypeInformation> typeInfoList, FileMediaType fileMediaType, bool updateSearchVM = true)
        {
            // Keeps the dictionary's enumeration order; example: with jpg and png mapped to
            // Pictures, the Pictures case returns those two pairs.
            List<KeyValuePair<string, FileMediaTypeInformation>> filteredTypeInformations = typeInfoList.Where(p => p.Value.MediaType == fileMediaType).ToList();

            if (updateSearchVM)
            {
                var viewModelTypeInformations = App.GetFileSearchViewModel().ExtensionFilter;
                viewModelTypeInformations.Clear();
                filteredTypeInformations.ForEach(p => { viewModelTypeInformations.Add(p); });
            }

            // The result is a list of pairs, whereas the Overview case returns the dictionary
            // itself.
            return filteredTypeInformations;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
