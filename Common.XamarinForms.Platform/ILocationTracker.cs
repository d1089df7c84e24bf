namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// The device's location service. Supplied by the platform through DependencyService.
    /// </summary>
    public interface ILocationTracker
    {
        /// <summary>
        /// True when the device's location service is switched on.
        /// </summary>
        bool CheckEnabled();

        void OpenLocationSetting();

        void OpenAppPermissionSetting();
    }
}
