namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// The base URL of the app's bundled web content, for HTML shown in a WebView. Supplied by
    /// the platform through DependencyService.
    /// </summary>
    public interface IBaseUrl
    {
        string Get();
    }
}
