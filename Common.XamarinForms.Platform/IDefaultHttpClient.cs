using System.Net.Http;
using System.Threading.Tasks;

namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// The HTTP client the app talks to its backend with. Init sets the headers and the timeout
    /// of the calls that follow it.
    /// </summary>
    public interface IDefaultHttpClient
    {
        /// <summary>
        /// Sets the talnevex-access-code, talnevex-birth-date and talnevex-customer-identifier
        /// headers (a null or empty value sends no header), asks for JSON unless notJson, and sets
        /// the timeout in seconds.
        /// </summary>
        void Init(string accessCode, string birthDate, string customerIdentifier, bool notJson, int timeoutSeconds);

        Task<HttpResponseMessage> PostAsync(string uri, HttpContent content);

        Task<HttpResponseMessage> PutAsync(string uri, HttpContent content);

        Task<HttpResponseMessage> DeleteAsync(string uri);

        /// <summary>
        /// Throws an HttpRequestException when the reply is not a success.
        /// </summary>
        Task<string> GetStringAsync(string uri);
    }
}
