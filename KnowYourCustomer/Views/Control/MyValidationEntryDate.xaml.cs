/*
 * Wraps a date picker and a validating text entry in one control. Title and Text go to the inner
 * entry, and Date goes to the picker. Setting Date through its property also writes the formatted
 * date into the entry's Text. Because of that, validation behaviours and text-change handlers
 * attached to the entry react to date changes. A transparent picker text colour marks that no date
 * has been shown yet.
 */
using System;
using Common.XamarinForms.Platform;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyValidationEntryDate : MyValidationEntryBase
    {
        /// <summary>
        /// TwoWay lets bindings both set and read the title, which is forwarded to the inner entry.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(MyValidationEntryDate),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (MyValidationEntryDate)bindable;
                control.MyValidationEntryValue.Title = (string)newValue;
            });

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MyValidationEntryDate),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (MyValidationEntryDate)bindable;
                control.MyValidationEntryValue.Text = (string)newValue;
            });

        /// <summary>
        /// The change callback pushes each new date into the picker. Bindable properties only raise
        /// it when the value actually differs.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(MyValidationEntryDate),
            defaultValue: ConstantHelper.DateDefault,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (MyValidationEntryDate)bindable;
                control.DatePickerDisplay.Date = (DateTime)newValue;
            });

        public override string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        public override string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Setting this property updates the bindable value, then mirrors the formatted date into
        /// Text, where validation runs.
        /// </summary>
        public DateTime Date
        {
            get
            {
                return (DateTime)GetValue(DateProperty);
            }
            set
            {
                SetValue(DateProperty, value);

                // The first assignment only sets the flag, so it leaves Text untouched. Every
                // later assignment formats and writes the date.
                if (_initialized)
                {
                    Text = DateTimeHelper.FormatDate(value);

                    // A transparent colour means the picker is still showing no date. Picking one
                    // makes the text visible.
                    if(DatePickerDisplay.TextColor == Color.Transparent)
                    {

                        DatePickerDisplay.TextColor = App.ColorDark;
                    }
                }
                else
                {
                    _initialized = true;
                }
            }
        }

        /// <summary>
        /// Becomes true after the first Date assignment and never resets.
        /// </summary>
        private bool _initialized;

        public MyValidationEntryDate()
        {
            InitializeComponent();
        }

        public override void AddBehaviour(ValidationEntryBaseBehavior behavior)
        {
            MyValidationEntryValue.Behaviors.Add(behavior);
        }

        public override void AttacValueChangeEvent(EventHandler<TextChangedEventArgs> handler)
        {
            MyValidationEntryValue.MyEntryText.TextChanged += handler;
        }

        private void DatePickerDisplay_OnFocused(object sender, FocusEventArgs e)
        {
            // Focusing an empty picker gives it the default date, which shows its text once
            // initialized.
            if (DatePickerDisplay.TextColor == Color.Transparent)
            {
                Date = ConstantHelper.DateDefault;
            }
        }

        public override void SetValue(string val, bool isInitial)
        {
            base.SetValue(val, isInitial);

            var newDate = DateTimeHelper.ToDate(val);
            // If the parsed date equals the current one, it first moves one day ahead. The second
            // assignment then differs, so the picker callback fires and Text is rewritten.
            if(newDate == Date)
            {
                Date = newDate.AddDays(1);
            }

            Date = newDate;
        }
    }
}
