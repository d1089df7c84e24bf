/*
 * Drives the app to the end of a journey and checks both sides: the phone's pages, alerts and
 * dialogs, and the case the test server keeps. The finish page is reached by leaving the home
 * location for later. The finish-document page first needs photos and a video, which come from
 * temporary folders named in environment variables. Agree turns on either kind of terms switch,
 * Row finds an upload row by its page type, and InAppPhoto runs the in-app camera for a row. A
 * successful finish marks the case finished and deletes its local data folder; a refused one keeps
 * both the page and the folder.
 */
using System;
using System.IO;
using System.Linq;
using KnowYourCustomer.ViewModels.Modal;
using KnowYourCustomer.ViewModels.Module;
using KnowYourCustomer.Views.Control;
using KnowYourCustomer.Views.Modal;
using KnowYourCustomer.Views.Modular;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace KnowYourCustomer.Tests
{
    public class FinishTests
    {
        [Fact]
        public void FinishPage_AgreeAndUpload_ThanksTheUser_AndTheServerClosesTheCase()
        {
            using var app = AppDriver.Start();
            var upload = ToFinishPage(app);
            // The label text is matched exactly, including its leading and trailing spaces.
            app.Phone.Tap(app.Phone.FindAll<Label>(l => l.Text == " Terms & Conditions ").Single());
            var preview = app.WaitForPage<UriPreviewPage>();
            // The preview loads the terms page in its web view, and its OK button returns to the
            // finish page.
            Assert.Equal("https://www.verifyportal.example/terms-conditions/", ((UrlWebViewSource)preview.FindByName<WebView>("WebViewControl").Source).Url);
            app.Phone.Click(preview.FindByName<Button>("ButtonOk"));
            app.WaitForPage<FinishPage>();

            // Upload stays disabled until the terms switch is on.
            Assert.False(upload.IsEnabled);
            Agree(app);
            app.Phone.Click(upload);

            var thanks = app.WaitForPage<ThankYouPage>();
            Assert.Contains(app.Phone.FindAll<Label>(), l => l.Text == "We will review your details and email you.");
            // Finishing closes the case on the server and removes the access code's local data
            // folder.
            Assert.True(app.Server.Store.Case("GEOSKP").Finished);
            Assert.False(Directory.Exists(Path.Combine(app.DataFolder, "GEOSKP")));
            // No dialog has been shown up to the thank-you page, so the OK clicked next is that
            // page's own button.
            Assert.Empty(app.Phone.Dialogs);
            app.Phone.Click(app.Phone.FindAll<Button>(b => b.Text == "OK").Single());
            app.WaitForPage<LoginPage>();
        }

        [Fact]
        public void FinishDocumentPage_UploadsTheRequiredRows_AndFinishes()
        {
            // Photos come from a temporary camera folder holding one 300 by 300 PNG. Because
            // environment variables outlive the test, finally clears both variables and deletes
            // both folders even when an assertion fails.
            var camera = PhotoTests.Folder(PhotoTests.Png(300, 300));
            var videos = VideoTests.VideoFolder();
            try
            {
                using var app = AppDriver.Start();
                app.LogIn("FINDOC");
                app.WaitForPage<FinishDocumentPage>();
                app.Phone.Click(app.Phone.FindAll<Button>(b => b.Text == "View acceptable document types").Single());
                // The document-type table is the only grid holding tick circles; the button shows
                // it and Close hides it.
                var grid = app.Phone.FindAll<Grid>(g => g.Children.OfType<MyCircleView>().Any()).Single();
                Assert.True(AppDriver.IsShown(grid));
                string Cell(int row, int column) => grid.Children.OfType<Label>().Single(l => Grid.GetRow(l) == row && Grid.GetColumn(l) == column).Text;
                // Each tick is read as its row's header in column 0 and its column's header in row
                // 0, so a tick at row r, column k reads "(r,0): (0,k)".
                var ticks = grid.Children.OfType<MyCircleView>().Select(x => $"{Cell(Grid.GetRow(x), 0)}: {Cell(0, Grid.GetColumn(x))}");
                Assert.Equal(new[] { "Passport: Your Identification", "National identity card: Your Identification", "Driving licence: Your Identification", "Driving licence: Your address", "Utility bill: Your address", "Bank statement: Your address" }, ticks);
                app.Phone.Click(app.Phone.FindAll<Button>(b => b.Text == "Close").Single());
                Assert.False(AppDriver.IsShown(grid));

                // Only a shown Submit button is taken; Single would fail if a hidden one matched
                // as well.
                var upload = app.Phone.FindAll<Button>(b => b.Text == "Submit" && AppDriver.IsShown(b)).Single();
                Assert.False(upload.IsEnabled);
                Agree(app);
                app.Phone.Click(upload);
                // Submitting with no uploads raises the first alert. The argument to WaitForAlert
                // is that dialog's position among all dialogs shown so far.
                Assert.Equal("Please upload document", app.WaitForAlert(0));
                // With no camera folder set, the photo button reports that no camera is available.
                // The folder is set again before the real captures.
                Environment.SetEnvironmentVariable("KYC_CAMERA_DIR", null);
                app.Phone.Tap(Row(app, "selfie").FindByName<View>("ButtonTakePhoto"));
                Assert.Equal("No camera available", app.WaitForAlert(1));
                Environment.SetEnvironmentVariable("KYC_CAMERA_DIR", camera);

                InAppPhoto(app, "selfie");
                app.WaitFor(() => Row(app, "selfie").ViewModel.ShowStatusSuccess);
                InAppPhoto(app, "photoid");
                app.WaitFor(() => Row(app, "photoid").ViewModel.ShowStatusSuccess);
                VideoTests.RecordStatement(app);

                // With the selfie, photo ID and video done, the address row is still missing, and
                // the second submit reports it.
                app.Phone.Click(upload);
                Assert.Equal("You need to upload 1 of this documents: Your address, Additional proof of address.", app.WaitForAlert(2));
                // The address document comes from the library button rather than the camera.
                app.Phone.Tap(Row(app, "poa").FindByName<View>("ButtonLibrary"));
                app.WaitFor(() => Row(app, "poa").ViewModel.ShowStatusSuccess);

                app.Phone.Click(upload);
                app.WaitForPage<ThankYouPage>();
                var c = app.Server.Store.Case("FINDOC");
                Assert.True(c.Finished);
                // The identifiers are sorted, so the order in which rows were uploaded does not
                // matter.
                Assert.Equal(new[] { "photoid", "poa", "selfie", "video" }, c.Documents.Select(x => x.ModuleIdentifier).OrderBy(x => x));
                Assert.True(c.Documents.Single(x => x.ModuleIdentifier == "photoid").Verified);
                Assert.False(Directory.Exists(Path.Combine(app.DataFolder, "FINDOC")));
                // Only the three alerts above were shown.
                Assert.Equal(3, app.Phone.Dialogs.Count);
            }
            finally
            {
                Environment.SetEnvironmentVariable("KYC_CAMERA_DIR", null);
                Environment.SetEnvironmentVariable("KYC_VIDEO_DIR", null);
                Directory.Delete(camera, true);
                Directory.Delete(videos, true);
            }
        }

        [Fact]
        public void TheServerRefusingTheFinish_KeepsThePage_AndItsData()
        {
            using var app = AppDriver.Start();
            var upload = ToFinishPage(app);
            Agree(app);
            var c = app.Server.Store.Case("GEOSKP");
            // With the case's package id changed, the finish call ends in an "Error" alert.
            c.PackageId = 4242;

            app.Phone.Click(upload);

            Assert.Equal("Error", app.WaitForAlert(0));
            // Upload is enabled again after the failure, and the local folder is kept for another
            // try.
            app.WaitFor(() => upload.IsEnabled);
            Assert.IsType<FinishPage>(app.Page);
            Assert.False(c.Finished);
            Assert.True(Directory.Exists(Path.Combine(app.DataFolder, "GEOSKP")));
        }

        /// <summary>
        /// Single fails if no row, or more than one, has that page type.
        /// </summary>
        internal static MyDocumentUploadXaml Row(AppDriver app, string type) => app.Phone.FindAll<MyDocumentUploadXaml>(r => r.ViewModel.PageType == type).Single();

        /// <summary>
        /// The row's Camera: the in-app camera page, Take, then Use.
        /// </summary>
        internal static void InAppPhoto(AppDriver app, string type)
        {
            app.Phone.Tap(Row(app, type).FindByName<View>("ButtonTakePhoto"));
            var vm = (CameraPhotoViewModel)app.WaitForPage<CameraPhotoPage>().BindingContext;
            // The shutter is the only Frame with a gesture recognizer, and Use appears only once
            // the capture is ready.
            app.Phone.Tap(app.Phone.FindAll<Frame>(f => f.GestureRecognizers.Count > 0).Single());
            app.WaitFor(() => vm.ShowUse);
            app.Phone.Click(app.Phone.FindAll<Button>(b => b.Command == vm.UseCommand).Single());
            app.WaitForPage<FinishDocumentPage>();
        }

        /// <summary>
        /// GEOSKP: the home location left for later, then the finish page; returns its Upload button.
        /// </summary>
        private static Button ToFinishPage(AppDriver app)
        {
            app.LogIn("GEOSKP");
            app.WaitForPage<GeolocationTaggingPage>();
            // Verify Later is found by its command rather than by its text.
            app.Phone.Click(app.Phone.FindAll<Button>(b => b.Command == app.ViewModel<GeolocationTaggingViewModel>().CommandVerifyLater).Single());
            app.WaitForPage<FinishPage>();
            return app.Find<Button>("ButtonUpload");
        }

        /// <summary>
        /// Switches the terms on: the finish page's Switch, or the finish-document page's MySwitch.
        /// </summary>
        private static void Agree(AppDriver app)
        {
            // MySwitch is turned on by tapping its BoxView. The plain Switch is set on the phone's
            // dispatcher because it is changed directly, not through a tap.
            var box = app.Phone.FindAll<MySwitch>().SingleOrDefault();
            if (box != null)
            {
                app.Phone.Tap(((IElementController)box).Descendants().OfType<BoxView>().First());
            }
            else
            {
                app.Phone.Dispatcher.Invoke(() => app.Phone.FindAll<Switch>().Single().IsToggled = true);
            }
        }
    }
}
