/*
 * Parses an optional JSON configuration string into MyConfig at startup, copies its colors and
 * button radius into the app resources, then makes a new login page the navigation root. Static
 * helpers lock and unlock back navigation on the current page. They send a back request either to
 * popping a modal or to the wizard's previous step, and they expose brand flags and resource
 * colors. When the app sleeps with an access code set, the shared module model is written with
 * type names to a file under that code's path and each open page caches itself.
 * RestoreCacheModuleSharedInfoModel reads that file back. MyConfigStr must be set before the
 * constructor runs for any styling to apply.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Common.XamarinForms.Platform;
using Common.XamarinForms.Toolkit;
using KnowYourCustomer.Helpers;
using KnowYourCustomer.Infrastructure;
using KnowYourCustomer.Infrastructure.AppResources.Countries;
using KnowYourCustomer.Models;
using KnowYourCustomer.ViewModels;
using KnowYourCustomer.ViewModels.Wizard;
using KnowYourCustomer.Views;
using KnowYourCustomer.Views.Modular;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer
{
  public partial class App : Application
  {
    /// <summary>
    /// Blocks a second NavigationBack while one is still being awaited.
    /// </summary>
    private static bool            _isNavigateBacking;
    /// <summary>
    /// File name shared by the OnSleep write and the restore read; nameof makes its value equal to
    /// the constant's own name.
    /// </summary>
    private const  string          CacheModuleSharedInfoModel = nameof(CacheModuleSharedInfoModel);
    
    public static string MyConfigStr { get; set; }
    public static MyConfig MyConfig { get; set; }

    /// <summary>
    /// Writes and reads type names everywhere, so cached module models come back as their own
    /// classes.
    /// </summary>
    public static JsonSerializerSettings JsonSerializerSettingsAll { get; } = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

    public App()
    {
      InitializeComponent();

      // With no config string, MyConfig stays null, so IsLorvara and IsZallenor are false,
      // IsTalnevex is true and TypeHelper.Init is skipped.
      if (!string.IsNullOrEmpty(MyConfigStr))
      {
        MyConfig   = JsonConvert.DeserializeObject<MyConfig>(MyConfigStr);
        var myStyle = MyConfig.MyStyle;
        if (myStyle != null)
        {
          if (!string.IsNullOrEmpty(myStyle.ColorPrimary))
          {
            Current.Resources["ColorPrimary"] = Color.FromHex(myStyle.ColorPrimary);
          }
          if (!string.IsNullOrEmpty(myStyle.ColorPrimaryDark))
          {
            Current.Resources["ColorPrimaryDark"] = Color.FromHex(myStyle.ColorPrimaryDark);
          }

          // A radius of zero or below falls back to 6, so ButtonRadius 0 gives 6 and 10 gives 10.
          Current.Resources["DoubleButtonRadius"] = myStyle.ButtonRadius > 0 ? myStyle.ButtonRadius : 6;

          // Evaluated after MyConfig is assigned, because IsLorvara reads
          // MyConfig.CustomerIdentifier.
          Common.XamarinForms.Platform.Toolkit.IsAndroidMaterialStyle = DeviceHelper.IsAndroid() && IsLorvara;
        }

        TypeHelper.Init();
      }

      SetMainPage();
    }


    public static void SetMainPage()
    {
      Common.XamarinForms.Platform.Toolkit.Init();
      global::Common.XamarinForms.Toolkit.Toolkit.Init();
      
      // Country metadata loads on a thread-pool task that is not awaited, so the login page can
      // appear before it finishes.
      Task.Run(() => CountryHelper.InitMeta());
      InitSettings();
      GoToRoot(true);
    }

    private static void InitSettings()
    {
      // Only a non-empty stored language changes the culture; otherwise the current culture is
      // kept.
      var language = Settings.Language;
      if (!string.IsNullOrEmpty(language))
      {
        TranslateExtension.SetCultureInfo(language);
      }
    }

    public static void GoToRoot(bool needInit = false, bool compulsoryRefresh = false, string accessCode = null, bool goBackOnBack = false)
    {
      // Going back keeps the login page at the root of the stack, as the back button does, instead
      // of building a new one.
      if (goBackOnBack && Current.MainPage is MyNavigationPage navigationPage)
      {
        // The pop is not awaited, so the method returns at once. When MainPage is not a
        // MyNavigationPage, the code falls through and builds a new login page.
        navigationPage.PopToRootAsync();
        return;
      }

      var loginPageXaml = LoginPageXaml.Build();
      loginPageXaml.BindingContext = new LoginViewModel
      {
        Title      = "Login".Translate(),
        AccessCode = accessCode,
      };
      loginPageXaml.NeedInit = needInit;
      NavigationPage.SetHasNavigationBar(loginPageXaml, false);
      // Assigning MainPage replaces the whole previous navigation stack.
      Current.MainPage = new MyNavigationPage(loginPageXaml);
      if (compulsoryRefresh)
      {
        // The refresh runs only after the page has become MainPage.
        loginPageXaml.CompulsoryRefresh();
      }
    }

    /// <summary>
    /// Mirrors NavigationEnable: it hides the back button and marks a bound page as processing, and
    /// NavigationEnable undoes both.
    /// </summary>
    public static void NavigationDisable()
    {
      if (!(Current.MainPage is MyNavigationPage mainPage)) return;
      
      var currentPage = mainPage.CurrentPage;
      if (!(currentPage is null))
      {
        NavigationPage.SetHasBackButton(currentPage, false);
      }

      if (currentPage is ModelBoundContentPage contentPage)
      {
        contentPage.IsProcessing = true;
      }
    }

    public static void NavigationEnable()
    {
      if (!(Current.MainPage is MyNavigationPage mainPage)) return;
      
      var currentPage = mainPage.CurrentPage;
      if (!(currentPage is null))
      {
        NavigationPage.SetHasBackButton(currentPage, true);
      }

      if (currentPage is ModelBoundContentPage contentPage)
      {
        contentPage.IsProcessing = false;
      }
    }

    public static async Task NavigationBack(ModelBoundContentPage currentPage)
    {
      // Pages with BanBack set, and calls made while a back navigation is running, return without
      // doing anything.
      if (currentPage.BanBack || _isNavigateBacking)
      {
        return;
      }
      _isNavigateBacking = true;
      try
      {
        var mainNavigation = Current.MainPage.Navigation;
        // A page on the modal stack is closed as a modal; any other page is sent to the wizard's
        // previous step.
        if (mainNavigation.ModalStack.Any(x => x == currentPage))
        {
          await mainNavigation.PopModalAsync();
        }
        else
        {
          await ModuleHelper.Previous(currentPage.WizardBusiness, currentPage);
        }
      }
      catch (Exception e)
      {
        // Errors are logged and not rethrown, so callers never see a failed back navigation. The
        // finally block still clears the flag.
        LogHelper.LogError(e);
      }
      finally
      {
        _isNavigateBacking = false;
      }
    }

    /// <summary>
    /// Each getter casts the named resource, so that resource must hold a Color.
    /// </summary>
    public static Color ColorDefault => (Color)Current.Resources["ColorDefault"];

    public static Color ColorDark => (Color)Current.Resources["ColorDark"];

    public static Color ColorPrimaryDark => (Color)Current.Resources["ColorPrimaryDark"];

    public static Color ColorPrimary => (Color)Current.Resources["ColorPrimary"];

    public static Color ColorGrayLight => (Color)Current.Resources["ColorGrayLight"];

    public static Color ColorInfo => (Color)Current.Resources["ColorInfo"];

    public static Color ColorDanger => (Color)Current.Resources["ColorDanger"];

    /// <summary>
    /// True for every brand except LORVARA, because IsTalnevex covers everything but LORVARA and
    /// Zallenor.
    /// </summary>
    public static bool IsDefaultStyle => IsTalnevex || IsZallenor;

    /// <summary>
    /// The default brand: any customer identifier other than LORVARA and Zallenor.
    /// </summary>
    public static bool IsTalnevex => !IsLorvara && !IsZallenor;

    public static bool IsLorvara => MyConfig?.CustomerIdentifier == "LORVARA";

    public static bool IsZallenor => MyConfig?.CustomerIdentifier == "Zallenor";

    protected override async void OnSleep()
    {
      // Without an access code there is no file path, so nothing is cached and base.OnSleep is not
      // reached.
      if (string.IsNullOrEmpty(ModuleHelper.CurrentAccessCode))
        return;
      
      var fileHelper = DependencyService.Get<IFileHelper>();
      // A null shared model is saved as an empty one, so a later restore still deserializes to a
      // model.
      var content    = JsonConvert.SerializeObject(ModuleHelper.CurrentModuleSharedInfoModel ?? new ModuleSharedInfoModel(), JsonSerializerSettingsAll);
      await fileHelper.WriteTextAsync(ModuleHelper.CurrentAccessCodeAsPath, CacheModuleSharedInfoModel, content);
      
      foreach (var kv in ModuleHelper.CurrentPages)
      {
        await kv.Value.CacheSave();
      }

      // Runs only after the file write and every page's CacheSave have completed.
      base.OnSleep();
    }

    public static async Task<ModuleSharedInfoModel> RestoreCacheModuleSharedInfoModel()
    {
      var fileHelper = DependencyService.Get<IFileHelper>();
      var content    = await fileHelper.ReadTextAsync(ModuleHelper.CurrentAccessCodeAsPath, CacheModuleSharedInfoModel);
      // A missing or empty cache gives a new model, and the same type-name settings used when
      // saving rebuild derived types.
      return string.IsNullOrEmpty(content) ? new ModuleSharedInfoModel() : JsonConvert.DeserializeObject<ModuleSharedInfoModel>(content, JsonSerializerSettingsAll);
    }
  }
}
