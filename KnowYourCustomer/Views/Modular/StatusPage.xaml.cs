/*
 * Shows a final status screen whose OK button sends the app to its root, with the back button and
 * the progress header both turned off.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace KnowYourCustomer.Views.Modular {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatusPage {
        public StatusPage() {
            InitializeComponent();
        }

        private void ButtonOk_OnClicked(object sender, System.EventArgs e) {
            App.GoToRoot(true, true, null);
        }

        protected override bool OnBackButtonPressed() {
            return true; //disallow back on this page
        }

        /// <summary>
        /// Overrides the base page's hook with an empty body, so the step list and current index
        /// passed in are ignored.
        /// </summary>
        public override void AddProgressHeader(IList<int> all, int current) {
            //no progress header on the status page
        }
    }
}
