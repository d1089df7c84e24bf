/*
 * Decides whether a field update applies to a case. Each configured source property must appear
 * among the case properties under a case-insensitive key, and its value must match
 * case-insensitively or be configured as "*". If no sources are configured, the update matches any
 * case.
 */
namespace TALNEVEX.Mobile.Modules
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public abstract class ModuleModelFieldUpdateBase
    {
        public IDictionary<string, string> SourceCaseProperties { get; set; }

        public bool IsMatch(IDictionary<string, string> caseProperties)
        {
            if (this.SourceCaseProperties != null)
            {
                foreach (var sourceCaseProperty in this.SourceCaseProperties)
                {
                    // When no key matches, FirstOrDefault on the dictionary returns a default pair
                    // with null key and value, which the next check treats as not found.
                    var caseProperty = caseProperties.FirstOrDefault(x => string.Equals(x.Key, sourceCaseProperty.Key, StringComparison.OrdinalIgnoreCase));
                    if (string.IsNullOrEmpty(caseProperty.Key) && string.IsNullOrEmpty(caseProperty.Value))
                    {
                        // property not found
                        return false;
                    }

                    // For example, source {"Status": "open"} matches a case value "OPEN", and
                    // {"Status": "*"} matches any value once the property is present.
                    if (!string.Equals(caseProperty.Value, sourceCaseProperty.Value, StringComparison.OrdinalIgnoreCase) &&
                        sourceCaseProperty.Value != "*")
                    {
                        // value not match
                        return false;
                    }
                }
            }

            // in case no configuration, default return true
            return true;
        }
    }
}
