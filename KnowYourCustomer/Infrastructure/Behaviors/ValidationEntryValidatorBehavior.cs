/*
 * Checks an entry's value against a named field validator through FormDataBusiness.ValidateField
 * when the entry loses focus. The current access code and customer identifier are sent along with
 * the value. Empty values are accepted without a call. While a call is in progress, IsValidating
 * is true and IsValid is false. Both are then settled, and the message label is refreshed with the
 * returned error or a translated default.
 */
using TALNEVEX.Mobile.Core.Models;
using KnowYourCustomer.Businesses;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Views.Control;
using System;
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Behaviors
{
    public class ValidationEntryValidatorBehavior : ValidationEntryBaseBehavior
    {
        private readonly string _fieldValidator;
        private readonly string _name;

        public ValidationEntryValidatorBehavior(string fieldValidator, string name)
        {
            _fieldValidator = fieldValidator;
            _name = name;
        }

        protected override void OnAttachedTo(MyValidationEntry control)
        {
            control.MyEntryText.Unfocused += OnEntryUnfocused;
            base.OnAttachedTo(control);
        }

        protected override void OnDetachingFrom(MyValidationEntry control)
        {
            control.MyEntryText.Unfocused -= OnEntryUnfocused;
            base.OnDetachingFrom(control);
        }

        private async void OnEntryUnfocused(object sender, EventArgs args)
        {
            var entry = (Entry)sender;
            var value = entry.Text;
            // An empty field counts as valid here, so whether a value is required is not part of
            // this check.
            if (string.IsNullOrEmpty(value))
            {
                IsValid = true;
                RefreshValidationLabel(entry, IsValid, "ValidationInvalidFormat");
                return;
            }

            // Marked invalid before awaiting, so anything that reads IsValid during the call sees
            // a failing field rather than the previous result.
            IsValid = false;
            IsValidating = true;
            try
            {
                var validationResult = await new FormDataBusiness().ValidateField(new FormDataValidateFieldModel
                {
                    AccessCode = ModuleHelper.CurrentAccessCode,
                    CustomerIdentifier = App.MyConfig.CustomerIdentifier,
                    FieldValidator = _fieldValidator,
                    Value = value,
                    Name = _name
                });

                // A hidden MyValidationEntryBase always passes, whatever the result, and a null
                // result counts as invalid. Example: a visible entry with a null result gives
                // false, while a hidden entry gives true.
                IsValid = (MyValidationEntryBase != null && !MyValidationEntryBase.IsVisible) || (validationResult?.IsValid ?? false);
                RefreshValidationLabel(entry, IsValid, "ValidationInvalidFormat", validationResult?.Error);
            }
            catch (Exception ex)
            {
                // On failure the error is logged, IsValid stays false and the label is not
                // refreshed.
                LogHelper.LogError(ex);
            }
            finally
            {
                // Cleared whether the call succeeded or threw.
                IsValidating = false;
            }
        }

        public override void TriggerValidate(object sender)
        {
            if (sender == null)
            {
                return;
            }

            OnEntryUnfocused(sender, null);
        }
    }
}
