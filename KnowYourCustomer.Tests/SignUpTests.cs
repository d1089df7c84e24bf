/*
 * Drives sign-up without an access code. It fills the sign-up form and checks that the finish
 * modal shows the thank-you texts from the server's journey data. It checks that the server stored
 * the answers, then logs in with the code the server generated for that sign-up. That login must
 * open the follow-up form with the sign-up's first name already filled in. The test reads the
 * in-process server's store directly to compare against what the app shows.
 */
using System.Linq;
using KnowYourCustomer.ViewModels.Modal;
using KnowYourCustomer.ViewModels.Wizard;
using KnowYourCustomer.Views.Control;
using KnowYourCustomer.Views.Modal;
using KnowYourCustomer.Views.Modular;
using Xamarin.Forms;
using Xunit;

namespace KnowYourCustomer.Tests
{
    public class SignUpTests
    {
        [Fact]
        public void WithoutACode_SignsUp_SeesTheThankYou_AndTheCodeTheServerMadeLogsIn()
        {
            using var app = AppDriver.Start("Zallenor");

            app.Phone.Click(app.Find<Button>("ButtonSignUp"));
            app.WaitForPage<FormDataPage>();
            app.Fill("FirstName", "Dana");
            app.Fill("LastName", "Reyes");
            app.Fill("Email", "dana@example.com");
            app.Fill("DateOfBirth", "02/03/1990");
            app.Phone.Click(app.Find<Button>("ButtonNext"));

            var modal = app.WaitForPage<SignUpFinishModalPageXaml>();
            // The texts and the stored sign-up are checked only after the modal's view model stops
            // being busy.
            app.WaitFor(() => !((SignUpFinishViewModel)modal.BindingContext).IsBusy);
            var thankYou = app.Server.Store.Data.Customers["Zallenor"].Journeys["zallenor_signup"].SignUpFinishModule.ThankYou;
            Assert.Equal(thankYou.Texts.Select(x => x.Text), app.Find<StackLayout>("StackLayoutTexts").Children.Cast<Label>().Select(x => x.Text));
            // Single also asserts that exactly one sign-up was stored; this same object is read
            // again below for its generated code.
            var signUp = app.Server.Store.SignUps.Values.Single();
            Assert.Equal("02/03/1990", signUp.Answers["DateOfBirth"]);

            app.Phone.Click(app.Phone.FindAll<Button>(b => b.Text == "Return to login").Single());
            // Waiting for a non-empty description, not just the login page, lets the page finish
            // loading before the code is typed.
            app.WaitFor(() => app.Page is LoginPageXaml && !string.IsNullOrEmpty(app.ViewModel<LoginViewModel>().Description));
            app.Phone.EnterText(app.Find<Entry>("EntryAccessCode"), signUp.GeneratedAccessCode);
            app.Phone.Click(app.Find<Button>("ButtonLogin"));
            Assert.Equal("Check your details", app.WaitForPage<FormDataPage>().Title);
            // The field is polled because its value may arrive after the page shows; the
            // FieldModel null check skips entries bound to no field.
            app.WaitFor(() => app.Phone.FindAll<MyValidationEntryBase>(c => c.FieldModel?.Identifier == "FirstName").SingleOrDefault()?.Text == "Dana");
        }
    }
}
