using System;
using System.Linq;
using KnowYourCustomer.Views.Modular;
using Xamarin.Forms;
using Xunit;

namespace KnowYourCustomer.Tests
{
    public class GeolocationTests
    {
        [Fact]
        public void ImHome_TagsThePosition_AndTheServerKeepsIt()
        {
            using var app = AppDriver.Start();

            app.LogIn("GEOSKP");
            app.WaitForPage<GeolocationTaggingPage>();
            // The position matches the value the second test puts back into KYC_POSITION.
            app.Phone.Click(Button(app, "I'm Home"));

            app.WaitForPage<FinishPage>();
            var position = app.Server.Store.Case("GEOSKP").Position;
            Assert.Equal(51.5m, position.Lat);
            Assert.Equal(-0.12m, position.Lng);
        }

        [Fact]
        public void NoPosition_SaysSo_VerifyLater_SkipsOrGoesBackToLogin_LocationOff_OpensSettingsUntilOn()
        {
            using var app = AppDriver.Start();
            try
            {
                app.LogIn("GEOSKP");
                app.WaitForPage<GeolocationTaggingPage>();
                // Without a position the app alerts and stores nothing.
                Environment.SetEnvironmentVariable("KYC_POSITION", null);
                app.Phone.Click(Button(app, "I'm Home"));
                Assert.Equal("Please set your home location", app.WaitForAlert(0));
                Assert.Null(app.Server.Store.Case("GEOSKP").Position);
                app.Phone.Click(Button(app, "Verify Later"));
                app.WaitForPage<FinishPage>();

                // After a restart the login page is kept, to check that Verify Later on GEOREQ
                // leads back to it.
                app.Restart();
                var login = app.Page;
                app.LogIn("GEOREQ");
                app.WaitForPage<GeolocationTaggingPage>();
                app.Phone.Click(Button(app, "Verify Later"));
                app.WaitFor(() => app.Page == login);

                Environment.SetEnvironmentVariable("KYC_POSITION", "51.5,-0.12");
                app.LogIn("GEOREQ");
                app.WaitForPage<GeolocationTaggingPage>();
                Environment.SetEnvironmentVariable("KYC_LOCATION_OFF", "1");
                app.Phone.Responder = d => { Environment.SetEnvironmentVariable("KYC_LOCATION_OFF", null); d.Dismiss(); };
                // The dialog count before the click gives the new dialog's index.
                var seen = app.Phone.Dialogs.Count;
                app.Phone.Click(Button(app, "I'm Home"));
                app.WaitForPage<FinishPage>();
                Assert.Equal("Please turn on location setting to your home location", app.Phone.Dialogs[seen].Message);
                Assert.Equal(51.5m, app.Server.Store.Case("GEOREQ").Position.Lat);
            }
            finally
            {
                // Environment variables are process-wide, so they are set back even if the test
                // fails.
                Environment.SetEnvironmentVariable("KYC_POSITION", "51.5,-0.12");
                Environment.SetEnvironmentVariable("KYC_LOCATION_OFF", null);
            }
        }

        /// <summary>
        /// Single fails if the text matches no button or several.
        /// </summary>
        private static Button Button(AppDriver app, string text) => app.Phone.FindAll<Button>(b => b.Text == text).Single();
    }
}
