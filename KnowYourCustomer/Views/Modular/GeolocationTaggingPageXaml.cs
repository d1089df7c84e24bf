/*
 * Declares an abstract page base whose generic base type is fixed to GeolocationTaggingViewModel.
 */
namespace KnowYourCustomer.Views.Modular
{
    using KnowYourCustomer.ViewModels.Module;

    public abstract class GeolocationTaggingPageXaml : 
        ModelBoundContentPage<GeolocationTaggingViewModel>
    {
        /// <summary>
        /// Protected, so only derived pages can construct it.
        /// </summary>
        protected GeolocationTaggingPageXaml()
        {
        }
    }
}
