using AbCommons.Converters;
using AbLanguage.Model;
using FindMyFiles.Model.Enums;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MinoDor;

namespace FindMyFiles.Model
{
    public class FileMediaTypeInformation : BaseModel
    {
        /// <summary>
        /// Built once, when the type is first touched. That needs a running WPF Application with
        /// its resources loaded. TryFindResource gives null for an unknown key, so Color, FileColor
        /// and Image may be null.
        /// </summary>
        public static List<FileMediaTypeInformation> FileMediaInformations { get; } = new List<FileMediaTypeInformation>
        {
            new FileMediaTypeInformation
            {
                MediaType = FileMediaType.Documents,
                Extensions = new List<string>
                {
                    ".doc",".docx",".txt",".xls",".xlsx",".xltx",".ods",".ots",".xlt",".csv",".pps",".ppt",".pptx",".odt",".rtf",".odf"
                },
                Color = (Brush)System.Windows.Application.Current.TryFindResource("Brush.Apps.Word"),
                FileColor = (Brush)System.Windows.Application.Current.TryFindResource("Brush.Apps.Word"),
                Image = (DataTemplate)System.Windows.Application.Current.TryFindResource("VectorGraphic.Apps.Word")
            },
            new FileMediaTypeInformation
            {
                MediaType = FileMediaType.Pdf,
                Extensions = new List<string>
                {
                    ".pdf"
                },
                Color = (Brush)System.Windows.Application.Current.TryFindResource("Brush.Apps.Pdf"),
                FileColor = (Brush)System.Windows.Application.Current.TryFindResource("Brush.Apps.Pdf"),
                Image = (DataTemplate)System.Windows.Application.Current.TryFindResource("VectorGraphic.Apps.AcrobatReader")
            },
            new FileMediaTypeInformation
            {
                MediaType = FileMediaType.Spreadsheets,
                Extensions = new List<string>
                {
                    ".xlsx",".xls",".csv",".xlsm",".pmdx",".ods"
                },
                Color = (Brush)System.Windows.Application.Current.TryFindResource("Brush.Apps.Excel"),
                FileColor = (Brush)System.Windows.Application.Current.TryFindResource("Brush.Apps.Excel"),
                Image = (DataTemplate)System.Windows.Application.Current.TryFindResource("VectorGraphic.Apps.Excel"),
            },
            new FileMediaTypeInformation
            {
                MediaType = FileMediaType.Music,
                Extensions = new List<string>
                {
                    ".3g2",".3gp",".aa",".act",".aiff",".aac",".ape",".au",".amr",".awb",".dct",".dss",".dvf",".flac",".gsm",".iklax",".ivs",".m4a",".m4b",".mmf",".mod",".mp3",".mpc",".msv",".nsf",".ogg",".oga",".mogg",".opu",".ra",".rm",".sln",".tta",".vox",".wav",".wma",".wv",".8svx"
                },
                Color = (Brush)System.Windows.Application.Current.TryFindResource("Brush.Apps.Music"),
                FileColor = (Brush)System.Windows.Application.Current.TryFindResource("Brush.Apps.Music"),
                Image = (DataTemplate)System.Windows.Application.Current.TryFindResource("VectorGraphic.Music"),
            },
            new FileMediaTypeInformation
            {
                MediaType = FileMediaType.Videos,
                Extensions = new List<string>
                {
                    ".webm",".mkv",".flv",".vob",".ogv",".drc",".gifv",".mng",".avi",".mts",".m2ts",".mov",".qt",".wmv",".yuv",".rmvb",".asf",".amv",".mp4",".m4p",".mp2",".mpeg",".mpe",".mpv",".mpg",".m2v",".m4v",".svi",".mxf",".roq",".nsv",".f4v",".f4p",".f4a",".f4b"
                },
                Color = (Brush)System.Windows.Application.Current.TryFindResource("Brush.Apps.Videos"),
                FileColor = (Brush)System.Windows.Application.Current.TryFindResource("Brush.Apps.Videos"),
                Image = (DataTemplate)System.Windows.Application.Current.TryFindResource("VectorGraphic.Movie")
            },
            new FileMediaTypeInformation
            {
                MediaType = FileMediaType.Pictures,
                Extensions = new List<string>
                {
                    ".bmp",".png",".jpg",".jpeg",".tif",".ico",".gif",".eps",".ai",".raw", ".tiff",".pic",".pict",".pct",".dib",".rle",".cr2",".3dm",".dwg",".dxf",".pln", ".crw",".dcr",".djv",".djvu",".iw4",".dng",".emf",".erf",".fpx",".gif",".icl", ".icn",".cur",".ani",".iff",".lbm",".ilbm",".jp2",".jpx",".jpk",".j2k",".jpc",".j2c", ".jpe",".jif",".jfif",".thm",".mrw",".nef",".orf",".pbm",".pcd",".pcx",".dcx",".pef", ".pgm",".pix",".ppm",".psd",".psp",".raf",".ras",".032",".mos",".fff",".cs1",".bay", ".rsb",".sgi",".rgb",".rgba",".bw",".int",".inta",".srf",".sr2",".tga",".xif",".ttf", ".ttc",".wbm",".wbmp",".wmf",".xbm",".xpm",".3ds",".8bf",".abr",".acm",".acl",".acv", ".ad",".adi",".afm",".arc",".asp",".ccs",".cda",".cdr",".cdt",".ced",".cmx",".cpt",".cpx", ".cvp",".cvr",".dcl",".ds4",".dwt",".fax",".flm",".fxd",".jbr",".mic",".mnc",".mns", ".mnu",".mnx",".pcl",".sdf",".swf",".skd",".skt",".slb"
                },
                Color = (Brush)System.Windows.Application.Current.TryFindResource("Brush.Apps.Picture"),
                FileColor = (Brush)System.Windows.Application.Current.TryFindResource("Brush.Apps.Picture"),
                Image = (DataTemplate)System.Windows.Application.Current.TryFindResource("VectorGraphic.Picture")
            },
        };

