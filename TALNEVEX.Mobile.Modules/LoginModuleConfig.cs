/*
 * Login settings: date of birth requirement, help, description and terms texts grouped as lists of
 * CommonTextModel pieces.
 */
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Modules
{
    public class LoginModuleConfig
    {
        public bool RequireDateOfBirth { get; set; }

        public HelpConfigModel HelpConfig { get; set; }

        public string Description { get; set; }

        public IList<IList<CommonTextModel>> TermAndCondtionTexts { get; set; }
    }
}
