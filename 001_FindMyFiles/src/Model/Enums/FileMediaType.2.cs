namespace FindMyFiles.Model.Enums
{
    /// <summary>
    /// The default value is Spreadsheets, not All, because it is declared first.
    /// </summary>
    public enum FileMediaType
    {
        Spreadsheets,
        Documents,
        Pdf,
        Pictures,
        Music,
        Videos,
        All
    }
}
