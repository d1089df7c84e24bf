using System.Globalization;

namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// The device's culture, identifiers and background tasks. Supplied by the platform through
    /// DependencyService.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);

        string GetImei();

        string GetImsi();

        string GetAppVersion();

        /// <summary>
        /// Asks the system for time to finish work in the background; the id ends it.
        /// </summary>
        long StartBackground();

        void EndBackground(long taskId);
    }
}
