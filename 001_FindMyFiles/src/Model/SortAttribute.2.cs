using FindMyFiles;

namespace FindMyFiles.Model
{
    public class SortAttribute
    {
        public SortAttribute(SortableAttributeEnum name)
        {
            // Null means no direction is chosen yet, neither ascending nor descending.
            IsAscending = null;
            AttributeName = name;
        }

        public bool? IsAscending { get; set; }
        public SortableAttributeEnum AttributeName { get; set; }
    }
}
