/*
 * Tests the teleprompter video step on the finish-document page. One test lets a recording run to
 * its time limit and checks that it is uploaded with the prompts shown. The other checks that low
 * free space stops recording with an alert. Environment variables shape the device: KYC_VIDEO_DIR
 * names a folder whose MP4 becomes the uploaded video, as the byte comparison checks, and
 * KYC_FREE_SPACE_MB sets the free space; each test clears what it set in finally. Helpers open the
 * recorder through the consent overlay and press buttons found by their bound command once shown
 * and enabled.
 */
using System;
using System.IO;
using System.Linq;
using KnowYourCustomer.Stubs.Platform;
using KnowYourCustomer.ViewModels.Modal;
using KnowYourCustomer.Views.Control;
using KnowYourCustomer.Views.Modal;
using KnowYourCustomer.Views.Modular;
using Xamarin.Forms;
using Xunit;

namespace KnowYourCustomer.Tests
{
    public class VideoTests
    {
        /// <summary>
        /// An MP4 file: its ftyp box and nothing else.
        /// </summary>
        internal static readonly byte[] Mp4 = { 0, 0, 0, 20, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'i', (byte)'s', (byte)'o', (byte)'m', 0, 0, 2, 0, (byte)'m', (byte)'p', (byte)'4', (byte)'1' };

