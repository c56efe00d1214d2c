using System.Windows;
using System.Windows.Media;

namespace FindMyFiles.Model
{
    /// <summary>
    /// Only TitleResource notifies bindings of changes. The other members are plain properties and
    /// raise no change event.
    /// </summary>
    public class MruFileListType : DependencyObject
    {
        public string SearchString { get; set; }

        public string TitleResource
        {
            get { return (string)GetValue(TitleResourceProperty); }
            set { SetValue(TitleResourceProperty, value); }
        }

        /// <summary>
        /// Backround color of this entry
        /// </summary>
        public Brush Color { get; set; }

        /// <summary>
        /// Font color of the file
        /// </summary>
        public Brush FileColor { get; set; }

        /// <summary>
        /// The image of Not found, On disk, Virtual
        /// </summary>
        public DataTemplate Image { get; set; }

        /// <summary>
        /// Unset titles read as an empty string, never null.
        /// </summary>
        public static readonly DependencyProperty TitleResourceProperty =
            DependencyProperty.Register("TitleResource", typeof(string), typeof(MruFileListType), new PropertyMetadata(string.Empty));
    }
}
