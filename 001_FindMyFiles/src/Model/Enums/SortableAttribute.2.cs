namespace FindMyFiles.Model.Enums
{
    /// <summary>
    /// Numeric values follow declaration order. An unset field means Path.
    /// </summary>
    public enum SortableAttribute
    {
        Path,
        Name,
        Extension,
        Modified,
        Size
    }
}
