/*
 * Pairs a list of group module identifiers with an integer MandatoryCount.
 */
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Modules
{
    public class GroupModulesConfigurationModel
    {
        public IList<string> GroupModuleIdentifiers { get; set; }

        public int MandatoryCount { get; set; }
    }
}
