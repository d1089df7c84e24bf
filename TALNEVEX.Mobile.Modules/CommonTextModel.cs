/*
 * Holds one piece of display text with an optional link Uri and size, weight and centring flags;
 * Generate fills those values but leaves TextKey null.
 */
namespace TALNEVEX.Mobile.Modules
{
    public class CommonTextModel
    {
        public string Text { get; set; }

        public string TextKey { get; set; }

        public string Uri { get; set; }

        public bool IsLarge { get; set; }

        public bool IsBold { get; set; }

        public bool IsCenter { get; set; }

        public static CommonTextModel Generate(string text, string uri = null, bool isLarge = false, bool isBold = false, bool isCenter = false)
        {
            return new CommonTextModel() { Text = text, Uri = uri, IsLarge = isLarge, IsBold = isBold, IsCenter = isCenter };
        }
    }
}
