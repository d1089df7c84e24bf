using KnowYourCustomer.Views.Modular;
using Xunit;

namespace KnowYourCustomer.Tests
{
    public class LoginTests
    {
        [Fact]
        public void DefaultBrand_LogsInWithACode_AndLandsOnTheFirstModule()
        {
            using var app = AppDriver.Start();

            app.LogIn("short1");

            app.WaitForPage<InformationPage>();
            app.WaitFor(() => app.Server.Store.Case("SHORT1")?.Statuses.Count > 0);
            Assert.Equal("short_intro", app.Server.Store.Case("SHORT1").Statuses[0].ModuleIdentifier);
        }
    }
}
