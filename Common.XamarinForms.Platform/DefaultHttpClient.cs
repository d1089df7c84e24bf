using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// IDefaultHttpClient over one shared HttpClient. The app keeps a single instance and calls
    /// Init before each call, so each call takes the settings of the latest Init when it starts and
    /// carries them on its own request message; calls already running keep theirs.
    /// </summary>
    public class DefaultHttpClient : IDefaultHttpClient
    {
        public const string HeaderAccessCode = "talnevex-access-code";
        public const string HeaderBirthDate = "talnevex-birth-date";
        public const string HeaderCustomerIdentifier = "talnevex-customer-identifier";

        /// <summary>
        /// Its own timeout is off: each call cancels itself after the timeout given to Init.
        /// </summary>
        private static readonly HttpClient SharedClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// Replaced as a whole by Init and read once per call, so a call never sees half of two Inits.
        /// </summary>
        private volatile Settings _settings = new Settings(null, null, null, false, 100);

        public void Init(string accessCode, string birthDate, string customerIdentifier, bool notJson, int timeoutSeconds)
        {
            _settings = new Settings(accessCode, birthDate, customerIdentifier, notJson, timeoutSeconds);
        }

        public Task<HttpResponseMessage> PostAsync(string uri, HttpContent content)
        {
            return SendAsync(HttpMethod.Post, uri, content);
        }

        public Task<HttpResponseMessage> PutAsync(string uri, HttpContent content)
        {
            return SendAsync(HttpMethod.Put, uri, content);
        }

        public Task<HttpResponseMessage> DeleteAsync(string uri)
        {
            return SendAsync(HttpMethod.Delete, uri, null);
        }

        public async Task<string> GetStringAsync(string uri)
        {
            using (var response = await SendAsync(HttpMethod.Get, uri, null))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Sends one request with the current settings and returns the reply with its body read.
        /// A call that runs past the timeout throws a TaskCanceledException.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string uri, HttpContent content)
        {
            var settings = _settings;
            var request = new HttpRequestMessage(method, uri) { Content = content };
            AddHeader(request, HeaderAccessCode, settings.AccessCode);
            AddHeader(request, HeaderBirthDate, settings.BirthDate);
            AddHeader(request, HeaderCustomerIdentifier, settings.CustomerIdentifier);
            if (!settings.NotJson)
            {
                request.Headers.Accept.ParseAdd("application/json");
            }

            using (request)
            using (var cancellation = new CancellationTokenSource(settings.Timeout))
            {
                return await SharedClient.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellation.Token);
            }
        }

        private static void AddHeader(HttpRequestMessage request, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                request.Headers.TryAddWithoutValidation(name, value);
            }
        }

        /// <summary>
        /// What one Init sets; a timeout of zero or less means no timeout.
        /// </summary>
        private sealed class Settings
        {
            public Settings(string accessCode, string birthDate, string customerIdentifier, bool notJson, int timeoutSeconds)
            {
                AccessCode = accessCode;
                BirthDate = birthDate;
                CustomerIdentifier = customerIdentifier;
                NotJson = notJson;
                Timeout = timeoutSeconds > 0 ? TimeSpan.FromSeconds(timeoutSeconds) : System.Threading.Timeout.InfiniteTimeSpan;
            }

            public string AccessCode { get; }

            public string BirthDate { get; }

            public string CustomerIdentifier { get; }

            public bool NotJson { get; }

            public TimeSpan Timeout { get; }
        }
    }
}
