/*
 * Tests the document-signing step of DOCS01, reached by filling the tax form with a name and
 * Germany. The user must agree to each document before Next is enabled. A document's name opens a
 * PDF preview whose text is read back with PdfPig. After the submit the server holds both PDFs
 * marked for signing, even when the step has no config. PdfText flattens a PDF into one line of
 * words per page.
 */
using System.IO;
using System.Linq;
using Common.XamarinForms.Platform;
using KnowYourCustomer.Views.Control;
using KnowYourCustomer.Views.Modal;
using KnowYourCustomer.Views.Modular;
using TALNEVEX.Mobile.Modules;
using UglyToad.PdfPig;
using Xamarin.Forms;
using Xunit;
using static KnowYourCustomer.Tests.FormDataTests;

namespace KnowYourCustomer.Tests
{
    /// <summary>
    /// J8 and the PDF of J18: the documents of DOCS01, filled from its tax form.
    /// </summary>
    public class FormDocumentTests
    {
        [Fact]
        public void UserAgreesToTheDocuments_PreviewsOne_AndSubmits()
        {
            using var app = AppDriver.Start();
            ToDocuments(app);
            Assert.Contains(app.Phone.FindAll<Label>(), x => x.Text == "Please read and agree to each document.");
            Assert.Equal("By agreeing you sign these documents electronically.", app.Find<Label>("LabelTermAndCondtion").Text);
            var next = app.Find<Button>("ButtonNext");
            // Next is enabled only once both documents are agreed to, by tapping each switch's
            // BoxView.
            var switches = app.Phone.FindAll<MySwitchWithView>();
            app.Phone.Tap(Box(switches[0]));
            Assert.False(next.IsEnabled);
            app.Phone.Tap(Box(switches[1]));
            Assert.True(next.IsEnabled);

            // The document's name opens its preview; the empty, false and true fields' lines go as the journey says.
            app.Phone.Tap(app.Phone.FindAll<Label>(x => x.Text == "Tax residency declaration").Single());
            // The preview shows a PDF written to a file, and that file is gone after the submit.
            var path = app.WaitForPage<PdfPreviewPage>().FindByName<MyPdfViewer>("MyPdfViewerControl").Uri;
            var text = PdfText(File.ReadAllBytes(path));
            Assert.Contains("Name: Jane Doe", text);
            Assert.Contains("Country of tax residence: DEU", text);
            Assert.Contains("(opted out: False)", text);
            Assert.DoesNotContain("US person", text);
            Assert.DoesNotContain("Tax identification number", text);
            app.Phone.Click(app.Find<Button>("ButtonOk"));
            app.WaitForPage<FormDocumentPage>();

            app.Phone.Click(next);

            app.WaitForPage<FinishPage>();
            var c = app.Server.Store.Case("DOCS01");
            // The server keeps both PDFs in this order, each to be signed, under the step name and
            // case step 2.
            Assert.Equal(new[] { "TAX_DECLARATION", "CLIENT_AGREEMENT" }, c.Pdfs.Select(x => x.Identifier));
            Assert.All(c.Pdfs, x => Assert.True(x.NeedSign && x.StepName == "Your documents" && x.CaseStepId == 2));
            // The second PDF also carries the name from the tax form.
            Assert.Contains("Customer: Jane Doe", PdfText(File.ReadAllBytes(c.Pdfs[1].Path)));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void AStepWithoutConfig_StillSubmitsItsDocumentsForSigning()
        {
            using var app = AppDriver.Start();
            // The journey's documents module on the server loses its config before login.
            app.Server.Store.Data.Customers["TALNEVEX"].Journeys["documents"].Modules.OfType<FormDocumentModuleModel>().Single().Config = null;
            ToDocuments(app);
            // Every switch is agreed to, however many documents the step shows.
            foreach (var agreeSwitch in app.Phone.FindAll<MySwitchWithView>())
            {
                app.Phone.Tap(Box(agreeSwitch));
            }

            app.Phone.Click(app.Find<Button>("ButtonNext"));

            app.WaitForPage<FinishPage>();
            Assert.All(app.Server.Store.Case("DOCS01").Pdfs, x => Assert.True(x.NeedSign));
        }

        /// <summary>
        /// DOCS01: the tax form filled in for Jane Doe of Germany, then on to the documents.
        /// </summary>
        private static void ToDocuments(AppDriver app)
        {
            app.LogIn("DOCS01");
            app.WaitForPage<FormDataDocumentPage>();
            app.Fill("TaxFullName", "Jane Doe");
            PickCountry(app, "TaxCountry", "Ger", "Germany");
            app.Phone.Click(app.Find<Button>("ButtonNext"));
            app.WaitForPage<FormDocumentPage>();
        }

        private static View Box(MySwitchWithView agreeSwitch)
        {
            return ((IElementController)agreeSwitch).Descendants().OfType<BoxView>().Single();
        }

        private static string PdfText(byte[] pdf)
        {
            using var document = PdfDocument.Open(pdf);
            // Pages are joined with newlines and words with single spaces, so phrases match
            // whatever spacing the layout used.
            return string.Join("\n", document.GetPages().Select(x => string.Join(" ", x.GetWords().Select(w => w.Text))));
        }
    }
}
