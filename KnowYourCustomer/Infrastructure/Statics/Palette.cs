/*
 * Holds the app's named colors as static read-only values, built once when the class is first
 * used.
 */
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.Statics
{
    public static class Palette
    {
        /// <summary>
        /// Color.FromHex accepts these six-digit strings without a leading hash.
        /// </summary>
        public static readonly Color Navy = Color.FromHex("002269");
        public static readonly Color BlueLight = Color.FromHex("00a8e2");
        public static readonly Color BlueGreen = Color.FromHex("58c7cb");
        public static readonly Color Purple = Color.FromHex("7368ba");
        public static readonly Color Green = Color.FromHex("88ce25");
        public static readonly Color Red = Color.FromHex("eb1a2c");
        public static readonly Color GrayDark = Color.FromHex("2f3843");
        public static readonly Color GrayLight = Color.FromHex("b1aead");
        public static readonly Color GrayGreen = Color.FromHex("b6cfbc");
        public static readonly Color Orange = Color.FromHex("f0411d");
    }
}
