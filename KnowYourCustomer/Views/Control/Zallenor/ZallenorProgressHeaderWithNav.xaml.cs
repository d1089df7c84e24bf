/*
 * Builds a step header showing the journey name, a "Step X of N" pager and the title, and reveals
 * the help icon when help config is enabled. Init later fetches the next module's title, prefixes
 * it with translated "Next", then binds the view to itself.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control.Zallenor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZallenorProgressHeaderWithNav : MyProgressHeaderWithNavXaml
    {
        public string TextJourneyName { get; }

        public string TextPager { get; }

        public string TextNextTitle { get; set; }

        public string TextTitle { get; }

        public double BackOpacity { get; set; }

        public ZallenorProgressHeaderWithNav(IList<int> all, int current, string title)
        {
            // Step 1 gives opacity 0, any later step gives 1.
            this.BackOpacity = current > 1 ? 1 : 0;
            this.TextJourneyName = ModuleHelper.CurrentMobileConfigDto.JourneyName;
            // The total is the list length, so current 3 with five entries gives "Step 3 of 5".
            TextPager = $"Step {current} of {all.Count}";
            this.TextTitle = title;

            this.InitializeComponent();

            if (ModuleHelper.CurrentHelpConfigModel?.Enabled ?? false)
                ImageHelpIcon.Opacity = 1;
        }

        protected override async Task Init()
        {
            var next = await ModuleHelper.ModuleNext(ModuleHelper.Current, this.Page.GetViewModel().GetModuleModel().ModuleIdentifier);
            this.TextNextTitle = next?.Title;
            // Without a next title, no prefix is added.
            if (!string.IsNullOrEmpty(this.TextNextTitle))
                this.TextNextTitle = $"{TranslateExtension.Translate("Next")}: {this.TextNextTitle}";

            // These properties raise no change notification, so the context is assigned last for
            // bindings to read the final values.
            this.BindingContext = this;
        }
    }
}
