/*
 * Exposes a single IsCapturing flag that raises OnPropertyChanged on every set, even when the
 * value does not change.
 */
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Views.Modal;
using Xamarin.Forms;

namespace KnowYourCustomer.ViewModels.Modal
{
    public class CameraViewModel : BaseViewModel
    {
        private bool _isCapturing;

        public bool IsCapturing
        {
            get => _isCapturing;
            set
            {
                _isCapturing = value;
                OnPropertyChanged("IsCapturing");
            }
        }
    }
}
