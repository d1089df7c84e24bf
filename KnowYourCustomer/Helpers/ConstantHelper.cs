/*
 * Shared constants for the app: a video file extension, a default timeout, an HTML tag marker,
 * fixed reference dates, and a Color-to-CSS conversion helper.
 */
using System;
using Common.XamarinForms.Platform;
using Xamarin.Forms;

namespace KnowYourCustomer.Helpers
{
    public static class ConstantHelper
    {
        public const string VideoExtension = "MP4";

        public const int DefaultTimeoutSeconds = 120;

        public const string HtmlStrongTag = "<strong>";

        /// <summary>
        /// Scales each Xamarin.Forms channel from its 0–1 double to 0–255 and drops alpha, so R=1,
        /// G=0.5, B=0 becomes rgb(255,x,0), where x is 127.5 converted by ToInt32Safe.
        /// </summary>
        public static string ToRgbString(this Color color)
        {
            return $"rgb({(color.R * 255d).ToInt32Safe()},{(color.G * 255d).ToInt32Safe()},{(color.B * 255d).ToInt32Safe()})";
        }

        public static readonly DateTime DateMinimum = new DateTime(1920, 1, 1);

        public static readonly DateTime DateDefault = new DateTime(1990, 1, 1);

        /// <summary>
        /// Captured once when the class is first initialized and not refreshed afterwards.
        /// </summary>
        public static readonly DateTime DateToday = DateTime.Today;
    }
}
