/*
 * Tests the tax form page of the DOCS01 journey: filling and submitting it, opting out, and
 * recovering when the server first lacks the form. Open logs in and waits for the page, and the
 * caller owns and disposes the driver it returns. Submitted values are checked in the server's
 * case under "TAX" and in the shared module info.
 */
using System.Linq;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Views.Modal;
using KnowYourCustomer.Views.Modular;
using TALNEVEX.Mobile.Modules;
using Xamarin.Forms;
using Xunit;
using static KnowYourCustomer.Tests.FormDataTests;

namespace KnowYourCustomer.Tests
{
    /// <summary>
    /// J7: the tax form of DOCS01 that feeds its documents ("tax_form" in journeys.json).
    /// </summary>
    public class FormDataDocumentTests
    {
        [Fact]
        public void UserFillsTheForm_AndSubmits_TheServerKeepsItForTheDocument()
        {
            using var app = Open();
            Assert.Contains(app.Phone.FindAll<Label>(), x => x.Text == "If you are a US person, we also need your tax identification number.");

            app.Fill("TaxFullName", "Jane Doe");
            // The filter text narrows the list before the exact country name is chosen.
            PickCountry(app, "TaxCountry", "United S", "United States");
            // The country's trigger value opens its help.
            app.WaitForPage<HelpPage>();
            Assert.Contains(app.Phone.FindAll<Label>(), x => x.Text == "Please also switch on 'I am a US person' and give your TIN.");
            // The help page has a single button, which closes it.
            app.Phone.Click(app.Phone.FindAll<Button>().Single());
            app.WaitForPage<FormDataDocumentPage>();
            Tap(app, "UsPerson");
            app.Fill("Tin", "123-456-789");
            app.Phone.Click(app.Find<Button>("ButtonNext"));

            app.WaitForPage<FormDocumentPage>();
            var c = app.Server.Store.Case("DOCS01");
            // Values keep the form's field order and are stored as text: the country as its code,
            // the switches as "True" or "False", and the TIN "123-456-789" stripped to
            // "123456789".
            Assert.Equal(
                new[] { ("TaxOptOut", "False"), ("TaxFullName", "Jane Doe"), ("TaxCountry", "USA"), ("UsPerson", "True"), ("Tin", "123456789") },
                c.DocumentValues["TAX"].Select(x => (x.Key, x.Value)));
            Assert.Equal(1, c.CaseStepId);
            // The shared module info keeps the submitted fields for the steps that follow.
            Assert.Equal("Jane Doe", ModuleHelper.CurrentModuleSharedInfoModel.DocumentFieldsDic["TAX"].Single(x => x.Identifier == "TaxFullName").Value);
        }

        [Fact]
        public void OptingOut_HidesTheBody_SkipsItsChecks_AndSubmitsOnlyTheOptOut()
        {
            using var app = Open();
            app.Fill("Tin", "12");
            app.Phone.Click(app.Find<Button>("ButtonNext"));
            // A TIN alone leaves the required fields empty, so Next is refused.
            Assert.Equal("Missing fields.\nPlease complete the required fields.", app.WaitForAlert(0));

            Tap(app, "TaxOptOut");
            Assert.False(app.Find<StackLayout>("StackLayoutBody").IsVisible);
            app.Phone.Click(app.Find<Button>("ButtonNext"));

            app.WaitForPage<FormDocumentPage>();
            // After opting out every field is still sent, but only the opt-out holds a value and
            // the hidden body's fields go as empty strings. Only TaxOptOut stays in the shared
            // info.
            Assert.Equal(
                new[] { ("TaxOptOut", "True"), ("TaxFullName", ""), ("TaxCountry", ""), ("UsPerson", ""), ("Tin", "") },
                app.Server.Store.Case("DOCS01").DocumentValues["TAX"].Select(x => (x.Key, x.Value)));
            Assert.Equal("TaxOptOut", ModuleHelper.CurrentModuleSharedInfoModel.DocumentFieldsDic["TAX"].Single().Identifier);
        }

        [Fact]
        public void AFormTheServerCannotSend_ShowsItsMessage_AndLoadsWhenTheUserClosesIt()
        {
            using var app = AppDriver.Start();
            // The server lacks "tax_form" until the first error dialog is closed, after which the
            // page loads.
            LogInWhileTheServerLacks<FormDataDocumentPage, FormDataDocumentModuleModel>(app, app.Server.Store.Data.FormDataDocuments, "tax_form", "DOCS01");

            Assert.EndsWith("This journey has no form for a document.", app.Phone.Dialogs.Single().Message);
            Assert.Contains(app.Phone.FindAll<Label>(), x => x.Text == "If you are a US person, we also need your tax identification number.");
        }

        private static AppDriver Open()
        {
            var app = AppDriver.Start();
            app.LogIn("DOCS01");
            app.WaitForPage<FormDataDocumentPage>();
            return app;
        }
    }
}
