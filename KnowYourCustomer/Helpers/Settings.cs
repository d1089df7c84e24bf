/*
 * Persists the chosen language through the settings plugin; Language reads back an empty string
 * while nothing is stored.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace KnowYourCustomer.Helpers
{
    public static class Settings
    {
        private const string LanguageKey = "LanguageKey";

        private static ISettings AppSettings => CrossSettings.Current;

        public static string Language
        {
            get { return AppSettings.GetValueOrDefault(LanguageKey, string.Empty); }
            set { AppSettings.AddOrUpdateValue(LanguageKey, value); }
        }
    }
}
