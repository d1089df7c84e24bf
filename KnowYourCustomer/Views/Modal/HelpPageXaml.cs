/*
 * Builds a modal help page from a HelpConfigModel. Init turns each configured item into a styled
 * label inside the stack layout that a subclass supplies, then copies the login module's
 * description into the bindable Description property. Items flagged as phone numbers get a tap
 * command that reduces the label text to digits and opens a tel URI. The page is its own binding
 * context, so Description changes reach the view through OnPropertyChanged.
 */
using System;
using Common.XamarinForms.Platform;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.ViewModels.Control;
using TALNEVEX.Mobile.Modules;
using KnowYourCustomer.Views.Control;
using Common.XamarinForms.Toolkit;
using KnowYourCustomer.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;

namespace KnowYourCustomer.Views.Modal
{
    public abstract class HelpPageXaml : BaseModalPage
    {
        private string _description;

        /// <summary>
        /// Each concrete subclass supplies this layout, and Init appends one label per help item to
        /// its children, so it must be non-null by the time Init runs.
        /// </summary>
        protected abstract StackLayout AbstractStackLayoutHelpItems
        {
            get;
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public static HelpPageXaml Build(HelpConfigModel model)
        {
            // Init must run on the created instance before it is returned, because the labels and
            // Description are filled only there.
            var page = TypeHelper.Create<HelpPageXaml>();
            page.Init(model);
            return page;
        }

        public static HelpPageXaml Build()
        {
            return Build(ModuleHelper.CurrentHelpConfigModel);
        }

        private void Init(HelpConfigModel model)
        {
            this.On<iOS>().SetUseSafeArea(true);
            BindingContext = this;
            foreach (var item in model.Items)
            {
                // Null or empty text becomes a single space, so blank items still render as a
                // label with text; the style key must exist in the application resources.
                var label = new Label()
                {
                    Text = string.IsNullOrEmpty(item.Text) ? " " : item.Text,
                    Style = (Style) Application.Current.Resources["StyleLabelCenterNotFill"],
                    BindingContext = item
                };
                if (item.IsBold)
                {
                    label.FontAttributes = FontAttributes.Bold;
                }
                if (item.IsPhoneNumber)
                {
                    label.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(PhoneNumber_OnTapped),
                        CommandParameter = item.Text
                    });
                }
                AbstractStackLayoutHelpItems.Children.Add(label);
            }

            ProcessDescription();
        }

        private void ProcessDescription()
        {
            // Description becomes null when either the login module model or its Config is
            // missing.
            Description = ModuleHelper.InitLoginModuleModel?.Config?.Description;
        }

        protected void PhoneNumber_OnTapped(object parameter)
        {
            string phoneNumber = string.Empty;
            // Keeps only numeric characters, so "+1 (555) 010-0199" becomes "15550100199"; a
            // non-string parameter or text with no digits leaves the string empty, and nothing is
            // dialed.
            if (parameter is string text)
            {
                foreach (var c in text)
                {
                    if (char.IsNumber(c))
                    {
                        phoneNumber += c.ToString();
                    }
                }
            }

            if (!string.IsNullOrEmpty(phoneNumber))
            {
                Device.OpenUri(new Uri($"tel://{phoneNumber}"));
            }
        }

        protected async void ImageBackIcon_OnTapped(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
