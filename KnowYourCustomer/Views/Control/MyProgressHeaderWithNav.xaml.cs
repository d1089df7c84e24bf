/*
 * Builds a step-progress header: it splits a grid row between filled and remaining columns by step
 * position, hides the back control on step one, shows the help icon when help is enabled, and sets
 * the title.
 */
using System;
using System.Collections.Generic;
using KnowYourCustomer.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyProgressHeaderWithNav : MyProgressHeaderWithNavXaml
	{
		public MyProgressHeaderWithNav(IList<int> all, int current, string title)
		{
			InitializeComponent();
			if (current == all.Count)
			{
				ColumnDefinitionProgress.Width = new GridLength(1, GridUnitType.Star);
				ColumnDefinitionProgressLeft.Width = new GridLength(0, GridUnitType.Absolute);
			}
			else
			{
				// Only all.Count matters here: step 2 of 5 gives 0.4 star filled and 0.6 star
				// remaining.
				var progress = 1.0 * current / all.Count;
				ColumnDefinitionProgress.Width = new GridLength(progress, GridUnitType.Star);
				ColumnDefinitionProgressLeft.Width = new GridLength(1 - progress, GridUnitType.Star);
			}

			if (current == 1)
			{
				ContentViewBack.IsVisible = false;
			}

			// The help icon stays in the layout at opacity 0 when help is off; its taps are then
			// ignored.
			if (ModuleHelper.CurrentHelpConfigModel?.Enabled == true)
			{
				ImageHelpIcon.Opacity = 1;
			}
			LabelTitle.Text = title;
		}
	}
}
