using System;
using System.Linq;
using KnowYourCustomer.Stubs.Platform;
using KnowYourCustomer.ViewModels.Wizard;
using KnowYourCustomer.Views.Modular;
using Xamarin.Forms;
using Xunit;

namespace KnowYourCustomer.Tests
{
    public class LoginTests
    {
        [Fact]
        public void DefaultBrand_LogsInWithACode_AndLandsOnTheFirstModule()
        {
            using var app = AppDriver.Start();
            var entry = app.Find<Entry>("EntryAccessCode");
            var slots = app.Find<StackLayout>("StackLayoutAccessCode");

            app.Phone.EnterText(entry, "ab");
            Assert.Equal("AB", entry.Text);
            Assert.Equal(6, slots.Children.Count);
            Assert.Equal(new[] { "A", "B" }, slots.Children.Select(x => ((ContentView)x).Content).OfType<Label>().Select(x => x.Text));

            // The endpoint prefix takes no slot of the six; a seventh character is refused.
            app.Phone.EnterText(entry, "+short1");
            app.Phone.EnterText(entry, "+SHORT12");
            Assert.Equal("+SHORT1", entry.Text);
            Assert.Equal(6, slots.Children.Count);

            app.Phone.Tap(app.Tappable("Login"));

            app.WaitForPage<InformationPage>();
            app.WaitFor(() => app.Server.Store.Case("SHORT1")?.Statuses.Count > 0);
            Assert.Equal("short_intro", app.Server.Store.Case("SHORT1").Statuses[0].ModuleIdentifier);
        }

        [Fact]
        public void Lorvara_LogsInWithCodeAndDateOfBirth_ShowingTermsAndCoBrandLogo()
        {
            using var app = AppDriver.Start("LORVARA");
            var terms = app.Find<StackLayout>("StackLayoutTermAndCondtionTexts").Children;
            Assert.Equal(4, terms.Count);
            Assert.Equal(8, terms[2].HeightRequest);
            var logo = app.Find<Image>("ImageAdditionalLogo");
            var entry = app.Find<Entry>("EntryAccessCode");

            app.Phone.EnterText(entry, "LV2024");
            app.WaitFor(() => logo.Source != null && logo.Opacity == 1);
            Assert.Equal(app.Server.BaseUrl + "/images/logos/lorvara-lv.png", ((UriImageSource)logo.Source).Uri.ToString());
            app.Phone.EnterText(entry, "XY2024");
            app.WaitFor(() => logo.Source == null && logo.Opacity == 0);
            app.Phone.EnterText(entry, " +LV2024 ");
            app.WaitFor(() => logo.Source != null && logo.Opacity == 1);
            Assert.Equal("+LV2024", entry.Text);
            Assert.Equal("DEV", app.ViewModel<LoginViewModel>().Environment);

            var signIn = app.Find<Button>("ButtonLogin");
            app.Phone.Click(signIn);
            Assert.Equal("Please enter your date of birth", app.WaitForAlert(0));
            EnterDate(app, "14", "03", "1985");
            app.Phone.Click(signIn);
            Assert.Equal("The  access code entered does not match the date of birth", app.WaitForAlert(1));
            EnterDate(app, "15", "03", "1985");
            app.Phone.Click(signIn);

            app.WaitForPage<FormDataPage>();
            app.WaitFor(() => app.Server.Store.Case("LV2024")?.Statuses.Count > 0);
            Assert.Equal("lorvara_personal", app.Server.Store.Case("LV2024").Statuses[0].ModuleIdentifier);
        }

        [Fact]
        public void Zallenor_LogsInWithItsSixCircles_AfterAskingForAMissingCode()
        {
            using var app = AppDriver.Start("Zallenor");
            var login = app.Find<Button>("ButtonLogin");

            app.Phone.Click(login);
            Assert.Equal("Please enter your access code", app.WaitForAlert(0));

            app.Phone.EnterText(app.Find<Entry>("EntryAccessCode"), "zl00");
            Assert.Equal(6, app.Find<StackLayout>("StackLayoutAccessCode").Children.Count);
            app.Phone.EnterText(app.Find<Entry>("EntryAccessCode"), "zl0001");
            Assert.Equal("ZL0001", app.Find<Entry>("EntryAccessCode").Text);
            app.Phone.Click(login);

            app.WaitForPage<InformationPage>();
            app.WaitFor(() => app.Server.Store.Case("ZL0001")?.Statuses.Count > 0);
            Assert.Equal("zallenor_intro", app.Server.Store.Case("ZL0001").Statuses[0].ModuleIdentifier);
        }

