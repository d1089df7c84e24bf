/*
 * Abstract page base that binds ModelBoundContentPage to StatusViewModel; concrete pages must
 * subclass it.
 */
using KnowYourCustomer.ViewModels.Module;
using KnowYourCustomer.Views;

namespace KnowYourCustomer.Views.Modular
{
    public abstract class StatusPageXaml : ModelBoundContentPage<StatusViewModel>
    {
        protected StatusPageXaml()
        {
        }
    }
}
