/*
 * Declares Extension, a string dependency property that defaults to empty, so XAML can bind or
 * style it. The CLR wrapper only forwards to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace FindMyFiles.View.Controls.UserControls
{
    public partial class DocumentTypeUserControl
    {
        public static readonly DependencyProperty ExtensionProperty = DependencyProperty.Register(nameof(Extension), typeof(string), typeof(DocumentTypeUserControl), new PropertyMetadata(string.Empty));

        public string Extension
        {
            get => (string)GetValue(ExtensionProperty);
            set => SetValue(ExtensionProperty, value);
        }

        public DocumentTypeUserControl()
        {
            InitializeComponent();
        }


    }
}