        [Fact]
        public void UnknownCodeAndOutdatedApp_ShowTheirAlerts_AndStayOnTheLoginPage()
        {
            using var app = AppDriver.Start();

            app.LogIn("nosuch");
            Assert.Equal("Invalid Access code", app.WaitForAlert(0));

            Environment.SetEnvironmentVariable("KYC_APP_VERSION", "0.9.5");
            try
            {
                app.LogIn("short1");
                Assert.Equal("Your mobile application is outdated. Please upgrade and try again", app.WaitForAlert(1));
            }
            finally
            {
                Environment.SetEnvironmentVariable("KYC_APP_VERSION", null);
            }

            Assert.IsType<LoginPage>(app.Page);
            Assert.Null(app.Server.Store.Case("SHORT1"));
        }

        [Fact]
        public void LocationOffOrAPermissionRefused_AlertsOpensTheSettings_AndStops()
        {
            DeviceServices.SettingsOpened.Clear();
            try
            {
                Environment.SetEnvironmentVariable("KYC_LOCATION_OFF", "1");
                using (var app = AppDriver.StartUntil("TALNEVEX", () => DeviceServices.SettingsOpened.Count > 0))
                {
                    var first = app.Page;
                    app.WaitFor(() => app.Page != first);
                    Assert.Equal("Please turn on location setting to continue", app.Phone.Dialogs.Single().Message);
                    Assert.IsType<LoginPage>(app.Page);
                }

                Environment.SetEnvironmentVariable("KYC_LOCATION_OFF", null);
                Environment.SetEnvironmentVariable("KYC_PERMISSIONS_DENIED", "Microphone");
                using (var app = AppDriver.StartUntil("TALNEVEX", () => DeviceServices.SettingsOpened.Count > 1))
                {
                    var first = app.Page;
                    app.WaitFor(() => app.Page != first);
                    Assert.Equal("Permission approved", app.Phone.Dialogs.Single().Message);
                }

                // LORVARA does not ask for the microphone.
                using (var app = AppDriver.Start("LORVARA"))
                {
                    Assert.Empty(app.Phone.Dialogs);
                }

                // After the start the login checks location again: a refused permission, then
                // location services off, each offer their settings and stop the login.
                Environment.SetEnvironmentVariable("KYC_PERMISSIONS_DENIED", null);
                using (var app = AppDriver.Start())
                {
                    Environment.SetEnvironmentVariable("KYC_PERMISSIONS_DENIED", "Location");
                    app.Phone.Responder = d => d.Accept();
                    app.LogIn("short1");
                    app.WaitFor(() => DeviceServices.SettingsOpened.Count > 2);
                    Environment.SetEnvironmentVariable("KYC_LOCATION_OFF", "1");
                    app.LogIn("short1");
                    app.WaitFor(() => DeviceServices.SettingsOpened.Count > 3);
                    Assert.StartsWith("To provide a positive user experience", app.Phone.Dialogs[0].Message);
                    Assert.StartsWith("We use location settings", app.Phone.Dialogs[1].Message);
                    Assert.Equal(new[] { "location", "permission", "permission", "location" }, DeviceServices.SettingsOpened);
                    Assert.IsType<LoginPage>(app.Page);
                    Assert.Null(app.Server.Store.Case("SHORT1"));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("KYC_LOCATION_OFF", null);
                Environment.SetEnvironmentVariable("KYC_PERMISSIONS_DENIED", null);
            }
        }

        private static void EnterDate(AppDriver app, string day, string month, string year)
        {
            var boxes = app.Find<Views.Control.MyDate>("MyDateDateOfBirth");
            app.Phone.EnterText(app.Find<Entry>("EntryDay"), day);
            app.Phone.EnterText(app.Find<Entry>("EntryMonth"), month);
            app.Phone.EnterText(app.Find<Entry>("EntryYear"), year);
            Assert.Equal(new DateTime(int.Parse(year), int.Parse(month), int.Parse(day)), boxes.Date);
        }
    }
}
