/*
 * A yes/no answer control that keeps its answer as the string "True", "False" or null and colours
 * two labels to show which one is chosen. Tapping a label assigns Value, whose bindable property
 * callback recolours both labels through ProcessValue. The Value setter also copies the string
 * into Text, which, like Title, is passed on to the inner MyValidationEntryValue entry. Validation
 * behaviours and text-change handlers are attached to that inner entry, not to the labels.
 * SetValue lets callers load an answer, which is normalised before it is stored.
 */
using System;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Infrastructure.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyValidationEntryYesNo : MyValidationEntryBase
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string),
            typeof(MyValidationEntryYesNo), default(string), BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((MyValidationEntryYesNo) bindable).MyValidationEntryValue.Title = (string)newValue;
            });

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string),
            typeof(MyValidationEntryYesNo), default(string), BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((MyValidationEntryYesNo) bindable).MyValidationEntryValue.Text = (string)newValue;
            });

        /// <summary>
        /// Recolours on every change, including changes made through a binding, since the callback
        /// runs whichever way the property is set.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(string),
            typeof(MyValidationEntryYesNo), default(string), BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                var valueControl = (MyValidationEntryYesNo) bindable;

                var viewYes = valueControl.LabelYes;
                var viewNo = valueControl.LabelNo;

                var value = newValue as string;
                if (string.IsNullOrEmpty(value))
                {
                    ProcessValue(null, viewYes, viewNo);
                }
                else
                {
                    // The comparison ignores case, so "true" or "TRUE" picks Yes, while any other
                    // non-empty string, such as "no" or "False", picks No.
                    ProcessValue(true.ToString().ToLower() == value.ToLower(), viewYes, viewNo);
                }
            });

        public MyValidationEntryYesNo()
        {
            InitializeComponent();
        }

        public override string Title
        {
            set
            {
                SetValue(TitleProperty, value);
            }
            get
            {
                return (string) GetValue(TitleProperty);
            }
        }

        public override string Text
        {
            set
            {
            SetValue(TextProperty, value);
            }
            get
            {
                return (string) GetValue(TextProperty);
            }
        }

        /// <summary>
        /// Only assignments through this setter copy the answer into Text; a binding that writes
        /// ValueProperty directly skips the setter, so Text is not updated.
        /// </summary>
        public string Value
        {
            set
            {
                SetValue(ValueProperty, value);

                Text = value;
            }
            get
            {
                return (string) GetValue(ValueProperty);
            }
        }

        #region #Method Static Methods

        /// <summary>
        /// Handles three states: true highlights Yes, false highlights No, and null leaves both
        /// labels in the unselected style.
        /// </summary>
        private static void ProcessValue(bool? val, Label viewYes, Label viewNo)
        {
            if (val == true)
            {
                viewYes.BackgroundColor = App.ColorPrimaryDark;
                viewNo.BackgroundColor = App.ColorDefault;
                viewYes.TextColor = App.ColorDefault;
                viewNo.TextColor = App.ColorDark;

                return;
            }

            if (val == false)
            {
                viewYes.BackgroundColor = App.ColorDefault;
                viewNo.BackgroundColor = App.ColorPrimaryDark;
                viewYes.TextColor = App.ColorDark;
                viewNo.TextColor = App.ColorDefault;

                return;
            }

            // Reached only for null, meaning no answer yet.
            viewYes.BackgroundColor = App.ColorDefault;
            viewNo.BackgroundColor = App.ColorDefault;
            viewYes.TextColor = App.ColorDark;
            viewNo.TextColor = App.ColorDark;
        }

        #endregion

        #region #Method Event Handlers

        /// <summary>
        /// Goes through the Value setter, so the tap both recolours the labels and updates Text.
        /// </summary>
        private void ContentViewYes_OnTapped(object sender, EventArgs e)
        {
            Value = bool.TrueString;
        }

        private void ContentViewNo_OnTapped(object sender, EventArgs e)
        {
            Value = bool.FalseString;
        }

        #endregion

        #region #ILayout Implementation

        public override void AddBehaviour(ValidationEntryBaseBehavior behavior)
        {
            MyValidationEntryValue.Behaviors.Add(behavior);
        }

        /// <summary>
        /// The handler is subscribed to the inner entry's text box, so it fires when the text
        /// changes rather than when a label is tapped.
        /// </summary>
        public override void AttacValueChangeEvent(EventHandler<TextChangedEventArgs> handler)
        {
            MyValidationEntryValue.MyEntryText.TextChanged += handler;
        }

        #endregion

        #region #IValidationEntryYesNo Implementation

        public override void SetValue(string val, bool isInitial)
        {
            // The base call runs first, then Value is set from the same input.
            base.SetValue(val, isInitial);

            bool boolVal;
            // TryParse leaves boolVal false on unparseable input, which ends up as "False" and
            // highlights No; a null or empty value stays unanswered and clears both boxes.
            bool.TryParse(val, out boolVal);

            // For example, "TRUE" is stored as "True", "yes" is stored as "False", and "" is
            // stored as null, which clears both labels.
            Value = string.IsNullOrEmpty(val) ? null : boolVal.ToString();
        }

        #endregion
    }
}
