/*
 * Title, TitleSub and text pieces used for FinishModuleModel.ThankYou and Progressing; Texts
 * starts empty, and Generate turns a null list into an empty one, so Localize can read Texts.Count
 * directly.
 */
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Modules
{
    public class FinishModuleThankYouModel
    {
        public FinishModuleThankYouModel()
        {
            Texts = new List<FinishModuleTextModel>();
        }

        public string Title { get; set; }

        public string TitleSub { get; set; }

        public IList<FinishModuleTextModel> Texts { get; set; }

        public static FinishModuleThankYouModel Generate(string title, IList<FinishModuleTextModel> texts = null)
        {
            return new FinishModuleThankYouModel
            {
                Title = title,
                Texts = texts ?? new List<FinishModuleTextModel>()
            };
        }
    }
}
