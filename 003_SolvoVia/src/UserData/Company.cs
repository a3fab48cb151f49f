/*
 * Company is a lowercased string value that names a directory under Companies. Every resource path
 * is built from that value. The configuration is read lazily from the company's JSON resource and
 * kept in a static cache keyed by the name; a load failure is logged and replaced by a default
 * configuration. GetResources lists the config, the background images and the logo variants the
 * current platform needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolvoVia.Common;
using SolvoVia.Dictionary;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace SolvoVia.UserData
{
    public class Company : StringHungarianBase<Company>
    {
        private Company(string companyName) : base(companyName)
        {
        }

        public const string COMPANIES_PATH = "Companies";

        public static Company Create(string companyName)
        {
            // Lowercasing makes names that differ only in case share one value and one resource
            // path.
            return new Company(companyName.ToLower());
        }

        //===============================================================================

        public CompanyConfiguration.ColorGradient GetPracticeButtonGradient()
        {
            return GetConfig().practiceButton;
        }

        //-------------------------------------------------------------------------------

        static WriteOnceReadManyDictionary<String, CompanyConfiguration> configurationCache = new WriteOnceReadManyDictionary<string, CompanyConfiguration>();

        private CompanyConfiguration GetConfig()
        {
            try
            {
                // The first request for a name loads and caches it; later calls for the same name
                // reuse the cached configuration.
                return configurationCache.GetOrAdd(value, () => LoadConfig(value));
            }
            catch (Exception e)
            {
                Logger.Error("Cannot load company config: {0}", e);
                // A default configuration has null fields, so callers such as GetSupportUrl get
                // null instead of an exception.
                return new CompanyConfiguration();
            }
        }

        public static void ResetCache()
        {
            // Swaps in a fresh dictionary instead of clearing the old one, so the next GetConfig
            // reloads from resources.
            configurationCache = new WriteOnceReadManyDictionary<string, CompanyConfiguration>();
        }


        private CompanyConfiguration LoadConfig(String name)
        {
            using (var reader = Platform.GetTextResourceReader(GetCompanyConfigResource()))
            {
                // Reads the whole resource text before deserializing; the using block disposes the
                // reader even when parsing throws.
                return Json.Deserialize<CompanyConfiguration>(reader.ReadToEnd());
            }
        }

        public ResourceName GetCompanyConfigResource()
        {
            // For the value "myco" this gives Companies/myco/myco.json, using the platform's path
            // separator.
            return new ResourceName(Path.Combine(COMPANIES_PATH, Path.Combine(value, value + ".json")));
        }

        //-------------------------------------------------------------------------------

        public ResourceName GetLogoResource(ImageResolution resolution)
        {
            return ResourceName.CompanyImage(value, "logo_dashboard", resolution);
        }

        public ResourceName GetBackgroundCenterResource()
        {
            return ResourceName.CompanyImage(value, "background_center");
        }

        public ResourceName GetBackgroundLeftResource()
        {
            return ResourceName.CompanyImage(value, "background_left");
        }

        public ResourceName GetBackgroundRightResource()
        {
            return ResourceName.CompanyImage(value, "background_right");
        }
        //-------------------------------------------------------------------------------

        public List<ResourceName> GetResources()
        {
            var resources = new List<ResourceName>
            {
                GetCompanyConfigResource(),
                GetBackgroundCenterResource ( ),
                GetBackgroundLeftResource ( ),
                GetBackgroundRightResource ( ),
            };
            if (Platform.isAndroid || Platform.isUnitTest)
            {
                // Android and unit tests add one logo entry per Android resolution.
                resources.AddRange(ImageResolutionExt.GetAndroidResolutions().Select(GetLogoResource));
            }
            if (Platform.isIos || Platform.isUnitTest)
            {
                // On iOS the logo resolutions come from the device's supported image resolutions.
                resources.AddRange(Platform.resources.GetDeviceImageResolutions().Select(GetLogoResource));
            }
            // Unit tests also add web resolutions, so a test run collects every platform's logo
            // variants at once.
            if (Platform.isUnitTest)
            {
                resources.AddRange(ImageResolutionExt.GetWebResolutions().Select(GetLogoResource));
            }
            return resources;
        }

        public static List<Company> GetAllAvailableCompanies()
        {
            // Each subdirectory of Companies becomes one Company, lowercased through Create.
            return Platform.resources.GetListOfDirectories(COMPANIES_PATH).Select(Create).ToList();
        }


        public string GetSupportUrl()
        {
            return GetConfig().supportUrl;
        }

        public string GetSurveyUrl()
        {
            return GetConfig().surveyUrl;
        }

        public DictionaryName GetDictionary()
        {
            return GetConfig().dictionary;
        }

    }

    //-------------------------------------------------------------------------------

    public class CompanyConfiguration : ReflectionEquatable<CompanyConfiguration>
    {
        // BEWARE CHANGING PROPERTY NAMES. Dashboard sends these values to Monkey and expects them in given format
        public readonly ColorGradient practiceButton;
        /// <summary>
        /// Left null when the JSON lacks the key or the load falls back to the default.
        /// </summary>
        public readonly string supportUrl;
        public readonly string surveyUrl;
        public readonly DictionaryName dictionary;

        public class ColorGradient
        {
            /// <summary>
            /// Colors are kept exactly as the JSON strings give them.
            /// </summary>
            public readonly string topColor;
            public readonly string bottomColor;
        }
    }

}