        /// <summary>
        /// Starts empty, so the first read of Informations fills it.
        /// </summary>
        private static Dictionary<string, FileMediaTypeInformation> _informations = new Dictionary<string, FileMediaTypeInformation>();
        public static Dictionary<string, FileMediaTypeInformation> Informations
        {
            get
            {
                // The cache is rebuilt whenever it is null or empty, including after a null or
                // empty value is set.
                if (_informations == null ||
                    _informations.Count <= 0)
                {
                    _informations = new Dictionary<string, FileMediaTypeInformation>();

                    foreach (FileMediaTypeInformation information in FileMediaInformations)
                    {
                        foreach (string extension in information.Extensions)
                        {
                            // The first category that lists an extension keeps it. Later entries,
                            // such as the repeated ".gif" under Pictures, are skipped.
                            if (!_informations.ContainsKey(extension))
                            {
                                _informations.Add(extension, information);
                            }
                        }
                    }
                }

                // Every read sorts the cache and returns a new dictionary. Changes to the returned
                // copy never reach the cache. Each access costs a full sort.
                return _informations.OrderBy(kvp => kvp.Key).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            }
            // A non-empty value replaces the built table and is served as-is from then on.
            set => _informations = value;
        }

        public FileMediaTypeInformation()
        {
            // Each instance subscribes to the language event and never unsubscribes.
            AbstractApplication.Language.LanguageChanged += LanguageChanged;
        }

        private void LanguageChanged(LanguageMeta newLanguage)
        {
            // Raising MediaType makes bindings on it re-evaluate after a language switch, for
            // example through a translating converter.
            InvokePropertyChanged(nameof(MediaType));
        }

        /// <summary>
        /// Returns the shared static list itself, not a copy. Changes made by a caller are seen by
        /// every user.
        /// </summary>
        public static List<FileMediaTypeInformation> Create()
        {
            return FileMediaInformations;
        }

        /// <summary>
        /// These auto-properties raise no change notification. MediaType is signalled only on
        /// language change.
        /// </summary>
        public FileMediaType MediaType { get; set; }
        public List<string> Extensions { get; set; }
        public Brush Color { get; set; }
        public Brush FileColor { get; set; }
        public DataTemplate Image { get; set; }
    }
}
