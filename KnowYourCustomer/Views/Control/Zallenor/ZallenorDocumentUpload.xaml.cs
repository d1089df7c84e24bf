/*
 * Configures a document-upload view that, after the base initialization, marks its subtitle as
 * required and lists supporting documents as bullet labels. Init runs the base setup first, sets
 * the required symbol, then calls RefreshData, which copies titles from the module model into the
 * view model and rebuilds the supporting-documents stack. CheckIsCustomizedMandatory reports the
 * module as mandatory whenever supporting documents are defined.
 */
using System;
using System.Threading.Tasks;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Views.Modular;
using TALNEVEX.Mobile.Modules;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Views.Control.Zallenor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZallenorDocumentUpload : MyDocumentUploadXaml
    {
        public ZallenorDocumentUpload()
        {
            InitializeComponent();
        }

        protected override async Task Init(FinishDocumentPage page, DocumentUploadModuleModel module)
        {
            await base.Init(page, module);
            // The symbol is set only when the module cannot be skipped, has a subtitle and the
            // shared config supplies a non-empty symbol; otherwise the span keeps its current
            // text.
            if (!module.IsSkipable && !string.IsNullOrEmpty(module.GroupTitleSub) && !string.IsNullOrEmpty(ModuleHelper.CurrentMobileConfigDto.RequiredSymbol))
            {
                LabelGroupTitleSubSpanRequiredSymbol.Text = ModuleHelper.CurrentMobileConfigDto.RequiredSymbol;
            }

            RefreshData();
        }

        public override void RefreshData()
        {
            var dynamicData = ViewModel.ModuleModel;

            // Case properties are processed before the titles are read, so the copied titles are
            // whatever this processing leaves in the module model.
            dynamicData.ProcessCaseProperties(ModuleHelper.CurrentModuleSharedInfoModel.CasePropertiesDic);
            ViewModel.GroupTitle = dynamicData.GroupTitle;
            ViewModel.GroupTitleSub = dynamicData.GroupTitleSub;
            ViewModel.Title = dynamicData.Title;
            
      
            StackLayoutSupportingDocuments.IsVisible = dynamicData.SupportingDocuments != null;
            // Children are rebuilt only when the list has entries; a null or empty list leaves any
            // earlier labels in place.
            if (dynamicData.SupportingDocumentsList?.Count > 0)
            {
                StackLayoutSupportingDocuments.Children.Clear();
                if (dynamicData.SupportingDocuments == null)
                {
                    // This hides the whole control, not only the stack, when a list exists but
                    // SupportingDocuments is null.
                    IsVisible = false;
                    return;
                }
                else
                {
                    IsVisible = true;
                    if (!string.IsNullOrEmpty(dynamicData.SupportingDocuments.SupportingDocumentsStart))
                    {
                        StackLayoutSupportingDocuments.Children.Add(new Label()
                        {
                            Text = dynamicData.SupportingDocuments.SupportingDocumentsStart
                        });
                    }

                    // For items "Passport" and "Bill" this adds "• Passport" and "• Bill" between
                    // the optional start and summary labels.
                    foreach (var item in dynamicData.SupportingDocuments.SupportingDocuments)
                    {
                        StackLayoutSupportingDocuments.Children.Add(new Label()
                        {
                            Text = $"• {item}"
                        });
                    }
                    if (!string.IsNullOrEmpty(dynamicData.SupportingDocuments.SupportingDocumentsSummary))
                    {
                        StackLayoutSupportingDocuments.Children.Add(new Label()
                        {
                            Text = dynamicData.SupportingDocuments.SupportingDocumentsSummary
                        });
                    }
                }
            }
        }

        public override bool CheckIsCustomizedMandatory()
        {
            // This does not check IsSkipable.
            return ViewModel.ModuleModel.SupportingDocuments != null;
        }
    }
}
