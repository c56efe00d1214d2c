namespace FindMyFiles.Model.Enums
{
    /// <summary>
    /// Serializable: renaming or reordering members changes stored values.
    /// </summary>
    [System.Serializable()]
    public enum DocumentType
    {
        Overview,
        All,
        Documents,
        Pictures,
        Music,
        Videos
    }
}
