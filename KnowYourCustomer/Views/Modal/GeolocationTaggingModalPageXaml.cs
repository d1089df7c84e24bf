/*
 * Abstract modal page type that adds nothing beyond BaseModalPage.
 */
namespace KnowYourCustomer.Views.Modal
{
    public abstract class GeolocationTaggingModalPageXaml : Common.XamarinForms.Platform.BaseModalPage
    {
        /// <summary>
        /// Protected, so only derived pages can invoke this constructor.
        /// </summary>
        protected GeolocationTaggingModalPageXaml() : base() {}
    }
}