        [Fact]
        public void RecordsTheStatement_AndUploadsItWithThePromptsShown()
        {
            // The folder is made before the app starts; finally deletes it after the using inside
            // try has already disposed the app.
            var folder = VideoFolder();
            try
            {
                using var app = AppDriver.Start();
                app.LogIn("FINDOC");
                app.WaitForPage<FinishDocumentPage>();
                var row = FinishTests.Row(app, "video");
                var vm = OpenRecorder(app, row);
                app.Phone.Click(Button(app, vm.StartCommand));
                // Prompts are shown only once ShowText turns true, so the labels are read after
                // it.
                app.WaitFor(() => vm.ShowText);
                Assert.Equal("Please say", app.Find<Label>("LabelPleaseSay").Text);
                Assert.Equal("My name is Alex Sample.", app.Find<Label>("LabelText").FormattedText.ToString());

                // Next then Previous returns to the first prompt; the two Nexts after it reach the
                // third and last prompt.
                Press(app, vm.NextCommand);
                Press(app, vm.PreviousCommand);
                Assert.Equal("My name is Alex Sample.", app.Find<Label>("LabelText").FormattedText.ToString());
                Press(app, vm.NextCommand);
                Press(app, vm.NextCommand);
                Assert.Equal("I am applying for an account today of my own free will.", app.Find<Label>("LabelText").FormattedText.ToString());

                // Nobody presses Finish: the recording ends by itself at the limit (60 s).
                app.WaitForPage<FinishDocumentPage>();
                // Progress equal to 1 to two decimal places shows the recording ran its full
                // length.
                Assert.Equal(1, vm.Progress, 2);
                // Both states are awaited in turn, so the row must be seen uploading before it
                // shows success.
                app.WaitFor(() => row.ViewModel.ShowStatusUploading);
                app.WaitFor(() => row.ViewModel.ShowStatusSuccess);

                // Case normalises the code, so the code as typed at login finds the case.
                var c = app.Server.Store.Case("FINDOC");
                var video = c.Documents.Single();
                Assert.Equal(("video", "mp4"), (video.ModuleIdentifier, video.Kind));
                Assert.Equal(Mp4, File.ReadAllBytes(video.Path));
                // Five prompts were shown but four messages arrive: the prompt reached by Previous
                // is absent, while the second prompt appears once for each Next that reached it.
                Assert.Equal(new[] { "My name is Alex Sample.", "I was born on 01/01/1987.", "I was born on 01/01/1987.", "I am applying for an account today of my own free will." }, c.VideoMessages.Select(x => x.Message));
                // Every message id maps to the text the server issued under it, so the app sends
                // back ids from the server rather than texts of its own.
                Assert.All(c.VideoMessages, x => Assert.Equal(c.IssuedMessages[x.JourneyVideoMessageId], x.Message));
                Assert.Equal(0, c.VideoMessages[0].Time);
                // Times start at 0, rise with each prompt, and the last stays under the 60 s
                // limit.
                Assert.True(c.VideoMessages[1].Time > 0 && c.VideoMessages[2].Time > c.VideoMessages[1].Time && c.VideoMessages[3].Time < 60);
            }
            finally
            {
                // Environment variables are process-wide, so this is cleared to keep the folder
                // from later tests in the same process.
                Environment.SetEnvironmentVariable("KYC_VIDEO_DIR", null);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TooLittleSpace_ShowsTheAlert_AndRecordsNothing()
        {
            // Set before the app starts, so the recorder's space check sees 5 MB.
            Environment.SetEnvironmentVariable("KYC_FREE_SPACE_MB", "5");
            try
            {
                using var app = AppDriver.Start();
                app.LogIn("FINDOC");
                app.WaitForPage<FinishDocumentPage>();
                // Each dialog is accepted; the SettingsOpened check below shows that accepting the
                // space alert picks Settings.
                app.Phone.Responder = d => d.Accept();
                // SettingsOpened is static, so entries left by earlier tests are cleared first.
                DeviceServices.SettingsOpened.Clear();

                app.Phone.Tap(RecordButton(app, FinishTests.Row(app, "video")));

                Assert.Equal("No space available for another video. Please remove at least one video and try again", app.WaitForAlert(0));
                Assert.Equal(new[] { "Settings", "Cancel" }, app.Phone.Dialogs[0].Buttons);
                Assert.Equal(new[] { "space" }, DeviceServices.SettingsOpened);
                Assert.IsType<FinishDocumentPage>(app.Page);
                // No issued messages shows the recorder never asked the server for prompts.
                Assert.Empty(app.Server.Store.Case("FINDOC").IssuedMessages);
            }
            finally
            {
                Environment.SetEnvironmentVariable("KYC_FREE_SPACE_MB", null);
            }
        }

        /// <summary>
        /// Records the statement on the finish page's video row, pressing Next to the last prompt
        /// and then Finish, and waits until the row shows it uploaded.
        /// </summary>
        internal static void RecordStatement(AppDriver app)
        {
            var row = FinishTests.Row(app, "video");
            var vm = OpenRecorder(app, row);
            app.Phone.Click(Button(app, vm.StartCommand));
            app.WaitFor(() => vm.ShowText);
            // Looping until ShowFinish works for any number of prompts; Finish then ends the
            // recording before the time limit.
            while (!vm.ShowFinish)
            {
                Press(app, vm.NextCommand);
            }

            Press(app, vm.FinishCommand);
            app.WaitForPage<FinishDocumentPage>();
            app.WaitFor(() => row.ViewModel.ShowStatusSuccess);
        }

        /// <summary>
        /// A new video folder (KYC_VIDEO_DIR) holding one MP4.
        /// </summary>
        internal static string VideoFolder()
        {
            // A GUID subfolder per call keeps tests that run at the same time from sharing files.
            var folder = Path.Combine(Path.GetTempPath(), "kyc-video", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "statement.mp4"), Mp4);
            // Process-wide; the caller must clear it and delete the folder.
            Environment.SetEnvironmentVariable("KYC_VIDEO_DIR", folder);
            return folder;
        }

        /// <summary>
        /// Record, the consent overlay with the server's consent text, Agree and start.
        /// </summary>
        private static TelePrompterVideoViewModel OpenRecorder(AppDriver app, MyDocumentUploadXaml row)
        {
            app.Phone.Tap(RecordButton(app, row));
            var consent = app.Phone.FindAll<Button>(b => b.Text == "Agree and start").Single();
            // The button is found before it is visible, so the test waits until it shows before
            // reading its text or clicking.
            app.WaitFor(() => AppDriver.IsShown(consent));
            // The consent text sits in labels beside the button in the same StackLayout;
            // FormattedText is read because those labels may carry formatted spans.
            var text = ((StackLayout)consent.Parent).Children.OfType<Label>().Select(l => l.FormattedText?.ToString());
            Assert.Contains("I agree to be recorded on video for the purpose of verifying my identity.", text);
            app.Phone.Click(consent);
            return (TelePrompterVideoViewModel)app.WaitForPage<TelePrompterVideoPage>().BindingContext;
        }

        private static View RecordButton(AppDriver app, MyDocumentUploadXaml row)
        {
            // The row's own Record control is the tappable StackLayout with a "Record" label whose
            // grandparent is the grandparent of the row's ButtonTakePhoto; Single fails on none or
            // several.
            return app.Phone.FindAll<StackLayout>(s => s.GestureRecognizers.Count > 0 && s.Children.OfType<Label>().Any(l => l.Text == "Record") && s.Parent.Parent == row.FindByName<View>("ButtonTakePhoto").Parent.Parent).Single();
        }

        /// <summary>
        /// Waits until the button of the command is shown and enabled, then clicks it.
        /// </summary>
        private static void Press(AppDriver app, System.Windows.Input.ICommand command)
        {
            var button = Button(app, command);
            // Clicking only when visible and enabled avoids pressing a button that is hidden or
            // disabled, such as Finish before the last prompt.
            app.WaitFor(() => button.IsVisible && button.IsEnabled);
            app.Phone.Click(button);
        }

        private static Button Button(AppDriver app, System.Windows.Input.ICommand command)
        {
            // Buttons match by command instance, so Single fails if no button or more than one is
            // bound to it.
            return app.Phone.FindAll<Button>(b => b.Command == command).Single();
        }
    }
}
