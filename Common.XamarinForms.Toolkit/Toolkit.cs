namespace Common.XamarinForms.Toolkit
{
    /// <summary>
    /// Start-up of the toolkit library.
    /// </summary>
    public static class Toolkit
    {
        /// <summary>
        /// Called once at the app's start. The toolkit keeps no state and registers no services,
        /// so there is nothing to set up.
        /// </summary>
        public static void Init()
        {
        }
    }
}
