using System;
using System.IO;
using System.Linq;
using System.Reflection;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Stubs.Platform;
using KycServer;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace KnowYourCustomer.Tests
{
    /// <summary>
    /// Runs the app as its user does: the stand-in server in-process on a free port, the headless
    /// phone, and a new App with the brand's config pointing at that server.
    /// </summary>
    public sealed class AppDriver : IDisposable
    {
        private readonly string _customerIdentifier;

        private AppDriver(string customerIdentifier)
        {
            _customerIdentifier = customerIdentifier;
            Server = KycServerHost.StartAsync().GetAwaiter().GetResult();
            DataFolder = Path.Combine(Path.GetTempPath(), "kyc-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("KYC_DATA_DIR", DataFolder);
            Environment.SetEnvironmentVariable("KYC_POSITION", "51.5,-0.12");
        }

        public KycServerHost Server { get; }

        public HeadlessPlatform Phone { get; private set; }

        public string DataFolder { get; }

        public Page Page => Phone.CurrentPage;

        /// <summary>
        /// Starts the app of the brand and waits until its login page has been initialised.
        /// </summary>
        public static AppDriver Start(string customerIdentifier = "TALNEVEX")
        {
            var driver = new AppDriver(customerIdentifier);
            driver.Restart();
            return driver;
        }

        /// <summary>
        /// Starts the app again, as a phone does in a new process: the brand registry is empty
        /// and the app reads its saved files anew.
        /// </summary>
        public void Restart(Func<bool> started = null)
        {
            Phone?.Dispose();
            var typeDictionary = typeof(TypeHelper).GetField("TypeDictionary", BindingFlags.NonPublic | BindingFlags.Static);
            ((System.Collections.IDictionary)typeDictionary.GetValue(null)).Clear();
            var endpoint = Server.BaseUrl + "/api";
            App.MyConfigStr = JsonConvert.SerializeObject(new
            {
                CustomerIdentifier = _customerIdentifier,
                ServiceEndpointProd = endpoint,
                ServiceEndpointLocal = endpoint,
                ServiceEndpointDev = endpoint,
                ServiceEndpointStage = endpoint,
                ServiceEndpointDemo = endpoint,
                ServiceEndpointUat = endpoint,
                Prefixes = new[] { "*SU", "SU" },
            });
            Phone = HeadlessPlatform.Init(typeof(App).Assembly, typeof(Common.XamarinForms.Platform.Toolkit).Assembly);
            App app = null;
            Phone.Dispatcher.Invoke(() => app = new App());
            Phone.LoadApplication(app);
            WaitFor(started ?? (() => !string.IsNullOrEmpty(ViewModel<ViewModels.Wizard.LoginViewModel>()?.Description)));
        }

        public T ViewModel<T>() where T : class
        {
            return Page?.BindingContext as T;
        }

        public void WaitFor(Func<bool> condition)
        {
            Phone.Dispatcher.RunUntil(condition);
        }

        public T WaitForPage<T>() where T : Page
        {
            WaitFor(() => Page is T);
            return (T)Page;
        }

        /// <summary>
        /// Waits for the next alert after the ones already seen, and returns its message.
        /// </summary>
        public string WaitForAlert(int seen)
        {
            WaitFor(() => Phone.Dialogs.Count > seen);
            return Phone.Dialogs[seen].Message;
        }

        public T Find<T>(string name) where T : class
        {
            return Phone.Find<T>(name);
        }

        /// <summary>
        /// The first view on the page with a tap handler whose text reads as given, e.g. the
        /// default login page's "Login".
        /// </summary>
        public View Tappable(string text)
        {
            return Phone.FindAll<View>(v => v.GestureRecognizers.Count > 0 && Phone.FindAll<Label>().Any(l => l.Text == text && IsWithin(l, v))).Last();
        }

        /// <summary>
        /// Types the code on the default brand's login page and taps Login.
        /// </summary>
        public void LogIn(string accessCode)
        {
            Phone.EnterText(Find<Entry>("EntryAccessCode"), accessCode);
            Phone.Tap(Tappable("Login"));
        }

        private static bool IsWithin(Element element, Element ancestor)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e == ancestor)
                {
                    return true;
                }
            }

            return false;
        }

        public void Dispose()
        {
            Phone?.Dispose();
            Server.DisposeAsync().AsTask().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("KYC_DATA_DIR", null);
            if (Directory.Exists(DataFolder))
            {
                Directory.Delete(DataFolder, true);
            }
        }

        /// <summary>
        /// Starts the app of the brand and runs it until the condition holds, for a start that
        /// stops before its login-init (location off, a permission refused).
        /// </summary>
        public static AppDriver StartUntil(string customerIdentifier, Func<bool> started)
        {
            var driver = new AppDriver(customerIdentifier);
            driver.Restart(started);
            return driver;
        }

        /// <summary>
        /// Types into the form field (by identifier) through the entry the user sees; for a list
        /// that is the "Other" free text.
        /// </summary>
        public void Fill(string field, string text)
        {
            var control = Phone.FindAll<Views.Control.MyValidationEntryBase>(c => c.FieldModel?.Identifier == field).First();
            Phone.EnterText(((IElementController)control).Descendants().OfType<Entry>().Last(IsShown), text);
        }

        /// <summary>
        /// True when the element and every parent up to its page are visible.
        /// </summary>
        internal static bool IsShown(Element element)
        {
            return element is Page || (element is VisualElement v && v.IsVisible && IsShown(element.Parent));
        }
    }
}
