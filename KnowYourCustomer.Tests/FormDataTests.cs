/*
 * Tests the data form of the FORMS1 journey through the phone: filling every field type, tidying
 * text and showing validation messages, case-property checks on Next, rules that show or hide
 * fields and swap options, the country picker, and recovery when the server first lacks the form.
 * Field finds a field by its model's identifier, and Tap, Choose, PickCountry and Message act
 * inside it. FillIn produces a complete, valid form. LogInWhileTheServerLacks, which the tax-form
 * tests also use, removes a server entry and puts it back when a dialog is dismissed. The country
 * list sits in a process-wide cache that must be cleared whenever the config changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Common.XamarinForms.Platform;
using KnowYourCustomer.Infrastructure.AppResources.Countries;
using KnowYourCustomer.ViewModels.Control;
using KnowYourCustomer.Views.Control;
using KnowYourCustomer.Views.Modal;
using KnowYourCustomer.Views.Modular;
using TALNEVEX.Mobile.Modules;
using Xamarin.Forms;
using Xunit;

namespace KnowYourCustomer.Tests
{
    /// <summary>
    /// J6, J16, J17: the data form of FORMS1 (every field type, the validators, rules and
    /// case-property validations of the "forms" journey in journeys.json).
    /// </summary>
    public class FormDataTests
    {
        [Fact]
        public void UserFillsEveryFieldType_AndSubmits_TheServerKeepsTheAnswers()
        {
            using var app = Open();

            FillIn(app, isPep: true);
            // A stray letter in the amount is taken back, and the amount stays valid.
            app.Fill("AnnualIncome", "50000.00x");
            app.Phone.Click(app.Find<Button>("ButtonNext"));

            // IsPep "True" enables the information module on the PEP rules.
            app.WaitForPage<InformationPage>();
            // PepFamily, shown by IsPep "True" and left unanswered, goes empty.
            var c = app.Server.Store.Case("FORMS1");
            // The stored answers show the tidying: the doubled space in the name collapsed, the
            // passport upper-cased, the amount given two decimals, and both countries stored as
            // FRA even though Nationality was picked by its adjective.
            var expected = new[]
            {
                ("FullName", "Jane Doe"), ("ContactEmail", "jane@example.com"), ("DateOfBirth", "01/02/1990"),
                ("Postcode", "AB12CD"), ("PassportNumber", "P1234"), ("NationalIdNumber", ""), ("Dependants", "2"),
                ("AnnualIncome", "50000.00"), ("CountryOfResidence", "FRA"), ("Nationality", "FRA"),
                ("ConfirmAccurate", "True"), ("NoMarketing", "True"), ("IsPep", "True"), ("PepPosition", "Minister"), ("PepFamily", ""),
                ("Employment", "Employed"), ("EmployerName", "Acme"), ("IncomeSource", "Salary"),
                ("Interests", "Savings account"), ("CustomerSegment", "Retail"),
            };
            // Pairs are compared so a mismatch shows its key. Only the listed keys are looked up,
            // and a key missing from Answers throws.
            Assert.Equal(expected, expected.Select(x => (x.Item1, c.Answers[x.Item1])));
            // The case must hold a positive package id after the submit.
            Assert.True(c.PackageId > 0);
            Assert.Equal("01/02/1990", Helpers.ModuleHelper.CurrentBirthDate);
        }

        [Fact]
        public void FieldChecks_ShowTheirMessages_AndTidyTheText()
        {
            using var app = Open();

            app.Phone.Click(app.Find<Button>("ButtonNext"));
            Assert.Equal("Missing fields.\nPlease complete the required fields.", app.WaitForAlert(0));
            // The empty form's alert carries the title "Validation failed".
            Assert.Equal("Validation failed", app.Phone.Dialogs[0].Title);

            // Typing and then clearing the name makes the field check its empty value and show the
            // required message.
            app.Fill("FullName", "x");
            app.Fill("FullName", "");
            Assert.Equal("Please enter your Full name", Message(app, "FullName"));
            app.Fill("ContactEmail", "jane@");
            Assert.Equal("Invalid Format", Message(app, "ContactEmail"));
            // The letter in "2x" is refused, which leaves "2", and "12.5" is padded to "12.50".
            app.Fill("Dependants", "2");
            app.Fill("Dependants", "2x");
            app.Fill("AnnualIncome", "12.5");
            Assert.Equal(("2", "12.50"), (Field(app, "Dependants").Text, Field(app, "AnnualIncome").Text));

            // The server validators: a regular expression, and an age it computes from the date.
            app.Fill("Postcode", "a!");
            // Server validators answer later, so the test waits for a message before comparing it
            // with the validator's configured error.
            app.WaitFor(() => Message(app, "Postcode") != null);
            Assert.Equal(app.Server.Store.Data.Validators["Postcode"].Error, Message(app, "Postcode"));
            // The age check fails for a birth date less than 18 years back.
            app.Fill("DateOfBirth", "01/01/2020");
            app.WaitFor(() => Message(app, "DateOfBirth") != null);
            Assert.Equal("You must be at least 18 years old.", Message(app, "DateOfBirth"));

            // Trim, upper case, only numbers; then exactly one of passport and national ID.
            app.Fill("FullName", "Jane   Doe");
            app.Fill("PassportNumber", "ab12");
            app.Fill("NationalIdNumber", "12-34 a");
            // Runs of spaces collapse to one, the passport is upper-cased, and the ID keeps only
            // digits, so "12-34 a" becomes "1234".
            Assert.Equal(new[] { "Jane Doe", "AB12", "1234" }, new[] { "FullName", "PassportNumber", "NationalIdNumber" }.Select(x => Field(app, x).Text));
            // Once both numbers hold text, the one-of-two rule raises the second alert.
            Assert.Equal("Enter either your passport number or your national ID number, not both.", app.WaitForAlert(1));
        }

        [Fact]
        public void CasePropertyValidations_BlockNext_UntilMet()
        {
            using var app = Open();
            // Everything else is valid, so only the checks below stop Next.
            FillIn(app, isPep: false, confirm: false);

            // The residence check fires as soon as the country is picked, before Next is pressed.
            PickCountry(app, "CountryOfResidence", "North", "North Korea");
            Assert.Equal("We cannot accept customers resident in this country.", app.WaitForAlert(0));
            PickCountry(app, "CountryOfResidence", "Fra", "France");
            app.Phone.Click(app.Find<Button>("ButtonNext"));
            Assert.Equal("Please confirm that your details are accurate.", app.WaitForAlert(1));
            Tap(app, "ConfirmAccurate");
            // Choosing Other asks for free text, so Next is refused until it is filled; the typed
            // "Carer" is what the server stores.
            Choose(app, "Employment", "Other");
            app.Phone.Click(app.Find<Button>("ButtonNext"));
            Assert.Equal("Please specify your Employment status", app.WaitForAlert(2));
            app.Fill("Employment", "Carer");
            Choose(app, "IncomeSource", "Allowance");

            app.Phone.Click(app.Find<Button>("ButtonNext"));

            // IsPep "False" leaves the PEP information module out.
            app.WaitForPage<FinishPage>();
            Assert.Equal(("Carer", "Allowance"), (app.Server.Store.Case("FORMS1").Answers["Employment"], app.Server.Store.Case("FORMS1").Answers["IncomeSource"]));
        }

        [Fact]
        public void Rules_ShowHideFields_AndSwapOptionGroups()
        {
            using var app = Open();
            // Before Employment is chosen, the dependent fields are hidden and the income source
            // offers only "Not stated".
            Assert.False(Field(app, "EmployerName").IsVisible);
            Assert.False(Field(app, "PepPosition").IsVisible);
            Assert.Equal(new[] { "Not stated" }, Options(app, "IncomeSource"));

            Choose(app, "Employment", "Employed");
            app.Fill("EmployerName", "Acme");
            Assert.True(Field(app, "EmployerName").IsVisible);
            Assert.Equal(new[] { "Salary", "Business profits" }, Options(app, "IncomeSource"));

            // Hiding EmployerName also clears its text, and Retired swaps the income sources
            // again.
            Choose(app, "Employment", "Retired");
            Assert.False(Field(app, "EmployerName").IsVisible);
            Assert.Equal("", Field(app, "EmployerName").Text);
            Assert.Equal(new[] { "Pension", "Savings" }, Options(app, "IncomeSource"));

            // A shown target is required unless it is always optional (PepPosition).
            FillIn(app, isPep: true);
            // Both shown fields are emptied. Only EmployerName is required, so Next is refused
            // until Student hides it.
            app.Fill("PepPosition", "");
            app.Fill("EmployerName", "");
            app.Phone.Click(app.Find<Button>("ButtonNext"));
            Assert.Equal("Missing fields.\nPlease complete the required fields.", app.WaitForAlert(0));
            Choose(app, "Employment", "Student");
            app.Phone.Click(app.Find<Button>("ButtonNext"));
            app.WaitForPage<InformationPage>();
        }

        [Fact]
        public void AFormTheServerCannotSend_ShowsItsMessage_AndLoadsWhenTheUserClosesIt()
        {
            using var app = AppDriver.Start();
            // The server lacks the form group until the first error is dismissed.
            LogInWhileTheServerLacks<FormDataPage, List<FormDataFieldModel>>(app, app.Server.Store.Data.FormGroups, "ALLTYPES", "FORMS1");

            Assert.EndsWith("There is no form group 'ALLTYPES'.", app.Phone.Dialogs.Single().Message);
            Assert.Contains(app.Phone.FindAll<MyValidationEntryBase>(), x => x.FieldModel?.Identifier == "FullName");
        }

        [Fact]
        public void CountryPicker_FiltersTheAllowedCountries_AndShowsTheChosenName()
        {
            using var app = AppDriver.Start();
            try
            {
                // The cache is cleared after the allowed countries are set, so the list is built
                // from them. It is cleared again in finally so later tests build their own list.
                App.MyConfig.AllowedCountries = new[] { "FRA", "DEU", "GBR" };
                ClearCountryCache();
                app.LogIn("FORMS1");
                app.WaitForPage<FormDataPage>();

                Tap(app, "CountryOfResidence");
                var list = app.WaitForPage<CountryPage>().FindByName<ListView>("ListViewCountry");
                app.WaitFor(() => list.ItemsSource != null);
                // Only the allowed countries are listed, by name.
                Assert.Equal(new[] { "France", "Germany", "United Kingdom" }, Rows(list).Select(x => x.Text));
                app.Phone.EnterText(app.Find<Entry>("EntryFilter"), "ge");
                // The lower-case filter still matches Germany alone, and the row's value is its
                // code.
                Assert.Equal("DEU", Rows(list).Single().Value);
                // Choose stays disabled until a row is selected.
                Assert.False(app.Find<Button>("ButtonChoose").IsEnabled);
                // SetValueFromRenderer sets the selection the way the platform list would, on the
                // phone's dispatcher.
                app.Phone.Dispatcher.Invoke(() => list.SetValueFromRenderer(ListView.SelectedItemProperty, Rows(list).Single()));
                app.Phone.Click(app.Find<Button>("ButtonChoose"));

                app.WaitForPage<FormDataPage>();
                // The field holds the country code, while its inner entry shows the name.
                Assert.Equal("DEU", Field(app, "CountryOfResidence").Text);
                Assert.Contains(((IElementController)Field(app, "CountryOfResidence")).Descendants().OfType<MyFrameEntry>(), x => x.Text == "Germany");
            }
            finally
            {
                ClearCountryCache();
            }
        }

        /// <summary>
        /// Logs in while the server lacks the page's data under the key; it has it again once the
        /// user closes the first error. Waits for the page, or ten seconds.
        /// </summary>
        internal static void LogInWhileTheServerLacks<TPage, T>(AppDriver app, IDictionary<string, T> data, string key, string accessCode)
        {
            // The value is read before it is removed, so a key the data lacks throws here, before
            // logging in.
            var value = data[key];
            data.Remove(key);
            // Every dialog, not only the first, puts the value back and is dismissed.
            app.Phone.Responder = dialog =>
            {
                data[key] = value;
                dialog.Dismiss();
            };
            // The clock ends the wait even if the page never comes; the caller's assertions then
            // fail.
            var clock = Stopwatch.StartNew();
            app.LogIn(accessCode);
            app.WaitFor(() => app.Page is TPage || clock.Elapsed > TimeSpan.FromSeconds(10));
        }

        private static AppDriver Open()
        {
            var app = AppDriver.Start();
            app.LogIn("FORMS1");
            app.WaitForPage<FormDataPage>();
            return app;
        }

        private static void FillIn(AppDriver app, bool isPep, bool confirm = true)
        {
            // The doubled space and the lower-case passport exercise the tidying. NationalIdNumber
            // stays empty because only one of the two numbers is allowed.
            app.Fill("FullName", "Jane  Doe");
            app.Fill("ContactEmail", "jane@example.com");
            app.Fill("DateOfBirth", "01/02/1990");
            app.Fill("Postcode", "AB12CD");
            app.Fill("PassportNumber", "p1234");
            app.Fill("Dependants", "2");
            app.Fill("AnnualIncome", "50000");
            PickCountry(app, "CountryOfResidence", "Fra", "France");
            PickCountry(app, "Nationality", "Fre", "French");
            if (confirm)
            {
                Tap(app, "ConfirmAccurate");
            }
            Tap(app, "NoMarketing");
            // IsPep is answered through its Yes or No label, and PepPosition is filled only when
            // it is shown.
            Tap(app, "IsPep", isPep ? "Yes" : "No");
            if (isPep)
            {
                app.Fill("PepPosition", "Minister");
            }

            Choose(app, "Employment", "Employed");
            app.Fill("EmployerName", "Acme");
            Choose(app, "IncomeSource", "Salary");
            Tap(app, "Interests", "Savings account");
        }

        internal static MyValidationEntryBase Field(AppDriver app, string id)
        {
            // First rather than Single, so the first field in tree order with the identifier is
            // taken.
            return app.Phone.FindAll<MyValidationEntryBase>(x => x.FieldModel?.Identifier == id).First();
        }

        /// <summary>
        /// Taps the field's first tappable view, or the one showing the text: a switch, Yes or No, an option, the country.
        /// </summary>
        internal static void Tap(AppDriver app, string id, string text = null)
        {
            // A view qualifies if it has a gesture recognizer and is shown. When text is given,
            // the view or one of its descendants must also be a Label with exactly that text.
            app.Phone.Tap(((IElementController)Field(app, id)).Descendants().OfType<View>().First(x => x.GestureRecognizers.Count > 0 && AppDriver.IsShown(x)
                && (text == null || new[] { x }.Concat(((IElementController)x).Descendants()).OfType<Label>().Any(l => l.Text == text))));
        }

        private static Picker Picker(AppDriver app, string id)
        {
            // Each pick-list field holds exactly one Picker; Single fails otherwise.
            return ((IElementController)Field(app, id)).Descendants().OfType<Picker>().Single();
        }

        private static string[] Options(AppDriver app, string id)
        {
            return Picker(app, id).Items.ToArray();
        }

        /// <summary>
        /// Picks an option in the field's picker, as the phone's picker dialog reports it.
        /// </summary>
        private static void Choose(AppDriver app, string id, string option)
        {
            var picker = Picker(app, id);
            // An option not in Items gives index -1, which leaves the picker with nothing selected
            // instead of failing here.
            app.Phone.Dispatcher.Invoke(() => picker.SetValueFromRenderer(Xamarin.Forms.Picker.SelectedIndexProperty, picker.Items.IndexOf(option)));
        }

        private static string Message(AppDriver app, string id)
        {
            // Returns null while no validation label has text, which is what the callers' WaitFor
            // polls for.
            return ((IElementController)Field(app, id)).Descendants().OfType<Label>().FirstOrDefault(x => x.StyleClass?.Contains("StyleLabelValidationMessage") == true && !string.IsNullOrEmpty(x.Text))?.Text;
        }

        private static ItemsSourceItem[] Rows(ListView list)
        {
            return list.ItemsSource.Cast<ItemsSourceItem>().ToArray();
        }

        internal static void PickCountry(AppDriver app, string id, string filter, string name)
        {
            Tap(app, id);
            var list = app.WaitForPage<CountryPage>().FindByName<ListView>("ListViewCountry");
            app.WaitFor(() => list.ItemsSource != null);
            app.Phone.EnterText(app.Find<Entry>("EntryFilter"), filter);
            // The row is taken from the filtered list by exact name, so the filter must leave it
            // in.
            app.Phone.Dispatcher.Invoke(() => list.SetValueFromRenderer(ListView.SelectedItemProperty, Rows(list).First(x => x.Text == name)));
            app.Phone.Click(app.Find<Button>("ButtonChoose"));
            // Waits until the country page closes, so the caller sees the form again.
            app.WaitFor(() => !(app.Page is CountryPage));
        }

        /// <summary>
        /// The country list is kept for the process; a new config needs it built again.
        /// </summary>
        private static void ClearCountryCache()
        {
            // The private static field is found by name; if it is renamed, GetField returns null
            // and this line throws.
            typeof(CountryHelper).GetField("_cache", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }
    }
}
