/*
 * An Image whose Source follows the bindable FilePath property: a null or empty path clears the
 * Source, and any other value loads the image from that file.
 */
using Xamarin.Forms;

namespace KnowYourCustomer.Views.Control
{
    public class MyImagePreview : Image
    {
        public static readonly BindableProperty FilePathProperty = BindableProperty.Create("FilePath", typeof(string), typeof(MyImagePreview), propertyChanged: (bindable, oldValue, newValue) =>
        {
            var image = (MyImagePreview)bindable;
            var value = newValue as string;
            image.Source = string.IsNullOrEmpty(value) ? null : ImageSource.FromFile(value);
        });

        public string FilePath
        {
            get => (string)GetValue(FilePathProperty);
            set => SetValue(FilePathProperty, value);
        }
    }
}
