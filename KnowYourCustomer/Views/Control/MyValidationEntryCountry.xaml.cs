/*
 * A country picker field for validated forms. Title and Text are copied into the inner
 * MyValidationEntryValue, and CountryName is copied into MyFrameEntryDisplay. Tapping the field
 * opens a modal CountryPage. When that page raises ModalDataReady, the chosen item's Value becomes
 * Text and its Text becomes CountryName. Validation behaviors and text-change handlers attach to
 * the inner entry, so they work on Text.
 */
using System;
using KnowYourCustomer.Infrastructure.Behaviors;
using KnowYourCustomer.ViewModels.Control;
using KnowYourCustomer.Views.Modal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyValidationEntryCountry : MyValidationEntryBase
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            nameof(Title), typeof(string), typeof(MyValidationEntryCountry), default(string),
            BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            ((MyValidationEntryCountry) bindable).MyValidationEntryValue.Title = (string) newValue);

        /// <summary>
        /// Each new Text goes to the inner entry. If Text becomes null or empty while a name is
        /// shown, CountryName is set to empty so the display doesn't keep an old name. For example,
        /// Text set to "" with CountryName "Chile" gives CountryName "".
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text), typeof(string), typeof(MyValidationEntryCountry), default(string),
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (MyValidationEntryCountry) bindable;
                var text = (string) newValue;
                control.MyValidationEntryValue.Text = text;
                if (string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(control.CountryName))
                    control.CountryName = string.Empty;
            });

        /// <summary>
        /// CountryName only sets the displayed frame text; validation never reads it.
        /// </summary>
        public static readonly BindableProperty CountryNameProperty = BindableProperty.Create(
            nameof(CountryName), typeof(string), typeof(MyValidationEntryCountry), default(string),
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            ((MyValidationEntryCountry) bindable).MyFrameEntryDisplay.Text = (string) newValue);

        private CountryPage _countryPage;
        /// <summary>
        /// Stops repeated taps from pushing the modal again while an earlier push is still being
        /// awaited.
        /// </summary>
        private bool _isBusy;

        public MyValidationEntryCountry()
        {
            InitializeComponent();
        }


        public override string Title
        {
            get { return (string) GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public override string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string CountryName
        {
            get { return (string) GetValue(CountryNameProperty); }
            set { SetValue(CountryNameProperty, value); }
        }


        private void OnCountryReady(object sender, ItemsSourceItem selected)
        {
            Text = selected.Value;
            CountryName = selected.Text;
        }

        private async void Country_OnTapped(object sender, EventArgs e)
        {
            if (_isBusy || IsReadonly)return;

            _isBusy = true;
            // The page and its handler subscription are reused across taps, except on Windows,
            // where each tap builds and subscribes a new page.
            if (_countryPage == null ||Helpers.DeviceHelper.IsWindows())
            {
                _countryPage = new CountryPage();
                _countryPage.ModalDataReady += OnCountryReady;
            }
            // The page gets the current value before it is shown.
            _countryPage.Selected = Text;
            await Navigation.PushModalAsync(_countryPage);
            // The flag is cleared once the push completes, which can happen before the user picks
            // a country.
            _isBusy = false;
        }

        public override void AddBehaviour(ValidationEntryBaseBehavior behavior)
        {
            MyValidationEntryValue.Behaviors.Add(behavior);
        }

        public override void AttacValueChangeEvent(EventHandler<TextChangedEventArgs> handler)
        {
            MyValidationEntryValue.MyEntryText.TextChanged += handler;
        }
    }
}
