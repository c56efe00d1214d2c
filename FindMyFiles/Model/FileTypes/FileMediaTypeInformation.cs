/*
 * Keeps a fixed, application-wide catalog that ties file extensions to a media category and to the
 * brushes and vector graphic used to show that category. The catalog is built once, when the class
 * is first touched. A static list of six entries is filled from resources found through the
 * running WPF application. A second static member flattens that list into an extension-to-entry
 * dictionary for direct lookups. Both static members and Create hand out the same shared objects,
 * so no caller gets a private copy.
 */
namespace FindMyFiles.Model.FileTypes
{
    using System;
    using FindMyFiles.Model.Enums;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// One catalog entry: a media category plus what is needed to recognise and draw files of that
    /// category. Instances are mutable property bags with no validation, so any property may be
    /// null, including the resource-backed ones when their key is not found.
    /// </summary>
    public class FileMediaTypeInformation
    {
        /// <summary>
        /// Category this entry stands for; the six catalog entries each use a different value.
        /// </summary>
        public FileMediaType MediaType { get; set; }

        /// <summary>
        /// Extensions claimed by this entry, each written with its leading dot and in lower case,
        /// the form Path.GetExtension returns for a lower-case name. The list feeds the
        /// Informations dictionary during type initialisation, so items added to it afterwards are
        /// not seen by that lookup.
        /// </summary>
        public List<string> Extensions { get; set; }

        /// <summary>
        /// Brush for the category, looked up by key in the application resources. TryFindResource
        /// yields null instead of throwing when the key is missing, and the cast then passes the
        /// null through. A resource under that key that is not a Brush makes the cast throw during
        /// type initialisation instead.
        /// </summary>
        public Brush Color { get; set; }
        /// <summary>
        /// Second brush for the category's files. Every catalog entry fills it from the same
        /// resource key as Color, so the two differ only if a caller assigns one of them later.
        /// </summary>
        public Brush FileColor { get; set; }

        /// <summary>
        /// Vector graphic for the category, stored as a DataTemplate found under a VectorGraphic.*
        /// resource key. Like the brushes it is null when the key is missing, and it has to be
        /// instantiated as a template to produce visible content.
        /// </summary>
        public DataTemplate Image { get; set; }

