/*
 * Shows the document-upload steps of the current flow as HTML in a web view, along with an
 * optional description, and lets the user move to the next module. The constructor only applies
 * style and help-icon settings. Init must be called afterwards to fill the web view and the
 * description label. Next passes control to ModuleHelper with this page's module identifier, and
 * the hardware back button is swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.XamarinForms.Platform;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Services;
using KnowYourCustomer.ViewModels;
using KnowYourCustomer.Views.Modal;
using TALNEVEX.Mobile.Modules;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Modular
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InformationPage : InformationPageXaml
    {
        public InformationPage()
        {
            InitializeComponent();

            // The corner radius is only overridden for a configured style with a positive radius.
            // A null style or a zero radius keeps the XAML value.
            if (App.MyConfig.MyStyle?.ButtonRadius > 0)
            {
                FrameNext.CornerRadius = App.MyConfig.MyStyle.ButtonRadius;
            }

            // A null help config counts as disabled, so the icon's opacity is left unchanged.
            if (ModuleHelper.CurrentHelpConfigModel?.Enabled ?? false)
            {
                ImageHelpIcon.Opacity = 1;
            }
        }

        public void Init()
        {
            WebViewHtml.Source = EncapsulateWebViewSourceForHtml(ConcateDocumentUploadHtml());

            ProcessDescription();
        }

        public override void AddProgressHeader(IList<int> all, int current)
        {
        }

        private async void ButtonNext_OnClicked(object sender, EventArgs e)
        {
            ProcessStart(sender);
            await ModuleHelper.Next(
                WizardBusiness,
                ViewModel.ModuleModel.ModuleIdentifier);
            ProcessEnd(sender);
        }

        private void ProcessDescription()
        {
            var description = ModuleHelper.InitLoginModuleModel?.Config?.Description;
            LabelDescription.Text = description;
            // Hidden for a null or empty description, so no blank label takes up space.
            LabelDescription.IsVisible = !string.IsNullOrEmpty(description);
        }

        private string ConcateDocumentUploadHtml()
        {
            var html = string.Empty;

            // A null CurrentModules leaves the list null, so the method returns an empty string.
            var documentUploadList = ModuleHelper.CurrentModules
                ?.Where(x => x.ModuleType == ModuleType.DocumentUpload)
                .Cast<DocumentUploadModuleModel>().ToList();

            if (documentUploadList != null)
            {
                // Filtering happens only when DisplayModules has entries. If it is null or empty,
                // every document-upload module is listed.
                if (ViewModel.ModuleModel.DisplayModules?.Count > 0)
                {
                    documentUploadList = documentUploadList.Where(
                            x => ViewModel.ModuleModel.DisplayModules.Contains(x.ModuleIdentifier))
                        .ToList();
                }

                for (int i = 0; i < documentUploadList.Count; i++)
                {
                    var documentUpload = documentUploadList[i];
                    // Only the last table gets no bottom margin. With three items, indexes 0 and 1
                    // get 10px and index 2 gets 0.
                    var marginBottom = i == documentUploadList.Count - 1 ? "0" : "10px";

                    var item =
                        $"<table style='margin-bottom: {marginBottom}'><tr>" +
                        "<td width='25' valign='top'><img height='20' src='icon_document.png' /></td>" +
                        "<td>" +
                        $"<div style='margin-bottom: 5px; font-size: 16px; font-weight: bold; color: {ConstantHelper.ToRgbString(App.ColorPrimaryDark)};'>{documentUpload.Title}</div>" +
                        $"<div style='font-size: 14px; color: {ConstantHelper.ToRgbString(App.ColorGrayLight)};'>{documentUpload.DescriptiveTextHtml}</div>" +
                        "</td>" +
                        "</tr></table>";

                    html += item;
                }
            }

            return html;
        }

        private static HtmlWebViewSource EncapsulateWebViewSourceForHtml(string html)
        {
            // The CSS braces are doubled because this is an interpolated string.
            html = $@"
<html>
<head>
    <meta charset='utf-8' />
    <style type='text/css'>
        html, body, p, table{{ padding: 0; margin: 0; font-family: 'Arial'; }}
        ul{{ padding: 0 0 0 15px; margin:0; }}
        table{{ width: 100%; }}
        p{{ padding: 2px 0;}}
    </style>
</head>
<body>
{html}
</body>
</html>";

            // BaseUrl comes from the platform's IBaseUrl service, so relative references such as
            // icon_document.png resolve against it.
            return new HtmlWebViewSource
            {
                BaseUrl = DependencyService.Get<IBaseUrl>().Get(),
                Html = html
            };
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the page cannot be left with the back
            // button.
            return true;
        }

        private async void ImageHelpIcon_OnTapped(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(HelpPageXaml.Build());
        }
    }
}
