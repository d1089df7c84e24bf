/*
 * Abstract page base that fixes its model type to FormDataViewModel.
 */
namespace KnowYourCustomer.Views.Modular
{
    public abstract class FormDataPageXaml : ModelBoundContentPage<ViewModels.Module.FormDataViewModel>
    {
        /// <summary>
        /// Protected, so only derived pages can construct it.
        /// </summary>
        protected FormDataPageXaml()
        {
        }
    }
}
