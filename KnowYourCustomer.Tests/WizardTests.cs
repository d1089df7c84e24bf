/*
 * Tests wizard navigation. Moving forward and back reuses page instances, recomputes the progress
 * header and reports each module's status once, in order. After the phone sleeps, a fresh start
 * resumes the form with only its valid cached values. Without that cache, it resumes at the
 * server's last module. Back is refused on the first step and while a step is busy. Helpers log in
 * with a fixed code, read the default header and fill the personal form.
 */
using System.IO;
using System.Linq;
using KnowYourCustomer.Views.Control;
using KnowYourCustomer.Views.Control.Zallenor;
using KnowYourCustomer.Views.Modular;
using Xamarin.Forms;
using Xunit;

namespace KnowYourCustomer.Tests
{
    public class WizardTests
    {
        [Fact]
        public void ForwardAndBack_ReusesThePages_RecomputesTheHeaders_AndReportsEachModuleOnceInOrder()
        {
            using var app = AppDriver.Start();
            app.LogIn("SHORT1");
            var information = app.WaitForPage<InformationPage>();
            app.Phone.Tap(app.Find<Frame>("FrameNext"));
            var form = app.WaitForPage<FormDataPage>();
            // The form is the second of three modules, so the bar is two-thirds full with the back
            // icon shown; the finish page fills it to 1.
            Assert.Equal((2.0 / 3, true), Header(app));
            FillPersonal(app);
            app.Phone.Click(app.Find<Button>("ButtonNext"));
            app.WaitForPage<FinishPage>();
            Assert.Equal((1.0, true), Header(app));

            // Back through the header control here and through the hardware button below both
            // return the same page instances.
            app.Phone.Tap(app.Find<StackLayout>("ContentViewBack"));
            Assert.Same(form, app.WaitForPage<FormDataPage>());
            Assert.Equal((2.0 / 3, true), Header(app));
            app.Phone.SendBackButtonPressed();
            Assert.Same(information, app.WaitForPage<InformationPage>());
            app.Phone.Tap(app.Find<Frame>("FrameNext"));
            Assert.Same(form, app.WaitForPage<FormDataPage>());
            // The stack holds one FormDataPage after going forward again, so the form was reused
            // rather than pushed anew.
            Assert.Equal(new[] { "LoginPage", "InformationPage", "FormDataPage" }, form.Navigation.NavigationStack.Select(x => x.GetType().Name));

            var statuses = app.Server.Store.Case("SHORT1").Statuses;
            // Statuses can arrive after the pages do, so the count is awaited. Three reports for
            // pages visited more than once shows that revisits do not report again.
            app.WaitFor(() => statuses.Count == 3);
            Assert.Equal(new[] { "short_intro", "short_personal", "short_finish" }, statuses.Select(x => x.ModuleIdentifier));
        }

        [Fact]
        public void AfterSleep_ANewStartResumesThePageWithItsValidValues_ElseTheServersLastModule()
        {
            using var app = AppDriver.Start("Zallenor");
            LogInZallenor(app);
            app.WaitForPage<InformationPage>();
            app.Phone.Tap(app.Find<Frame>("FrameNext"));
            app.WaitForPage<FormDataPage>();
            app.Fill("FirstName", "Dana");
            // This email comes back empty after restart, showing that only values that pass
            // validation are resumed.
            app.Fill("Email", "dana@example");
            app.Fill("DateOfBirth", "02/03/1990");
            app.Phone.Sleep();
            // Sleep writes a cache file per code and module under DataFolder; restarting before it
            // exists would find nothing to resume.
            app.WaitFor(() => File.Exists(Path.Combine(app.DataFolder, "ZL0001", "Cache_zallenor_personal")));

            app.Restart();
            LogInZallenor(app);
            app.WaitForPage<FormDataPage>();
            // Fields in order: first name, last name, email, date of birth; last name was never
            // filled and the email was dropped.
            Assert.Equal(new[] { "Dana", "", "", "02/03/1990" }, app.Phone.FindAll<MyValidationEntryBase>(x => x.FieldModel != null).Select(x => x.Text ?? ""));
            var header = app.Phone.FindAll<ZallenorProgressHeaderWithNav>().Single();
            Assert.Equal(("Step 2 of 3", "Next: Submit"), (header.TextPager, header.TextNextTitle));

            // Deleting the data folder removes the cache, so the next login falls back to the
            // server's last module, and back still leads to the information page.
            Directory.Delete(app.DataFolder, true);
            app.Restart();
            LogInZallenor(app);
            Assert.Equal("Your details", app.WaitForPage<FormDataPage>().Title);
            app.Phone.SendBackButtonPressed();
            app.WaitForPage<InformationPage>();
        }

        [Fact]
        public void Back_IsRefusedOnStepOne_AndWhileBusy()
        {
            using var app = AppDriver.Start();
            app.LogIn("FORMS1");
            var stepOne = app.WaitForPage<FormDataPage>();
            app.Phone.SendBackButtonPressed();
            // On the first step back leaves the same page in place, and the header's back control
            // is hidden.
            Assert.Same(stepOne, app.Page);
            Assert.False(app.Find<StackLayout>("ContentViewBack").IsVisible);

            app.Restart();
            app.LogIn("SHORT1");
            app.WaitForPage<InformationPage>();
            app.Phone.Tap(app.Find<Frame>("FrameNext"));
            var form = app.WaitForPage<FormDataPage>();
            FillPersonal(app);
            app.Phone.Click(app.Find<Button>("ButtonNext"));
            // Back pressed right after Next, while the submit is busy, is ignored: the finish page
            // still appears and all four pages stay on the stack.
            app.Phone.SendBackButtonPressed();
            app.WaitForPage<FinishPage>();
            Assert.Equal(new[] { "LoginPage", "InformationPage", "FormDataPage", "FinishPage" }, form.Navigation.NavigationStack.Select(x => x.GetType().Name));
        }

        private static void LogInZallenor(AppDriver app)
        {
            app.Phone.EnterText(app.Find<Entry>("EntryAccessCode"), "ZL0001");
            app.Phone.Click(app.Find<Button>("ButtonLogin"));
        }

        /// <summary>
        /// The default header: the share of the bar filled, and whether its back icon shows.
        /// </summary>
        private static (double, bool) Header(AppDriver app)
        {
            var header = app.Phone.FindAll<MyProgressHeaderWithNav>().Single();
            // The progress column's width value is the share of the bar filled, e.g. 2/3 on the
            // second of three modules.
            return (header.FindByName<ColumnDefinition>("ColumnDefinitionProgress").Width.Value, header.FindByName<StackLayout>("ContentViewBack").IsVisible);
        }

        private static void FillPersonal(AppDriver app)
        {
            app.Fill("FirstName", "Dana");
            app.Fill("LastName", "Reyes");
            app.Fill("Email", "dana@example.com");
            app.Fill("DateOfBirth", "02/03/1990");
        }
    }
}