        /// <summary>
        /// The catalog itself, built by the static initialiser the first time the class is used.
        /// Every entry calls Application.Current.TryFindResource, so the WPF Application object
        /// must exist and its resources must be loaded by then. With no Application.Current the
        /// initialiser throws, and the type stays unusable for the rest of the process, surfacing
        /// as TypeInitializationException. Resources added after that first use are never picked
        /// up, because the lookups are not repeated. The property has no setter, but the list it
        /// returns is mutable and shared.
        /// </summary>
        public static List<FileMediaTypeInformation> FileMediaInformations { get; } = new List<FileMediaTypeInformation>
                                                                                        {
                                                                                                new FileMediaTypeInformation
                                                                                                {
                                                                                                        // Every entry has this shape: the extensions it
                                                                                                        // claims, its category, and three resource lookups.
                                                                                                        // An extension may appear in only one entry across
                                                                                                        // the whole list, because Informations turns them
                                                                                                        // into dictionary keys. Repeating one, for example
                                                                                                        // adding .csv to this Documents list as well, makes
                                                                                                        // that dictionary build throw ArgumentException and
                                                                                                        // brings down the whole type initialiser.
                                                                                                        Extensions = new List<string>
                                                                                                                {
                                                                                                                        ".docx",
                                                                                                                        ".doc",
                                                                                                                        ".odt",
                                                                                                                        ".docm",
                                                                                                                        ".lwp",
                                                                                                                        ".tmdx",
                                                                                                                },
                                                                                                        MediaType = FileMediaType.Documents,
                                                                                                        Color = (Brush) Application.Current.TryFindResource("Brush.Apps.Word"),
                                                                                                        FileColor = (Brush)Application.Current.TryFindResource("Brush.Apps.Word"),
                                                                                                        Image = (DataTemplate) Application.Current.TryFindResource("VectorGraphic.Apps.Word")
                                                                                                },
                                                                                                new FileMediaTypeInformation
                                                                                                {
                                                                                                        Extensions = new List<string>
                                                                                                                {
                                                                                                                        ".pdf"
                                                                                                                },
                                                                                                        MediaType = FileMediaType.Pdf,
                                                                                                        Color = (Brush) Application.Current.TryFindResource("Brush.Apps.Pdf"),
                                                                                                        FileColor = (Brush)Application.Current.TryFindResource("Brush.Apps.Pdf"),
                                                                                                        Image = (DataTemplate) Application.Current.TryFindResource("VectorGraphic.Apps.AcrobatReader")
                                                                                                },
                                                                                                new FileMediaTypeInformation
                                                                                                {
                                                                                                        Extensions = new List<string>
                                                                                                                {
                                                                                                                        ".xlsx",
                                                                                                                        ".xls",
                                                                                                                        ".csv",
                                                                                                                        ".xlsm",
                                                                                                                        ".pmdx"
                                                                                                                },
                                                                                                        MediaType = FileMediaType.Spreadsheets,
                                                                                                        Color = (Brush) Application.Current.TryFindResource("Brush.Apps.Excel"),
                                                                                                        FileColor = (Brush)Application.Current.TryFindResource("Brush.Apps.Excel"),
                                                                                                        Image = (DataTemplate) Application.Current.TryFindResource("VectorGraphic.Apps.Excel")
                                                                                                },
                                                                                                new FileMediaTypeInformation
                                                                                                {
                                                                                                        Extensions = new List<string>
                                                                                                                {
                                                                                                                        ".mp3",
                                                                                                                        ".opus",
                                                                                                                        ".aac",
                                                                                                                        ".ogg",
                                                                                                                        ".m4a",
                                                                                                                        ".flac",
                                                                                                                        ".wav"
                                                                                                                },
                                                                                                        MediaType = FileMediaType.Music,
                                                                                                        Color = (Brush) Application.Current.TryFindResource("Brush.Apps.Music"),
                                                                                                        FileColor = (Brush)Application.Current.TryFindResource("Brush.Apps.Music"),
                                                                                                        Image = (DataTemplate) Application.Current.TryFindResource("VectorGraphic.Music")
                                                                                                },
                                                                                                new FileMediaTypeInformation
                                                                                                {
                                                                                                        Extensions = new List<string>
                                                                                                                {
                                                                                                                        ".mp4",
                                                                                                                        ".avi",
                                                                                                                        ".mpg",
                                                                                                                        ".wmv"
                                                                                                                },
                                                                                                        MediaType = FileMediaType.Videos,
                                                                                                        Color = (Brush) Application.Current.TryFindResource("Brush.Apps.Videos"),
                                                                                                        FileColor = (Brush)Application.Current.TryFindResource("Brush.Apps.Videos"),
                                                                                                        Image = (DataTemplate) Application.Current.TryFindResource("VectorGraphic.Movie")
                                                                                                },
                                                                                                new FileMediaTypeInformation
                                                                                                {
                                                                                                        Extensions = new List<string>
                                                                                                                {
                                                                                                                        ".png",
                                                                                                                        ".jpg",
                                                                                                                        ".jpeg",
                                                                                                                        ".tif",
                                                                                                                        ".raw",
                                                                                                                        ".bmp"
                                                                                                                },
                                                                                                        MediaType = FileMediaType.Pictures,
                                                                                                        Color = (Brush) Application.Current.TryFindResource("Brush.Apps.Picture"),
                                                                                                        FileColor = (Brush)Application.Current.TryFindResource("Brush.Apps.Picture"),
                                                                                                        Image = (DataTemplate) Application.Current.TryFindResource("VectorGraphic.Picture")
                                                                                                }
                                                                                        };

        /// <summary>
        /// Reverse lookup from an extension to its catalog entry, built once from
        /// FileMediaInformations. SelectMany pairs each extension with the entry that owns it, so
        /// the six entries with their 29 extensions yield 29 keys; Informations[".csv"] and
        /// Informations[".xlsx"] both return the same Spreadsheets object. Static initialisers run
        /// in textual order, so this property must stay below FileMediaInformations, or it would
        /// read a null list. Keys use the default case-sensitive string comparer, so ".PDF" is not
        /// found, and the indexer throws KeyNotFoundException for any unknown extension.
        /// </summary>
        public static Dictionary<string, FileMediaTypeInformation> Informations { get; } =
                FileMediaInformations
                        .SelectMany(fmi => fmi.Extensions.Select(ext => new Tuple<string, FileMediaTypeInformation>(ext, fmi)))
                        .ToDictionary(p => p.Item1, p => p.Item2);

        /// <summary>
        /// Returns the shared catalog list itself, not a copy. Adding or removing entries through
        /// the result changes FileMediaInformations for every caller, while Informations keeps the
        /// mapping it was built with.
        /// </summary>
        public static List<FileMediaTypeInformation> Create() => FileMediaInformations;
    }
}
