/*
 * Shared base for the entry validation behaviors attached to a MyValidationEntry. It holds a
 * read-only bindable IsValid flag, an IsValidating flag, a Name and a link to a
 * MyValidationEntryBase. It also provides RefreshValidationLabel, which shows or clears the
 * message label next to the entry. Subclasses implement TriggerValidate to run their check on
 * demand.
 */
using KnowYourCustomer.Views.Control;
using Xamarin.Forms;
using System.Linq;
using Common.XamarinForms.Toolkit;

namespace KnowYourCustomer.Infrastructure.Behaviors
{
    public abstract class ValidationEntryBaseBehavior : Behavior<MyValidationEntry>
    {
        /// <summary>
        /// Registered read-only, so bindings cannot change it; writes go through the IsValid
        /// setter, which uses the key. The default is false.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty
            .CreateReadOnly(nameof(IsValid), typeof(bool), typeof(ValidationEntryBaseBehavior), false);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public string Name { get; set; }

        public bool IsValidating { get; set; }

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidPropertyKey, value); }
        }

        protected void RefreshValidationLabel(Entry entry, bool isValid, string validationKey, string error = null)
        {
            var label = entry.Closest<StackLayout>()?.Closest<StackLayout>()
                ?.Find<Label>("StyleLabelValidationMessage");

            if (label == null)
            {
                return;
            }

            // The message is cleared only when every behavior on the entry is valid, ignoring the
            // two case-property kinds and anything that is not a validation behavior. If another
            // behavior is still invalid while this one is valid, the label is left as it is, so
            // one behavior's success does not wipe another's message.
            if (entry.Closest<MyValidationEntry>().Behaviors.All(x =>
                x is ValidationEntryCasePropertyRuleBehavior
                || x is ValidationEntryCasePropertyValidationBehavior
                || !(x is ValidationEntryBaseBehavior validationEntryBaseBehavior)
                || validationEntryBaseBehavior.IsValid))
            {
                label.Text = null;
                entry.TextColor = App.ColorDark;
            }
            else if (!isValid)
            {
                // An explicit error text wins; otherwise the translated validationKey is shown.
                label.Text = error ?? TranslateExtension.Translate(validationKey);
                entry.TextColor = App.ColorDanger;
            }
        }

        public abstract void TriggerValidate(object sender);

        /// <summary>
        /// Set from outside. The case-property validation behavior reads its behavior list, and the
        /// validator behavior reads its visibility.
        /// </summary>
        public virtual MyValidationEntryBase MyValidationEntryBase { get; set; }
    }
}
