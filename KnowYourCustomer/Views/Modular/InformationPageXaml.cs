
/*
 * Abstract page type that fixes ModelBoundContentPage's model to InformationViewModel, for
 * subclasses to extend.
 */
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using KnowYourCustomer.ViewModels.Module;

namespace KnowYourCustomer.Views.Modular
{
    public abstract class InformationPageXaml : ModelBoundContentPage<InformationViewModel>
    {
        /// <summary>
        /// Protected, so only derived pages can construct it.
        /// </summary>
        protected InformationPageXaml(): base()
        {
        }
    }
}
