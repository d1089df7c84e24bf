// Stand-in for the KYC backend: starts the minimal API in-process (for Program.cs and for tests) and
// holds the wire rules every call shares: Newtonsoft JSON as the app writes it, HTTP 200 with
// errors in the body, and the access-code headers as credentials.
using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using TALNEVEX.Mobile.Core;
using TALNEVEX.Mobile.Core.Models;

namespace KycServer
{
    /// <summary>
    /// A running stand-in server: where it listens and what it keeps.
    /// </summary>
    public sealed class KycServerHost : IAsyncDisposable
    {
        private readonly WebApplication _app;
        private readonly bool _ownsStateFolder;

        private KycServerHost(WebApplication app, CaseStore store, bool ownsStateFolder)
        {
            _app = app;
            Store = store;
            _ownsStateFolder = ownsStateFolder;
            BaseUrl = app.Urls.First().TrimEnd('/');
        }

        /// <summary>
        /// The bound address, e.g. http://127.0.0.1:40123; the app's endpoints are BaseUrl + "/api".
        /// </summary>
        public string BaseUrl { get; }

        public CaseStore Store { get; }

        /// <summary>
        /// Loads journeys.json beside the assembly and listens on url (port 0: a free port). With
        /// no state folder a new one is made under the temp dir, and deleted on dispose.
        /// </summary>
        public static async Task<KycServerHost> StartAsync(string url = "http://127.0.0.1:0", string stateFolder = null)
        {
            var ownsStateFolder = string.IsNullOrEmpty(stateFolder);
            if (ownsStateFolder)
            {
                stateFolder = Path.Combine(Path.GetTempPath(), "KycServer", Guid.NewGuid().ToString("N"));
            }

            Directory.CreateDirectory(stateFolder);
            var store = new CaseStore(JourneyData.Load(Path.Combine(AppContext.BaseDirectory, "journeys.json")), stateFolder);

            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(url);
            builder.WebHost.ConfigureKestrel(x => x.Limits.MaxRequestBodySize = 512L * 1024 * 1024);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();

            // Every failure, a malformed body included, is a 200 reply with the message in the body.
            app.Use(async (context, next) =>
            {
                try
                {
                    await next();
                }
                catch (Exception e) when (!context.Response.HasStarted)
                {
                    context.Response.StatusCode = StatusCodes.Status200OK;
                    await Wire.Fail<BaseResponseModel>(e.Message).ExecuteAsync(context);
                }
            });

            IdentityApi.Map(app, store);
            FormApi.Map(app, store);
            DocumentApi.Map(app, store);
            SignUpApi.Map(app, store);

            await app.StartAsync();
            return new KycServerHost(app, store, ownsStateFolder);
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
            if (_ownsStateFolder && Directory.Exists(Store.StateFolder))
            {
                Directory.Delete(Store.StateFolder, true);
            }
        }

        /// <summary>
        /// Completes when the process is asked to stop (Ctrl+C, SIGTERM).
        /// </summary>
        internal Task WaitForShutdownAsync()
        {
            return _app.WaitForShutdownAsync();
        }
    }

    /// <summary>
    /// JSON, replies and credentials as the app's calls use them.
    /// </summary>
    internal static class Wire
    {
        public const string CodeHeader = "talnevex-access-code";
        public const string BirthDateHeader = "talnevex-birth-date";
        public const string CustomerHeader = "talnevex-customer-identifier";
        public const string DateFormat = "dd/MM/yyyy";

        /// <summary>
        /// Plain replies: enums as numbers, nulls left out so the app's defaults stand.
        /// </summary>
        public static readonly JsonSerializerSettings Plain = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        /// <summary>
        /// Journeys: each module element carries its $type first.
        /// </summary>
        public static readonly JsonSerializerSettings Typed = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, TypeNameHandling = TypeNameHandling.Auto };

        /// <summary>
        /// Maps a POST whose handler computes the reply.
        /// </summary>
        public static void Post(this WebApplication app, string path, Func<HttpContext, Task<IResult>> handler)
        {
            app.MapPost(path, async context => await (await handler(context)).ExecuteAsync(context));
        }

        public static async Task<T> Read<T>(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
        }

        public static IResult Reply(object reply, bool typed = false)
        {
            return Results.Text(JsonConvert.SerializeObject(reply, typed ? Typed : Plain), "application/json; charset=utf-8");
        }

        /// <summary>
        /// Marks a reply successful and sends it.
        /// </summary>
        public static IResult Ok<T>(T reply) where T : BaseResponseModel
        {
            reply.Success = true;
            return Reply(reply);
        }

        public static IResult Fail<T>(params string[] messages) where T : BaseResponseModel, new()
        {
            return Reply(new T { Success = false, ReturnCode = ReturnCodes.ServerError, Messages = messages.ToList() });
        }

        public static string Header(HttpRequest request, string name)
        {
            var value = request.Headers[name].ToString();
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// A deep copy, so a reply can be changed without touching the data file's objects.
        /// </summary>
        public static T Copy<T>(T value)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, Typed), Typed);
        }

        public static bool TryParseDate(string value, out DateTime date)
        {
            return DateTime.TryParseExact(value?.Trim(), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        /// <summary>
        /// The case of the header's access code (else the body's), when the code is known and,
        /// where it requires a date of birth, the birth-date header matches; otherwise null and why.
        /// </summary>
        public static CaseState Authenticate(CaseStore store, HttpRequest request, string bodyCode, out string error)
        {
            var code = CaseStore.NormaliseCode(Header(request, CodeHeader) ?? bodyCode);
            var match = store.FindCode(code);
            if (match == null)
            {
                error = $"The access code '{code}' is not valid.";
                return null;
            }

            var c = store.Open(code, match);
            var birthDate = Header(request, BirthDateHeader);
            if (match.Record.DateOfBirth != null && birthDate != match.Record.DateOfBirth && birthDate != c.BirthDate)
            {
                error = "The date of birth does not match the access code.";
                return null;
            }

            error = null;
            return c;
        }
    }
}
