// Stand-in for Microsoft.AppCenter.Crashes (a crash-report service): an error reported is written,
// with its properties, to standard error.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// Reports handled errors.
    /// </summary>
    public static class Crashes
    {
        /// <summary>
        /// Writes the exception and each property ("key: value") to standard error.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var text = "TrackError: " + exception;

            if (properties != null)
            {
                foreach (var property in properties)
                    text += Environment.NewLine + "  " + property.Key + ": " + property.Value;
            }

            Console.Error.WriteLine(text);
        }
    }
}
