/*
 * Shows a chosen nationality and opens a country picker when tapped. The bindable Title and Text
 * are copied into the inner validation entry, and NationalityName into the display frame. A tap
 * shows a CountryPage modal that starts with the current Text selected. When that page raises
 * ModalDataReady, the picked item's Value becomes Text and its Text becomes NationalityName.
 * Validation behaviors and text-change handlers are attached to the inner entry, so they see the
 * stored value and not the display name.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure.Behaviors;
using KnowYourCustomer.ViewModels.Control;
using KnowYourCustomer.Views.Modal;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyValidationEntryNationality : MyValidationEntryBase
    {
        #region Fields

        /// <summary>
        /// Blocks repeat taps while the modal is being pushed. It is cleared only after
        /// PushModalAsync returns.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Picker page kept for reuse. Its ModalDataReady handler is subscribed only when the page
        /// is created.
        /// </summary>
        private CountryPage _nationalityPage;

        #endregion

        #region Constructor

        public MyValidationEntryNationality()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties
        
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create("Title",
                typeof(string),
                typeof(MyValidationEntryNationality),
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = (MyValidationEntryNationality)bindable;
                    control.MyValidationEntryValue.Title = (string)newValue;
                }, defaultBindingMode: BindingMode.OneWay);
        public override string Title
        {
            set { SetValue(TitleProperty, value); }
            get { return (string)GetValue(TitleProperty); }
        }

        /// <summary>
        /// TwoWay, so a value written to Text by OnNationalityReady flows back to the bound source.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text",
                typeof(string),
                typeof(MyValidationEntryNationality),
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = (MyValidationEntryNationality)bindable;
                    control.MyValidationEntryValue.Text = (string)newValue;
                }, defaultBindingMode: BindingMode.TwoWay);
        public override string Text
        {
            set { SetValue(TextProperty, value); }
            get { return (string)GetValue(TextProperty); }
        }

        /// <summary>
        /// TwoWay, so the display name picked in the modal also reaches the bound source.
        /// </summary>
        public static readonly BindableProperty NationalityNameProperty =
          BindableProperty.Create("NationalityName",
              typeof(string),
              typeof(MyValidationEntryNationality),
              propertyChanged: (bindable, oldValue, newValue) =>
              {
                  var control = (MyValidationEntryNationality)bindable;
                  control.MyFrameEntryDisplay.Text = (string)newValue;
              }, defaultBindingMode: BindingMode.TwoWay);
        public string NationalityName
        {
            set { SetValue(NationalityNameProperty, value); }
            get { return (string)GetValue(NationalityNameProperty); }
        }

        #endregion
        /// <summary>
        /// Fills the two values from different fields of the picked item: Value goes to Text, which
        /// feeds the validated inner entry, and Text goes to NationalityName, which feeds the
        /// visible frame.
        /// </summary>
        private void OnNationalityReady(object sender, ItemsSourceItem selected)
        {
            Text = selected.Value;
            NationalityName = selected.Text;
        }
        #region Events
        private async void Nationality_OnTapped(object sender, EventArgs e)
        {
            if (_isBusy || IsReadonly)
            {
                return;
            }
            _isBusy = true;

            // Windows builds a new page on every tap. Other platforms reuse the cached page, so
            // the handler is never added twice to it.
            if (_nationalityPage == null || 
                DeviceHelper.IsWindows())
            {
                _nationalityPage = new CountryPage() { IsNationality = true };
                _nationalityPage.ModalDataReady += OnNationalityReady;
            }

            // The picker is given the current value so it can show it as the starting selection.
            _nationalityPage.Selected = Text;
            // The awaited push ends once the page is shown; the user's choice arrives later
            // through OnNationalityReady.
            await Navigation.PushModalAsync(_nationalityPage);
            
            _isBusy = false;
        }
        #endregion

        #region Public methods
        public override void AddBehaviour(ValidationEntryBaseBehavior behavior)
        {
            MyValidationEntryValue.Behaviors.Add(behavior);
        }
        public override void AttacValueChangeEvent(EventHandler<TextChangedEventArgs> handler)
        {
            MyValidationEntryValue.MyEntryText.TextChanged += handler;
        }
        #endregion
    }
}
