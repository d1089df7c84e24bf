/*
 * Shows a modal list of countries, or nationalities when IsNationality is set, that the user can
 * narrow by typing and pick from. ModalDataReady is raised with the chosen item after the modal
 * closes. OnAppearing builds the item list once, keeps it in _itemSource for later openings, and
 * preselects and centers the entry whose Value matches Selected. The filter swaps in a
 * prefix-matched subset, and OnDisappearing restores the full list and clears filter and
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.XamarinForms.Platform;
using Common.XamarinForms.Toolkit;
using KnowYourCustomer.Infrastructure.AppResources.Countries;
using KnowYourCustomer.ViewModels.Control;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Modal
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CountryPage : BaseModalPage
	{
		#region Constants and Fields

		private IList<ItemsSourceItem> _itemSource;
		
		/// <summary>
		/// Makes OnAppearing run its work once per showing; OnDisappearing resets it.
		/// </summary>
		private bool _isShown;

		#endregion


		public event EventHandler<ItemsSourceItem> ModalDataReady;

		#region Public Properties

		public CountryPage()
		{
			InitializeComponent();
			On<iOS>().SetUseSafeArea(true);
		}

		public bool IsNationality
		{
			get;
			set;
		}

		public string Selected
		{
			get;
			set;
		}
		#endregion

		#region Protected Methods

		protected override async void OnAppearing()
		{
			if (_isShown)
			{
				return;
			}

			_isShown = true;

			// The list is built only on first appearance, so changing IsNationality afterwards
			// does not rebuild it.
			if (_itemSource == null)
			{
				var query = from kv in await CountryHelper.Init(IsNationality)
							select new ItemsSourceItem
							{
								Text = kv.Value,
								Value = kv.Key,
							};
				_itemSource = query.ToList();
				ListViewCountry.ItemsSource = _itemSource;
			}

			
			base.OnAppearing();

			// Selected is matched against Value, the dictionary key, not the displayed Text.
			if (_itemSource != null && !string.IsNullOrEmpty(Selected))
			{
				var item =  _itemSource.FirstOrDefault(x => x.Value.EqualsIngoreCase(Selected));
				if (item != null)
				{
					ListViewCountry.SelectedItem = item;
					ListViewCountry.ScrollTo(item, ScrollToPosition.Center, false);
				}
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			_isShown = false;

			// The full list is restored here because clearing the filter to null is ignored by
			// Entry_OnTextChanged.
			ListViewCountry.ItemsSource = _itemSource;
			EntryFilter.Text = null;
			ListViewCountry.Focus();
			ListViewCountry.SelectedItem = null;

		}
		#endregion

		private void ListViewCountry_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var item = ((Xamarin.Forms.ListView) sender).SelectedItem as ItemsSourceItem;
			// Selection is cleared whenever the filter swaps lists, which disables the button
			// again.
			ButtonChoose.IsEnabled = item != null;
			if (ButtonChoose.IsEnabled && EntryFilter.IsFocused)
			{
				EntryFilter.Unfocus();
			}
		}

		private async void ButtonChoose_OnClicked(object sender, EventArgs e)
		{
			var item = ListViewCountry.SelectedItem as ItemsSourceItem;
			if (item != null)
			{
				// Subscribers receive the chosen entry once the modal has closed, so a page one
				// opens on it (a field's help) is not the one closed here.
				await Navigation.PopModalAsync();
				ModalDataReady?.Invoke(this, item);
			}
			
		}

		#region News for Modal Pages

		private void Entry_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			var filterText = e.NewTextValue;
			if (filterText == null) return;
			// Whitespace-only text shows the full list.
			var items = !string.IsNullOrWhiteSpace(filterText)
				? _itemSource.Where(x => x.Text.StartsWithIgnoreCase(filterText)).ToList()
				: _itemSource;

			// A filtered result is always a new list and replaces the source, while the full list
			// is only reassigned if not already shown, which keeps the selection.
			if (!ReferenceEquals(ListViewCountry.ItemsSource, items))
			{
				ListViewCountry.SelectedItem = null;
				ListViewCountry.ItemsSource = items;
			}
		}
		#endregion
	}
}
