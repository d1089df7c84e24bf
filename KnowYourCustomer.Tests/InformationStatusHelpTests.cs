using System;
using System.IO;
using System.Linq;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.ViewModels.Control;
using KnowYourCustomer.ViewModels.Wizard;
using KnowYourCustomer.Views.Modal;
using KnowYourCustomer.Views.Modal.LORVARA;
using KnowYourCustomer.Views.Modal.Zallenor;
using KnowYourCustomer.Views.Modular;
using Xamarin.Forms;
using Xunit;

namespace KnowYourCustomer.Tests
{
    /// <summary>
    /// The small pages journeys and the login page reach: Information, Status, Help, Language and
    /// link previews (issue 9).
    /// </summary>
    public class InformationStatusHelpTests
    {
        [Fact]
        public void Information_ListsTheDocumentsToBring_AndStartMovesToTheNextModule()
        {
            using var app = AppDriver.Start();

            app.LogIn("info01");

            app.WaitForPage<InformationPage>();
            var html = ((HtmlWebViewSource)app.Find<WebView>("WebViewHtml").Source).Html;
            Assert.Contains("Your Identification", html);
            Assert.Contains("Your passport or national identity card.", html);
            Assert.Contains("Utility bill, Bank statement, etc.", html);
            Assert.DoesNotContain("Your face", html);
            Assert.Contains(app.Phone.FindAll<Label>(), x => x.Text == "Have your passport and a recent utility bill at hand.");
            Assert.Equal(app.Server.Store.Data.Customers["TALNEVEX"].LoginInit.Config.Description, app.Find<Label>("LabelDescription").Text);

            app.Phone.SendBackButtonPressed();
            Assert.IsType<InformationPage>(app.Page);
            app.Phone.Tap(app.Find<Frame>("FrameNext"));

            app.WaitForPage<PhotoPage>();
            app.WaitFor(() => app.Server.Store.Case("INFO01").Statuses.Count > 1);
            Assert.Equal(new[] { "documents_intro", "selfie" }, app.Server.Store.Case("INFO01").Statuses.Select(x => x.ModuleIdentifier));
        }

        [Fact]
        public void Status_ShowsTheServersTexts_OkGoesBackToLogin_AndAFinishedCaseGetsItsStatus()
        {
            using var app = AppDriver.Start();

            app.LogIn("status");

            app.WaitForPage<StatusPage>();
            var labels = app.Phone.FindAll<Label>().Select(x => x.Text).ToList();
            Assert.Contains("Your application is being reviewed.", labels);
            Assert.Contains("Our offices are closed on public holidays.", labels);
            Assert.Contains(app.Server.Store.Data.Customers["TALNEVEX"].LoginInit.Config.Description, labels);
            Assert.Empty(app.Server.Store.Case("STATUS").Statuses);

            app.Phone.Click(app.Phone.FindAll<Button>().Single());
            app.WaitFor(() => app.Page is LoginPage && !string.IsNullOrEmpty(app.ViewModel<LoginViewModel>().Description));

            app.Server.Store.Case("STATUS").Finished = true;
            app.LogIn("status");
            app.WaitFor(() => app.Phone.FindAll<Label>().Any(x => x.Text == app.Server.Store.Data.FinishedStatus.Status));
            Assert.Contains(app.Phone.FindAll<Label>(), x => x.Text == app.Server.Store.Data.FinishedStatus.Broadcast);
        }

