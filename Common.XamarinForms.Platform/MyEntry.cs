using Xamarin.Forms;

namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// An Entry whose renderer can be told to accept numbers only and to leave room on the left,
    /// for a label drawn over the start of the text.
    /// </summary>
    public class MyEntry : Entry
    {
        public static readonly BindableProperty IsNumberProperty = BindableProperty.Create(
            nameof(IsNumber), typeof(bool), typeof(MyEntry), false);

        public static readonly BindableProperty PaddingLeftProperty = BindableProperty.Create(
            nameof(PaddingLeft), typeof(int), typeof(MyEntry), 0);

        public bool IsNumber
        {
            get { return (bool)GetValue(IsNumberProperty); }
            set { SetValue(IsNumberProperty, value); }
        }

        /// <summary>
        /// The space before the text, in device-independent units.
        /// </summary>
        public int PaddingLeft
        {
            get { return (int)GetValue(PaddingLeftProperty); }
            set { SetValue(PaddingLeftProperty, value); }
        }
    }
}
