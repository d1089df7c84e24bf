/*
 * Holds a help switch and its items; Localize fills each item's Text from the Common resources
 * wherever a TextKey is set. The two default builders need different handling: the literal version
 * is ready to show, while the key version has null texts until Localize is called.
 */
using System.Collections.Generic;
using TALNEVEX.Mobile.Modules.Localization;

namespace TALNEVEX.Mobile.Modules
{
    public class HelpConfigModel : ILocalize
    {
        public HelpConfigModel()
        {
            Items = new List<HelpConfigItemModel>();
        }
       
        public bool Enabled { get; set; }

        public IList<HelpConfigItemModel> Items { get; set; }

        public void Localize(string language)
        {
            foreach (var item in Items)
            {
                // text
                if (!string.IsNullOrEmpty(item.TextKey))
                {
                    item.Text = LocalizeHelper.Translate(ResourceManagerType.Common, language, item.TextKey);
                }
            }
        }

        public static HelpConfigModel Generate(bool enabled, IList<HelpConfigItemModel> items)
        {
            // Stores the given items list as is; Enabled comes from the argument, and both default
            // builders pass true.
            return new HelpConfigModel
            {
                Enabled = enabled,
                Items = items
            };
        }

        public static HelpConfigModel GenerateDefaultHelpConfig()
        {
            var items = HelpConfigItemModel.GenerateDefaultHelpItems();
            return Generate(true, items);
        }

        public static HelpConfigModel GenerateDefaultHelpConfigKey()
        {
            var items = HelpConfigItemModel.GenerateDefaultHelpItemKeys();
            return Generate(true, items);
        }
    }
}
