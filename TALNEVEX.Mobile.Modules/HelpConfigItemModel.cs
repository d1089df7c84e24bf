/*
 * One line of help text, given either as literal Text or as a TextKey that
 * HelpConfigModel.Localize turns into Text using the Common resources; IsBold and IsPhoneNumber
 * are display flags.
 */
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Modules
{
    public class HelpConfigItemModel
    {
        public string Text { get; set; }

        public string TextKey { get; set; }

        public bool IsBold { get; set; }

        public bool IsPhoneNumber { get; set; }

        public static HelpConfigItemModel Generate(string text, bool isBold = false, bool isPhoneNumber = false)
        {
            return new HelpConfigItemModel
            {
                Text = text,
                IsBold = isBold,
                IsPhoneNumber = isPhoneNumber
            };
        }

        /// <summary>
        /// Four literal items, the second empty; no key is set, so localization leaves them as they
        /// are.
        /// </summary>
        public static IList<HelpConfigItemModel> GenerateDefaultHelpItems()
        {
            return new List<HelpConfigItemModel>
            {
                Generate("For technical assistance or to report a bug on this app please contact:"),
                Generate(string.Empty),
                Generate("TALNEVEX Support", true),
                Generate("Email: info@verifyportal.example")
            };
        }

        /// <summary>
        /// Sets only TextKey, so Text stays null until Localize runs.
        /// </summary>
        private static HelpConfigItemModel GenerateKey(string key, bool isBold = false, bool isPhoneNumber = false)
        {
            return new HelpConfigItemModel
            {
                TextKey = key,
                IsBold = isBold,
                IsPhoneNumber = isPhoneNumber
            };
        }

        /// <summary>
        /// Three keyed items with no blank line, one of them bold; their texts are null until
        /// localized, so localize the result before showing it.
        /// </summary>
        public static IList<HelpConfigItemModel> GenerateDefaultHelpItemKeys()
        {
            return new List<HelpConfigItemModel>
            {
                GenerateKey("HelpForTechnical"),
                GenerateKey("HelpTALNEVEXSupport", true),
                GenerateKey("HelpEmail")
            };
        }
    }
}
