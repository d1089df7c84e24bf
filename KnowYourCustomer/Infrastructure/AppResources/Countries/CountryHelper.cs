/*
 * Supplies localized country and nationality names keyed by alpha-3 codes, read from XML files
 * embedded in the assembly. The static constructor loads a metadata file used to convert between
 * two- and three-letter codes. GetDic picks the territory file for the current or system culture,
 * then orders its entries, filters them through the allowed-code list and caches the result per
 * culture. Init builds a code-to-name dictionary for pickers, and GetName resolves a single code;
 * both can use nationality text when asked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Common.XamarinForms.Toolkit;
using KnowYourCustomer.Helpers;
using Xamarin.Forms;

namespace KnowYourCustomer.Infrastructure.AppResources.Countries
{
    public static class CountryHelper
    {
        /// <summary>
        /// Alpha2/alpha3 lookup table; it is an empty Meta if loading failed, and conversions then
        /// return their input unchanged.
        /// </summary>
        private static readonly Meta MetaObject;

        /// <summary>
        /// Holds one culture's dictionary at a time; a culture change replaces it, and an empty
        /// dictionary is never treated as a cache hit.
        /// </summary>
        private static KeyValuePair<string, Dictionary<string, Territory>>? _cache; // key is current locale string

        /// <summary>
        /// Codes accepted in nationality lists and lookups, and half of the default allowed list.
        /// </summary>
        private static readonly IList<string> AllowedListCountry;

        /// <summary>
        /// Extra codes allowed in the default list but excluded from nationality output.
        /// </summary>
        private static readonly IList<string> AllowedListJurisdiction;

        static CountryHelper()
        {
            AllowedListCountry = new List<string>(new[]
            {
                "ABW", "AFG", "AGO", "AIA", "ALB", "AND", "ARE", "ARG", "ARM", "ASM", "ATA", "ATF", "ATG", "AUS", "AUT", "AZE", "BDI", "BEL", "BEN", "BFA", "BGD", "BGR", "BHR", "BHS", "BIH", "BLR", "BLZ", "BMU", "BOL", "BRA",
                "BRB", "BRN", "BTN", "BWA", "CAF", "CAN", "CHE", "CHL", "CHN", "CMR", "COD", "COG", "COL", "COM", "CPV", "CRI", "CUB", "CYP", "CZE", "DEU", "DJI", "DMA", "DNK", "DOM", "DZA", "ECU", "EGY", "ERI", "ESH",
                "ESP", "EST", "ETH", "FIN", "FJI", "FRA", "FSM", "GAB", "GBR", "GEO", "GHA", "GIN", "GMB", "GNB", "GNQ", "GRC", "GRD", "GTM", "GUY", "HKG", "HND", "HRV", "HTI", "HUN", "IDN", "IND", "IRL", "IRN", "IRQ",
                "ISL", "ISR", "ITA", "JAM", "JOR", "JPN", "KAZ", "KEN", "KGZ", "KHM", "KIR", "KOR", "KWT", "LAO", "LBN", "LBR", "LBY", "LIE", "LKA", "LSO", "LTU", "LUX", "LVA", "MAC", "MAR", "MCO", "MDA", "MDG", "MDV",
                "MEX", "MKD", "MLI", "MLT", "MMR", "MNG", "MOZ", "MRT", "MTQ", "MUS", "MWI", "MYS", "NAM", "NCL", "NER", "NGA", "NIC", "NIU", "NLD", "NOR", "NPL", "NRU", "NZL", "OMN", "PAK", "PAN", "PCN", "PER", "PHL",
                "PLW", "PNG", "POL", "PRI", "PRK", "PRT", "PRY", "PSE", "QAT", "REU", "ROU", "RUS", "RWA", "SAU", "SRB", "MNE", "SDN", "SEN", "SGP", "SGS", "SLB", "SLE", "SLV", "SMR", "SOM", "STP", "SUR", "SVK", "SVN",
                "SWE", "SWZ", "SYC", "SYR", "TCA", "TCD", "TGO", "THA", "TJK", "TKL", "TKM", "TLS", "TON", "TTO", "TUN", "TUR", "TUV", "TWN", "TZA", "UGA", "UKR", "UMI", "URY", "USA", "UZB", "VEN", "VGB", "VIR", "VNM",
                "VUT", "WLF", "WSM", "YEM", "ZAF", "ZMB", "ZWE", "CYM"
            });

            AllowedListJurisdiction = new List<string>(new[]
            {
                "ALA", "ANT", "BVT", "CCK", "CIV", "COK", "CXR", "FLK", "FRO", "GGY", "GIB", "GLP", "GRL", "GUF", "GUM", "HMD", "IOT", "KNA", "LCA", "MHL", "MNP", "MSR", "MYT", "NFK", "PYF", "SHN", "SJM", "SPM", "VAT", "VCT"
            });

            var assembly = typeof(CountryHelper).GetTypeInfo().Assembly;
            try
            {
                // A missing resource gives a null stream, so the StreamReader constructor throws
                // and the catch installs an empty Meta.
                using (Stream stream = assembly.GetManifestResourceStream(Concate("_meta")))
                using (StreamReader reader = new StreamReader(stream))
                {
                    MetaObject = new XmlSerializer(typeof(Meta)).Deserialize(reader) as Meta;
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError(e);
                MetaObject = new Meta();
            }
        }

        /// <summary>
        /// Accessing any static member forces the static constructor, so calling this loads the
        /// metadata early.
        /// </summary>
        public static void InitMeta()
        {
            // init at static constructor
        }

        /// <summary>
        /// Upper-cases the input and compares it exactly with the metadata; unknown or empty codes
        /// come back unchanged, so callers may still hold a two-letter code.
        /// </summary>
        public static string Alpha2ToAlpha3(string alpha2)
        {
            if (!string.IsNullOrEmpty(alpha2))
            {
                MetaItem item = MetaObject?.Items?.FirstOrDefault(x => x.Alpha2 == alpha2.ToUpper());
                if (item != null)
                {
                    return item.Alpha3;
                }
            }
            return alpha2;
        }

        /// <summary>
        /// Normalizes a territory code to the casing used in the allowed list, or returns null when
        /// it is not allowed. Example: "gb" becomes "GBR" if the metadata maps it, then matches the
        /// allowed entry; a code with no mapping that is not in the list yields null.
        /// </summary>
        private static string MapValidAlpha3(string alpha)
        {
            if (string.IsNullOrEmpty(alpha))
            {
                return null;
            }
            if (alpha.Length == 2)
            {
                alpha = Alpha2ToAlpha3(alpha);
            }
            return AllowedList().FirstOrDefault(x => x.EqualsIngoreCase(alpha));
        }

        /// <summary>
        /// Mirror of Alpha2ToAlpha3: upper-cases the input and returns it unchanged when no
        /// metadata entry matches.
        /// </summary>
        public static string Alpha3ToAlpha2(string alpha3)
        {
            if (!string.IsNullOrEmpty(alpha3))
            {
                MetaItem item = MetaObject?.Items?.FirstOrDefault(x => x.Alpha3 == alpha3.ToUpper());
                if (item != null)
                {
                    return item.Alpha2;
                }
            }
            return alpha3;
        }

        /// <summary>
        /// Runs on a worker thread. When the culture is unchanged it returns the cached dictionary;
        /// otherwise it loads that culture's XML, falls back to the system culture, orders the
        /// entries and keys them by allowed alpha-3 code.
        /// </summary>
        private static async Task<Dictionary<string, Territory>> GetDic()
        {
            return await Task.Run(() =>
            {
                string culture = TranslateExtension.GetCultureInfoCurrentKey() ?? "";
                // A null culture is treated as empty text, so it still uses the same single cache
                // slot.
                if (culture == _cache?.Key && _cache.Value.Value != null && _cache.Value.Value.Count > 0)
                {
                    return _cache.Value.Value;
                }
                var assembly = typeof(CountryHelper).GetTypeInfo().Assembly;
                List<Territory> list = new List<Territory>();
                Stream stream = null;
                try
                {
                    // With no current culture nothing is tried here, and the system fallback below
                    // takes over.
                    if (!string.IsNullOrEmpty(culture))
                    {
                        stream = assembly.GetManifestResourceStream(Concate(culture));
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                }
                if (stream == null)
                {
                    // Tries the system pair's key first and then its value, each as a resource
                    // name.
                    var info = TranslateExtension.GetCultureInfoSystemKey();
                    if (info != null)
                    {
                        try
                        {
                            stream = assembly.GetManifestResourceStream(Concate(info.Value.Key));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogError(ex);
                        }
                        if (stream == null)
                        {
                            try
                            {
                                stream = assembly.GetManifestResourceStream(Concate(info.Value.Value));
                            }
                            catch (Exception ex)
                            {
                                LogHelper.LogError(ex);
                            }
                        }
                    }
                }
                try
                {
                    // With no stream, or a parse failure, the list stays empty and produces an
                    // empty dictionary, which the cache check will not reuse.
                    if (stream != null)
                    {
                        using (stream)
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            list = ((Territories)new XmlSerializer(typeof(Territories)).Deserialize(reader)).Items;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                }
                var dictionary = new Dictionary<string, Territory>();
                IList<Territory> items;
                // An explicit sort attribute on any entry wins, and entries are ordered by that
                // string; otherwise cultures in the ignore list keep file order and the rest sort
                // by display name.
                if (list.Any(x => !string.IsNullOrEmpty(x.Sort)))
                {
                    items = list.OrderBy(x => x.Sort).ToList();
                }
                else if (IgnoreOrder())
                {
                    items = list;
                }
                else
                {
                    items = list.OrderBy(x => x.Value).ToList();
                }
                foreach (var territory in items)
                {
                    // After ordering, the first entry for each normalized code wins; disallowed or
                    // unmapped types are dropped.
                    string key = MapValidAlpha3(territory.Type);
                    if (!string.IsNullOrEmpty(key) && !dictionary.ContainsKey(key))
                    {
                        dictionary[key] = territory;
                    }
                }
                // Stores even an empty result, but the hit check above rejects it, so the next
                // call reloads.
                _cache = new KeyValuePair<string, Dictionary<string, Territory>>(culture, dictionary);
                return dictionary;
            });
        }

        /// <summary>
        /// Prefix match on the current culture or, when that is absent, the system pair's value;
        /// "zh-Hant" matches "zh", and a null key is compared as empty text.
        /// </summary>
        private static bool IgnoreOrder()
        {
            var currentKey = TranslateExtension.GetCultureInfoCurrentKey();
            if (string.IsNullOrEmpty(currentKey))
            {
                var systemKey = TranslateExtension.GetCultureInfoSystemKey();
                currentKey = systemKey?.Value;
            }
            var ignoreCulture = new[] { "ar", "ja", "km", "ko", "th", "zh" };
            return ignoreCulture.Any(x => (currentKey ?? "").StartsWithIgnoreCase(x));
        }

        /// <summary>
        /// Builds code-to-display-name pairs for pickers. Nationality mode keeps only
        /// AllowedListCountry codes and prefers the nat attribute, falling back to the territory
        /// name; entries with no name at all are left out.
        /// </summary>
        public static async Task<Dictionary<string, string>> Init(bool isNationality)
        {
            var dictionary = await GetDic();
            var countries = new Dictionary<string, string>();
            foreach (var item in dictionary)
            {
                if (!isNationality || AllowedListCountry.Contains(item.Key))
                {
                    string name = null;
                    if (isNationality)
                    {
                        name = item.Value.Nationality;
                    }
                    if (string.IsNullOrEmpty(name))
                    {
                        name = item.Value.Value;
                    }
                    if (!string.IsNullOrEmpty(name))
                    {
                        countries[item.Key] = name;
                    }
                }
            }
            // Nationality text can differ from the names GetDic sorted by, so it is re-sorted by
            // value unless the culture keeps file order; country mode keeps GetDic's order.
            if (isNationality && !IgnoreOrder())
            {
                countries = countries.OrderBy(x => x.Value).ToDictionary(x => x.Key, y => y.Value);
            }
            return countries;
        }

        /// <summary>
        /// Example: "gb" is upper-cased to "GB", converted to "GBR" if the metadata maps it, then
        /// looked up; with isNationality set, jurisdiction codes skip the name lookup and fall
        /// through.
        /// </summary>
        public static async Task<string> GetName(this string alpha, bool isNationality = false)
        {
            if (!string.IsNullOrEmpty(alpha))
            {
                alpha = alpha.ToUpper();

                if (alpha.Length == 2)
                {
                    alpha = Alpha2ToAlpha3(alpha);
                }

                var dictionary = await GetDic();

                if (dictionary.ContainsKey(alpha))
                {
                    if (!isNationality || AllowedListCountry.Contains(alpha))
                    {
                        string name = null;
                        var territory = dictionary[alpha];
                        if (isNationality)
                        {
                            name = territory.Nationality;
                        }
                        if (string.IsNullOrEmpty(name))
                        {
                            name = territory.Value;
                        }
                        if (!string.IsNullOrEmpty(name))
                        {
                            return name;
                        }
                    }
                }
            }

            // Unresolved codes return the upper-cased code, and null, empty or whitespace input
            // returns a single space instead of null.
            return string.IsNullOrWhiteSpace(alpha) ? " " : alpha;
        }

        /// <summary>
        /// Builds the embedded resource name; for example, "fr" gives ...Countries.fr.xml.
        /// </summary>
        private static string Concate(string key)
        {
            return $"KnowYourCustomer.Infrastructure.AppResources.Countries.{key}.xml";
        }

        /// <summary>
        /// A configured non-empty list replaces the defaults entirely; otherwise both built-in
        /// lists are combined. MapValidAlpha3 returns entries from this list, so its casing decides
        /// the dictionary keys.
        /// </summary>
        private static IList<string> AllowedList()
        {
            var allowedCountries = App.MyConfig.AllowedCountries?.ToList();
            if (allowedCountries == null || allowedCountries.Count == 0)
            {
                allowedCountries = new List<string>();
                allowedCountries.AddRange(AllowedListCountry);
                allowedCountries.AddRange(AllowedListJurisdiction);
            }
            return allowedCountries;
        }

        /// <summary>
        /// Root of a territory file: territory elements become Items, and the constructor keeps
        /// Items non-null when there are none.
        /// </summary>
        [XmlRoot("territories")]
        public class Territories
        {
            public Territories()
            {
                Items = new List<Territory>();
            }

            [XmlElement("territory")]
            public List<Territory> Items { get; set; }
        }

        /// <summary>
        /// One territory element: the text is the display name, type is the code, sort is an
        /// optional ordering key and nat an optional nationality name.
        /// </summary>
        public class Territory
        {
            [XmlText]
            public string Value { get; set; }

            [XmlAttribute("type")]
            public string Type { get; set; }

            [XmlAttribute("sort")]
            public string Sort { get; set; }

            [XmlAttribute("nat")]
            public string Nationality { get; set; }
        }

        /// <summary>
        /// Root of the metadata file, a list of item elements.
        /// </summary>
        [XmlRoot("items")]
        public class Meta
        {
            public Meta()
            {
                Items = new List<MetaItem>();
            }

            [XmlElement("item")]
            public List<MetaItem> Items { get; set; }
        }

        /// <summary>
        /// One metadata row linking two- and three-letter codes; only Alpha2 and Alpha3 are read
        /// here.
        /// </summary>
        public class MetaItem
        {
            [XmlText]
            public string Name { get; set; }

            [XmlAttribute("alpha2")]
            public string Alpha2 { get; set; }

            [XmlAttribute("alpha3")]
            public string Alpha3 { get; set; }

            [XmlAttribute("numeric")]
            public string Numeric { get; set; }
        }
    }
}
