/*
 * File attributes the result list can be sorted by.
 */
namespace FindMyFiles.Model.Enums
{
    public enum SortableAttribute
    {
        Path,
        Name,
        Extension,
        Modified,
        Size
    }
}
