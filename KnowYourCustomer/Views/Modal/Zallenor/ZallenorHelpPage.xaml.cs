/*
 * Modal help page built from compiled XAML that gives its help-items layout to the base class and
 * takes its title from the current journey configuration.
 */
using KnowYourCustomer.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using KnowYourCustomer.Helpers;

namespace KnowYourCustomer.Views.Modal.Zallenor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ZallenorHelpPage : HelpPageXaml
	{
        #region Properties

        /// <summary>
        /// Exposes the XAML-named layout to the base class.
        /// </summary>
        protected override StackLayout AbstractStackLayoutHelpItems => StackLayoutHelpItems;

        #endregion
        #region Constructor

        public ZallenorHelpPage()
		{
            InitializeComponent();

			// Runs after InitializeComponent, so it overrides any XAML title; the title is null
			// when there is no current configuration.
			Title = ModuleHelper.CurrentMobileConfigDto?.JourneyName;
		}

		#endregion
	}
}
