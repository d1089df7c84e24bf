// Stand-in for the KYC backend: the shape of its data file journeys.json (customers, access codes,
// journeys and what the calls compute their answers from).
using Newtonsoft.Json;
using TALNEVEX.Mobile.Modules;

namespace KycServer
{
    /// <summary>
    /// The data file: per customer identifier the login page, codes and journeys; shared by all
    /// customers the form groups, validators, layouts, templates and teleprompter scripts.
    /// </summary>
    public sealed class JourneyData
    {
        /// <summary>
        /// The customer used when the app names one the data does not hold.
        /// </summary>
        public string DefaultCustomer { get; set; }

        /// <summary>
        /// Seconds after signup/submit before signup/query answers IsReady.
        /// </summary>
        public int SignUpReadyAfterSeconds { get; set; }

        public int MinSpaceInMbForPhoto { get; set; }

        /// <summary>
        /// Smallest width and height in pixels an identity photo may have.
        /// </summary>
        public int MinIdentityImageWidth { get; set; }

        public int MinIdentityImageHeight { get; set; }

        /// <summary>
        /// The field whose value formdata/submit returns as BirthDate, and whose sign-up answer
        /// becomes the identity record's date of birth.
        /// </summary>
        public string BirthDateField { get; set; }

        /// <summary>
        /// The only module a finished case's login gets.
        /// </summary>
        public StatusModuleModel FinishedStatus { get; set; }

        public Dictionary<string, CustomerData> Customers { get; set; } = new Dictionary<string, CustomerData>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// GroupIdentifier -> the fields formdata/get-data and signup/get-data answer.
        /// </summary>
        public Dictionary<string, List<FormDataFieldModel>> FormGroups { get; set; } = new Dictionary<string, List<FormDataFieldModel>>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, ValidatorData> Validators { get; set; } = new Dictionary<string, ValidatorData>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// FormDataDocument module identifier -> its layout.
        /// </summary>
        public Dictionary<string, FormDataDocumentModuleModel> FormDataDocuments { get; set; } = new Dictionary<string, FormDataDocumentModuleModel>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Document Identifier -> its template.
        /// </summary>
        public Dictionary<string, DocumentTemplate> Templates { get; set; } = new Dictionary<string, DocumentTemplate>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Teleprompter module identifier -> its script.
        /// </summary>
        public Dictionary<string, TelePrompterScript> TelePrompterScripts { get; set; } = new Dictionary<string, TelePrompterScript>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads the file; modules carry their $type.
        /// </summary>
        public static JourneyData Load(string path)
        {
            return JsonConvert.DeserializeObject<JourneyData>(File.ReadAllText(path), Wire.Typed);
        }

        /// <summary>
        /// The key of the named customer, or DefaultCustomer when the data has no such customer.
        /// </summary>
        public string CustomerKey(string customerIdentifier)
        {
            return Customers.Keys.FirstOrDefault(x => string.Equals(x, customerIdentifier, StringComparison.OrdinalIgnoreCase)) ?? DefaultCustomer;
        }
    }

    /// <summary>
    /// One brand: its login page, minimum app version, logos, codes and journeys.
    /// </summary>
    public sealed class CustomerData
    {
        public int CustomerId { get; set; }

        /// <summary>
        /// What identity/login-init answers.
        /// </summary>
        public LoginModuleModel LoginInit { get; set; }

        /// <summary>
        /// An AppVersion below this fails the login with OutdatedVersion.
        /// </summary>
        public string MinAppVersion { get; set; }

        /// <summary>
        /// Two-character code prefix -> co-brand logo path.
        /// </summary>
        public Dictionary<string, string> Logos { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, AccessCodeData> AccessCodes { get; set; } = new Dictionary<string, AccessCodeData>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, MobileConfigDto> Journeys { get; set; } = new Dictionary<string, MobileConfigDto>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The journey signup/get-journey answers (it holds a SignUpFinishModule); null when the
        /// brand has no sign-up.
        /// </summary>
        public string SignUpJourney { get; set; }

        /// <summary>
        /// The journey of the codes signup/generate-access-code makes.
        /// </summary>
        public string SignUpFollowUpJourney { get; set; }
    }

    /// <summary>
    /// One access code.
    /// </summary>
    public sealed class AccessCodeData
    {
        public string Journey { get; set; }

        /// <summary>
        /// dd/MM/yyyy; when set, login and every later call require it.
        /// </summary>
        public string DateOfBirth { get; set; }

        /// <summary>
        /// The person the identity check compares the photo's details with.
        /// </summary>
        public IdentityRecord Identity { get; set; }
    }

    /// <summary>
    /// Name and date of birth (dd/MM/yyyy) of the code's holder.
    /// </summary>
    public sealed class IdentityRecord
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string DateOfBirth { get; set; }
    }

    /// <summary>
    /// A server-side field check: a regular expression, or a minimum age for a dd/MM/yyyy date.
    /// </summary>
    public sealed class ValidatorData
    {
        public string Regex { get; set; }

        public int? MinAgeYears { get; set; }

        public string Error { get; set; }
    }

    /// <summary>
    /// A document's title and lines; {FieldIdentifier} marks where a field's value goes.
    /// </summary>
    public sealed class DocumentTemplate
    {
        public string Title { get; set; }

        public List<string> Lines { get; set; } = new List<string>();
    }

    /// <summary>
    /// The consent text and the prompts of a teleprompter video; {FieldIdentifier} marks where
    /// the customer's answer goes.
    /// </summary>
    public sealed class TelePrompterScript
    {
        public string ConsentText { get; set; }

        public List<TelePrompterPrompt> Prompts { get; set; } = new List<TelePrompterPrompt>();
    }

    /// <summary>
    /// One prompt: what to do ("Please say") and the text.
    /// </summary>
    public sealed class TelePrompterPrompt
    {
        public string Action { get; set; }

        public string Text { get; set; }
    }
}
