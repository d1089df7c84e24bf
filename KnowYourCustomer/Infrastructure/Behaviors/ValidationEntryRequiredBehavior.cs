/*
 * Marks a field as mandatory and checks it on each text change. The field is valid when its text
 * has a non-whitespace character or its owning entry is hidden. The field model's mandatory
 * message serves as a key into the configured error messages; when the key is found, the message
 * is filled with the field's short label or name. The required marker is added when an owning
 * entry is first assigned.
 */
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Views.Control;
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Behaviors
{
    public class ValidationEntryRequiredBehavior : ValidationEntryBaseBehavior
    {
        #region Fields

        private MyValidationEntryBase _myValidationEntryBase;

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

            // A hidden entry passes even when blank; with no owning entry set, only the text
            // decides.
            IsValid = !string.IsNullOrWhiteSpace(myEntryText.Text) || (MyValidationEntryBase != null && !MyValidationEntryBase.IsVisible);

            var errorMessage = MyValidationEntryBase?.FieldModel.ErrorMessageMandatory;

            if(!string.IsNullOrEmpty(errorMessage))
            {
                // When the key is absent from the dictionary, the raw ErrorMessageMandatory value
                // is passed on as the message.
                if (ModuleHelper.CurrentMobileConfigDto.ErrorMessages.ContainsKey(errorMessage))
                {
                    var label = string.Empty;

                    if (MyValidationEntryBase?.FieldModel != null)
                    {
                        label = MyValidationEntryBase.FieldModel.LabelShort ?? MyValidationEntryBase.FieldModel.Name;
                    }

                    errorMessage = string.Format(ModuleHelper.CurrentMobileConfigDto.ErrorMessages[errorMessage], label);
                }

            }

            RefreshValidationLabel(myEntryText, IsValid, "ValidationRequired", errorMessage);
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

        public override MyValidationEntryBase MyValidationEntryBase
        {
            get
            {
                return _myValidationEntryBase;
            }
            set
            {
                // isFirstTime is true only for a change from null to non-null. Reassigning another
                // entry therefore adds no second symbol, while setting null and then an entry
                // again adds it again.
                var isFirstTime = null == _myValidationEntryBase && null != value;

                _myValidationEntryBase = value;

                if (isFirstTime)
                {
                    _myValidationEntryBase.AddRequiredSymbol();
                }
            }
        }

    }
}
