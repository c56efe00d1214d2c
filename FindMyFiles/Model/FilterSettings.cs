/*
 * Plain data holder for one filter choice: document tab, date and size filters, a drive name and
 * type, and an extension list.
 */
using FindMyFiles.Model.Enums;
using System.Collections.Generic;

namespace FindMyFiles.Model
{
    public class FilterSettings
    {
        public DocumentType TabFilterType { get; set; }

        public DateFilter DateFilterType { get; set; }

        public SizeFilter SizeFilterType { get; set; }

        public string DriveFilterName { get; set; }

        public string DriveFilterType { get; set; }

        /// <summary>
        /// Has no initialiser, so it is null until assigned.
        /// </summary>
        public List<string> Extensions { get; set; }
    }
}
