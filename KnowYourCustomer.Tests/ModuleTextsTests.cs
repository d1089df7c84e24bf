using System.Collections.Generic;
using System.Linq;
using TALNEVEX.Mobile.Modules;
using Xunit;

namespace KnowYourCustomer.Tests
{
    public class ModuleTextsTests
    {
        [Fact]
        public void Localize_FillsTextsFromTheEmbeddedResource_AndKeepsTextsWithoutKey()
        {
            var module = new DocumentUploadModuleModel
            {
                NameKey = "TitleSelfie",
                TitleKey = "Title Proof Of Address",
                Description = "given",
                TextKey = "AcceptableDocumentPassport",
            };

            module.Localize("fr");

            Assert.Equal("Selfie", module.Name);
            Assert.Equal("Proof of Address", module.Title);
            Assert.Equal("given", module.Description);
            Assert.Equal("Passport", module.Text);
        }

        [Fact]
        public void FinishModule_Localize_FillsTheProgressTextsThatHaveAKey()
        {
            var module = new FinishModuleModel
            {
                Progressing = new FinishModuleThankYouModel
                {
                    Texts = new List<FinishModuleTextModel> { new FinishModuleTextModel { TextKey = "StatusDenied" }, new FinishModuleTextModel { Text = "given" } },
                },
            };

            module.Localize("fr");

            Assert.Equal(new[] { "Denied", "given" }, module.Progressing.Texts.Select(x => x.Text));
        }

        [Fact]
        public void ProcessCaseProperties_AppliesTheFirstMatchingUpdate_ThenFillsThePlaceholder()
        {
            var module = new FormDataModuleModel
            {
                Name = "Passport",
                Description = "Please enter your {0}",
                FieldUpdateList = new List<ModuleModelFieldUpdate>
                {
                    new ModuleModelFieldUpdate { SourceCaseProperties = new Dictionary<string, string> { ["Country"] = "GBR" }, Name = "Licence" },
                    new ModuleModelFieldUpdate { SourceCaseProperties = new Dictionary<string, string> { ["country"] = "*" }, Name = "Identity card", ErrorMessageMandatory = "{0} is required" },
                    new ModuleModelFieldUpdate { Name = "Never" },
                },
            };

            module.ProcessCaseProperties(new Dictionary<string, string> { ["Country"] = "CHN" });

            Assert.Equal("Identity card", module.Name);
            Assert.Equal("Please enter your Identity card", module.Description);
            Assert.Equal("Identity card is required", module.ErrorMessageMandatory);
        }
    }
}
