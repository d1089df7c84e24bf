/*
 * Abstract base for one step of a mobile journey; each subclass fixes its ModuleType through the
 * constructor. Localize fills the display texts from their resource keys. ProcessCaseProperties
 * then applies the first field update whose source case properties match, and substitutes the
 * module's name into the {0} placeholders of the remaining texts. Localize has to run first,
 * because running it afterwards would overwrite the case-specific texts with plain translations.
 */
namespace TALNEVEX.Mobile.Modules
{
    using System.Collections.Generic;
    using System.Linq;

    using TALNEVEX.Mobile.Modules.Localization;

    public abstract class ModuleModel : ILocalize
    {
        /// <summary>
        /// Initializes a new instance of the ModuleModel class.
        /// </summary>
        protected ModuleModel(ModuleType moduleType)
        {
            // StatusModuleModel, for example, passes ModuleType.Status here.
            this.ModuleType = moduleType;
        }

        public ModuleType ModuleType { get; set; }
        public bool IsSkipable { get; set; }
        public string ModuleIdentifier { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string NameKey { get; set; }
        public string TitleKey { get; set; }
        public string DescriptionKey { get; set; }
        public long CaseStepId { get; set; }
        public string ErrorMessageMandatoryKey { get; set; }
        public string ErrorMessageMandatory { get; set; }
        public string GroupTitleKey { get; set; }
        public string GroupTitle { get; set; }
        public string GroupTitleSubKey { get; set; }
        public string GroupTitleSub { get; set; }

        public IList<ModuleModelFieldUpdate> FieldUpdateList { get; set; }

        /// <summary>
        /// A text changes only when its key is non-empty, otherwise a directly assigned value is
        /// kept. A translation missing from both cultures can set the text to null.
        /// </summary>
        public virtual void Localize(string language)
        {
            if (!string.IsNullOrEmpty(this.NameKey))
            {
                this.Name = LocalizeHelper.Translate(ResourceManagerType.Common, language, this.NameKey);
            }

            if (!string.IsNullOrEmpty(this.TitleKey))
            {
                this.Title = LocalizeHelper.Translate(ResourceManagerType.Common, language, this.TitleKey);
            }

            if (!string.IsNullOrEmpty(this.DescriptionKey))
            {
                this.Description = LocalizeHelper.Translate(ResourceManagerType.Common, language, this.DescriptionKey);
            }

            if (!string.IsNullOrEmpty(this.ErrorMessageMandatoryKey))
            {
                this.ErrorMessageMandatory = LocalizeHelper.Translate(ResourceManagerType.Common, language, this.ErrorMessageMandatoryKey);
            }

            if (!string.IsNullOrEmpty(this.GroupTitleKey))
            {
                this.GroupTitle = LocalizeHelper.Translate(ResourceManagerType.Common, language, this.GroupTitleKey);
            }

            if (!string.IsNullOrEmpty(this.GroupTitleSubKey))
            {
                this.GroupTitleSub = LocalizeHelper.Translate(ResourceManagerType.Common, language, this.GroupTitleSubKey);
            }
        }

        /// <summary>
        /// Nothing happens when FieldUpdateList is null or empty, since the null-conditional Count
        /// compares as false.
        /// </summary>
        public virtual void ProcessCaseProperties(IDictionary<string, string> caseProperties)
        {
            if (this.FieldUpdateList?.Count > 0)
            {
                // Only the first matching update is applied. An update without
                // SourceCaseProperties matches every case, so list order matters.
                var toUpdate = this.FieldUpdateList.FirstOrDefault(x => x.IsMatch(caseProperties));
                if (toUpdate != null)
                {
                    // Empty or null values in the update leave the current text unchanged; they
                    // never clear it.
                    if (!string.IsNullOrEmpty(toUpdate.Name))
                    {
                        this.Name = toUpdate.Name;
                    }

                    if (!string.IsNullOrEmpty(toUpdate.Title))
                    {
                        this.Title = toUpdate.Title;
                    }

                    if (!string.IsNullOrEmpty(toUpdate.Description))
                    {
                        this.Description = toUpdate.Description;
                    }

                    if (!string.IsNullOrEmpty(toUpdate.ErrorMessageMandatory))
                    {
                        this.ErrorMessageMandatory = toUpdate.ErrorMessageMandatory;
                    }

                    if (!string.IsNullOrEmpty(toUpdate.GroupTitle))
                    {
                        this.GroupTitle = toUpdate.GroupTitle;
                    }

                    if (!string.IsNullOrEmpty(toUpdate.GroupTitleSub))
                    {
                        this.GroupTitleSub = toUpdate.GroupTitleSub;
                    }
                }

                // Name is used when set, otherwise Title. For example, Description "Enter your
                // {0}" with Name "email" becomes "Enter your email". This formatting runs even
                // when no update matched, as long as the list is non-empty.
                var name = this.Name ?? this.Title;
                if (this.Description != null)
                {
                    this.Description = string.Format(this.Description, name);
                }

                if (this.ErrorMessageMandatory != null)
                {
                    this.ErrorMessageMandatory = string.Format(this.ErrorMessageMandatory, name);
                }

                if (this.GroupTitle != null)
                {
                    this.GroupTitle = string.Format(this.GroupTitle, name);
                }

                if (this.GroupTitleSub != null)
                {
                    this.GroupTitleSub = string.Format(this.GroupTitleSub, name);
                }
            }
        }
    }
}
