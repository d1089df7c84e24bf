/*
 * Builds a document form page: Init takes field definitions from the cached module model or from
 * GetData, adds the head and body texts as labels, and creates one validated entry control per
 * field, keeping each in _controls. The first OnAppearing triggers the field validators of the
 * controls present at that moment. ButtonNext waits for pending validation and validates unless
 * the user opted out. SubmitData then copies control text into the field models, builds
 * quality-check data with optional location, submits, and stores the fields in the shared
 * dictionary before the wizard advances. CacheModelBuild and RefreshData also keep controls and
 * field models in step.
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
	[XamlCompilationAttribute(XamlCompilationOptions.Compile)]
	public partial class FormDataDocumentPage : FormDataDocumentPageXaml
	{
		/// <summary>
		/// Every entry created by Init, in field order; validation triggering, submit, caching and
		/// refresh all walk this list.
		/// </summary>
		readonly IList<MyValidationEntryBase> _controls = new List<MyValidationEntryBase>();
		/// <summary>
		/// Makes the validator trigger in OnAppearing run only on the first appearance, not each
		/// time the page is shown again.
		/// </summary>
		private bool _eventAlreadyTriggered;

		readonly FormDataDocumentBusiness _formDataDocumentBusiness = new FormDataDocumentBusiness();

		public FormDataDocumentPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Controls added to _controls after this first run are never triggered here.
			if (!_eventAlreadyTriggered)
			{
				_eventAlreadyTriggered = true;

				foreach (var control in _controls)
				{
					control.TryTriggerFieldValidator();
				}
			}
		}

		public async Task Init()
		{
			// A cached model replaces the whole module model and skips the GetData call; labels
			// and controls are then rebuilt from it.
			var cachedModel = await ViewModel.CacheRecover<FormDataDocumentModuleModel>();

			if (null != cachedModel)
			{
				ViewModel.ModuleModel = cachedModel;
			}
			else
			{
				// True only when Fields is non-null with at least one entry; then only values are
				// requested (NeedFillData false) and merged. A null or empty Fields list requests
				// the full definition.
				var isOnlyVal = ViewModel.ModuleModel.Fields?.Count > 0;

				var data = await _formDataDocumentBusiness.GetData(new FormDataDocumentGetDataModel
				{
					AccessCode = ViewModel.AccessCode,
					CustomerIdentifier = App.MyConfig.CustomerIdentifier,
					NeedFillData = !isOnlyVal
				});

				if (null == data || data.ReturnCode != ReturnCodes.Success)
				{
					// Any failed or null response retries once the user has closed the error (a null
					// response has had its error shown by the call); Init only completes once GetData
					// returns Success.
					if (null != data)
					{
						await NotifyHelper.TryNotifyError(details: data.Messages);
					}
					await Init();

					return;
				}

				if (isOnlyVal)
				{
					// Values are matched to fields by identifier; keys with no matching field are
					// ignored.
					foreach (var fieldVal in data.FieldVals)
					{
						var field = ViewModel.ModuleModel.Fields.FirstOrDefault(x => x.Identifier == fieldVal.Key);

						if (null != field)
						{
							field.Value = fieldVal.Value;
						}
					}
				}
				else
				{
					// Full load: every definition part of the module model is replaced with the
					// response.
					ViewModel.ModuleModel.Fields = data.Fields;
					ViewModel.ModuleModel.HeadTexts = data.HeadTexts;
					ViewModel.ModuleModel.BodyTexts = data.BodyTexts;
					ViewModel.ModuleModel.DocumentIdentifier = data.DocumentIdentifier;
					ViewModel.ModuleModel.NeedSign = data.NeedSign;
					ViewModel.ModuleModel.OptOutField = data.OptOutField;
					ViewModel.ModuleModel.FieldHelpModels = data.FieldHelpModels;
					ViewModel.ModuleModel.SaveFieldIdentifiers = data.SaveFieldIdentifiers;
				}
			}

			if (null != ViewModel.ModuleModel.HeadTexts)
			{
				foreach (var t in ViewModel.ModuleModel.HeadTexts)
				{
					StackLayoutHead.Children.Add(new Label
					{
						Text = t,
						Style = (Style)Application.Current.Resources["StyleLabelText"]
					});
				}
			}

			if (null != ViewModel.ModuleModel.BodyTexts)
			{
				foreach (var t in ViewModel.ModuleModel.BodyTexts)
				{
					StackLayoutBody.Children.Add(new Label
					{
						Text = t,
						Style = (Style)Application.Current.Resources["StyleLabelText"]
					});
				}
			}

			foreach (var fieldModel in ViewModel.ModuleModel.Fields)
			{
				// Behaviors are collected in order: required, custom validator, action, then any
				// type-specific one added in the switch below.
				var validations = new List<ValidationEntryBaseBehavior>();
				if (fieldModel.IsMandatory)
				{
					validations.Add(new ValidationEntryRequiredBehavior());
				}

				if (!string.IsNullOrEmpty(fieldModel.FieldValidator))
				{
					validations.Add(new ValidationEntryValidatorBehavior(fieldModel.FieldValidator, fieldModel.Name));
				}

				if (fieldModel.FieldActionType != null)
				{
					validations.Add(new ValidationEntryActionBehavior(fieldModel.FieldActionType.Value));
				}

				// The opt-out field is placed in the head layout, so it stays visible when the
				// body is hidden.
				var isOptOutField = ViewModel.ModuleModel.OptOutField == fieldModel.Identifier;

				MyValidationEntryBase entry;
				switch (fieldModel.FieldType)
				{
					case FormDataFieldType.Email:
						entry = new MyValidationEntry
						{
							MyEntryText = { Keyboard = Xamarin.Forms.Keyboard.Email }
						};
						validations.Add(new ValidationEntryEmailBehavior());
						break;
					case FormDataFieldType.Date:
						entry = new ValidationEntryDateInput();
						break;
					case FormDataFieldType.Country:
						// A value of "none" is blanked first, then the alpha-2 code is converted
						// to alpha-3 before the display name is looked up.
						fieldModel.Value = CountryHelper.Alpha2ToAlpha3(ProcessIso(fieldModel.Value));
						entry = new MyValidationEntryCountry
						{
							CountryName = await CountryHelper.GetName(fieldModel.Value)
						};
						break;
					case FormDataFieldType.Nationality:
						fieldModel.Value = CountryHelper.Alpha2ToAlpha3(ProcessIso(fieldModel.Value));
						entry = new MyValidationEntryNationality
						{
							NationalityName = await CountryHelper.GetName(fieldModel.Value, true)
						};
						break;
					case FormDataFieldType.Number:
						entry = new MyValidationEntry(true);
						validations.Add(new ValidationEntryNumberBehavior());
						break;
					case FormDataFieldType.Monetary:
						var myValidationEntry = new MyValidationEntry(true);
						entry = myValidationEntry;
						if (!string.IsNullOrEmpty(fieldModel.Tag))
						{
							myValidationEntry.Tag = fieldModel.Tag;
						}
						validations.Add(new ValidationEntryMonetaryBehavior());
						// The stored monetary value is reformatted for editing before it is copied
						// into the entry text further down.
						fieldModel.Value = NumberHelper.FormatMonetaryEdit(fieldModel.Value);
						break;
					case FormDataFieldType.Bool:
						if (isOptOutField)
						{
							entry = new MyValidationEntryBoolText();
							((MyValidationEntryBoolText)entry).MyEntryBool.CheckedChanged += (sender, args) =>
							{
								// Checking the opt-out switch hides the body; ButtonNext_OnClicked
								// reads that hidden body as the opt-out state.
								StackLayoutBody.IsVisible = !((MySwitchText)sender).IsChecked;
							};
						}
						else
						{
							entry = new MyValidationEntryBool();
						}

						break;
					case FormDataFieldType.BoolReverse:
						entry = new MyValidationEntryBoolReverse();
						break;
					case FormDataFieldType.YesNo:
						entry = new MyValidationEntryYesNo();
						break;
					case FormDataFieldType.List:
						entry = new MyValidationEntryList(fieldModel.ValueList.Select(x => x.Option).ToList());
						break;
					default:
						if (fieldModel.IsReadonly)
						{
							entry = new MyValidationEntryDisabled();
						}
						else
						{
							entry = new MyValidationEntry();
						}
						break;
				}

				// Read-only fields get no behaviors, so their validations are neither attached nor
				// passed to ValidationAdd.
				if (!fieldModel.IsReadonly)
				{
					foreach (var validationEntryBaseBehavior in validations)
					{
						validationEntryBaseBehavior.Name = fieldModel.Identifier;
						entry.AddBehaviour(validationEntryBaseBehavior);
						ValidationAdd(validationEntryBaseBehavior);
					}
				}
				else
				{
					entry.IsReadonly = true;
				}

				entry.Title = fieldModel.Name;
				entry.Description = fieldModel.LabelSub;
				entry.FieldModel = fieldModel;

				if (fieldModel.FieldType == FormDataFieldType.Date)
				{
					if (!string.IsNullOrEmpty(fieldModel.Value))
					{
						((ValidationEntryDateInput)entry).Date = fieldModel.Value;
					}
				}
				else if (fieldModel.FieldType == FormDataFieldType.Bool)
				{
					// A missing or unparsable value leaves parsedValue false, so the switch starts
					// unchecked.
					bool.TryParse(fieldModel.Value, out var parsedValue);
					if (entry is MyValidationEntryBool myValidationEntryBool)
					{
						myValidationEntryBool.Value = parsedValue;
					}
					else if (entry is MyValidationEntryBoolText myValidationEntryBoolText)
					{
						myValidationEntryBoolText.Value = parsedValue;
					}
				}
				else if (fieldModel.FieldType == FormDataFieldType.BoolReverse)
				{
					// The control shows the negation: "true" gives false, while a missing or
					// unparsable value gives true.
					bool.TryParse(fieldModel.Value, out var parsedValue);
					((MyValidationEntryBoolReverse)entry).Value = !parsedValue;
				}
				else if (fieldModel.FieldType == FormDataFieldType.YesNo)
				{
					// An empty value leaves the control unset; otherwise it stores "True" or
					// "False", and unparsable text becomes "False".
					if (!string.IsNullOrEmpty(fieldModel.Value))
					{
						bool.TryParse(fieldModel.Value, out var parsedValue);
						((MyValidationEntryYesNo)entry).Value = parsedValue.ToString();
					}
				}
				else if (fieldModel.FieldType == FormDataFieldType.List)
				{
					((MyValidationEntryList)entry).SetValue(fieldModel.Value, true);
				}

				// Text is filled only when the type-specific setters above have not already set
				// it; a null value becomes an empty string.
				if (null == entry.Text)
				{
					entry.Text = fieldModel.Value ?? string.Empty;
				}

				if (fieldModel.IsReadonly)
				{
					entry.IsEnabled = false;
				}

				// If a help model exists for this field, the help page opens modally when the text
				// equals its TriggerValue, ignoring case; with TriggerValue "yes", typing "YES"
				// opens it.
				var helpModel = ViewModel.ModuleModel.FieldHelpModels?.FirstOrDefault(x => x.FieldIdentifier == fieldModel.Identifier);

				if (null != helpModel)
				{
					entry.AttacValueChangeEvent(async (sender, args) =>
					{
						if (string.Equals(args.NewTextValue, helpModel.TriggerValue, StringComparison.OrdinalIgnoreCase))
						{
							await Navigation.PushModalAsync(HelpPageXaml.Build(helpModel.HelpConfig));
						}
					});
				}

				if (isOptOutField)
				{
					StackLayoutHead.Children.Add(entry);
				}
				else
				{
					StackLayoutBody.Children.Add(entry);
				}

				_controls.Add(entry);
			}
		}

		/// <summary>
		/// Rename the "none" 
		/// </summary>
		private static string ProcessIso(string str)
		{
			// Case-insensitive match on "none" returns an empty string; any other value is
			// returned unchanged.
			return (new[] { "none" }.Any(x => x.EqualsIngoreCase(str))) ? "" : str;
		}

		private async void ButtonNext_OnClicked(object sender, EventArgs e)
		{
			// Opt-out is read from the body's visibility, which the opt-out switch controls.
			var isOptOut = !StackLayoutBody.IsVisible;
			// Polls every 1.5 seconds until CheckIsValidating reports no validation in progress.
			while (CheckIsValidating())
			{
				await Task.Delay(1500);
			}

			// When opted out, validation is skipped entirely.
			if (!isOptOut && !Validate())
			{
				// The missing-mandatory message is chosen when any mandatory field's control has
				// empty text; otherwise a generic failure is shown.
				if (_controls.Any(x => x.FieldModel?.IsMandatory == true && string.IsNullOrEmpty(x.Text)))
				{
					await NotifyHelper.TryNotifyError("ValidationFailedMissingMandatory", "ValidationFailedMissingMandatoryTitle");
				}
				else
				{
					await NotifyHelper.TryNotifyError("ValidationFailed");
				}

				return;
			}

			// SubmitData calls ProcessEnd on each failure path before returning false, so an early
			// return here leaves nothing to close; on success ProcessEnd runs after the wizard
			// advances.
			ProcessStart(sender);

			if (!await SubmitData(sender, isOptOut))
			{
				return;
			}

			await ModuleHelper.Next(WizardBusiness, ViewModel.ModuleModel.ModuleIdentifier);

			ProcessEnd(sender);
		}

		/// <summary>
		/// Submit the data.
		/// </summary>
		private async Task<bool> SubmitData(object sender, bool isOptOut)
		{
			// Editable fields take their control text; when opted out, every editable field except
			// the opt-out field is cleared in both the model and the control.
			foreach (var control in _controls)
			{
				if (!control.FieldModel.IsReadonly)
				{
					if (isOptOut && control.FieldModel.Identifier != ViewModel.ModuleModel.OptOutField)
					{
						control.FieldModel.Value = control.Text = string.Empty;
					}
					else
					{
						control.FieldModel.Value = control.Text;
					}
				}
			}

			#region 生成质量检查信息

			var needLocation = true;

			// 检查定位功能
			var canLocation = await PermissionHelper.CheckLocation();

			// A null result from the location check ends processing and aborts the submit without
			// asking the user.
			if (null == canLocation)
			{
				ProcessEnd(sender);

				return false;
			}

			// Without location permission the user is asked whether to continue; agreeing submits
			// with quality data built without location.
			if (!canLocation.Value)
			{
				if (!await NotifyHelper.TryNotifyYesOrNo("MessageErrorNoLocation"))
				{
					ProcessEnd(sender);

					return false;
				}

				needLocation = false;
			}

			var qualityModel = await QualityCheckHelper.BuildDefault(needLocation);

			#endregion 生成质量检查信息

			var submitResult = await ModuleHelper.ProcessFormDataDocumentSubmit(_formDataDocumentBusiness, new FormDataDocumentSubmitModel
			{
				AccessCode = ViewModel.AccessCode,
				QualityCheckModel = qualityModel,
				ModuleModel = ViewModel.ModuleModel,
				CustomerIdentifier = App.MyConfig.CustomerIdentifier,
				StepId = ModuleHelper.CurrentCaseStepId,
				IsOptOut = isOptOut,
				SpecialFields = ViewModel.SpecialFields
			});

			if (submitResult == null || submitResult.ReturnCode != ReturnCodes.Success)
			{
				ProcessEnd(sender);

				return false;
			}

			// The case step id is updated only when the response carries a positive value.
			if (submitResult.CaseStepId > 0)
			{
				ModuleHelper.SetCurrentCaseStepId(submitResult.CaseStepId);
			}

			// Runs only after a successful submit, so the shared dictionary never holds fields
			// from a failed attempt.
			SetFieldsDic(isOptOut);

			return true;
		}

		private void SetFieldsDic(bool isOptOut)
		{
			// Stores a list holding only the opt-out field when opted out, otherwise all fields,
			// under DocumentIdentifier, overwriting any earlier entry for that document.
			if (isOptOut)
			{
				var field = ViewModel.ModuleModel.Fields.FirstOrDefault(x => x.Identifier == ViewModel.ModuleModel.OptOutField);
				if (null != field)
				{
					ModuleHelper.CurrentModuleSharedInfoModel.DocumentFieldsDic[ViewModel.ModuleModel.DocumentIdentifier] = new List<FormDataFieldModel> { field };
				}
			}
			else
			{
				ModuleHelper.CurrentModuleSharedInfoModel.DocumentFieldsDic[ViewModel.ModuleModel.DocumentIdentifier] = ViewModel.ModuleModel.Fields;
			}
		}

		public override void AddProgressHeader(IList<int> all, int current)
		{
			// Cleared first so repeated calls replace the header instead of stacking copies.
			StackLayoutProgressHeader.Children.Clear();
			StackLayoutProgressHeader.Children.Add(MyProgressHeaderWithNavXaml.Build(this, all, current, ViewModel.Title));
		}

		protected override object CacheModelBuild()
		{
			// A control's text is copied into its field model only when all its validation
			// behaviors are valid; invalid controls keep the last stored value, and behaviors of
			// other types are ignored.
			foreach (var control in _controls)
			{
				var result = true;

				foreach (var behavior in control.Behaviors)
				{
					var validationEntryBaseBehavior = behavior as ValidationEntryBaseBehavior;

					if (validationEntryBaseBehavior != null && !validationEntryBaseBehavior.IsValid)
					{
						result = false;

						break;
					}
				}

				if (result)
				{
					control.FieldModel.Value = control.Text;
				}
			}

			return ViewModel.ModuleModel;
		}

		public override async Task RefreshData()
		{
			// Requests values only (NeedFillData false), leaving field definitions and controls as
			// built.
			var resultData = await _formDataDocumentBusiness.GetData(new FormDataDocumentGetDataModel
			{
				AccessCode = ViewModel.AccessCode,
				CustomerIdentifier = App.MyConfig.CustomerIdentifier,
				NeedFillData = false
			});

			// Refreshed values overwrite both the model and the visible text; a failed or null
			// response leaves them as they are.
			if (null == resultData || resultData.ReturnCode != ReturnCodes.Success)
			{
				// The base refresh still runs when the request fails.
				await base.RefreshData();
				return;
			}

			foreach (var fieldVal in resultData.FieldVals)
			{
				var field = ViewModel.ModuleModel.Fields.FirstOrDefault(x => x.Identifier == fieldVal.Key);

				if (null != field)
				{
					field.Value = fieldVal.Value;

					// The control is found by reference to the same field model object set in
					// Init.
					var control = _controls.FirstOrDefault(x => x.FieldModel == field);

					if (null != control)
					{
						control.Text = field.Value ?? string.Empty;
					}
				}
			}

			await base.RefreshData();
		}
	}
}
