/*
 * Gives a TabbedPage the same typed binding as the content pages: a write-only BindingContext
 * setter taking TViewModel, and ViewModel to read it back.
 */
using KnowYourCustomer.ViewModels;
using Xamarin.Forms;

namespace KnowYourCustomer.Views
{
    public abstract class ModelBoundTabbedPage<TViewModel> : TabbedPage
        where TViewModel : BaseViewModel
    {
        protected TViewModel ViewModel => base.BindingContext as TViewModel;

        public new TViewModel BindingContext
        {
            set
            {
                base.BindingContext = value;
                OnPropertyChanged();
            }
        }
    }
}
