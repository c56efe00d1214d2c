/*
 * Maps file extensions to a media category, together with the brushes and vector template used to
 * show that category. A static list of six entries is built once from application resources.
 * Informations flattens that list into a cached extension-to-entry dictionary and returns a fresh
 * sorted copy on every read. Each instance subscribes to the language change event and
 * re-announces MediaType, so bound display text can refresh.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using MinoDor;
using FindMyFiles.Model.Enums;
using AbLanguage;
using AbLanguage.Model;
using System.Linq;

namespace FindMyFiles.Model
{
    /// <summary>
    /// Instances get change notification from BaseModel, but MediaType is the only property this
    /// class announces, and only when the language changes.
    /// </summary>
    public class FileMediaTypeInformation : BaseModel
    {
        /// <summary>
        /// Runs for every entry in the static list during type initialisation, so
        /// AbstractApplication.Language must already be non-null when the type is first touched.
        /// </summary>
        public FileMediaTypeInformation()
        {
            AbstractApplication.Language.LanguageChanged += LanguageChanged;
        }

        /// <summary>
        /// Ignores the new language value. Raising PropertyChanged for MediaType makes bindings on
        /// it re-read the value, so text derived from it can be produced again in the new language.
        /// </summary>
        private void LanguageChanged(LanguageMeta newLanguage)
        {
            InvokePropertyChanged(nameof(MediaType));
        }

        /// <summary>
        /// Returns the shared static list itself, not a copy. Adding or removing entries through
        /// the result changes what every caller sees and what an Informations rebuild uses.
        /// </summary>
        public static List<FileMediaTypeInformation> Create()
        {
            return FileMediaInformations;
        }
        /// <summary>
        /// Plain auto-property, so assigning it raises no notification. Only LanguageChanged
        /// announces it.
        /// </summary>
        public FileMediaType MediaType { get; set; }

        /// <summary>
        /// Entries are lowercase with a leading dot. They become keys under the default
        /// case-sensitive comparer, so a lookup of ".JPG" finds nothing unless the caller
        /// lowercases it first.
        /// </summary>
        public List<string> Extensions { get; set; }

        /// <summary>
        /// Color and FileColor are read from the same resource key in every entry below.
        /// </summary>
        public Brush Color { get; set; }
        public Brush FileColor { get; set; }

        /// <summary>
        /// Null when the named resource is missing, because TryFindResource returns null instead of
        /// throwing. The same holds for both brushes.
        /// </summary>
        public DataTemplate Image { get; set; }

        /// <summary>
        /// Cache behind Informations, keyed by extension. It is declared before
        /// FileMediaInformations, so it is initialised first, and it starts empty so the first read
        /// builds it.
        /// </summary>
        private static Dictionary<string, FileMediaTypeInformation> _informations = new Dictionary<string, FileMediaTypeInformation>();
        public static Dictionary<string, FileMediaTypeInformation> Informations
        {
            get
            {

                // Null and empty both trigger a rebuild, so assigning either through the setter
                // makes the next read rebuild from FileMediaInformations.
                if (_informations == null || _informations.Count <= 0)
                {

                    _informations = new Dictionary<string, FileMediaTypeInformation>();
                    // Walks the list in declaration order, which is what gives earlier categories
                    // priority for shared extensions.
                    foreach (var fileMediaTypeInformation in FileMediaInformations)
                    {
                        foreach (var extension in fileMediaTypeInformation.Extensions)
                        {
                            // The first entry to claim an extension wins, and later claims are
                            // skipped instead of throwing on Add. For example, .gif appears twice
                            // in Pictures and is added only once.
                            if (!_informations.ContainsKey(extension))
                            {
                                _informations.Add(extension, fileMediaTypeInformation);
                            }
                        }
                    }
                }
                // Every read sorts the cache by key, using the default culture-sensitive string
                // comparison, and copies it into a new dictionary. Callers can therefore change
                // the result without touching the cache, at the cost of a full copy on each
                // access.
                return _informations.OrderBy(kvp => kvp.Key).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            }
            set
            {
                // Stores the given dictionary as the cache without copying it. Later reads use a
                // non-empty value as it is and never compare it with FileMediaInformations.
                _informations = value;
            }
        }

        /// <summary>
        /// Built in the static initialiser through Application.Current.TryFindResource.
        /// Application.Current must exist and its resources must be loaded before the type is first
        /// used. If Application.Current is null, type initialisation fails; if a resource is
        /// missing, the brushes and templates stay null.
        /// </summary>
        public static List<FileMediaTypeInformation> FileMediaInformations { get; } = new List<FileMediaTypeInformation>
             {
                 new FileMediaTypeInformation
                 {
                     // List order decides ownership in Informations, so an extension that
                     // belongs to Spreadsheets is listed there only.
                     MediaType = FileMediaType.Documents,
                     Extensions = new List<string>
                     {
                         ".doc",
                         ".docx",
                         ".txt",
                         ".xltx",
                         ".ots",
                         ".xlt",
                         ".pps",
                         ".ppt",
                         ".pptx",
                         ".odt",
                         ".rtf",
                         ".odf"
                     },
                     Color = (Brush)Application.Current.TryFindResource("Brush.Apps.Word"),
                     FileColor = (Brush)Application.Current.TryFindResource("Brush.Apps.Word"),
                     Image = (DataTemplate)Application.Current.TryFindResource("VectorGraphic.Apps.Word")
                 },
                 new FileMediaTypeInformation
                 {
                     MediaType = FileMediaType.Pdf,
                     Extensions = new List<string>
                     {
                         ".pdf"
                     },
                     Color = (Brush)Application.Current.TryFindResource("Brush.Apps.Pdf"),
                     FileColor = (Brush)Application.Current.TryFindResource("Brush.Apps.Pdf"),
                     Image = (DataTemplate)Application.Current.TryFindResource("VectorGraphic.Apps.AcrobatReader")
                 },
                 new FileMediaTypeInformation
                 {
                     MediaType = FileMediaType.Spreadsheets,
                     Extensions = new List<string>
                     {
                         ".xlsx",
                         ".xls",
                         ".csv",
                         ".xlsm",
                         ".pmdx",
                         ".ods"
                     },
                     Color = (Brush)Application.Current.TryFindResource("Brush.Apps.Excel"),
                     FileColor = (Brush)Application.Current.TryFindResource("Brush.Apps.Excel"),
                     Image = (DataTemplate)Application.Current.TryFindResource("VectorGraphic.Apps.Excel")
                 },
                 new FileMediaTypeInformation
                 {
                     MediaType = FileMediaType.Music,
                     Extensions = new List<string>
                     {
                         ".3g2",
                         ".3gp",
                         ".aa",
                         ".act",
                         ".aiff",
                         ".aac",
                         ".ape",
                         ".au",
                         ".amr",
                         ".awb",
                         ".dct",
                         ".dss",
                         ".dvf",
                         ".flac",
                         ".gsm",
                         ".iklax",
                         ".ivs",
                         ".m4a",
                         ".m4b",
                         ".mmf",
                         ".mod",
                         ".mp3",
                         ".mpc",
                         ".msv",
                         ".nsf",
                         ".ogg",
                         ".oga",
                         ".mogg",
                         ".opu",
                         ".ra",
                         ".rm",
                         ".sln",
                         ".tta",
                         ".vox",
                         ".wav",
                         ".wma",
                         ".wv",
                         ".8svx"
                     },
                     Color = (Brush)Application.Current.TryFindResource("Brush.Apps.Music"),
                     FileColor = (Brush)Application.Current.TryFindResource("Brush.Apps.Music"),
                     Image = (DataTemplate)Application.Current.TryFindResource("VectorGraphic.Music")
                 },
                 new FileMediaTypeInformation
                 {
                     MediaType = FileMediaType.Videos,
                     Extensions = new List<string>
                     {
                         ".webm",
                         ".mkv",
                         ".flv",
                         ".vob",
                         ".ogv",
                         ".drc",
                         ".gifv",
                         ".mng",
                         ".avi",
                         ".mts",
                         ".m2ts",
                         ".mov",
                         ".qt",
                         ".wmv",
                         ".yuv",
                         ".rmvb",
                         ".asf",
                         ".amv",
                         ".mp4",
                         ".m4p",
                         ".mp2",
                         ".mpeg",
                         ".mpe",
                         ".mpv",
                         ".mpg",
                         ".m2v",
                         ".m4v",
                         ".svi",
                         ".mxf",
                         ".roq",
                         ".nsv",
                         ".f4v",
                         ".f4p",
                         ".f4a",
                         ".f4b"
                     },
                     Color =  (Brush)Application.Current.TryFindResource("Brush.Apps.Videos"),
                     FileColor = (Brush)Application.Current.TryFindResource("Brush.Apps.Videos"),
                     Image = (DataTemplate)Application.Current.TryFindResource("VectorGraphic.Movie")
                 },
                 new FileMediaTypeInformation
                 {
                     MediaType = FileMediaType.Pictures,
                     Extensions = new List<string>
                     {
                         ".bmp",
                         ".png",
                         ".jpg",
                         ".jpeg",
                         ".tif",
                         ".ico",
                         ".gif",
                         ".eps",
                         ".ai",
                         ".raw",
                         ".tiff",
                         ".pic",
                         ".pict",
                         ".pct",
                         ".dib",
                         ".rle",
                         ".cr2",
                         ".3dm",
                         ".dwg",
                         ".dxf",
                         ".pln",
                         ".crw",
                         ".dcr",
                         ".djv",
                         ".djvu",
                         ".iw4",
                         ".dng",
                         ".emf",
                         ".erf",
                         ".fpx",
                         ".gif",
                         ".icl",
                         ".icn",
                         ".cur",
                         ".ani",
                         ".iff",
                         ".lbm",
                         ".ilbm",
                         ".jp2",
                         ".jpx",       
                         ".jpk",
                         ".j2k",
                         ".jpc",
                         ".j2c",   
                         ".jpe",
                         ".jif",
                         ".jfif",
                         ".thm",
                         ".mrw",
                         ".nef",
                         ".orf",
                         ".pbm",
                         ".pcd",
                         ".pcx",
                         ".dcx",
                         ".pef",
                         ".pgm",
                         ".pix",
                         ".ppm",
                         ".psd",
                         ".psp",
                         ".raf",
                         ".ras",
                         ".032",
                         ".mos",
                         ".fff",
                         ".cs1",
                         ".bay",
                         ".rsb",
                         ".sgi",
                         ".rgb",
                         ".rgba",
                         ".bw",
                         ".int", 
                         ".inta",
                         ".srf",
                         ".sr2",
                         ".tga",
                         ".xif",
                         ".ttf",
                         ".ttc",
                         ".wbm",
                         ".wbmp",
                         ".wmf",
                         ".xbm",
                         ".xpm",
                         ".3ds",
                         ".8bf",
                         ".abr",
                         ".acm",
                         ".acl",
                         ".acv",
                         ".ad",
                         ".adi",
                         ".afm", 
                         ".arc",
                         ".asp",
                         ".ccs", 
                         ".cda",
                         ".cdr",
                         ".cdt",
                         ".ced",
                         ".cmx",
                         ".cpt",
                         ".cpx",  
                         ".cvp",
                         ".cvr",
                         ".dcl",
                         ".ds4",  
                         ".dwt",
                         ".fax",
                         ".flm",
                         ".fxd",
                         ".jbr",
                         ".mic",
                         ".mnc",
                         ".mns",
                         ".mnu",
                         ".mnx", 
                         ".pcl",
                         ".sdf", 
                         ".swf",
                         ".skd",
                         ".skt",
                         ".slb"
                     },
                     Color = (Brush)Application.Current.TryFindResource("Brush.Apps.Picture"),
                     FileColor = (Brush)Application.Current.TryFindResource("Brush.Apps.Picture"),
                     Image = (DataTemplate)Application.Current.TryFindResource("VectorGraphic.Picture")
                 }
             };
    }
}
