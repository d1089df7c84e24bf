using Xamarin.Forms;

namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// A Picker drawn by the library's own renderer.
    /// </summary>
    public class MyPicker : Picker
    {
    }
}
