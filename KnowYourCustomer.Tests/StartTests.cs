/*
 * Checks that a default start shows the login page inside the app's navigation page. It also
 * checks that the login view model's description is the one held in the server data for the
 * default customer.
 */
using KnowYourCustomer.ViewModels.Wizard;
using KnowYourCustomer.Views;
using KnowYourCustomer.Views.Modular;
using Xamarin.Forms;
using Xunit;

namespace KnowYourCustomer.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheAppStartsOnTheLoginPage_WithTheDescriptionItsServerHolds()
        {
            using var app = AppDriver.Start();

            Assert.IsType<LoginPage>(app.Page);
            Assert.IsType<MyNavigationPage>(Application.Current.MainPage);
            Assert.Equal(app.Server.Store.Data.Customers["TALNEVEX"].LoginInit.Config.Description, app.ViewModel<LoginViewModel>().Description);
        }
    }
}
