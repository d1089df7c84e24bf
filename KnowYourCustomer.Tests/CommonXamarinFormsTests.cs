using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Common.XamarinForms.Platform;
using Common.XamarinForms.Toolkit;
using Xunit;

namespace KnowYourCustomer.Tests
{
    public class CommonXamarinFormsTests
    {
        [Theory]
        [InlineData("*ABC123")]
        [InlineData("*SU|X7Q")]
        public void ReplaceInvalidIoCharacters_MakesOneFolderOfAnAccessCode_KeptApartFromOtherPrefixes(string accessCode)
        {
            var name = accessCode.ReplaceInvalidIoCharacters();

            Assert.DoesNotContain(name, c => "\\/:*?\"<>|".Contains(c) || Path.GetInvalidFileNameChars().Contains(c));
            Assert.NotEqual(("_" + accessCode.Substring(1)).ReplaceInvalidIoCharacters(), name);
            var root = Directory.CreateTempSubdirectory().FullName;
            try
            {
                Directory.CreateDirectory(Path.Combine(root, name));
                Assert.Equal(name, Path.GetFileName(Assert.Single(Directory.GetDirectories(root))));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Theory]
        [InlineData("jane.doe@example.co.uk", true)]
        [InlineData("", false)]
        [InlineData("jane.doe", false)]
        [InlineData("jane@example", false)]
        [InlineData("jane doe@example.com", false)]
        [InlineData("jane@@example.com", false)]
        [InlineData("@example.com", false)]
        [InlineData("jane@example.com ", false)]
        public void IsValidEmail_AcceptsANormalAddressOnly(string text, bool expected)
        {
            Assert.Equal(expected, ExtensionForString.IsValidEmail(text));
        }

        [Fact]
        public async Task PostAsync_AfterInit_SendsTheCredentialHeaders()
        {
            var port = FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                var client = new DefaultHttpClient();
                client.Init("ABC123", "01/02/1987", "LORVARA", false, 10);

                var post = client.PostAsync($"http://127.0.0.1:{port}/identitycommon/login", new StringContent("{}"));
                var context = await listener.GetContextAsync();
                var headers = context.Request.Headers;
                context.Response.Close();
                var response = await post;

                Assert.True(response.IsSuccessStatusCode);
                Assert.Equal("ABC123", headers["talnevex-access-code"]);
                Assert.Equal("01/02/1987", headers["talnevex-birth-date"]);
                Assert.Equal("LORVARA", headers["talnevex-customer-identifier"]);
                Assert.Equal("application/json", headers["Accept"]);
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
