/*
 * Closes the generic page base over FormDocumentViewModel so derived pages inherit a non-generic
 * base.
 */
using KnowYourCustomer.ViewModels.Module;

namespace KnowYourCustomer.Views.Modular
{
    public abstract class FormDocumentPageXaml : ModelBoundContentPage<FormDocumentViewModel>
    {
        protected FormDocumentPageXaml() : base() { }
    }
}
