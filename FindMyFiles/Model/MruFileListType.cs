/*
 * Display data for one list item. It has a search string, a TitleResource string held as a
 * dependency property so it can be bound or styled, and brushes and an icon template as plain
 * properties.
 */
using FindMyFiles.Model.Enums;
using System.Windows;
using System.Windows.Media;

namespace FindMyFiles.Model
{
    public class MruFileListType : DependencyObject
    {
        public string SearchString { get; set; }

        /// <summary>
        /// Backed by TitleResourceProperty, whose default is an empty string, not null. Because
        /// this is a DependencyObject, reads and writes must happen on the thread that created the
        /// instance.
        /// </summary>
        public string TitleResource
        {
            get { return (string)GetValue(TitleResourceProperty); }
            set { SetValue(TitleResourceProperty, value); }
        }


        // Using a DependencyProperty as the backing store for TitleResource.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TitleResourceProperty =
            DependencyProperty.Register("TitleResource", typeof(string), typeof(MruFileListType), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Color, FileColor and Image are ordinary CLR properties, so changing them after binding
        /// raises no change notification.
        /// </summary>
        public Brush Color { get; set; }
        public Brush FileColor { get; set; }

        public DataTemplate Image { get; set; }
    }
}
