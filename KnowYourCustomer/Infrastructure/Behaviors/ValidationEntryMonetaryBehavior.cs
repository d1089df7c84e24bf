/*
 * Keeps a monetary entry limited to numeric text. Each text change is matched against the number
 * pattern: a match is remembered as the last valid value, and a non-match puts that value back
 * into the entry. On losing focus, the text is reformatted through
 * NumberHelper.FormatMonetaryEdit, and writing it back raises another text change that goes
 * through the same check. Both handlers are attached together and removed together on detach.
 */
using System;
using System.Text.RegularExpressions;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Views.Control;
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Behaviors
{
    public class ValidationEntryMonetaryBehavior : ValidationEntryBaseBehavior
    {
        #region Properties

        /// <summary>
        /// Accepts an optional sign, then digits with an optional fraction or a bare fraction, then
        /// an optional lower-case exponent: "-3.5", "1.", ".5" and "2e-3" match, while "1.2.3",
        /// "1E5" and "abc" do not.
        /// </summary>
        private static readonly Regex Regex = new Regex("^[\\+\\-]?((\\d+(\\.\\d*)?)|(\\.\\d+))(e[\\+\\-]?\\d+)?$");

        #endregion Properties

        #region Fields

        /// <summary>
        /// Null until the first match, so a first invalid keystroke sets the text to null, which
        /// takes the empty branch when that change is handled.
        /// </summary>
        private string _lastValidNumber;

        private EventHandler<FocusEventArgs> _unfocused;

        #endregion Fields

        protected override void OnAttachedTo(MyValidationEntry control)
        {
            control.MyEntryText.TextChanged += OnEntryTextChanged;

            // Reformats only on focus loss; the handler is kept so OnDetachingFrom can remove it.
            control.MyEntryText.Unfocused += _unfocused = (sender, args) =>
            {
                var myEntryText = (Entry)sender;

                var text = myEntryText.Text;

                var formatedText = NumberHelper.FormatMonetaryEdit(text);

                // Assigning only when the text differs avoids an extra TextChanged round.
                if (formatedText != text)
                {
                    myEntryText.Text = formatedText;
                }
            };

            base.OnAttachedTo(control);
        }

        protected override void OnDetachingFrom(MyValidationEntry control)
        {
            control.MyEntryText.TextChanged -= OnEntryTextChanged;
            control.MyEntryText.Unfocused -= _unfocused;

            base.OnDetachingFrom(control);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var myEntryText = (Entry)sender;

            var text = myEntryText.Text;

            if (string.IsNullOrEmpty(text))
            {
                IsValid = true;
                RefreshValidationLabel(myEntryText, IsValid, "ValidationInvalidFormat");
                return;
            }

            // The last accepted value, which is what the revert below sets the text back to, is
            // valid without matching it again.
            if (text.Equals(_lastValidNumber))
            {
                IsValid = true;
                return;
            }

            IsValid = Regex.IsMatch(text);

            if (IsValid)
            {
                _lastValidNumber = text;
            }
            else
            {
                myEntryText.Text = _lastValidNumber;
            }
        }

        /// <summary>
        /// Trigger validate
        /// </summary>
        /// <param name="sender">MyValidationEntry</param>
        public override void TriggerValidate(object sender)
        {
            if (sender == null)
            {
                return;
            }

            OnEntryTextChanged(sender, null);
        }
    }
}
