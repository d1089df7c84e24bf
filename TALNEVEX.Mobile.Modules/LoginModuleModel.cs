/*
 * Describes the login step, whose settings live in Config.
 */
using System.Diagnostics.CodeAnalysis;

namespace TALNEVEX.Mobile.Modules
{
    public class LoginModuleModel : ModuleModel
    {
        public LoginModuleModel()
            : base(ModuleType.Login)
        {
        }

        public LoginModuleConfig Config { get; set; }

        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1611:ElementParametersMustBeDocumented", Justification = "No documentation needed")]
        public static LoginModuleModel Generate(string title = "Login", bool birthdateRequired = true)
        {
            // Title defaults to "Login" and date of birth to required; the new Config sets only
            // RequireDateOfBirth, leaving help, description and terms null, and ModuleIdentifier
            // is not assigned.
            return new LoginModuleModel()
            {
                ModuleType = ModuleType.Login,
                Config = new LoginModuleConfig()
                {
                    RequireDateOfBirth = birthdateRequired
                },
                Title = title
            };
        }
    }
}
