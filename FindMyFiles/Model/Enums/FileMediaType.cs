/*
 * Media categories for files, with All placed last rather than first.
 */
namespace FindMyFiles.Model.Enums
{
    public enum FileMediaType
    {
        Spreadsheets,
        Documents,
        Pdf,
        Pictures,
        Music,
        Videos,
        All,
    }
}
