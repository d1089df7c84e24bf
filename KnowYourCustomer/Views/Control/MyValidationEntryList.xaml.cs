/*
 * Wraps a picker of option strings and a free-text entry that is used when an "other" option is
 * chosen. Options come from a plain string list or from option models. Option models that carry
 * groups stay out of the picker until Refresh picks a group key. SetValue maps an incoming value
 * onto the picker: a value that is not among the current options is shown as the "other" option,
 * with the raw value in the free-text entry. The free-text entry gets its own field model and the
 * validator behaviors, and losing focus there pushes the effective value, free text or picker
 * value, back to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure.Behaviors;
using TALNEVEX.Mobile.Modules;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyValidationEntryList
    {
        /// <summary>
        /// Title changes are forwarded straight to the MyValidationEntryValue child.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(MyValidationEntryList.Title), typeof(string), typeof(MyValidationEntryList), null, BindingMode.OneWay, null, (bindable, oldValue, newValue) => ((MyValidationEntryList)bindable).MyValidationEntryValue.Title = (string)newValue);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(MyValidationEntryList.Text), typeof(string), typeof(MyValidationEntryList), null, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => ((MyValidationEntryList)bindable).MyValidationEntryValue.Text = (string)newValue);

        /// <summary>
        /// Setting Value selects the matching picker item, so the picker always mirrors this
        /// property.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(MyValidationEntryList.Value), typeof(string), typeof(MyValidationEntryList), null, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => ((MyValidationEntryList)bindable).PickerDisplay.SelectedItem = newValue);

        public static readonly BindableProperty IsOtherFreeTextVisibleProperty = BindableProperty.Create(nameof(IsOtherFreeTextVisible), typeof(bool), typeof(ValidationEntryListCheckable), defaultValue:false, BindingMode.OneWay);

        public static readonly BindableProperty OtherFreeTextProperty = BindableProperty.Create(nameof(OtherFreeText), typeof(string), typeof(ValidationEntryListCheckable), defaultValue: null, BindingMode.TwoWay);

        private readonly IList<FormDataFieldOptionModel> _optionModels;

        private string _optionGroup ;

        /// <summary>
        /// This constructor leaves _optionModels null, so SetValue, Refresh and the selection
        /// handler skip all "other" handling and Refresh does nothing.
        /// </summary>
        public MyValidationEntryList(IList<string> list)
        {
            InitializeComponent();
            if (list != null)
            {
                foreach (var item in list)
                    PickerDisplay.Items.Add(item);
            }
        }

        public MyValidationEntryList(FormDataFieldModel fieldModel, IList<FormDataFieldOptionModel> optionModels)
        {
            InitializeComponent();

            _optionModels = optionModels;

            // If any option has a group, nothing is added here and the picker stays empty until
            // Refresh supplies a key; an empty model list also adds nothing.
            if (_optionModels.All(x=>string.IsNullOrEmpty(x.OptionGroup)))
            {
                foreach (var item in optionModels.Select(x => x.Option))
                    PickerDisplay.Items.Add(item);
            }

            const string errMsg = "ErrorMessageMandatoryPleaseSpecifyField";
            // Falls back to the key text itself when the configuration has no message for it; the
            // message is then formatted with the short label, or the name when the label is null.
            var pleaseSpecifyMsg = ModuleHelper.CurrentMobileConfigDto.ErrorMessages.ContainsKey(errMsg) ? ModuleHelper.CurrentMobileConfigDto.ErrorMessages[errMsg] : errMsg;
            var otherErrorMessageMandatory = string.Format(pleaseSpecifyMsg, fieldModel.LabelShort ?? fieldModel.Name);
            // Copies the listed settings of the field onto a new model for the free-text entry,
            // with the mandatory message replaced by the formatted one.
            MyValidationEntryOtherFreeText.FieldModel = new FormDataFieldModel()
            {
                ErrorMessageMandatory = otherErrorMessageMandatory,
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
            // 当显示Other的时候, 给新的FreeText控件增加输入变更时的判断
            MyValidationEntryOtherFreeText.MyEntryText.Unfocused += (sender, args) => base.SetValue(GetValue(), false);
        }

        public override string Title
        {
            set { SetValue(TitleProperty, value);}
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

        public string Value
        {
            set
            {
                // Writing through this setter also sets Text, which forwards the value to the
                // MyValidationEntryValue child.
                SetValue(ValueProperty, value);
                Text = value;
            }
            get { return (string)GetValue(ValueProperty); }
        }

        /// <summary>
        /// Validator behaviors go to the free-text entry, preceded by a required behavior, and are
        /// retargeted at it; every other behavior is attached to the value entry.
        /// </summary>
        public override void AddBehaviour(ValidationEntryBaseBehavior behavior)
        {
            if (behavior is ValidationEntryValidatorBehavior)
            {
                MyValidationEntryOtherFreeText.AddBehaviour(new ValidationEntryRequiredBehavior() { MyValidationEntryBase = MyValidationEntryOtherFreeText });
                MyValidationEntryOtherFreeText.AddBehaviour(behavior);
                behavior.MyValidationEntryBase = MyValidationEntryOtherFreeText;//第二个控件会变成主控件
            }
            else
                MyValidationEntryValue.Behaviors.Add(behavior);
        }

        /// <summary>
        /// Only the free-text entry is validated, and only once it has a field model, which the
        /// option-model constructor assigns.
        /// </summary>
        public override void TryTriggerFieldValidator()
        {
            //只对前端的第二个控件做验证
            if (MyValidationEntryOtherFreeText.FieldModel != null)
            {
                MyValidationEntryOtherFreeText.TryTriggerFieldValidator();
            }
        }

        public override void AttacValueChangeEvent(EventHandler<TextChangedEventArgs> handler)
        {
            MyValidationEntryValue.MyEntryText.TextChanged += handler;
        }

        /// <summary>
        /// Example with options "A" and an "other" option "Other", no group: val "xyz" shows the
        /// free text "xyz" and selects "Other"; val "A" or an empty val hides the free text and
        /// selects val. The base class always receives the raw val.
        /// </summary>
        public override void SetValue(string val, bool isInitial)
        {
            // A null _optionGroup matches options of every group.
            var other = _optionModels?.FirstOrDefault(x => (_optionGroup == null || _optionGroup == x.OptionGroup) && x.IsOtherFreeText);
            if (other != null)
            {
                if (_optionModels.FirstOrDefault(x => (_optionGroup == null || _optionGroup == x.OptionGroup) && x.Option == val) == null && !string.IsNullOrEmpty(val))
                {
                    IsOtherFreeTextVisible = true;
                    OtherFreeText = val;
                    Value = other.Option;
                }
                else
                {
                    IsOtherFreeTextVisible = false;
                    OtherFreeText = null;
                    Value = val;
                }
            }
            else
            {
                Value = val;
            }
            base.SetValue(val, isInitial);
        }

        private string GetValue()
        {
            // The effective value: the typed text while "other" is shown, otherwise the picked
            // option.
            return IsOtherFreeTextVisible ? OtherFreeText : Value;
        }

        /// <summary>
        /// 重新加载下拉列表
        /// </summary>
        public override void Refresh(string key)
        {
            //数据源为空,或重复加载时，直接跳过
            // A grouped list starts empty with a null group, so a first null key still fills it.
            if ((_optionGroup == key && PickerDisplay.Items.Count > 0) || _optionModels == null)
                return;

            // The group is stored before filtering so that SetValue and the selection handler then
            // match only this group; a null key selects the options without a group.
            _optionGroup = key;
            // Example: after loading group "A", Refresh("B") clears the items and adds only the
            // options of group "B", while a second Refresh("B") returns early.
            PickerDisplay.Items.Clear();
            foreach (var item in _optionModels.Where(x=>x.OptionGroup == _optionGroup))
                PickerDisplay.Items.Add(item.Option);
        }

        /// <summary>
        /// 获取所有的错误信息，如果没有自定义，则返回空
        /// </summary>
        public override string TryGetCustomizedError()
        {
            // Reports the free-text entry's mandatory message only when "other" is shown and the
            // typed text is empty or whitespace; otherwise there is no custom error.
            if (IsOtherFreeTextVisible && string.IsNullOrWhiteSpace(OtherFreeText))
                return MyValidationEntryOtherFreeText.FieldModel.ErrorMessageMandatory;
            return null;
        }

        private void PickerDisplay_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Looks up the "other" option within the current group, as SetValue does.
            var other = _optionModels?.FirstOrDefault(x => (_optionGroup == null || _optionGroup == x.OptionGroup) && x.IsOtherFreeText);
            if (other != null)
            {
                // Shows the free-text entry only while Value equals the "other" option; choosing
                // any other option hides it and clears the typed text.
                if (other.Option == Value)
                {
                    IsOtherFreeTextVisible = true;
                }
                else
                {
                    IsOtherFreeTextVisible = false;
                    OtherFreeText = null;
                }
            }
        }
    }
}
