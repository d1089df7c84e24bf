/*
 * Validates an email field as its text changes: empty text counts as valid, and any other text
 * sets IsValid from the shared email check. Either way the label is refreshed under the
 * invalid-format key. The handler is subscribed on attach and removed on detach, and
 * TriggerValidate reruns it on demand.
 */
using Common.XamarinForms.Toolkit;
using KnowYourCustomer.Views.Control;
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Behaviors
{
    public class ValidationEntryEmailBehavior : ValidationEntryBaseBehavior
    {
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

            // Null or empty text is treated as valid here; this behavior does not check whether
            // the field must be filled.
            if (string.IsNullOrEmpty(text))
            {
                IsValid = true;
                RefreshValidationLabel(myEntryText, IsValid, "ValidationInvalidFormat");
                return;
            }

            IsValid = ExtensionForString.IsValidEmail(text);

            RefreshValidationLabel(myEntryText, IsValid, "ValidationInvalidFormat");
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

            // args is passed as null because the handler reads only the sender.
            OnEntryTextChanged(sender, null);
        }
    }
}
