// Stand-in for the KYC backend: what it keeps per access code (in memory, and files under the state
// folder) and per sign-up case, so later calls answer from what earlier calls sent.
using System.Collections.Concurrent;
using TALNEVEX.Mobile.Core.Models;
using TALNEVEX.Mobile.Modules;

namespace KycServer
{
    /// <summary>
    /// Every case by normalised access code, every sign-up case by CaseCommonId, and the data file.
    /// </summary>
    public sealed class CaseStore
    {
        private const string CodeChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        private readonly ConcurrentDictionary<string, CaseState> _cases = new ConcurrentDictionary<string, CaseState>();
        private readonly ConcurrentDictionary<long, SignUpCase> _signUps = new ConcurrentDictionary<long, SignUpCase>();
        private readonly ConcurrentDictionary<string, CodeMatch> _generatedCodes = new ConcurrentDictionary<string, CodeMatch>();
        private int _lastPackageId = 1000;
        private long _lastCaseCommonId = 5000;
        private long _lastMessageId;

        public CaseStore(JourneyData data, string stateFolder)
        {
            Data = data;
            StateFolder = stateFolder;
        }

        public JourneyData Data { get; }

        /// <summary>
        /// Files live in {StateFolder}/{code}/files|tmp|pdf.
        /// </summary>
        public string StateFolder { get; }

        /// <summary>
        /// Sign-up cases by CaseCommonId.
        /// </summary>
        public IReadOnlyDictionary<long, SignUpCase> SignUps => _signUps;

        /// <summary>
        /// The case of an access code as the app types it (prefix and case do not matter), or null.
        /// </summary>
        public CaseState Case(string accessCode)
        {
            return _cases.TryGetValue(NormaliseCode(accessCode), out var c) ? c : null;
        }

        /// <summary>
        /// Strips one leading endpoint prefix (* + - = _) and upper-cases.
        /// </summary>
        public static string NormaliseCode(string accessCode)
        {
            var code = (accessCode ?? string.Empty).Trim();
            if (code.Length > 0 && "*+-=_".Contains(code[0]))
            {
                code = code.Substring(1);
            }

            return code.ToUpperInvariant();
        }

        /// <summary>
        /// The customer and record of a normalised code, from the data file or from sign-up.
        /// </summary>
        internal CodeMatch FindCode(string code)
        {
            foreach (var customer in Data.Customers)
            {
                if (customer.Value.AccessCodes.TryGetValue(code, out var record))
                {
                    return new CodeMatch(customer.Key, record);
                }
            }

            return _generatedCodes.TryGetValue(code, out var match) ? match : null;
        }

        /// <summary>
        /// The case of a known code, made at first use.
        /// </summary>
        internal CaseState Open(string code, CodeMatch match)
        {
            return _cases.GetOrAdd(code, x => new CaseState
            {
                AccessCode = x,
                CustomerIdentifier = match.Customer,
                Record = match.Record,
                BirthDate = match.Record.DateOfBirth,
                TransactionId = Guid.NewGuid().ToString("N")
            });
        }

        /// <summary>
        /// The journey the case's code names (the data's own object: copy before changing it).
        /// </summary>
        internal MobileConfigDto JourneyOf(CaseState c)
        {
            return Data.Customers[c.CustomerIdentifier].Journeys[c.Record.Journey];
        }

        internal int NewPackageId()
        {
            return Interlocked.Increment(ref _lastPackageId);
        }

        internal long NewMessageId()
        {
            return Interlocked.Increment(ref _lastMessageId);
        }

        internal SignUpCase NewSignUp(string customer, IDictionary<string, string> answers)
        {
            var signUp = new SignUpCase
            {
                CaseCommonId = Interlocked.Increment(ref _lastCaseCommonId),
                CustomerIdentifier = customer,
                Answers = new Dictionary<string, string>(answers, StringComparer.OrdinalIgnoreCase),
                ReadyAtUtc = DateTime.UtcNow.AddSeconds(Data.SignUpReadyAfterSeconds)
            };
            _signUps[signUp.CaseCommonId] = signUp;
            return signUp;
        }

        /// <summary>
        /// A new unique 6-character code for the follow-up journey, whose identity record and
        /// answers are the sign-up's.
        /// </summary>
        internal string NewCode(SignUpCase signUp)
        {
            var answers = signUp.Answers;
            var record = new AccessCodeData
            {
                Journey = Data.Customers[signUp.CustomerIdentifier].SignUpFollowUpJourney,
                Identity = new IdentityRecord
                {
                    FirstName = answers.GetValueOrDefault("FirstName"),
                    LastName = answers.GetValueOrDefault("LastName"),
                    DateOfBirth = answers.GetValueOrDefault(Data.BirthDateField ?? string.Empty)
                }
            };
            var match = new CodeMatch(signUp.CustomerIdentifier, record);
            while (true)
            {
                var code = string.Concat(Enumerable.Range(0, 6).Select(x => CodeChars[Random.Shared.Next(CodeChars.Length)]));
                if (FindCode(code) == null && _generatedCodes.TryAdd(code, match))
                {
                    var c = Open(code, match);
                    foreach (var answer in answers)
                    {
                        c.Answers[answer.Key] = answer.Value;
                    }

                    return code;
                }
            }
        }

