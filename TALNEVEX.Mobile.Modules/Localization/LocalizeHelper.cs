/*
 * Translates resource keys into display strings and caches one ResourceManager per
 * ResourceManagerType in a static dictionary, which is filled lazily on first use. Spaces are
 * stripped from the key, and the requested language is tried first. If that lookup fails or comes
 * back blank, the "en" culture is used instead.
 */
namespace TALNEVEX.Mobile.Modules.Localization
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Resources;

    public class LocalizeHelper
    {
        private static readonly IDictionary<ResourceManagerType, ResourceManager> ResourceManagers = new Dictionary<ResourceManagerType, ResourceManager>();
        private static readonly CultureInfo CultureInfoDefault = new CultureInfo("en");

        public static string Translate(ResourceManagerType resource, string language, string key)
        {
            if (key != null)
            {
                // Removing spaces lets "Journey Name" and "JourneyName" resolve to the same
                // resource entry.
                key = key.Replace(" ", string.Empty);
            }

            ResourceManager resourceManager;
            if (ResourceManagers.ContainsKey(resource))
            {
                resourceManager = ResourceManagers[resource];
            }
            else
            {
                // The base name repeats the type name, for example Common gives
                // TALNEVEX.Mobile.Modules.Localization.Common.Common.
                resourceManager = new ResourceManager(
                    $"TALNEVEX.Mobile.Modules.Localization.{resource}.{ resource}",
                    typeof(LocalizeHelper).GetTypeInfo().Assembly);
                ResourceManagers[resource] = resourceManager;
            }

            string result = null;
            try
            {
                // An invalid culture name throws here, and the empty catch leaves result null so
                // the English fallback below runs.
                var cultureInfo = new CultureInfo(language);
                result = resourceManager.GetString(key, cultureInfo);
            }
            catch {   }

            // Whitespace-only translations are treated as missing, and the English result is
            // returned even when it is null.
            if (string.IsNullOrWhiteSpace(result))
            {
                result = resourceManager.GetString(key, CultureInfoDefault);
            }

            return result;
        }
    }
}
