/*
 * Builds a data-entry form from field models and drives its validation and submission. Init loads
 * the fields from the page cache or from the sign-up or form-data business. It then creates one
 * validation control per field, attaches behaviors to it and keeps it in _controls, which every
 * later step reads. Case property rules show or hide targets or reload their option groups, and
 * case property validations check the source fields; both compare control text with the shared
 * case properties. ButtonNext_OnClicked validates the page, copies control text back into the
 * field models and the shared dictionary, submits, and moves the wizard on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.XamarinForms.Toolkit;
using KnowYourCustomer.Businesses;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Infrastructure.AppResources.Countries;
using KnowYourCustomer.Infrastructure.Behaviors;
using KnowYourCustomer.Views.Control;
using KnowYourCustomer.Views.Modal;
using TALNEVEX.Mobile.Core;
using TALNEVEX.Mobile.Core.Models;
using TALNEVEX.Mobile.Modules;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Modular
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormDataPage : FormDataPageXaml
    {
        /// <summary>
        /// Controls built by Init, in field order, all of them also children of StackLayoutFields.
        /// Rule processing, validation, caching and submission all find fields here by
        /// FieldModel.Identifier.
        /// </summary>
        private readonly IList<MyValidationEntryBase> _controls = new List<MyValidationEntryBase>();
        private readonly FormDataBusiness _formDataBusiness = new FormDataBusiness();
        private readonly SignUpBusiness _signUpBusiness = new SignUpBusiness();
        /// <summary>
        /// Set on the first OnAppearing, so the field validators are triggered only once however
        /// often the page reappears.
        /// </summary>
        private bool _eventAlreadyTriggered;

        public FormDataPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_eventAlreadyTriggered)
            {
                return;
            }
            _eventAlreadyTriggered = true;

            // Only controls already created by Init are triggered; if _controls is still empty at
            // this point, nothing runs, and the flag stays set.
            foreach (var control in _controls)
            {
                control.TryTriggerFieldValidator();
            }
        }

        /// <summary>
        /// After the base refresh, rules are evaluated again so that visibility and option groups
        /// match the current field values.
        /// </summary>
        public override async Task RefreshData()
        {
            await base.RefreshData();

            ProcessCasePropertyRules();
        }

        /// <summary>
        /// Populates the page. It sets the button text, obtains the field models, builds and
        /// configures one control per field, then evaluates rules and validations. Values for
        /// grouped lists are applied last.
        /// </summary>
        public async Task Init()
        {
            // Submit text is used only on the final page and only if configured; otherwise
            // NextText applies when set, and with neither the button keeps its existing text.
            if (IsFinal && !string.IsNullOrEmpty(ModuleHelper.CurrentMobileConfigDto.SubmitText))
            {
                ButtonNext.Text = ModuleHelper.CurrentMobileConfigDto.SubmitText;
            }
            else if (!string.IsNullOrEmpty(ModuleHelper.CurrentMobileConfigDto.NextText))
            {
                ButtonNext.Text = ModuleHelper.CurrentMobileConfigDto.NextText;
            }

            // A cached module model replaces ModuleModel as a whole, fields and entered values
            // included, and no server request is made.
            var cache = await ViewModel.CacheRecover<FormDataModuleModel>();
            if (cache != null)
            {
                ViewModel.ModuleModel = cache;
            }
            else
            {
                var formDataGetDataModel = new FormDataGetDataModel
                {
                    AccessCode = ViewModel.AccessCode,
                    GroupIdentifier = ViewModel.ModuleModel.GroupIdentifier,
                    CustomerIdentifier = App.MyConfig.CustomerIdentifier,
                    Language = TranslateExtension.GetTranlationLanguage(),
                    Title = ViewModel.ModuleModel.Title
                };
                // Without a group identifier, the locally configured fields are sent in the
                // request.
                if (string.IsNullOrEmpty(formDataGetDataModel.GroupIdentifier))
                {
                    formDataGetDataModel.Fields = ViewModel.ModuleModel.Fields;
                }

                var responseModel = ModuleHelper.CurrentIsSignUpJourney
                    ? await _signUpBusiness.GetData(formDataGetDataModel)
                    : await _formDataBusiness.GetData(formDataGetDataModel);

                // On a null or failed response the whole of Init runs again, including the button
                // text and the cache lookup, once the user has closed the error: a null response
                // has had its error shown by the call, a failed one shows the server's messages.
                if (responseModel == null || responseModel.ReturnCode != ReturnCodes.Success)
                {
                    if (responseModel != null)
                    {
                        await NotifyHelper.TryNotifyError(details: responseModel.Messages);
                    }
                    await Init();
                    return;
                }
                // Server fields replace the configured ones, so their values become the initial
                // control values below.
                ViewModel.ModuleModel.Fields = responseModel.Fields;
            }

            if (!string.IsNullOrEmpty(ViewModel.ModuleModel.Description))
            {
                LabelDescription.Text = ViewModel.ModuleModel.Description;
                LabelDescription.IsVisible = true;
            }

            // Sources of AlwaysOptional validations. These identifiers never become required
            // through show/hide targeting or ExpectAtLeastOneFieldHasGivenValue.
            var alwaysOptionalList = ModuleHelper.CurrentMobileConfigDto.CasePropertyValidations.Where(x => x.ActionType == ModuleModelCasePropertyValidationActionType.AlwaysOptional).SelectMany(x => x.Sources).ToList();
            // Every target of a ShowHideTarget rule. Such fields start hidden and, unless they are
            // always optional, get a required behavior.
            var optionallyTargets = ModuleHelper.CurrentMobileConfigDto.CasePropertyRules.Where(x => x.ActionType == ModuleModelCasePropertyRuleActionType.ShowHideTarget && x.Targets != null).SelectMany(x => x.Targets).ToList();
            // Sources of ExpectAtLeastOneFieldHasGivenValue validations, minus always-optional
            // ones, compared ignoring case; each of these fields is required.
            var mandatoryConditionTargets = ModuleHelper.CurrentMobileConfigDto.CasePropertyValidations.Where(x => x.ActionType == ModuleModelCasePropertyValidationActionType.ExpectAtLeastOneFieldHasGivenValue).SelectMany(x => x.Sources).Where(x => alwaysOptionalList.All(y => !y.EqualsIngoreCase(x))).ToList();
            // Grouped list controls mapped to the value they should receive once the rules have
            // loaded their options.
            var pairs = new Dictionary<MyValidationEntryBase, string>();

            foreach (var formDataFieldModel in ViewModel.ModuleModel.Fields)
            {
                // A field is read-only if the whole module is or the field itself is.
                var isReadOnly = ViewModel.ModuleModel.IsReadonly || formDataFieldModel.IsReadonly;
                MyValidationEntryBase myValidationEntryBase = null;
                var validationEntryBaseBehaviors = new List<ValidationEntryBaseBehavior>();
                // Example: field "B" is a target of a show/hide rule and not listed as always
                // optional, so isOptional is true and B gets a required behavior even when
                // IsMandatory is false.
                var isOptional = optionallyTargets.Contains(formDataFieldModel.Identifier) && alwaysOptionalList.All(x => !x.EqualsIngoreCase(formDataFieldModel.Identifier));
                if (formDataFieldModel.IsMandatory | isOptional || mandatoryConditionTargets.Contains(formDataFieldModel.Identifier))
                {
                    validationEntryBaseBehaviors.Add(new ValidationEntryRequiredBehavior());
                }
                if (!string.IsNullOrEmpty(formDataFieldModel.FieldValidator))
                {
                    validationEntryBaseBehaviors.Add(new ValidationEntryValidatorBehavior(formDataFieldModel.FieldValidator, formDataFieldModel.Name));
                }
                if (formDataFieldModel.FieldActionType != null)
                {
                    validationEntryBaseBehaviors.Add(new ValidationEntryActionBehavior(formDataFieldModel.FieldActionType.Value));
                }

                // The control class follows FieldType. The read-only check decides only the
                // fallback for other types, since typed controls are made read-only further down.
                if (formDataFieldModel.FieldType == FormDataFieldType.Email)
                {
                    myValidationEntryBase = new MyValidationEntry
                    {
                        MyEntryText = { Keyboard = Keyboard.Email }
                    };

                    validationEntryBaseBehaviors.Add(new ValidationEntryEmailBehavior());
                }
                else if (formDataFieldModel.FieldType == FormDataFieldType.Date)
                {
                    myValidationEntryBase = new ValidationEntryDateInput();
                }
                else if (formDataFieldModel.FieldType == FormDataFieldType.Country)
                {
                    // "none" (any case) becomes empty before conversion to an alpha-3 code; the
                    // display name is resolved with false here and true for nationality.
                    formDataFieldModel.Value = CountryHelper.Alpha2ToAlpha3(ProcessIso(formDataFieldModel.Value));
                    var myValidationEntryCountry = new MyValidationEntryCountry();
                    myValidationEntryCountry.CountryName = await CountryHelper.GetName(formDataFieldModel.Value, false);
                    myValidationEntryBase = myValidationEntryCountry;
                }
                else if (formDataFieldModel.FieldType == FormDataFieldType.Nationality)
                {
                    formDataFieldModel.Value = CountryHelper.Alpha2ToAlpha3(ProcessIso(formDataFieldModel.Value));
                    var myValidationEntryNationality = new MyValidationEntryNationality();
                    myValidationEntryNationality.NationalityName = await CountryHelper.GetName(formDataFieldModel.Value, true);
                    myValidationEntryBase = myValidationEntryNationality;
                }
                else if (formDataFieldModel.FieldType == FormDataFieldType.Number)
                {
                    myValidationEntryBase = new MyValidationEntry(true);

                    validationEntryBaseBehaviors.Add(new ValidationEntryNumberBehavior());
                }
                else if (formDataFieldModel.FieldType == FormDataFieldType.Monetary)
                {
                    var monetaryEntry = new MyValidationEntry(true);
                    myValidationEntryBase = monetaryEntry;
                    if (!string.IsNullOrEmpty(formDataFieldModel.Tag))
                    {
                        monetaryEntry.Tag = formDataFieldModel.Tag;
                    }

                    validationEntryBaseBehaviors.Add(new ValidationEntryMonetaryBehavior());

                    // The stored value is reformatted for editing before it becomes the entry
                    // text.
                    formDataFieldModel.Value = NumberHelper.FormatMonetaryEdit(formDataFieldModel.Value);
                }
                else if (formDataFieldModel.FieldType == FormDataFieldType.Bool)
                {
                    myValidationEntryBase = new MyValidationEntryBool();
                }
                else if (formDataFieldModel.FieldType == FormDataFieldType.BoolReverse)
                {
                    myValidationEntryBase = new MyValidationEntryBoolReverse();
                }
                else if (formDataFieldModel.FieldType == FormDataFieldType.YesNo)
                {
                    myValidationEntryBase = new MyValidationEntryYesNo();
                }
                else if (formDataFieldModel.FieldType == FormDataFieldType.List)
                {
                    // A List with the ListCheckable subtype uses the same control as Multiple
                    // fields, but is built with false where Multiple passes true.
                    if (formDataFieldModel.FieldTypeSub == FieldTypeSub.ListCheckable)
                    {
                        myValidationEntryBase = new ValidationEntryListCheckable(formDataFieldModel, false, formDataFieldModel.ValueList);
                    }
                    else
                    {
                        myValidationEntryBase = new MyValidationEntryList(formDataFieldModel, formDataFieldModel.ValueList);
                    }
                }
                else if (formDataFieldModel.FieldType == FormDataFieldType.Multiple)
                {
                    myValidationEntryBase = new ValidationEntryListCheckable(formDataFieldModel, true, formDataFieldModel.ValueList);
                }
                else if (isReadOnly)
                {
                    myValidationEntryBase = new MyValidationEntryDisabled();
                }
                else
                {
                    myValidationEntryBase = new MyValidationEntry();
                }

                // Hidden at start; ProcessCasePropertyRules at the end of Init makes a target
                // visible when a rule item matching the current values says so.
                if (optionallyTargets.Contains(formDataFieldModel.Identifier))
                {
                    myValidationEntryBase.IsVisible = false;
                }

                // Validations and rules that read this field get a behavior on its control, built
                // with this page, and are registered with the page. Sources is read without a null
                // check here, unlike Targets below.
                foreach (var validation in ModuleHelper.CurrentMobileConfigDto.CasePropertyValidations.Where(x => x.Sources.Contains(formDataFieldModel.Identifier)))
                {
                    validationEntryBaseBehaviors.Add(new ValidationEntryCasePropertyValidationBehavior(validation, this, formDataFieldModel));
                    AddModuleModelCasePropertyValidation(validation);
                }
                foreach (var rule in ModuleHelper.CurrentMobileConfigDto.CasePropertyRules.Where(x => x.Sources.Contains(formDataFieldModel.Identifier)))
                {
                    validationEntryBaseBehaviors.Add(new ValidationEntryCasePropertyRuleBehavior(rule, this));
                    AddModuleModelCasePropertyRule(rule);
                }

                // Where this field is only a target, the validation or rule is registered, but no
                // behavior is attached.
                foreach (var validation in ModuleHelper.CurrentMobileConfigDto.CasePropertyValidations.Where(x => x.Targets != null && x.Targets.Contains(formDataFieldModel.Identifier)))
                {
                    AddModuleModelCasePropertyValidation(validation);
                }
                foreach (var rule in ModuleHelper.CurrentMobileConfigDto.CasePropertyRules.Where(x => x.Targets != null && x.Targets.Contains(formDataFieldModel.Identifier)))
                {
                    AddModuleModelCasePropertyRule(rule);
                }

                // Behaviors are attached and added to the page's validations only for editable
                // controls, so read-only fields never take part in Validate. Each behavior is
                // named after the field identifier and keeps an entry it already has.
                if (!isReadOnly)
                {
                    foreach (var item in validationEntryBaseBehaviors)
                    {
                        item.Name = formDataFieldModel.Identifier;
                        myValidationEntryBase.AddBehaviour(item);
                        if (item.MyValidationEntryBase == null)
                        {
                            item.MyValidationEntryBase = myValidationEntryBase;
                        }
                        ValidationAdd(item);
                    }
                    myValidationEntryBase.ValidationEntryBaseBehaviors = validationEntryBaseBehaviors;
                }
                else
                {
                    myValidationEntryBase.IsReadonly = true;
                }

                myValidationEntryBase.Title = formDataFieldModel.Name;
                myValidationEntryBase.Description = formDataFieldModel.LabelSub;
                myValidationEntryBase.FieldModel = formDataFieldModel;
                // Initial values by type. Date is set only when non-empty. For Bool a failed parse
                // gives false, so "yes" shows as unchecked.
                if (formDataFieldModel.FieldType == FormDataFieldType.Date)
                {
                    if (!string.IsNullOrEmpty(formDataFieldModel.Value))
                    {
                        ((ValidationEntryDateInput) myValidationEntryBase).Date = formDataFieldModel.Value;
                    }
                }
                else if (formDataFieldModel.FieldType == FormDataFieldType.Bool)
                {
                    bool.TryParse(formDataFieldModel.Value, out var parsedValue);
                    ((MyValidationEntryBool) myValidationEntryBase).Value = parsedValue;
                }
                else if (formDataFieldModel.FieldType == FormDataFieldType.BoolReverse)
                {
                    // The stored value is inverted: "true" sets the control to false, and an empty
                    // or unparseable value sets it to true.
                    bool.TryParse(formDataFieldModel.Value, out var parsedValue);
                    ((MyValidationEntryBoolReverse) myValidationEntryBase).Value = !parsedValue;
                }
                else if (formDataFieldModel.FieldType == FormDataFieldType.YesNo)
                {
                    // An empty value leaves YesNo unset; an unparseable one becomes "False".
                    if (!string.IsNullOrEmpty(formDataFieldModel.Value))
                    {
                        bool.TryParse(formDataFieldModel.Value, out var parsedValue);
                        ((MyValidationEntryYesNo) myValidationEntryBase).Value = parsedValue.ToString();
                    }
                }
                else if (myValidationEntryBase is MyValidationEntryList myValidationEntryList)
                {
                    var valueSelected = formDataFieldModel.Value;
                    // A flat list, where no option has a group, loads its options with
                    // Refresh(null). If the field has no value, the default-selected options are
                    // used, e.g. defaults A and C give "A | C".
                    if (formDataFieldModel.ValueList.All(x => string.IsNullOrEmpty(x.OptionGroup)))
                    {
                        myValidationEntryList.Refresh(null);
                        if (string.IsNullOrEmpty(valueSelected))
                        {
                            if (formDataFieldModel.ValueList.Any(x => x.IsDefaultSelected))
                            {
                                valueSelected = string.Join(" | ", formDataFieldModel.ValueList.Where(x => x.IsDefaultSelected).Select(x => x.Option));
                            }
                        }
                        myValidationEntryList.SetValue(valueSelected, false);
                    }
                    else
                    {
                        // Grouped lists depend on UpdateTargetOptionGroup rules for their options. Their
                        // value is only applied after the rules have run, at the end of Init.
                        pairs[myValidationEntryBase] = valueSelected;
                    }
                }
                else if (myValidationEntryBase is ValidationEntryListCheckable validationEntryListCheckable)
                {
                    var valueSelected = formDataFieldModel.Value;
                    if (formDataFieldModel.ValueList.All(x => string.IsNullOrEmpty(x.OptionGroup)))
                    {
                        validationEntryListCheckable.Refresh(null);
                        if (string.IsNullOrEmpty(valueSelected))
                        {
                            if (formDataFieldModel.ValueList.Any(x => x.IsDefaultSelected))
                            {
                                // Same defaulting as for lists, but joined with the checkable
                                // control's own separator.
                                valueSelected = string.Join(ValidationEntryListCheckable.ValueSpliter, formDataFieldModel.ValueList.Where(x => x.IsDefaultSelected).Select(x => x.Option));
                            }
                        }
                        validationEntryListCheckable.SetValue(valueSelected, false);
                    }
                    else
                    {
                        pairs[myValidationEntryBase] = valueSelected;
                    }
                }

                // Controls whose setup left Text null fall back to the field value, or to an empty
                // string.
                if (myValidationEntryBase.Text == null)
                {
                    myValidationEntryBase.Text = formDataFieldModel.Value ?? string.Empty;
                }

                if (isReadOnly)
                {
                    myValidationEntryBase.IsEnabled = false;
                }

                StackLayoutFields.Children.Add(myValidationEntryBase);

                _controls.Add(myValidationEntryBase);
            }

            // Rules run before validations, and both run before grouped list values are applied,
            // because UpdateTargetOptionGroup rules load those lists' options. Validations run
            // here with messages off.
            ProcessCasePropertyRules();
            await ProcessCasePropertyValidations(false);

            foreach (var item in pairs)
            {
                item.Key.SetValue(item.Value, false);
            }
        }

        /// <summary>
        /// Maps "none", ignoring case, to an empty string; any other input, null included, is
        /// returned unchanged.
        /// </summary>
        private static string ProcessIso(string str)
        {
            return new[] { "none" }.Any(x => x.EqualsIngoreCase(str)) ? "" : str;
        }

        /// <summary>
        /// Every exit path calls ProcessEnd to match ProcessStart. The handler waits in 1.5 second
        /// steps while validation is still in progress, then re-runs the case property validations
        /// silently before Validate.
        /// </summary>
        private async void ButtonNext_OnClicked(object sender, EventArgs e)
        {
            ProcessStart(sender, false);
            while (CheckIsValidating())
            {
                await Task.Delay(1500);
            }

            await ProcessCasePropertyValidations(false);
            // Errors are reported in priority order: a failed required behavior gives the
            // missing-mandatory message, then the page's own popup message if it shows one, and
            // otherwise a generic failure.
            if (!Validate())
            {
                if (Validations.Any(x => x is ValidationEntryRequiredBehavior && !x.IsValid))
                {
                    await NotifyHelper.TryNotifyError("ValidationFailedMissingMandatory", "ValidationFailedMissingMandatoryTitle");
                    ProcessEnd(sender, false);
                    return;
                }
                if (await ValidationPopErrorMessage())
                {
                    ProcessEnd(sender, false);
                    return;
                }
                await NotifyHelper.TryNotifyError("ValidationFailed");
                ProcessEnd(sender, false);
                return;
            }

            // Even after Validate passes, the first control with an error or a customized error
            // message stops the submission.
            foreach (var control in _controls)
            {
                if (control.HasError)
                {
                    await NotifyHelper.TryNotifyError("ValidationFailed");
                    ProcessEnd(sender, false);
                    return;
                }

                var error = control.TryGetCustomizedError();
                if (!string.IsNullOrEmpty(error))
                {
                    await NotifyHelper.TryNotifyErrorMessage(error);
                    ProcessEnd(sender, false);
                    return;
                }
            }

            // A read-only module saves and submits nothing and goes straight to the next module.
            if (!ViewModel.ModuleModel.IsReadonly)
            {
                foreach (var entry in _controls)
                {
                    // The shared dictionary written here is what ProcessCasePropertyRule reads for
                    // sources that are not on the current page.
                    entry.FieldModel.Value = entry.Text;
                    ModuleHelper.CurrentModuleSharedInfoModel.CasePropertiesDic[entry.FieldModel.Identifier] = entry.FieldModel.Value;
                }
                // The final page of a sign-up journey submits the fields and, on success, opens
                // the finish modal with the response. ModuleHelper.Next is never called on this
                // path, and a failed submit only ends processing.
                if (IsFinal && ModuleHelper.CurrentIsSignUpJourney)
                {
                    var responseModel = await _signUpBusiness.Submit(new SignUpSubmitModel {Fields = ViewModel.ModuleModel.Fields});
                    ProcessEnd(sender, false);
                    if (responseModel != null && responseModel.ReturnCode == ReturnCodes.Success)
                    {
                        var page = SignUpFinishModalPageXaml.Build(ModuleHelper.CurrentMobileConfigDto.SignUpFinishModule, responseModel);
                        await Navigation.PushModalAsync(page);
                        page.Process();
                    }
                    return;
                }

                // A null location check ends processing with no message. false asks the user
                // whether to go on; a yes continues with location disabled for the quality check,
                // and true continues normally.
                var locationEnabled = true;
                var checkLocation = await PermissionHelper.CheckLocation();
                if (checkLocation != null)
                {
                    if (checkLocation == false)
                    {
                        if (!await NotifyHelper.TryNotifyYesOrNo("MessageErrorNoLocation"))
                        {
                            ProcessEnd(sender, false);
                            return;
                        }
                        locationEnabled = false;
                    }
                }
                else
                {
                    ProcessEnd(sender, false);
                    return;
                }

                var qualityCheckModel = await QualityCheckHelper.BuildDefault(locationEnabled);
                var formDataSubmitResponseModel = await ModuleHelper.ProcessFormDataSubmit(_formDataBusiness, new FormDataSubmitModel
                {
                    AccessCode = ViewModel.AccessCode,
                    QualityCheckModel = qualityCheckModel,
                    Fields = ViewModel.ModuleModel.Fields,
                    AccountId = ModuleHelper.CurrentAccountId,
                    CustomerId = ModuleHelper.CurrentCustomerId,
                    PackageId = ModuleHelper.CurrentPackageId
                });
                if (formDataSubmitResponseModel == null || formDataSubmitResponseModel.ReturnCode != ReturnCodes.Success)
                {
                    ProcessEnd(sender, false);
                    return;
                }
                // The package id is replaced only by a positive value and the birth date only by a
                // non-empty one.
                if (formDataSubmitResponseModel.PackageId > 0)
                {
                    ModuleHelper.SetCurrentPackageId(formDataSubmitResponseModel.PackageId);
                }
                if (!string.IsNullOrEmpty(formDataSubmitResponseModel.BirthDate))
                {
                    ModuleHelper.SetCurrentBirthDate(formDataSubmitResponseModel.BirthDate);
                }
            }
            // Reached for read-only modules as well as after a successful form-data submit.
            await ModuleHelper.Next(WizardBusiness, ViewModel.ModuleModel.ModuleIdentifier, null, true);
            ProcessEnd(sender, false);
        }

        public override void AddProgressHeader(IList<int> all, int current)
        {
            base.AddProgressHeader(all, current);

            // Cleared first so that repeated calls leave a single header.
            StackLayoutProgressHeader.Children.Clear();
            StackLayoutProgressHeader.Children.Add(MyProgressHeaderWithNavXaml.Build(this, all, current, ViewModel.Title));
        }

        /// <summary>
        /// For an editable module, copies text into the field model only for controls whose
        /// validation behaviors are all valid; invalid controls keep their previous value. For a
        /// read-only module it returns null.
        /// </summary>
        protected override object CacheModelBuild()
        {
            if (!ViewModel.ModuleModel.IsReadonly)
            {
                foreach (var control in _controls)
                {
                    var isValid = true;
                    foreach (var behavior in control.Behaviors)
                    {
                        if (behavior is ValidationEntryBaseBehavior validationEntryBaseBehavior && !validationEntryBaseBehavior.IsValid)
                        {
                            isValid = false;
                            break;
                        }
                    }
                    if (isValid)
                    {
                        control.FieldModel.Value = control.Text;
                    }
                }
                return ViewModel.ModuleModel;
            }
            return null;
        }

        /// <summary>
        /// Evaluates a validation against this page's controls after the base check; a base result
        /// of false ends it at once. ActionDetails keys and values are compared ignoring case.
        /// </summary>
        public override async Task<bool> ProcessCasePropertyValidation(ModuleModelCasePropertyValidation validation, bool showMessage)
        {
            var res = await base.ProcessCasePropertyValidation(validation, showMessage);
            if (!res)
            {
                return false;
            }

            var controls = new List<MyValidationEntryBase>();
            // If any source has no control on this page, the method returns true without recording
            // a result. When Sources is null or empty the list stays empty, so FillOneOfMultiple
            // and ExpectAtLeastOneFieldHasGivenValue fail and BanOptions passes.
            if (validation.Sources?.Count > 0)
            {
                controls = _controls.Where(x => validation.Sources.Contains(x.FieldModel.Identifier)).ToList();
                if (controls.Count != validation.Sources.Count)
                {
                    return true;
                }
            }

            if (validation.ActionType == ModuleModelCasePropertyValidationActionType.FillOneOfMultiple)
            {
                // Exactly one source may be filled. Example: three sources with two filled give 2,
                // not 1, so the validation fails.
                res = controls.Count(x => !string.IsNullOrEmpty(x.Text)) == 1;
            }
            else if (validation.ActionType == ModuleModelCasePropertyValidationActionType.BanOptions)
            {
                // Fails if any source text equals a banned key.
                res = controls.All(x => validation.ActionDetails.All(y => !y.Key.EqualsIngoreCase(x.Text)));
            }
            else if (validation.ActionType == ModuleModelCasePropertyValidationActionType.ExpectAtLeastOneFieldHasGivenValue)
            {
                // Keys are field identifiers and values the expected text. The error message waits
                // until every source has text, so partial input is never reported.
                res = controls.Any(x => validation.ActionDetails.Any(y => y.Key.EqualsIngoreCase(x.FieldModel.Identifier) && y.Value.EqualsIngoreCase(x.Text)));
                showMessage = showMessage && controls.All(x => !string.IsNullOrEmpty(x.Text));
            }

            // Other action types record the base result, which is true at this point.
            ValidationSetIsValid(validation, res);

            if (showMessage && !res)
            {
                if (string.IsNullOrEmpty(validation.ErrorMessage))
                {
                    await NotifyHelper.TryNotifyError();
                }
                else
                {
                    await NotifyHelper.TryNotifyErrorMessage(validation.ErrorMessage);
                }
            }

            return res;
        }

        /// <summary>
        /// Applies a rule to its target controls on this page. Current control text overrides the
        /// shared case properties for any identifier present on the page. The first matching
        /// ActionDetails item is applied, and the method returns after it.
        /// </summary>
        public override void ProcessCasePropertyRule(ModuleModelCasePropertyRule rule)
        {
            base.ProcessCasePropertyRule(rule);

            var controls = new List<MyValidationEntryBase>();
            if (rule.Targets?.Count > 0)
            {
                controls = _controls.Where(x => rule.Targets.Contains(x.FieldModel.Identifier)).ToList();
            }

            var invariantCasePropertiesDic = ModuleHelper.CurrentModuleSharedInfoModel.CasePropertiesDic;
            var variableCasePropertiesDic = new Dictionary<string, string>();
            foreach (var control in _controls)
            {
                variableCasePropertiesDic[control.FieldModel.Identifier] = control.Text;
            }
            // A rule without sources, or with no targets among this page's controls, does nothing
            // beyond the base call.
            if (rule.Sources.Count > 0 && controls.Count > 0)
            {
                foreach (var item in rule.ActionDetails)
                {
                    // A key holds one value per source, split on "||||" and matched by position,
                    // so the counts must be equal. An empty key is a single empty value for a
                    // one-source rule.
                    var keys = string.IsNullOrEmpty(item.Key) ? new[] { string.Empty } : item.Key.ToStringArray("||||");
                    var isSatisfied = keys.Length == rule.Sources.Count;
                    if (isSatisfied)
                    {
                        for (var i = 0; i < rule.Sources.Count; i++)
                        {
                            var key = rule.Sources[i];
                            var value = keys[i];
                            // "*" matches any value. Example: with sources [A, B], the key
                            // "yes||||*" holds when A is "yes" in any case, whatever B holds.
                            if (value == "*")
                            {
                                continue;
                            }

                            if (variableCasePropertiesDic.ContainsKey(key))
                            {
                                if (variableCasePropertiesDic[key].EqualsIngoreCase(value))
                                {
                                    continue;
                                }
                            }
                            else if (invariantCasePropertiesDic.ContainsKey(key))
                            {
                                if (invariantCasePropertiesDic[key].EqualsIngoreCase(value))
                                {
                                    continue;
                                }
                            }

                            // Reached when the value differs, or when the source is found in
                            // neither dictionary.
                            isSatisfied = false;
                        }
                    }

                    if (isSatisfied)
                    {
                        foreach (var control in controls)
                        {
                            // The item value selects the option group; the field model's stored
                            // value is then applied again against the new options.
                            if (rule.ActionType == ModuleModelCasePropertyRuleActionType.UpdateTargetOptionGroup)
                            {
                                control.Refresh(item.Value);
                                control.SetValue(control.FieldModel.Value, false);
                            }
                            else if (rule.ActionType == ModuleModelCasePropertyRuleActionType.ShowHideTarget)
                            {
                                // An unparseable value hides the target. Hidden targets are
                                // cleared, and every target re-runs its validators so that
                                // required checks follow the new state.
                                bool.TryParse(item.Value, out var visibility);
                                control.IsVisible = visibility;
                                if (!visibility)
                                {
                                    control.SetValue(string.Empty, false);
                                }
                                control.TriggerValidates();
                            }
                        }

                        return;
                    }
                }
            }
        }
    }
}
