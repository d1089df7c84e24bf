/*
 * Keeps a nullable date property in step with three text entries for day, month and year. Typing
 * in an entry caps its number, then ParseDate builds a DateTime from all three, writes it to Date
 * when it differs, and sets DateInvalid when the fields form no real date. When Date is set from
 * outside, the property-changed callback rewrites only the entries whose number differs. The
 * rewritten entries raise their text-changed handlers, whose ParseDate then finds the date already
 * stored. Focus moves day to month to year once a field can hold no more digits.
 */
using System;
using Common.XamarinForms.Platform;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyDate
    {
        public MyDate()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Thuộc tính boolean flag nhập format sai
        /// </summary>
        public bool DateInvalid
        {
            get => (bool)GetValue(DateInvalidProperty);
            set => SetValue(DateInvalidProperty, value);
        }

        /// <summary>
        /// The callback compares parsed numbers rather than text, so an entry showing "05" is left
        /// as typed when the new Day is 5.
        /// </summary>
        public static readonly BindableProperty DateProperty =
            BindableProperty.Create(nameof(Date),
                typeof(DateTime?),
                typeof(MyDate),
                null,
                BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = (MyDate)bindable;
                    var entryDay = control.EntryDay;
                    var entryMonth = control.EntryMonth;
                    var entryYear = control.EntryYear;

                    if (newValue is DateTime dateTimeNew)
                    {
                        int.TryParse(entryDay.Text, out var oldDay);
                        int.TryParse(entryMonth.Text, out var oldMonth);
                        int.TryParse(entryYear.Text, out var oldYear);

                        if (oldDay != dateTimeNew.Day)
                        {
                            entryDay.Text = Convert.ToString(dateTimeNew.Day);
                        }

                        if (oldMonth != dateTimeNew.Month)
                        {
                            entryMonth.Text = Convert.ToString(dateTimeNew.Month);
                        }

                        if (oldYear != dateTimeNew.Year)
                        {
                            entryYear.Text = Convert.ToString(dateTimeNew.Year);
                        }
                    }
                    else
                    {
                        // A null value clears all three entries; each handler then parses 0, and
                        // ParseDate leaves Date and DateInvalid unchanged.
                        entryDay.Text = null;
                        entryMonth.Text = null;
                        entryYear.Text = null;
                    }
                });

        public DateTime? Date
        {
            get => (DateTime?)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        public static readonly BindableProperty DateInvalidProperty =
            BindableProperty.Create(nameof(DateInvalid),
                typeof(bool),
                typeof(MyDate),
                false,
                BindingMode.TwoWay);

        private void EntryDay_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty or non-numeric text parses to 0. A day above 31 is replaced by 31; that
            // assignment raises this handler again, so returning here avoids parsing and moving
            // focus twice.
            int.TryParse(EntryDay.Text, out int number);
            if (number > 31)
            {
                EntryDay.Text = Convert.ToString(31);
                return;
            }
            ParseDate();

            // No two-digit day starts with 4 to 9, so "4" jumps to the month at once while "3"
            // waits for a possible "31".
            if (EntryDay.Text?.Length >= 2 || number > 3)
            {
                EntryMonth.Focus();
            }
        }

        private void EntryMonth_OnTextChanged(object sender, TextChangedEventArgs e)
        {
                int.TryParse(EntryMonth.Text, out int number);
                if (number > 12)
                {
                    EntryMonth.Text = Convert.ToString(12);
                    return;
                }
                ParseDate();

                // Only "1" can start a two-digit month (10 to 12), so "2" to "9" jump straight to
                // the year.
                if (EntryMonth.Text?.Length >= 2 || number > 1)
                {
                    EntryYear.Focus();
                }
        }

        private void EntryYear_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            int.TryParse(EntryYear.Text, out int number);
            if (number > 9999)
            {
                // 9999 is the largest year DateTime accepts.
                EntryYear.Text = Convert.ToString(9999);
                return;
            }
            ParseDate();
        }

        #region Helper

        /// <summary>
        ///     Convert nhập trên view ra ngày DateTime
        /// </summary>
        private void ParseDate()
        {
            // A field that is empty or not a number becomes 0, and the positive check below then
            // skips the whole build.
            int.TryParse(EntryDay.Text, out var day);

            int.TryParse(EntryMonth.Text, out var month);

            int.TryParse(EntryYear.Text, out var year);

            try
            {
                if (day > 0 && month > 0 && year > 0)
                {
                    // A day past the month's end, such as 31/4/2023 or 29/2/2023, makes this
                    // constructor throw, and the catch sets DateInvalid.
                    DateTime date = new DateTime(year, month, day);
                    if (date.Year == year && date.Month == month && date.Day == day)
                    {
                        DateInvalid = false;
                        // Comparing first avoids writing Date again when the entries were just
                        // filled from that same value by the callback.
                        if (!Date.HasValue || Date.Value != date)
                        {
                            Date = date;
                        }
                    }
                    else
                    {
                        DateInvalid = true;
                    }
                }
            }
            catch (Exception e)
            {
                Helpers.LogHelper.LogError(e);
                DateInvalid = true;
            }
        }

        #endregion
    }
}