        /// <summary>
        /// {StateFolder}/{code}/{parts...}, created.
        /// </summary>
        internal string Folder(string code, params string[] parts)
        {
            var path = Path.Combine(new[] { StateFolder, SafeName(code) }.Concat(parts.Select(SafeName)).ToArray());
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// A file or folder name made of letters, digits, '-' and '_' only.
        /// </summary>
        internal static string SafeName(string name)
        {
            return string.Concat((name ?? string.Empty).Select(x => char.IsLetterOrDigit(x) || x == '-' || x == '_' ? x : '_'));
        }
    }

    /// <summary>
    /// A known code: its customer key and record.
    /// </summary>
    internal sealed record CodeMatch(string Customer, AccessCodeData Record);

    /// <summary>
    /// Everything one access code's calls have sent. Handlers change it under Sync.
    /// </summary>
    public sealed class CaseState
    {
        public object Sync { get; } = new object();

        public string AccessCode { get; init; }

        public string CustomerIdentifier { get; init; }

        public AccessCodeData Record { get; init; }

        public string TransactionId { get; init; }

        /// <summary>
        /// The Language the last login was sent.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// The date of birth (dd/MM/yyyy) formdata/submit last returned; accepted as a credential
        /// beside the record's.
        /// </summary>
        public string BirthDate { get; set; }

        /// <summary>
        /// 0 until create-package or formdata/submit gives one.
        /// </summary>
        public int PackageId { get; set; }

        public long CaseStepId { get; set; }

        /// <summary>
        /// The case's properties: every formdata answer by field identifier.
        /// </summary>
        public Dictionary<string, string> Answers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// formdatadocument values by DocumentIdentifier, then field identifier.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> DocumentValues { get; } = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// FormDataDocument module identifiers submitted, in order.
        /// </summary>
        public List<string> SubmittedModules { get; } = new List<string>();

        /// <summary>
        /// update-status reports, in order of arrival.
        /// </summary>
        public List<IdentityUpdateStatusModel> Statuses { get; } = new List<IdentityUpdateStatusModel>();

        public DevicePosition Position { get; set; }

        /// <summary>
        /// The person create-package sent.
        /// </summary>
        public DocumentCreatePackageModel Person { get; set; }

        /// <summary>
        /// Uploaded photos, PDFs and videos.
        /// </summary>
        public List<StoredDocument> Documents { get; } = new List<StoredDocument>();

        /// <summary>
        /// PDFs rendered by formdocument/submit.
        /// </summary>
        public List<GeneratedPdf> Pdfs { get; } = new List<GeneratedPdf>();

        public List<IdentityCheck> IdentityChecks { get; } = new List<IdentityCheck>();

        /// <summary>
        /// Teleprompter message ids issued by tele-prompter-video-get-data -> prompt text.
        /// </summary>
        public Dictionary<long, string> IssuedMessages { get; } = new Dictionary<long, string>();

        /// <summary>
        /// The messages of every video received.
        /// </summary>
        public List<DocumentSubmitMessageModel> VideoMessages { get; } = new List<DocumentSubmitMessageModel>();

        /// <summary>
        /// Set by document/finish; later logins get the Status journey.
        /// </summary>
        public bool Finished { get; set; }

        /// <summary>
        /// document/upload's temp files by TempFilePath, until upload-process moves them.
        /// </summary>
        internal Dictionary<string, string> TempUploads { get; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// A device position.
    /// </summary>
    public sealed class DevicePosition
    {
        public decimal Lat { get; init; }

        public decimal Lng { get; init; }
    }

    /// <summary>
    /// A file kept under {code}/files/{package}/{ModuleIdentifier}.
    /// </summary>
    public sealed class StoredDocument
    {
        public string ModuleIdentifier { get; init; }

        public string Guid { get; init; }

        public string Name { get; init; }

        public string FileName { get; init; }

        /// <summary>
        /// jpg, png, pdf or mp4, from the file's first bytes.
        /// </summary>
        public string Kind { get; init; }

        public string Path { get; init; }

        public int PackageId { get; init; }

        public long CaseStepId { get; init; }

        public bool NeedSign { get; init; }

        /// <summary>
        /// True when stored by identity-upload-and-verify-and-submit after its check passed.
        /// </summary>
        public bool Verified { get; init; }

        public IList<DocumentSubmitMessageModel> Messages { get; init; }
    }

    /// <summary>
    /// A document PDF rendered by formdocument/submit.
    /// </summary>
    public sealed class GeneratedPdf
    {
        public string Identifier { get; init; }

        public string Name { get; init; }

        public string StepName { get; init; }

        public bool NeedSign { get; init; }

        public long CaseStepId { get; init; }

        public string Path { get; init; }
    }

    /// <summary>
    /// One identity check and why it failed.
    /// </summary>
    public sealed class IdentityCheck
    {
        public string ModuleIdentifier { get; init; }

        public bool Passed { get; init; }

        public List<string> Messages { get; init; }
    }

    /// <summary>
    /// A sign-up: its answers, when it is ready, and the code made for it.
    /// </summary>
    public sealed class SignUpCase
    {
        public long CaseCommonId { get; init; }

        public string CustomerIdentifier { get; init; }

        public Dictionary<string, string> Answers { get; init; }

        public DateTime ReadyAtUtc { get; init; }

        /// <summary>
        /// The code signup/generate-access-code made; null before.
        /// </summary>
        public string GeneratedAccessCode { get; set; }
    }
}
