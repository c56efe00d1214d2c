namespace FindMyFiles.Model.Enums
{
    /// <summary>
    /// Above1MB overlaps the Between ranges. An unset field means AllSizes.
    /// </summary>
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
