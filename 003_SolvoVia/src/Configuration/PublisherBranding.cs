using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolvoVia.Common;
using SolvoVia.Content;
using SolvoVia.Dictionary;
using SolvoVia.UserData;
using static SolvoVia.TextDb;

namespace SolvoVia.Configuration
{
    /// <summary>
    /// Represents the configured publisher branding.
    /// </summary>
    public class PublisherBranding : StringHungarianBase<PublisherBranding>
    {
        /// <summary>
        /// Value, if no branding is specified.
        /// </summary>
        public static readonly PublisherBranding None = null;
        public const string PUBLISHER_CONFIGURATIONS_PATH = "Resources/BrandingConfigurations/";
        public const string BASE_FILE_PREFIX = "Base.";
        private const string BRANDING_NODE = "branding";
        private const string BASE_CONFIGURATION_NODE = "baseConfiguration";
        private const string SERVER_CONFIGURATION_NODE = "server";
        public const string DEVELOPMENT_MASHINE_CONFIG = "_dev";
        public const string PUBLISHER_BRANDINGS_PATH = "PublisherBrandings";
        public const string COPYRIGHT_FILE_NAME = "about_imprint.html";

        /// <summary>
        /// Keyed by branding value, including '|'-joined combinations, so each distinct value is
        /// loaded on the first access of config and reused by later instances with the same value.
        /// </summary>
        private static readonly WriteOnceReadManyDictionary<string, PublisherBrandingConfiguration> configurationCache = new WriteOnceReadManyDictionary<string, PublisherBrandingConfiguration>();

        public static PublisherBranding[] allBrandings { get { return Common.Platform.GetAllBrandings(); } }

        /// <summary>
        /// Builds a new array on each access, with fresh instances created through Get.
        /// </summary>
        public static PublisherBranding[] allActiveBrandings {
            get { return new[] {
                    Oxford,
                    JallatiaValmeTra
                };
            }
        }

        /// <summary>
        /// Returns the subjects read for this branding and region, sorted ascending by their order
        /// field.
        /// </summary>
        public List<SubjectContent> CoursebookSubjects(CulturalRegions userCulturalRegion)
        {
            return SubjectContent.ReadAll(this, userCulturalRegion).OrderBy(x => x.order).ToList();
        }

        /// <summary>
        /// Both arguments must be non-empty. With the PHASE6 registration type the result holds the
        /// upper-cased MD5 of the password together with the raw password and no case-sensitive
        /// hash. Every other type gets two upper-cased salted hashes and no raw password.
        /// </summary>
        public Password CreatePassword(string email, string rawPassword)
        {
            AlpDebug.Verify(!string.IsNullOrEmpty(email));
            AlpDebug.Verify(!string.IsNullOrEmpty(rawPassword));

            if (config.registration.registrationType == PublisherBrandingConfiguration.Registration.RegistrationType.PHASE6)
            {
                string hash = AlpCrypto.Md5Hash(rawPassword).ToUpper();
                return Password.CreateFromHash(hash, null, rawPassword);
            }

            // Salting with the lower-cased email makes this hash independent of how the email was
            // typed, while the second hash keeps the email's case as entered.
            string passwordHash = AlpCrypto.HashPassword(rawPassword, email.ToLower()).ToUpper();
            string caseSensitivePasswordHash = AlpCrypto.HashPassword(rawPassword, email).ToUpper();
            return Password.CreateFromHash(passwordHash, caseSensitivePasswordHash, null);
        }

        /// <summary>
        /// Loads lazily: the first access for a value runs LoadConfig with it, and later accesses
        /// for an equal value read the cache.
        /// </summary>
        public PublisherBrandingConfiguration config { get { return configurationCache.GetOrAdd(value, () => LoadConfig(value)); } }

        public static PublisherBranding JallatiaValmeTra { get { return Get("JallatiaValmeTra"); } }

        public static PublisherBranding Oxford { get { return Get("Oxford"); } }

        /// <summary>
        /// The stored value is the mapped name, so a numeric code and the name it maps to share one
        /// cache key and one set of resource files.
        /// </summary>
        private PublisherBranding(string value_) : base(MapBrandingName(value_))
        {
        }

        [UsedImplicitly]
        private PublisherBranding() // For JSON serialization
        {
        }

        /// <summary>
        /// Example: brandingName 'Base.X' gives 'Resources/BrandingConfigurations/Base.X.json'.
        /// </summary>
        internal static ResourceName GetConfigPath(string brandingName)
        {
            return new ResourceName(PUBLISHER_CONFIGURATIONS_PATH + brandingName + ".json");
        }

