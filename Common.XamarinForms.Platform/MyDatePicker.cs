using Xamarin.Forms;

namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// A DatePicker drawn by the library's own renderer.
    /// </summary>
    public class MyDatePicker : DatePicker
    {
    }
}
