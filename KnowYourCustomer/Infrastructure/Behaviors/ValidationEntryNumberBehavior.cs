/*
 * Restricts an entry to numeric text as it changes. Text matching the pattern becomes the last
 * valid value, and any other text is replaced by that value, so a rejected keystroke is undone.
 * Empty text is valid and refreshes the label, and TriggerValidate runs the same handler on
 * demand.
 */
using System.Text.RegularExpressions;
using KnowYourCustomer.Views.Control;
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Behaviors
{
    public class ValidationEntryNumberBehavior : ValidationEntryBaseBehavior
    {
        #region Properties

        private static readonly Regex Regex = new Regex("^[\\+\\-]?((\\d+(\\.\\d*)?)|(\\.\\d+))(e[\\+\\-]?\\d+)?$");

        #endregion Properties

        #region Fields

        private string _lastValidNumber;

        #endregion Fields

        protected override void OnAttachedTo(MyValidationEntry control)
        {
            control.MyEntryText.TextChanged += OnEntryTextChanged;

            base.OnAttachedTo(control);
        }

        protected override void OnDetachingFrom(MyValidationEntry control)
        {
            control.MyEntryText.TextChanged -= OnEntryTextChanged;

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

            // There is no shortcut for the restored value, so the reverted text raises TextChanged
            // and is matched again; it passes because it matched before. For example, typing "12a"
            // after "12" sets the text back to "12", which matches and keeps "12" as the last
            // valid value.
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
