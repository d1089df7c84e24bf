using System.Collections.Generic;

namespace KnowYourCustomer.Models
{
    /// <summary>
    /// The brand's configuration, handed to the app by the platform head as JSON through
    /// App.MyConfigStr before the app is created.
    /// </summary>
    public class MyConfig
    {
        /// <summary>
        /// "LORVARA" and "Zallenor" choose those brands; any other value is the default brand. It
        /// is sent with every request.
        /// </summary>
        public string CustomerIdentifier { get; set; }

        public MyStyle MyStyle { get; set; }

        /// <summary>
        /// Alpha-3 codes; a non-empty list replaces the built-in country lists.
        /// </summary>
        public IList<string> AllowedCountries { get; set; }

        public bool CameraAutoCropDisable { get; set; }

        /// <summary>
        /// Sign-up access-code prefixes: the one that starts with the typed symbol, otherwise the
        /// last.
        /// </summary>
        public IList<string> Prefixes { get; set; }

        /// <summary>
        /// Base URLs of the backend, each ending in "/api", chosen by the access code's first
        /// character.
        /// </summary>
        public string ServiceEndpointProd { get; set; }
        public string ServiceEndpointLocal { get; set; }
        public string ServiceEndpointDev { get; set; }
        public string ServiceEndpointStage { get; set; }
        public string ServiceEndpointDemo { get; set; }
        public string ServiceEndpointUat { get; set; }
    }

    /// <summary>
    /// Brand colours as hex strings, and the corner radius of buttons.
    /// </summary>
    public class MyStyle
    {
        public string ColorPrimary { get; set; }
        public string ColorPrimaryDark { get; set; }
        public int ButtonRadius { get; set; }
    }
}
