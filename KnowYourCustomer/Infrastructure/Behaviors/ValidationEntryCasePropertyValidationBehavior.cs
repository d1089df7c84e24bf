/*
 * Runs a case-property validation on the owning page and stores its result in IsValid. Free-typed
 * field types (text, number, multi-line, time) are checked when the entry loses focus, and other
 * types are checked on every text change. The constructor chooses between these once, from the
 * field model. A check is skipped while any other behavior of the same MyValidationEntryBase
 * reports invalid, so this check runs only after the others pass.
 */
using TALNEVEX.Mobile.Modules;
using KnowYourCustomer.Views;
using KnowYourCustomer.Views.Control;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Behaviors
{
    public class ValidationEntryCasePropertyValidationBehavior : ValidationEntryBaseBehavior
    {
        private static readonly IList<FormDataFieldType> FreeInputFieldTypes =
            new List<FormDataFieldType>
            {
                FormDataFieldType.Text,
                FormDataFieldType.Number,
                FormDataFieldType.MultiLine,
                FormDataFieldType.Time
            };

        private readonly ModelBoundContentPage _page;
        /// <summary>
        /// Fixed at construction, so attach and detach always pick the same event, and the handler
        /// is removed from the one it was added to.
        /// </summary>
        private readonly bool _isFreeInputFieldType;

        public ValidationEntryCasePropertyValidationBehavior(ModuleModelCasePropertyValidation validation,
            ModelBoundContentPage page,
            FormDataFieldModel fieldModel)
        {
            Validation = validation;
            _page = page;
            _isFreeInputFieldType = FreeInputFieldTypes.Contains(fieldModel.FieldType);
        }

        public ModuleModelCasePropertyValidation Validation { get; }

        protected override void OnAttachedTo(MyValidationEntry control)
        {
            if (_isFreeInputFieldType)
            {
                control.MyEntryText.Unfocused += OnEntryTextChanged;
            }
            else
            {
                control.MyEntryText.TextChanged += OnEntryTextChanged;
            }
            base.OnAttachedTo(control);
        }

        protected override void OnDetachingFrom(MyValidationEntry control)
        {
            if (_isFreeInputFieldType)
            {
                control.MyEntryText.Unfocused -= OnEntryTextChanged;
            }
            else
            {
                control.MyEntryText.TextChanged -= OnEntryTextChanged;
            }
            base.OnDetachingFrom(control);
        }

        /// <summary>
        /// MyValidationEntryBase must be set before this runs, because its behavior list is read
        /// first. When the check is skipped, IsValid keeps its old value, which is the default
        /// false until a check completes.
        /// </summary>
        private async void OnEntryTextChanged(object sender, EventArgs args)
        {
            foreach (var item in MyValidationEntryBase.ValidationEntryBaseBehaviors
                .Where(x => x != this))
            {
                if (!item.IsValid)
                {
                    return;
                }
            }

            IsValid = await _page.ProcessCasePropertyValidation(Validation, true);
        }

        public override void TriggerValidate(object sender)
        {
            if (sender == null)
            {
                return;
            }

            // The handler never reads the sender, but a null sender still returns early above.
            OnEntryTextChanged(sender, null);
        }
    }
}
