using Xamarin.Forms;

namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// Shows a PDF document; the platform's renderer draws the file that Uri names.
    /// </summary>
    public class MyPdfViewer : View
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            nameof(Uri), typeof(string), typeof(MyPdfViewer), default(string));

        /// <summary>
        /// The path or URI of the PDF file.
        /// </summary>
        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}
