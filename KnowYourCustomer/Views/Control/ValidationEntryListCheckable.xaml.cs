/*
 * Shows a field's options as a list of switches and keeps a single joined string value in step
 * with which switches are on. Refresh rebuilds the switches from the option models, filtered by
 * option group. Each toggle recomputes the value through GetValue and stores it with
 * base.SetValue, and SetValue parses such a string back into switch states. One option can be a
 * free-text "other" choice backed by a separate entry, and validator behaviors are routed to that
 * entry. The _isChangingValue flag stops switch handlers from writing back while the code itself
 * is changing switches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.XamarinForms.Toolkit;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure.Behaviors;
using TALNEVEX.Mobile.Modules;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValidationEntryListCheckable: MyValidationEntryBase
    {
        /// <summary>
        /// A new Title is copied onto the inner value entry.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            propertyName: "Title",
            returnType: typeof(string),
            declaringType: typeof(ValidationEntryListCheckable),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ValidationEntryListCheckable)bindable).MyValidationEntryValue.Title = (string)newValue);

        /// <summary>
        /// A new Text is copied onto the inner value entry as well, so it shows the joined value.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(ValidationEntryListCheckable),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ValidationEntryListCheckable)bindable).MyValidationEntryValue.Text = (string)newValue);

        public static readonly BindableProperty IsOtherFreeTextVisibleProperty = BindableProperty.Create(
            propertyName: nameof(IsOtherFreeTextVisible),
            returnType: typeof(bool),
            declaringType: typeof(ValidationEntryListCheckable),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty OtherFreeTextProperty = BindableProperty.Create(
            propertyName: nameof(OtherFreeText),
            returnType: typeof(string),
            declaringType: typeof(ValidationEntryListCheckable),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay);

        private readonly bool _allowMultiple;
        private readonly IList<FormDataFieldOptionModel> _optionModels;
        private string _optionGroup;
        private bool _isChangingValue;
        /// <summary>
        /// Maps each switch built by Refresh to its option; SetValue and GetValue walk this map in
        /// insertion order.
        /// </summary>
        private readonly IDictionary<MySwitch, FormDataFieldOptionModel> _switchTextsDic = new Dictionary<MySwitch, FormDataFieldOptionModel>();
        /// <summary>
        /// Separator used both to join checked options into one value, e.g. "A | B", and to split
        /// that value again.
        /// </summary>
        public const string ValueSpliter = " | ";

        public ValidationEntryListCheckable(FormDataFieldModel fieldModel, bool allowMultiple, IList<FormDataFieldOptionModel> optionModels)
        {
            InitializeComponent();

            _allowMultiple = allowMultiple;
            _optionModels = optionModels;
            BindingContext = this;

            var msgKey = "ErrorMessageMandatoryPleaseSpecifyField";
            // The configured message for the key is used as a format string when the config has
            // one; otherwise the key itself is. Its placeholder is filled with LabelShort, or with
            // Name when LabelShort is null.
            var error = string.Format(ModuleHelper.CurrentMobileConfigDto.ErrorMessages.ContainsKey(msgKey) ? ModuleHelper.CurrentMobileConfigDto.ErrorMessages[msgKey] : msgKey, fieldModel.LabelShort ?? fieldModel.Name);

            // The free-text entry gets its own field model, carrying the field's settings plus the
            // mandatory-field error built above.
            MyValidationEntryOtherFreeText.FieldModel = new FormDataFieldModel
            {
                ErrorMessageMandatory = error,
                FieldActionType = fieldModel.FieldActionType,
                FieldType = fieldModel.FieldType,
                FieldTypeSub = fieldModel.FieldTypeSub,
                FieldValidator = fieldModel.FieldValidator,
                Identifier = fieldModel.Identifier,
                LabelShort = fieldModel.LabelShort,
                IsHidden = fieldModel.IsHidden,
                IsIdentity = fieldModel.IsIdentity,
                IsMandatory = fieldModel.IsMandatory,
                IsReadonly = fieldModel.IsReadonly,
                LabelSub = fieldModel.LabelSub,
                Name = fieldModel.Name,
                TabTitleSub = fieldModel.TabTitleSub,
                Tag = fieldModel.Tag
            };
            // When the free-text entry loses focus, the value is recomputed so the typed text is
            // stored; base.SetValue is used so the string is not parsed back into switch states.
            MyValidationEntryOtherFreeText.MyEntryText.Unfocused += (sender, args) => base.SetValue(GetValue(), false);
        }

        public override string Title
        {
            set { SetValue(TitleProperty, value); }
            get { return (string)GetValue(TitleProperty); }
        }

        public override string Text
        {
            set { SetValue(TextProperty, value); }
            get { return (string)GetValue(TextProperty); }
        }

        public bool IsOtherFreeTextVisible
        {
            set { SetValue(IsOtherFreeTextVisibleProperty, value); }
            get { return (bool)GetValue(IsOtherFreeTextVisibleProperty); }
        }

        public string OtherFreeText
        {
            set { SetValue(OtherFreeTextProperty, value); }
            get { return (string)GetValue(OtherFreeTextProperty); }
        }

        public override void AddBehaviour(ValidationEntryBaseBehavior behavior)
        {
            // Validator behaviors go to the free-text entry, together with a required-field
            // behavior, and are retargeted to that entry; every other behavior goes to the value
            // entry.
            if (behavior is ValidationEntryValidatorBehavior)
            {
                MyValidationEntryOtherFreeText.AddBehaviour(new ValidationEntryRequiredBehavior { MyValidationEntryBase = MyValidationEntryOtherFreeText });

                MyValidationEntryOtherFreeText.AddBehaviour(behavior);
                behavior.MyValidationEntryBase = MyValidationEntryOtherFreeText;
            }
            else
            {
                MyValidationEntryValue.Behaviors.Add(behavior);
            }
        }

        public override void TryTriggerFieldValidator()
        {
            MyValidationEntryOtherFreeText.TryTriggerFieldValidator();
        }

        public override void AttacValueChangeEvent(EventHandler<TextChangedEventArgs> handler)
        {
            MyValidationEntryValue.MyEntryText.TextChanged += handler;
        }

        /// <summary>
        /// Worked example with options A, B and a free-text option: "A | my text" checks A,
        /// unchecks B, and checks the free-text switch because its last part is not an option
        /// string, so OtherFreeText becomes "my text". If the last part is an option, the free-text
        /// switch is unchecked. A null result from splitting is treated as empty, which unchecks
        /// every switch.
        /// </summary>
        public override void SetValue(string val, bool isInitial)
        {
            var currentValues = val.ToStringArray(ValueSpliter) ?? new string[0];
            // The handlers still update IsOtherFreeTextVisible, because that happens before they
            // check this flag, but they skip single-choice clearing and value writes.
            _isChangingValue = true;
            var options = _switchTextsDic.Select(y => y.Value.Option).ToList();
            foreach (var kvp in _switchTextsDic)
            {
                if (currentValues.Length == 0) kvp.Key.IsChecked = false;
                else if (kvp.Value.IsOtherFreeText)
                {
                    var freeText = currentValues.LastOrDefault();
                    kvp.Key.IsChecked = !options.Contains(freeText);
                    if (kvp.Key.IsChecked) OtherFreeText = freeText;
                }
                else kvp.Key.IsChecked = currentValues.Contains(kvp.Value.Option);
            }
            // The value is rebuilt from the new switch states, so it is normalised: empty parts
            // are dropped and duplicates removed.
            base.SetValue(GetValue(), isInitial);
            _isChangingValue = false;
        }

        private string GetValue()
        {
            var values = new List<string>();
            foreach (var kvp in _switchTextsDic)
            {
                if (!kvp.Key.IsChecked) continue;
                var val = kvp.Value.IsOtherFreeText ? OtherFreeText : kvp.Value.Option;
                if (!string.IsNullOrEmpty(val)) values.Add(val);
            }
            // Distinct drops repeats, e.g. free text that equals an option's own text.
            return string.Join(ValueSpliter, values.Distinct());
        }

        public override void Refresh(string key)
        {
            // Refreshing to the group that is already shown does nothing; an empty key always
            // rebuilds.
            if (!string.IsNullOrEmpty(key) && _optionGroup == key) return;
            if (_optionModels == null) return;
            _optionGroup = key;
            _switchTextsDic.Clear();
            StackLayoutOptions.Children.Clear();

            IEnumerable<FormDataFieldOptionModel> data;
            // Filtering applies when a key is given or any option has a group. Example: key null
            // with options in group "X" and with no group shows only the options whose group
            // equals null. Only when every group is empty and the key is empty are all options
            // shown.
            if (!string.IsNullOrEmpty(key) || !_optionModels.All(x => string.IsNullOrEmpty(x.OptionGroup)))
            {
                data = _optionModels.Where(x => x.OptionGroup == key);
            }
            else
            {
                data = _optionModels;
            }

            foreach (var optionModel in data)
            {
                var currentSwitch = new MySwitch(true)
                {
                    Text = string.Join(" - ", new[] { optionModel.Option, optionModel.OptionDescription }.Where(x => !string.IsNullOrEmpty(x)))
                };
                if (optionModel.IsDisabled) currentSwitch.IsEnabled = false;
                currentSwitch.CheckedChanged += (sender, isChecked) =>
                {
                    var mySwitch = (MySwitch) sender;
                    // The free-text entry is shown exactly while its switch is on, including
                    // during SetValue.
                    if (_switchTextsDic[mySwitch].IsOtherFreeText) IsOtherFreeTextVisible = isChecked;

                    if (_isChangingValue) return;
                    // In single-choice mode the other switches are turned off under the guard, so
                    // their handlers neither clear further nor write the value.
                    if (!_allowMultiple)
                    {
                        _isChangingValue = true;
                        foreach (var p in _switchTextsDic)
                        {
                            if (p.Key != mySwitch && p.Key.IsChecked) p.Key.IsChecked = false;
                        }
                        _isChangingValue = false;
                    }

                    // Stores the recomputed value in Text and FieldModel.Value.
                    base.SetValue(GetValue(), false);
                };
                _switchTextsDic[currentSwitch] = optionModel;
                StackLayoutOptions.Children.Add(currentSwitch);
            }
        }

        public override string TryGetCustomizedError()
        {
            // A visible free-text entry left blank fails with the mandatory message built in the
            // constructor.
            if (IsOtherFreeTextVisible && string.IsNullOrWhiteSpace(OtherFreeText))
            {
                return MyValidationEntryOtherFreeText.FieldModel.ErrorMessageMandatory;
            }
            return null;
        }
    }
}
