/*
 * Size ranges for filtering results, from all sizes to above 100 MB.
 */
namespace FindMyFiles.Model.Enums
{
    public enum SizeFilter
    {
        AllSizes,
        Below1MB,
        Above1MB,
        Between1And10MB,
        Between10And100MB,
        Above100MB
    }
}
