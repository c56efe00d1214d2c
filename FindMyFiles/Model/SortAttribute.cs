/*
 * Pairs a sortable column with a three-state direction. A new attribute starts with IsAscending
 * null.
 */
using FindMyFiles.Model.Enums;

namespace FindMyFiles.Model
{
    public class SortAttribute
    {
        public bool? IsAscending { get; set; }

        public SortableAttribute AttributeName { get; set; }

        public SortAttribute(SortableAttribute name)
        {
            IsAscending = null;
            AttributeName = name;
        }
    }
}
