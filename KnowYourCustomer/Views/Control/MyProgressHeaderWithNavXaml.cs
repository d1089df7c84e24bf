/*
 * Base header for step pages: a static factory builds a subclass instance, ties it to its page and
 * runs its setup, and the tap handlers then open help or navigate back from that page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Views.Modal;
using Xamarin.Forms;

namespace KnowYourCustomer.Views.Control
{
    public abstract class MyProgressHeaderWithNavXaml : ContentView
    {
        protected ModelBoundContentPage Page;

        public static MyProgressHeaderWithNavXaml Build(ModelBoundContentPage page, IList<int> all, int current, string title)
        {
            var result = TypeHelper.Create<MyProgressHeaderWithNavXaml>(all, current, title);
            // Only step 1 sets the ban; any other step clears it, overwriting whatever the page
            // held.
            page.BanBack = current == 1;
            result.Page = page;
            // Page is set beforehand because the back handler reads it; the task Init returns is
            // not awaited here.
            result.Init();
            return result;
        }

        protected async void ImageHelpIcon_OnTapped(object sender, EventArgs e)
        {
            // The icon keeps its place at opacity 0 when help is off, so its taps are ignored then.
            if (ModuleHelper.CurrentHelpConfigModel?.Enabled != true)
            {
                return;
            }

            await Navigation.PushModalAsync(HelpPageXaml.Build());
        }

        protected async void ImageBackIcon_OnTapped(object sender, EventArgs e)
        {
            await App.NavigationBack(Page);
        }

        protected virtual Task Init()
        {
            return Task.Run(() => { });
        }        
    }
}
