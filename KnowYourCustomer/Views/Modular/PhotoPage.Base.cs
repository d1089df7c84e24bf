/*
 * Binds the generic model-bound page base to PhotoViewModel as a non-generic abstract class for
 * photo pages to derive from.
 */
using KnowYourCustomer.ViewModels.Wizard;
using Xamarin.Forms;

namespace KnowYourCustomer.Views.Modular
{
    public abstract class PhotoPageXaml : ModelBoundContentPage<PhotoViewModel>
    {
        protected PhotoPageXaml()
        {
        }
    }
}
