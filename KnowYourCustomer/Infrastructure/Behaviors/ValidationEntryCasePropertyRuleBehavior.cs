/*
 * Runs a case-property rule on the owning page each time the entry's text changes. It never marks
 * the entry invalid: IsValid is set true in the constructor and again after each run, and
 * RefreshValidationLabel ignores this behavior type.
 */
using TALNEVEX.Mobile.Modules;
using KnowYourCustomer.Views;
using KnowYourCustomer.Views.Control;
using System;
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Behaviors
{
    public class ValidationEntryCasePropertyRuleBehavior : ValidationEntryBaseBehavior
    {
        private readonly ModelBoundContentPage _page;
        private readonly ModuleModelCasePropertyRule _rule;

        public ValidationEntryCasePropertyRuleBehavior(ModuleModelCasePropertyRule rule, ModelBoundContentPage page)
        {
            _rule = rule;
            _page = page;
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
            // Runs on every keystroke, not only on focus loss, so the rule sees each intermediate
            // value.
            _page.ProcessCasePropertyRule(_rule);
            IsValid = true;
        }

        /// <summary>
        /// Nothing runs on demand; the rule is driven only by text changes.
        /// </summary>
        public override void TriggerValidate(object sender)
        {
        }
    }
}
