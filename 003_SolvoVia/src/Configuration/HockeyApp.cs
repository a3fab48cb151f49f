/*
 * Holds the two required app ids read from JSON and returns the Android one on Android, otherwise
 * the iOS one.
 */
using Newtonsoft.Json;

namespace SolvoVia.Configuration
{
    public class HockeyApp
    {
        [JsonProperty(Required = Required.Always)]
        private readonly string iosAppId;
        [JsonProperty(Required = Required.Always)]
        private readonly string androidAppId;

        public string appId {
            get {
                return Common.Platform.isAndroid ? androidAppId : iosAppId;
            }
        }
    }
}
