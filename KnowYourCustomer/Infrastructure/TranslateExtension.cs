/*
 * Looks up localized strings in the embedded AppResource resources, both from XAML as a markup
 * extension and from code through Translate. Lookups use the culture chosen with SetCultureInfo,
 * or else the device culture read once at startup, and fall back to English when the result is
 * blank. The static constructor fixes English when App.IsLorvara or App.IsZallenor is set;
 * otherwise it asks the platform ILocalize service on iOS and Android. The remaining helpers
 * report the chosen key, the device culture and the supported languages.
 */
using Common.XamarinForms.Platform;
using KnowYourCustomer.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KnowYourCustomer.Infrastructure
{
    /// <summary>
    /// Lets XAML give the key as the extension's positional argument, without naming Text.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>
        /// The ResourceManager base name is the namespace path plus the resource file name without
        /// .resx. A mismatch makes every lookup fail.
        /// </summary>
        private const string ResourceId = "KnowYourCustomer.Infrastructure.AppResources.AppResource";
        /// <summary>
        /// The culture chosen through SetCultureInfo; every lookup prefers it over _ci.
        /// </summary>
        private static CultureInfo _currentCultureInfo;
        private static string _currentCultureInfoKey;
        private static readonly CultureInfo CultureInfoDefault;
        private static readonly ResourceManager ResourceManager;
        private static readonly IDictionary<string, string> SupportCultureInfos;
        /// <summary>
        /// The device culture read in the static constructor. It is null off iOS and Android, or
        /// when no ILocalize service is registered.
        /// </summary>
        private static CultureInfo _ci;

        static TranslateExtension()
        {
            CultureInfoDefault = new CultureInfo("en");
            ResourceManager = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
            SupportCultureInfos = new Dictionary<string, string>
            {
                // http://msdn.microsoft.com/en-us/library/ee825488(v=cs.20).aspx
                { "en", "English" },
                { "zh", "中文（简体）" },
                { "zh-Hant", "中文（繁體）" },
                { "ar", "العربية"},
                { "da", "Dansk"},
                { "de", "Deutsch"},
                { "el", "Ελληνική"},
                { "es", "Español"},
                { "fi", "Suomi"},
                { "fr", "Français"},
                { "ga", "Gaeilge"},
                { "id", "Indonesian"},
                { "it", "Italiano"},
                { "ja", "日本語"},
                { "km", "ភាសាខ្មែរ"},
                { "ko", "한국어"},
                { "ms", "Malay"},
                { "nb", "Norsk"},
                { "pl", "Polszczyzna"},
                { "pt", "Português"},
                { "ru", "Русский"},
                { "sv", "Svenska"},
                { "th", "ไทย"},
                { "vi", "Tiếng Việt"}
            };

            // These apps always show English. Setting the key to "en" also makes
            // GetTranlationLanguage report it.
            if (App.IsLorvara || App.IsZallenor)
            {
                _ci = CultureInfoDefault;
                _currentCultureInfo = CultureInfoDefault;
                _currentCultureInfoKey = "en";
                return;
            }

            // _currentCultureInfo has not been set yet at this point, so this leaves _ci null and
            // the device query below fills it.
            _ci = _currentCultureInfo;
            if (_ci == null)
            {
                if (DeviceHelper.IsiOs() || DeviceHelper.IsAndroid())
                {
                    _ci = DependencyService.Get<ILocalize>()?.GetCurrentCultureInfo();
                }
            }
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                // A null key yields an empty string.
                return "";
            }

            // ResourceManager already walks parent cultures to the neutral resources, and a blank
            // or missing result is then retried in English. A key missing everywhere returns null.
            // Example: with "de" chosen and an empty German entry, the English text is returned.
            var value = ResourceManager.GetString(Text, _currentCultureInfo ?? _ci);
            if (string.IsNullOrWhiteSpace(value))
            {
                //Default value
                value = ResourceManager.GetString(Text, CultureInfoDefault);
            }
            return value;
        }

        public static string Translate(string key)
        {
            // Same lookup and fallback as ProvideValue, for use from code.
            var value = ResourceManager.GetString(key, _currentCultureInfo ?? _ci);
            if (string.IsNullOrWhiteSpace(value))
            {
                //Default value
                value = ResourceManager.GetString(key, CultureInfoDefault);
            }
            return value;
        }

        public static void SetCultureInfo(string key)
        {
            CultureInfo ci = null;
            // Keys are matched case-sensitively. An unknown key leaves ci null, so lookups fall
            // back to _ci, but the key itself is still stored and reported.
            if (SupportCultureInfos.ContainsKey(key))
            {
                ci = new CultureInfo(key);
            }

            if (DeviceHelper.IsiOs() || DeviceHelper.IsAndroid())
            {
                // The platform locale is updated only on iOS and Android.
                DependencyService.Get<ILocalize>()?.SetLocale(ci);
            }

            _currentCultureInfo = ci;
            _currentCultureInfoKey = key;
        }

        public static string GetCultureInfoCurrentKey()
        {
            return _currentCultureInfoKey;
        }

        public static string GetTranlationLanguage()
        {
            // The stored key wins. Otherwise this returns the device culture's two-letter code in
            // lower case, or null when _ci is null.
            if (!string.IsNullOrEmpty(_currentCultureInfoKey))
            {
                return _currentCultureInfoKey;
            }

            return _ci?.TwoLetterISOLanguageName?.ToLower();
        }

        public static KeyValuePair<string, string>? GetCultureInfoSystemKey()
        {
            // The platform service is preferred, with the thread's UI culture as the fallback. The
            // pair holds the full name and the two-letter code, for example "fr-FR" and "fr".
            var cultureInfo = DependencyService.Get<ILocalize>()?.GetCurrentCultureInfo() ?? CultureInfo.CurrentUICulture;
            if (cultureInfo != null)
            {
                return new KeyValuePair<string, string>(cultureInfo.Name, cultureInfo.TwoLetterISOLanguageName);
            }

            return null;
        }

        public static IEnumerable<KeyValuePair<string, string>> GetCultureInfos()
        {
            // Copies the pairs of language code and display name into a new list.
            return SupportCultureInfos.ToList();
        }
    }

    /// <summary>
    /// Lets code translate a key as "Key".Translate(), through TranslateExtension.Translate.
    /// </summary>
    public static class TranslateStringExtension
    {
        public static string Translate(this string key)
        {
            return TranslateExtension.Translate(key);
        }
    }
}
