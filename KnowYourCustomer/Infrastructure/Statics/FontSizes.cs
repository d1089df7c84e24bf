using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Statics
{
    /// <summary>
    /// Computed once, when the type loads; a later change to the platform named sizes is not picked
    /// up.
    /// </summary>
    public static class FontSizes
    {
        // A 120% sized variant of "small" font size
        public static readonly double _120PercentOfSmall
            = Device.GetNamedSize(NamedSize.Small, typeof(Label)) * 1.2;

        // A 150% sized variant of "large" font size
        public static readonly double _150PercentOfLarge
            = Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 1.5;
    }
}
