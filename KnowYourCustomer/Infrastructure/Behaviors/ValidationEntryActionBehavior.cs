/*
 * Rewrites an entry's text as the user types, according to the PropertyFieldActionType flags given
 * at construction: collapsing whitespace runs, stripping non-digits or upper-casing. The behavior
 * subscribes to the inner MyEntryText's TextChanged on attach and unsubscribes on detach.
 * TriggerValidate runs the same rewrite on demand. It never reports a failure, so IsValid stays
 * true from the constructor on.
 */
using TALNEVEX.Mobile.Modules;
using KnowYourCustomer.Views.Control;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Behaviors
{
    public class ValidationEntryActionBehavior : ValidationEntryBaseBehavior
    {
        private readonly PropertyFieldActionType _actionType;

        public ValidationEntryActionBehavior(PropertyFieldActionType actionType)
        {
            _actionType = actionType;
            // Starts valid and is never set false here, so this behavior never counts as failing
            // wherever IsValid is checked.
            IsValid = true;
        }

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

        private void OnEntryTextChanged(object sender, EventArgs args)
        {
            var entry = (Entry)sender;
            var text = entry.Text;
            // Null or empty text has nothing to rewrite.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            var newText = text;
            if (_actionType.HasFlag(PropertyFieldActionType.NoDoubleSpace))
            {
                // Example: "a   b" becomes "a b"; any run of two or more whitespace characters,
                // tabs and newlines included, turns into one space.
                newText = Regex.Replace(text, @"\s{2,}", " ");
            }
            if (_actionType.HasFlag(PropertyFieldActionType.OnlyNumber))
            {
                newText = Regex.Replace(text, @"[^0-9]", "");
            }
            if (_actionType.HasFlag(PropertyFieldActionType.ToUpperCase))
            {
                newText = newText.ToUpper();
            }

            // Setting Text raises TextChanged again. The rewritten text is left as it is by a
            // second pass, so the re-entrant call finds no difference and stops here.
            if (newText != text)
            {
                entry.Text = newText;
            }
        }

        public override void TriggerValidate(object sender)
        {
            if (sender == null)
            {
                return;
            }

            // The sender must be the Entry itself, because the handler casts it; the null args are
            // never read.
            OnEntryTextChanged(sender, null);
        }
    }
}
