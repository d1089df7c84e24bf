/*
 * Modal language picker: the constructor lists a system-default entry followed by every culture
 * from TranslateExtension, and OnAppearing preselects the active culture. The Choose button
 * applies and stores the chosen key, then returns to the app root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.XamarinForms.Platform;
using Common.XamarinForms.Toolkit;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.ViewModels.Control;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LanguagePage : BaseModalPage
    {
        public string AccessCode { get; set; }
        private readonly IList<ItemsSourceItem> _itemSource;

        public LanguagePage()
        {
            InitializeComponent();
            this.On<iOS>().SetUseSafeArea(true);
            // The system-default entry comes first so that OnAppearing can fall back to it with
            // First() when no culture key matches.
            _itemSource = new List<ItemsSourceItem>()
            {
                new ItemsSourceItem()
                {
                    Value = "",
                    Text = "SystemDefault".Translate()
                }
            };
            foreach (var item in TranslateExtension.GetCultureInfos())
            {
                _itemSource.Add(new ItemsSourceItem()
                {
                    Value = item.Key,
                    Text = item.Value
                });
            }

            ListViewLanguage.ItemsSource = _itemSource;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            string currentKey = TranslateExtension.GetCultureInfoCurrentKey();
            // Matching ignores case, and the First() fallback cannot fail because the list always
            // holds the default entry.
            var selectedItem = _itemSource.FirstOrDefault(x => x.Value.EqualsIngoreCase(currentKey)) ??
                               _itemSource.First();
            ListViewLanguage.SelectedItem = selectedItem;
            ListViewLanguage.ScrollTo(selectedItem, ScrollToPosition.Center, false);
        }

        private void ListViewLanguage_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = ((Xamarin.Forms.ListView) sender).SelectedItem as ItemsSourceItem;
            // Choose is enabled only while a row is selected, so the click handler normally reads
            // a non-null item.
            ButtonChoose.IsEnabled = item != null;
        }

        private async void ButtonChoose_OnClicked(object sender, EventArgs e)
        {
            // Runs only while a modal is on the stack, because the handler pops it. The culture is
            // applied and saved to settings before the pop, and GoToRoot is called last with the
            // stored AccessCode.
            if (Navigation.ModalStack.Count > 0)
            {
                string key = (ListViewLanguage.SelectedItem as ItemsSourceItem)?.Value;
                TranslateExtension.SetCultureInfo(key);
                Helpers.Settings.Language = key;
                await Navigation.PopModalAsync();
                App.GoToRoot(true, false, AccessCode);
            }
        }
    }
}
