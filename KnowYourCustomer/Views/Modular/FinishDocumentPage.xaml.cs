/*
 * Builds a document-submission page from two module lists and sends the collected modules once
 * everything checks out. Init turns each document module into an upload control and each
 * geolocation module into a status control. It also renders the terms-and-conditions text runs and
 * a grid of acceptable document types. The Upload button then runs ProcessFinish. It validates the
 * controls, saves uploads left in Warning status, prepares a quality-check model, and awaits
 * Finish with a token that the progress bar's cancel button can trip. The control lists stay empty
 * until Init runs, so OnAppearing and validation only see what Init built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.XamarinForms.Toolkit;
using FormsVideoLibrary;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using KnowYourCustomer.Businesses;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Models;
using KnowYourCustomer.Views.Control;
using KnowYourCustomer.Views.Modal;
using TALNEVEX.Mobile.Core.Models;
using TALNEVEX.Mobile.Modules;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media.Abstractions;
using Newtonsoft.Json;
using KnowYourCustomer.Views.Modular;

namespace KnowYourCustomer.Views.Modular
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FinishDocumentPage : FinishDocumentPageXaml
	{
		private readonly DocumentBusiness _documentBusiness = new DocumentBusiness();
		/// <summary>
		/// Filled by Init in the order of _documentModules; OnAppearing reads the first entry to
		/// decide whether to show the selfie tip.
		/// </summary>
		private readonly IList<MyDocumentUploadXaml> _myDocumentUploads = new List<MyDocumentUploadXaml>();
		/// <summary>
		/// Non-document controls built by Init; ValidateModules checks their CommonStatus.
		/// </summary>
		private readonly IList<ControlBase> _commonStatusControls = new List<ControlBase>();
		private readonly IList<DocumentUploadModuleModel> _documentModules;
		private readonly IList<ModuleModel> _normalModules;
		/// <summary>
		/// Holds the token of the finish attempt in progress and is null otherwise, so the cancel
		/// handler's ?. makes a click between attempts do nothing.
		/// </summary>
		private CancellationTokenSource _cancelTokenSource;
		/// <summary>
		/// Built on the first attempt that passes the location check, then reused, so later
		/// attempts skip the location prompt.
		/// </summary>
		private QualityCheckModel _qualityCheckModel;
		private bool _timeEnd;
		private MyDocumentUploadXaml _tipMyDocumentUpload;
		/// <summary>
		/// Makes the tip show only on the first appearance, not when the page reappears after its
		/// modal pages close.
		/// </summary>
		private bool _hasAppeared;

		/// <summary>
		/// Re-evaluated on every access. An upload is required when its module is not skipable or
		/// when CheckIsCustomizedMandatory returns true, so a skipable module can still be
		/// required.
		/// </summary>
		private IList<MyDocumentUploadXaml> RequiredMyDocumentUploads => _myDocumentUploads
			.Where(x => !x.ViewModel.ModuleModel.IsSkipable || x.CheckIsCustomizedMandatory()).ToList();

		public FinishDocumentPage(
			IList<DocumentUploadModuleModel> documentModules,
			IList<ModuleModel> normalModules)
		{
			InitializeComponent();
			CommonPrepareProgressBar();

			if (ContentViewCommonProgressBar != null)
			{
				// Cancelling only signals the token; the attempt stops only where that token is
				// observed.
				ContentViewCommonProgressBar.CancelClicked += (sender, args) =>
				{
					_cancelTokenSource?.Cancel();
				};
			}
			_documentModules = documentModules;
			_normalModules = normalModules;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (!_hasAppeared)
			{
				_hasAppeared = true;

				if (_myDocumentUploads.Count > 0)
				{
					MyDocumentUploadXaml myDocumentUploadXaml = _myDocumentUploads[0];

					// The tip appears only when the first upload's page type starts with the
					// selfie type, compared case-insensitively.
					if (myDocumentUploadXaml.ViewModel.PageType.StartsWithIgnoreCase(ModuleHelper.TypeSelfie))
					{
						RefreshTip(myDocumentUploadXaml.ViewModel, myDocumentUploadXaml);
					}
				}
			}
		}

		public bool MyCameraSettingVisible => MyCameraSetting.IsVisible;

		public void DocumentDisplay(string source, bool isVideo = false)
		{
			if (isVideo)
			{
				VideoPlayer.Source = null;
				VideoPlayer.AutoPlay = true;
				// The stored source name is turned into a file path by WizardBusiness.FilePathGet
				// before loading.
				VideoPlayer.Source = VideoSource.FromFile(WizardBusiness.FilePathGet(source));
				ContentViewVideoDisplay.IsVisible = true;
			}
			else
			{
				ImageDisplay.Source = null;
				ImageDisplay.Source = ImageSource.FromFile(WizardBusiness.FilePathGet(source));
				ContentViewImageDisplay.IsVisible = true;
			}
		}

		public void UpdateStatus()
		{
			ModuleHelper.UpdateStatus(ViewModel.ModuleModel);
		}

		public async Task Init()
		{
			// Each inner list becomes one horizontal line of labels. A line made of a single blank
			// run becomes an 8-unit spacer. A run with a Uri is tinted primary and opens
			// UriPreviewPage modally when tapped.
			if (ViewModel.ModuleModel.TermAndCondtionTexts != null)
			{
				Color colorDark = (Color) Application.Current.Resources["ColorDark"];
				Color colorPrimary = (Color) Application.Current.Resources["ColorPrimary"];

				foreach (IList<FinishModuleTextModel> finishModuleTextModels in ViewModel.ModuleModel.TermAndCondtionTexts)
				{
					if (finishModuleTextModels != null)
					{
						StackLayout stackLayout = new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							Spacing = 0,
							Margin = 0,
							Padding = 0
						};

						if (finishModuleTextModels.Count == 1 && string.IsNullOrWhiteSpace(finishModuleTextModels[0].Text))
						{
							stackLayout.HeightRequest = 8;
						}
						else
						{
							foreach (FinishModuleTextModel textModel in finishModuleTextModels)
							{
								Label label = new Label
								{
									Text = textModel.Text
								};

								if (!String.IsNullOrEmpty(textModel.Uri))
								{
									label.TextColor = colorPrimary;
									label.GestureRecognizers.Add(new TapGestureRecognizer
									{
										Command = new Command(async () =>
										{
											await Navigation.PushModalAsync(new UriPreviewPage(textModel.Uri));
										})
									});
								}
								else
								{
									label.TextColor = colorDark;
								}

								stackLayout.Children.Add(label);
							}
						}

						StackLayoutTermAndCondtionTexts.Children.Add(stackLayout);
					}
				}
			}

			// The upload text falls back to the translation when null or empty. The Next and
			// Submit texts fall back only when null, so an empty configured value shows an empty
			// button.
			ButtonUpload.Text = string.IsNullOrEmpty(ViewModel.ModuleModel.UploadText) ? "Upload".Translate() : ViewModel.ModuleModel.UploadText;
			ButtonPopupTermAndCondtion.Text = ModuleHelper.CurrentMobileConfigDto.NextText ?? "Next".Translate();
			ButtonPopupTermAndConditionSubmit.Text = ModuleHelper.CurrentMobileConfigDto.SubmitText ?? "Submit".Translate();

			// Only one of the two buttons is made visible: Upload when there is no popup title,
			// otherwise the popup Next button.
			if (string.IsNullOrEmpty(ViewModel.ModuleModel.PopupTermAndCondtionTitle))
			{
				ButtonUpload.IsVisible = true;
			}
			else
			{
				ButtonPopupTermAndCondtion.IsVisible = true;
			}

			string documentText = ViewModel.ModuleModel.DocumentConfig.Text;

			if (!String.IsNullOrEmpty(documentText))
			{
				LabelDocumentText.Text = documentText;
				LabelDocumentText.IsVisible = true;
			}

			List<KeyValuePair<string, IList<string>>> acceptableDocumentTypesDic = new List<KeyValuePair<string, IList<string>>>();

			// Controls are built one at a time, so the layout keeps the module order. Acceptable
			// types are kept as a list of title/type pairs, so duplicate titles each get their own
			// column.
			foreach (DocumentUploadModuleModel module in _documentModules)
			{
				MyDocumentUploadXaml myDocumentUploadXaml = await MyDocumentUploadXaml.Build(this, module);
				StackLayoutDocuments.Children.Add(myDocumentUploadXaml);
				_myDocumentUploads.Add(myDocumentUploadXaml);

				if (module.AcceptableDocumentTypes?.Count > 0)
				{
					acceptableDocumentTypesDic.Add(new KeyValuePair<string, IList<string>>(module.Title, module.AcceptableDocumentTypes));
				}
			}

			foreach (ModuleModel moduleModel in _normalModules)
			{
				ControlBase controlBase = null;

				// Only geolocation tagging modules produce a control; any other normal module adds
				// nothing to the page.
				if (moduleModel is GeolocationTaggingModuleModel geolocationTaggingModuleModel)
				{
					controlBase = await GeolocationTaggingControlXaml.Build(this, geolocationTaggingModuleModel);
				}

				if (controlBase != null)
				{
					StackLayoutDocuments.Children.Add(controlBase);
					_commonStatusControls.Add(controlBase);
				}
			}

			if (acceptableDocumentTypesDic.Count > 0)
			{
				ButtonAcceptableDocumentTypes.IsVisible = true;

				// Column 0 lists the distinct document types in first-seen order, with one column
				// per module after it. Row 0 holds module titles, and row i+1 marks with a circle
				// each module that accepts type i. With 2 modules, columnCount is 3 and width is
				// 100/4 = 25, so the columns are 50:25:25 star.
				List<string> documentTypes = acceptableDocumentTypesDic.SelectMany(x => x.Value).Distinct().ToList();
				int columnCount = acceptableDocumentTypesDic.Count + 1;
				double width = 100d / (columnCount + 1);

				GridAcceptableDocumentTypes.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = new GridLength(width * 2, GridUnitType.Star)
				});

				foreach (KeyValuePair<string, IList<string>> kvp in acceptableDocumentTypesDic)
				{
					GridAcceptableDocumentTypes.ColumnDefinitions.Add(new ColumnDefinition
					{
						Width = new GridLength(width, GridUnitType.Star)
					});
				}

				for (int i = 0; i < acceptableDocumentTypesDic.Count; i++)
				{
					KeyValuePair<string, IList<string>> kvp = acceptableDocumentTypesDic[i];

					Label label = new Label
					{
						Text = kvp.Key,
						HorizontalOptions = LayoutOptions.Center,
						HorizontalTextAlignment = TextAlignment.Center,
						FontSize = 12
					};
					GridAcceptableDocumentTypes.Children.Add(label);
					Grid.SetColumn(label, i + 1);
				}

				for (int i = 0; i < documentTypes.Count; i++)
				{
					string documentType = documentTypes[i];

					Label label = new Label
					{
						Text = documentType,
						VerticalOptions = LayoutOptions.Center,
						FontSize = 12
					};
					GridAcceptableDocumentTypes.Children.Add(label);
					Grid.SetRow(label, i + 1);

					for (int j = 0; j < acceptableDocumentTypesDic.Count; j++)
					{
						KeyValuePair<string, IList<string>> kvp = acceptableDocumentTypesDic[j];

						if (kvp.Value.Contains(documentType))
						{
							MyCircleView myCircleView = new MyCircleView
							{
								BackgroundColor = App.ColorPrimaryDark,
								HorizontalOptions = LayoutOptions.Center,
								VerticalOptions = LayoutOptions.Center
							};
							GridAcceptableDocumentTypes.Children.Add(myCircleView);
							Grid.SetRow(myCircleView, i + 1);
							Grid.SetColumn(myCircleView, j + 1);
						}
					}
				}
			}
		}

		private async void ButtonUpload_OnClicked(object sender, EventArgs e)
		{
			await ProcessFinish(sender);
		}

		/// <summary>
		/// Steps run in this order: validate, save Warning uploads, start the progress state, check
		/// location, then finish. A failure at any step ends the attempt there.
		/// </summary>
		private async Task ProcessFinish(object sender)
		{
			if (!await ValidateModules())
			{
				return;
			}

			foreach (MyDocumentUploadXaml myDocumentUploadXaml in _myDocumentUploads)
			{
				// A failed save aborts before ProcessStart, so no progress state needs undoing.
				if (myDocumentUploadXaml.Status == CommonStatus.Warning &&
					!await myDocumentUploadXaml.SharedSave(true))
				{
					return;
				}
			}

			int timeLimitationSeconds = ConstantHelper.DefaultTimeoutSeconds;
			bool success = false;

			// The progress state starts before the location check, so each early return below
			// calls ProcessEnd first.
			ProcessStart(sender, true);

			if (_qualityCheckModel == null)
			{
				bool locationEnabled = true;

				// check location
				bool? permissionLocatonOn = await PermissionHelper.CheckLocation();

				// Null means the permission check gave no answer, and the attempt stops. False
				// asks whether to go on without location; "yes" builds the quality-check model
				// with location disabled.
				if(permissionLocatonOn == null)
				{
					ProcessEnd(sender, true);
					return;
				}
				else if (permissionLocatonOn == false)
				{
					if(await NotifyHelper.TryNotifyYesOrNo("MessageErrorNoLocation"))
					{
						locationEnabled = false;
					}
					else
					{
						ProcessEnd(sender, true);
						return;
					}
				}


				_qualityCheckModel = await QualityCheckHelper.BuildDefault(locationEnabled);
			}

			_cancelTokenSource = new CancellationTokenSource();

			try
			{
				// Shows the cancel option with a limit of DefaultTimeoutSeconds.
				ContentViewCommonProgressBar?.Cancellable(true, timeLimitationSeconds);
				success = await Finish(_cancelTokenSource.Token);
				_cancelTokenSource = null;
			}
			catch (OperationCanceledException ex)
			{
				// A cancelled attempt is only logged and shows no error dialog; success stays
				// false, so the failure branch runs.
				LogHelper.LogError(ex);
			}
			catch (Exception e)
			{
				// For any other failure, the cancel option is hidden and a generic error is shown.
				LogHelper.LogError(e);
				_cancelTokenSource = null;
				ContentViewCommonProgressBar?.Cancellable(false);

				await NotifyHelper.TryNotifyError();
			}

			_cancelTokenSource = null;

			if (success)
			{
				// Without a ThankYou config, a translated thank-you notice is shown and the app
				// returns to its root page; otherwise ThankYouPage is pushed modally.
				if (ViewModel.ModuleModel.ThankYou == null)
				{
					await NotifyHelper.TryNotify("ThankYou", true);
					ProcessEnd(sender, true);
					App.GoToRoot(true, true);
				}
				else
				{
					ProcessEnd(sender, true);
					await Navigation.PushModalAsync(
						ThankYouPageXaml.Build(ViewModel.ModuleModel.ThankYou));
				}
			}
			else
			{
				ProcessEnd(sender, true);
				// Binds the Upload button's IsEnabled back to DoesAgreeTerms after a failed
				// attempt.
				ButtonUpload.SetBinding(IsEnabledProperty, nameof(ViewModel.DoesAgreeTerms));
			}
		}

		/// <summary>
		/// Stops at the first problem and shows one message for it. Checks run in this order:
		/// required uploads (missing data, then Error status), optional uploads via group rules,
		/// status controls, then module failures recorded in ModuleHelper.
		/// </summary>
		private async Task<bool> ValidateModules()
		{
			foreach (MyDocumentUploadXaml myDocumentUploadXaml in RequiredMyDocumentUploads)
			{
				if (!CheckHasData(myDocumentUploadXaml))
				{
					// Name is preferred over Title. A custom mandatory message is used as a format
					// string with the title as {0}.
					string title = myDocumentUploadXaml.ViewModel.ModuleModel.Name ??
								   myDocumentUploadXaml.ViewModel.ModuleModel.Title;

					if (string.IsNullOrEmpty(myDocumentUploadXaml.ViewModel.ModuleModel.ErrorMessageMandatory))
					{
						await NotifyHelper.TryNotifyErrorFormat("MessageErrorDocumentRequired", title);
					}
					else
					{
						await NotifyHelper.TryNotifyErrorMessage(string.Format(myDocumentUploadXaml.ViewModel.ModuleModel.ErrorMessageMandatory, title));
					}

					return false;
				}

				if (myDocumentUploadXaml.Status == CommonStatus.Error)
				{
					await NotifyHelper.TryNotifyErrorFormat("MessageErrorDocumentError", myDocumentUploadXaml.ViewModel.ModuleModel.Title);

					return false;
				}
			}

			// Optional uploads are the ones whose ModuleIdentifier matches no required upload.
			// ModuleHelper.ProcessGroup gets each one's identifier and whether it has data; a
			// false result blocks the upload.
			foreach (MyDocumentUploadXaml myDocumentUploadXaml in _myDocumentUploads.Where(x =>
				RequiredMyDocumentUploads.All(y =>
					y.ViewModel.ModuleModel.ModuleIdentifier != x.ViewModel.ModuleModel.ModuleIdentifier)))
			{
				bool hasData = CheckHasData(myDocumentUploadXaml);

				if (!await ModuleHelper.ProcessGroup(myDocumentUploadXaml.ViewModel.ModuleModel.ModuleIdentifier, hasData))
				{
					return false;
				}
			}

			foreach (ControlBase controlBase in _commonStatusControls)
			{
				// Controls whose view model has no module model are not checked.
				ModuleModel moduleModel = controlBase.ViewModel.GetModuleModel();

				if (moduleModel != null)
				{
					// Error status fails for any module; a status other than Success fails only
					// modules that are not skipable.
					if (controlBase.ViewModel.CommonStatus == CommonStatus.Error)
					{
						await NotifyHelper.TryNotifyErrorFormat("MessageErrorDocumentError", moduleModel.Title);

						return false;
					}

					if (!moduleModel.IsSkipable && controlBase.ViewModel.CommonStatus != CommonStatus.Success)
					{
						await NotifyHelper.TryNotifyErrorFormat("MessageErrorDocumentRequired", moduleModel.Title);

						return false;
					}
				}
			}

			// Any failure recorded by ModuleHelper blocks the upload; the values are joined with
			// ", " into one message.
			IDictionary<string, string> moduleIdentifierError = ModuleHelper.ModuleStatusGetFail();

			if (moduleIdentifierError.Count > 0)
			{
				await NotifyHelper.TryNotifyErrorFormat("MessageErrorModuleFail", string.Join(", ", moduleIdentifierError.Values));

				return false;
			}

			return true;
		}

		private static bool CheckHasData(MyDocumentUploadXaml documentUpload)
		{
			// Success, InProgress and Warning all count as having data. An upload still in
			// progress passes the required check, and Warning uploads are saved later in
			// ProcessFinish.
			return documentUpload.Status == CommonStatus.Success || documentUpload.Status == CommonStatus.InProgress ||
				   documentUpload.Status == CommonStatus.Warning;
		}
	}
}
