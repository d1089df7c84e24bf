using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Statics
{
    /// <summary>
    /// Sizes are read once, when the type loads, from the platform's named Label sizes.
    /// </summary>
    public static class Fonts
    {
        // A 120% sized variant of "large" font
        public static Font SystemFontAt120PercentOfLarge
            = Font.SystemFontOfSize(Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 1.2);

        // A 150% sized variant of "large" font
        public static Font SystemFontAt150PercentOfLarge
            = Font.SystemFontOfSize(Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 1.5);
    }
}