        [Fact]
        public void Help_OpensTheBrandsHelpPage_WithTheHelpItems_AndOkClosesIt()
        {
            using (var app = AppDriver.Start())
            {
                app.LogIn("short1");
                app.WaitForPage<InformationPage>();
                OpenHelp<HelpPage>(app, "Questions about your application? Call us.");
                app.Phone.Tap(app.Phone.FindAll<Label>(x => x.Text == "+44 20 7946 0000").Single());
                Assert.Equal("tel://442079460000", app.Phone.OpenedUris.Last().OriginalString);
                CloseHelp(app, () => app.Phone.Click(app.Phone.FindAll<Button>(x => x.Text == "OK").Single()));

                app.Phone.Tap(app.Find<Frame>("FrameNext"));
                app.WaitForPage<FormDataPage>();
                OpenHelp<HelpPage>(app, "Questions about your application? Call us.");
                CloseHelp(app, () => app.Phone.Click(app.Phone.FindAll<Button>(x => x.Text == "OK").Single()));
            }

            using (var app = AppDriver.Start("LORVARA"))
            {
                OpenHelp<LorvaraHelpPage>(app, "LORVARA client services");
                CloseHelp(app, () => app.Phone.Tap((View)app.Find<Image>("ImageBackIcon").Parent));
            }

            using (var app = AppDriver.Start("Zallenor"))
            {
                app.Phone.EnterText(app.Find<Entry>("EntryAccessCode"), "ZL0001");
                app.Phone.Click(app.Find<Button>("ButtonLogin"));
                app.WaitForPage<InformationPage>();
                app.Phone.Tap(app.Find<Frame>("FrameNext"));
                app.WaitForPage<FormDataPage>();
                OpenHelp<ZallenorHelpPage>(app, "Questions about your Zallenor application?");
                CloseHelp(app, () => app.Phone.Click(app.Phone.FindAll<Button>(x => x.Text == "OK").Single()));
            }
        }

        [Fact]
        public void Language_ChosenIsSaved_SentAtLogin_AndAppliedAgainAtTheNextStart()
        {
            try
            {
                // A brand started earlier in this process may have fixed the language to English.
                TranslateExtension.SetCultureInfo(string.Empty);
                using var app = AppDriver.Start();
                app.Phone.EnterText(app.Find<Entry>("EntryAccessCode"), "short1");
                var firstLoginPage = app.Page;

                app.Phone.Tap(app.Tappable("Language"));
                app.WaitFor(() => app.Page is LanguagePage);
                var list = app.Find<ListView>("ListViewLanguage");
                var items = list.ItemsSource.Cast<ItemsSourceItem>().ToList();
                Assert.Equal(25, items.Count);
                Assert.Same(items[0], list.SelectedItem);
                app.Phone.Dispatcher.Invoke(() => list.NotifyRowTapped(items.FindIndex(x => x.Text == "Français"), null));
                app.Phone.Click(app.Find<Button>("ButtonChoose"));

                app.WaitFor(() => app.Page is LoginPage && app.Page != firstLoginPage && !string.IsNullOrEmpty(app.ViewModel<LoginViewModel>().Description));
                Assert.Empty(app.Phone.ModalStack);
                Assert.Contains("\"fr\"", File.ReadAllText(Path.Combine(app.DataFolder, "settings.json")));
                Assert.Equal("SHORT1", app.ViewModel<LoginViewModel>().AccessCode);
                app.Phone.Tap(app.Tappable("Login"));
                app.WaitForPage<InformationPage>();
                Assert.Equal("fr", app.Server.Store.Case("SHORT1").Language);

                // A new process starts with no language chosen; the saved one is applied again.
                TranslateExtension.SetCultureInfo(string.Empty);
                app.Restart();
                app.LogIn("status");
                app.WaitForPage<StatusPage>();
                Assert.Equal("fr", app.Server.Store.Case("STATUS").Language);
            }
            finally
            {
                TranslateExtension.SetCultureInfo(string.Empty);
            }
        }

        [Fact]
        public void Link_OpensThePreviewWithItsAddress_AndOkClosesIt()
        {
            using var app = AppDriver.Start("LORVARA");

            app.Phone.Tap(app.Phone.FindAll<Label>(x => x.Text == "LORVARA terms of use").Single());

            app.WaitFor(() => app.Page is UriPreviewPage);
            Assert.Equal("https://www.lorvara.example/terms/", ((UrlWebViewSource)app.Find<WebView>("WebViewControl").Source).Url);
            app.Phone.Click(app.Find<Button>("ButtonOk"));
            app.WaitFor(() => app.Page is Views.Modular.LORVARA.LorvaraLoginPage);
        }

        private static void OpenHelp<TPage>(AppDriver app, string item) where TPage : HelpPageXaml
        {
            app.Phone.Tap(app.Find<Image>("ImageHelpIcon"));
            var page = app.WaitForPage<TPage>();
            Assert.Contains(page.FindByName<StackLayout>("StackLayoutHelpItems").Children, x => ((Label)x).Text == item);
        }

        private static void CloseHelp(AppDriver app, Action close)
        {
            var count = app.Phone.ModalStack.Count;
            close();
            app.WaitFor(() => app.Phone.ModalStack.Count == count - 1);
        }
    }
}
