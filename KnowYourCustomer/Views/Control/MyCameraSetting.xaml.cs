/*
 * Shows a switch for the auto-cropping setting that ModuleHelper keeps for each PageType, reading
 * it in Refresh and writing it on toggle.
 */
using Xamarin.Forms;
using KnowYourCustomer.Helpers;

namespace KnowYourCustomer.Views.Control
{
    public partial class MyCameraSetting
    {
        #region Props
        public static readonly BindableProperty PageTypeProperty =
            BindableProperty.Create("PageType", typeof(string), typeof(MyCameraSetting), null, BindingMode.TwoWay);
        public string PageType
        {
            get { return (string)GetValue(PageTypeProperty); }
            set { SetValue(PageTypeProperty, value); }
        }
        #endregion

        public MyCameraSetting()
        {
            InitializeComponent();
            // PageType still has its default of null here, so this first Refresh reads the setting
            // for null; Refresh must run again once PageType is set.
            Refresh();
        }

        void SwitchAutoCroping_OnToggled(object sender, ToggledEventArgs e)
        {
            // Writes under whatever PageType holds at toggle time.
            ModuleHelper.AutoCropingSet(PageType, e.Value);
        }

        public void Refresh()
        {
            SwitchAutoCroping.IsToggled = ModuleHelper.AutoCropingGet(PageType);
        }
    }
}