        /// <summary>
        /// Maps the codes "1" to "7" and one older name onto branding names; any other input,
        /// including a '|'-joined list, is returned unchanged.
        /// </summary>
        private static string MapBrandingName(string value)
        {
            if (value == "1")
                return "Oxford";
            if (value == "2")
                return "Wellerel";
            if (value == "3" || value == "Phase6Bundesverlag")
                return "Phase6MeldeLio";
            if (value == "4")
                return "Phase6Vallevia";
            if (value == "5")
                return "Phase6Wellerel";
            if (value == "6")
                return "Phase6LORLAVO";
            if (value == "7")
                return "Phase6Business";
            return value;
        }

        /// <summary>
        /// Only on a server developer machine, a file with the same base name ending in '_dev.json'
        /// that exists next to the binary replaces the given one, e.g. '.../X.json' becomes
        /// '.../X_dev.json'; elsewhere the name is returned as given.
        /// </summary>
        private static ResourceName GetJsonName(ResourceName jsonName)
        {
            ResourceName resultJsonName = jsonName;
            if (Platform.isServer && Platform.isDeveloperMachine &&
                Platform.resources.ResourceExists(Platform.GetFileNextToBinary(resultJsonName.value.TrimEnd(".json") + "_dev.json")))
            {
                resultJsonName = resultJsonName.value.TrimEnd(".json") + "_dev.json";
                Common.Logger.Info($"Using development config {resultJsonName} instead of {jsonName}");
            }
            return resultJsonName;
        }

        /// <summary>
        /// Produces the client-side JSON: the segmented configuration with its base files merged in
        /// and the server section removed from the branding node before it is turned back into
        /// text.
        /// </summary>
        public static string GetMobileJson(string jsonName)
        {
            JObject jObject = LoadSegmentedJson(GetJsonName(jsonName));
            ((JObject) jObject[BRANDING_NODE]).Remove(SERVER_CONFIGURATION_NODE);
            return jObject.ToString();
        }

