/*
 * One piece of finish step text with an optional link Uri and layout flags, including IsBullet;
 * Generate fills text, link and flags but not TextKey, so FinishModuleModel.Localize leaves such
 * pieces untranslated.
 */
namespace TALNEVEX.Mobile.Modules
{
    public class FinishModuleTextModel
    {
        public string Text { get; set; }

        public string TextKey { get; set; }

        public string Uri { get; set; }

        public bool IsLarge { get; set; }

        public bool IsBold { get; set; }

        public bool IsCenter { get; set; }

        public bool IsBullet { get; set; }

        /// <summary>
        /// Generate("x") gives a plain piece with no link and every flag false.
        /// </summary>
        public static FinishModuleTextModel Generate(string text, string uri = null, bool isLarge = false, bool isBold = false, bool isCenter = false, bool isBullet = false)
        {
            return new FinishModuleTextModel()
            {
                Text = text,
                Uri = uri,
                IsLarge = isLarge,
                IsBold = isBold,
                IsCenter = isCenter,
                IsBullet = isBullet
            };
        }
    }
}