        /// <summary>
        /// Off mobile, or in unit tests, the file is read next to the binary, and a missing base
        /// file is retried under the same name without the 'Base.' prefix, e.g. '.../Base.X.json'
        /// becomes '.../X.json'.
        /// </summary>
        private static JObject LoadSegmentedJson(ResourceName jsonName)
        {
            ResourceName path;
            if (Platform.isMobile && !Platform.isUnitTest)
                path = jsonName;
            else
            {
                path = Platform.GetFileNextToBinary(jsonName);
                var baseFilePattern = PUBLISHER_CONFIGURATIONS_PATH + BASE_FILE_PREFIX;
                if (!Platform.resources.ResourceExists(path) && jsonName.value.StartsWith(baseFilePattern))
                {
                    //this is stackoverflow-free, because it goes up one level down
                    return LoadSegmentedJson(PUBLISHER_CONFIGURATIONS_PATH + jsonName.value.Substring(baseFilePattern.Length));
                }
            }
            IEnumerable<string> lines = Platform.GetTextResourceReader(path).ReadLines();
            JObject jObject = JObject.Parse(String.Join("\n", lines));
            // A branding.baseConfiguration entry names a base file 'Base.<name>.json'. It is
            // loaded recursively, so bases can chain, and this file is then merged over it so its
            // values win and its arrays replace the base's arrays.
            var baseConfiguration = jObject[BRANDING_NODE][BASE_CONFIGURATION_NODE];
            if (baseConfiguration != null)
            {
                var baseJObject = LoadSegmentedJson(GetConfigPath(BASE_FILE_PREFIX + baseConfiguration.Value<string>()));
                baseJObject.Merge(jObject, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                jObject = baseJObject;
            }
            return jObject;

        }

        /// <summary>
        /// Reads and parses one file as it is, without resolving any base configuration.
        /// </summary>
        private static JObject LoadMergedJson(ResourceName encryptedJsonFile)
        {
            IEnumerable<string> lines = Platform.GetTextResourceReader(encryptedJsonFile).ReadLines();
            return JObject.Parse(String.Join("\n", lines));
        }

        private static JObject LoadJson(string jsonName)
        {
            ResourceName jsonFileName = GetConfigPath(jsonName);

            // Mobile builds outside unit tests read a single file that must already hold the
            // merged configuration; the dev override and base resolution apply only on the other
            // path.
            if (!Platform.isMobile || Platform.isUnitTest)
                return LoadSegmentedJson(GetJsonName(jsonFileName));
            return LoadMergedJson(jsonFileName);
        }

        /// <summary>
        /// The baseConfiguration entry is removed first because it is only a merge directive, and
        /// the deserializer is set to report members it cannot map.
        /// </summary>
        private static PublisherBrandingConfiguration LoadConfig(JObject jobj)
        {
            ((JObject) jobj[BRANDING_NODE]).Remove(BASE_CONFIGURATION_NODE);
            var errorList = new List<string>();
            var result = Common.Json.Deserialize<PublisherBrandingConfiguration>(((JObject) jobj[BRANDING_NODE]), settings =>
            {
                settings.MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Error;
                // Each error is marked handled, so deserialization goes on and still yields a
                // result; the messages are collected and logged, and outside unit tests logging is
                // all that happens.
                settings.Error = (sender, arg) =>
                {
                    var errorContext = arg.ErrorContext;
                    errorContext.Handled = true;
                    errorList.Add(errorContext.Error.Message);
                    Common.Logger.Error(errorContext.Error.Message);
                };
            }
                );
            // In unit tests, any collected error or failed consistency check below throws with a
            // combined message.
            if (Platform.isUnitTest)
            {
                var validationMessage = "Could not load the branding configuration";
                if (errorList.Any())
                {
                    throw new Exception(validationMessage + "\n" + string.Join("\n", errorList));
                }

                // SKU ids are compared case-insensitively, so ids 'Pro' and 'pro' are reported
                // once as the duplicate 'pro'.
                List<Tuple<string, int>> testSkus = result.freemium.allSkus.GroupBy(a => a.id.value.ToLowerInvariant()).Select(group => new Tuple<string, int>(group.Key, @group.Count()))
                    .Where(a => a.Item2 > 1).ToList();
                if (testSkus.Any())
                {
                    throw new Exception(validationMessage + "\nDuplicated SKU ids:\n" + string.Join("\n", testSkus.Select(a => "  '" + a.Item1 + "'")));
                }

                // A configuration with a dashboard name needs at least one subject.
                if (result.freemium.allSubjects.Count == 0 && !String.IsNullOrEmpty(result.mobile.dashboardName))
                {
                    throw new Exception(validationMessage + "\nMissing coursebooks. At least one coursebook should be added");
                }

                // Only the first duplicated coursebookContentId is put in the message.
                var subjectsIdsWithMoreThanOneCoursebook = result.freemium.allSubjects.GroupBy(x => x.coursebookContentId).Where(g => g.Count() > 1).Select(y => y.Key).ToList();
                if (subjectsIdsWithMoreThanOneCoursebook.Any())
                {
                    throw new Exception(string.Format("{0}\nDuplicated coursebookContentId:\n  '{1}'", validationMessage, subjectsIdsWithMoreThanOneCoursebook.First()));
                }

                if (result.freemium.allCoursebooks.sku != null)
                {
                    if (result.freemium.allSubjects.Any(a => a.sku != null))
                    {
                        throw new Exception(validationMessage + "\nSKU should be confegured either for allCoursebooks or per single coursebook, but not both.");
                    }
                }

                // Voucher mode is exempt from this check and from the unused-SKU check below, but
                // not from the check that unlockables reference declared SKUs.
                if (!result.freemium.allSkus.Any() && result.registration.registrationType != PublisherBrandingConfiguration.Registration.RegistrationType.VOUCHER_MODE)
                {
                    throw new Exception(validationMessage + "\nMissing SKUs. At least one SKU should be added");
                }

                // Unlockables with a null or empty SKU are ignored. The two set differences find
                // declared SKUs that no unlockable uses and SKUs used by unlockables that are not
                // declared.
                var skuIdsWithoutUnlockable = result.freemium.allSkus.Select(a => a.id).ToHashSet();
                var usedSkuIds = result.freemium.allUnlockables.Where(u => !string.IsNullOrEmpty(u?.sku?.value)).Select(u => u.sku).ToHashSet();
                var notUsedSkus = new HashSet<PublisherBrandingConfiguration.Freemium.SkuId>(skuIdsWithoutUnlockable);
                notUsedSkus.ExceptWith(usedSkuIds);

                if (notUsedSkus.Any() && result.registration.registrationType != PublisherBrandingConfiguration.Registration.RegistrationType.VOUCHER_MODE)
                {
                    throw new Exception(validationMessage + "\nNot used SKUs:\n" + string.Join("\n", notUsedSkus.Select(a => "  '" + a.value.ToLowerInvariant() + "'")));
                }

                var skuIdsFromUnlockables = new HashSet<PublisherBrandingConfiguration.Freemium.SkuId>(usedSkuIds);
                skuIdsFromUnlockables.ExceptWith(skuIdsWithoutUnlockable);
                if (skuIdsFromUnlockables.Any())
                {
                    throw new Exception(validationMessage + "\nSKUs do not exist:\n" + string.Join("\n", skuIdsFromUnlockables.Select(a => "  '" + a.value.ToLowerInvariant() + "'")));
                }
            }
            return result;
        }

        /// <summary>
        /// Example: 'A|B' loads A, then merges B over it with arrays replaced, so B's values win;
        /// the merged object is deserialized once.
        /// </summary>
        private static PublisherBrandingConfiguration LoadConfig(string brandingName)
        {
            Logger.Info("Loading the branding JSON for {0}", brandingName);
            string[] brandings = brandingName.Split(new char[] { '|' });
            JObject jObject = null;
            foreach (var item in brandings)
            {
                var newResult = LoadJson(item);
                if (jObject == null)
                    jObject = newResult;
                else
                    jObject.Merge(newResult, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            }
            return LoadConfig(jObject);
        }

        /// <summary>
        /// Reads one file without base resolution and returns false if reading, parsing or
        /// deserializing throws. Outside unit tests deserialization errors are handled and logged,
        /// so they alone do not make it false.
        /// </summary>
        public static bool IsEncryptedConfigValid(string pathToEncryptedConfig)
        {
            try
            {
                return LoadConfig(LoadMergedJson(pathToEncryptedConfig)) != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only to be used in unit tests
        /// </summary>
        [Obsolete("Only to be used in unit tests")]
        internal static PublisherBranding Get(params string[] brandingNames)
        {
            // Joins the names with '|' so config merges them in the given order; the name mapping
            // is then applied to the whole joined string.
            return new PublisherBranding(string.Join("|", brandingNames));
        }

        /// <summary>
        /// Each call creates a new instance, and configuration is shared between instances only
        /// through the cache by value.
        /// </summary>
        public static PublisherBranding Get(string brandingName)
        {
            return new PublisherBranding(brandingName);
        }

        /// <summary>
        /// Combines folder, branding value and file name with the platform path separator, e.g.
        /// 'PublisherBrandings/&lt;value&gt;/about_imprint.html'.
        /// </summary>
        public ResourceName GetCopyrightResourceName()
        {
            string imprintFolder = Path.Combine(PUBLISHER_BRANDINGS_PATH, this.value);
            return new ResourceName(Path.Combine(imprintFolder, COPYRIGHT_FILE_NAME));
        }

        public List<ResourceName> GetMobileResources()
        {
            return new List<ResourceName> { GetCopyrightResourceName() };
        }
    }

    /// <summary>
    /// Treats two subjects as equal when their ids are equal, ignoring all other fields; hashing
    /// uses the same id so the two stay consistent.
    /// </summary>
    public class LocalComparer : IEqualityComparer<SubjectContent>
    {
        public bool Equals(SubjectContent x, SubjectContent y)
        {
            return x.id == y.id;
        }

        public int GetHashCode(SubjectContent obj)
        {
            return obj.id.GetHashCode();
        }
    }

    public static class PublisherBrandingExtension
    {
        /// <summary>
        /// Compares with None, which is null.
        /// </summary>
        public static bool IsUnspecified([CanBeNull] this PublisherBranding branding)
        {
            return branding == PublisherBranding.None;
        }

        /// <summary>
        /// Matches by substring, so a joined value such as 'X|UnitTests' also counts as a test
        /// configuration.
        /// </summary>
        public static bool IsUnitTestConfig(this PublisherBranding branding)
        {
            return branding.value.Contains("Base.Test") || branding.value.Contains("TestInvalid") || branding.value.Contains("TestValid")
                    || branding.value.Contains("TestValidAddons") ||  branding.value.Contains("UnitTests");
        }

        /// <summary>
        /// The Essential dictionary is always included, and the set drops it as a duplicate if the
        /// configuration also lists it.
        /// </summary>
        public static HashSet<DictionaryName> GetEnabledDictionaryOrigins(this PublisherBranding branding)
        {
            var result = new HashSet<DictionaryName>();
            result.Add(DictionaryName.Essential);
            result.AddRange(branding.config.freemium.dictionaryNames);
            return result;
        }
    }

    /// <summary>
    /// Carries a human-readable description for a configuration class or field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
    public class JsonConfigurationElementDescription : Attribute
    {
        public readonly string description;

        public JsonConfigurationElementDescription(string description)
        {
            this.description = description;
        }
    }
}
