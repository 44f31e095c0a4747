/*
 * Holds the fixed settings for the ad client: service endpoints, cache file name, ad type ids,
 * downloadable UI assets, timing values and SDK identifiers. Base URLs can come from environment
 * variables. Every endpoint and asset URL is built from them once, during static initialization.
 */
using System.Collections.Generic;

namespace SelvoVik
{
    internal static class Constants
    {
        /// <summary>
        /// If the variable is unset, the hard-coded host is used. These two fields must stay above
        /// every field built from them, because static initializers run in declaration order and a
        /// later one would see null.
        /// </summary>
        internal static string productionUrl = System.Environment.GetEnvironmentVariable("SELVOVIK_API_URL") ?? "https://api.adservice.example";
        internal static string cdnUrl = System.Environment.GetEnvironmentVariable("SELVOVIK_CDN_URL") ?? "https://cdn.adservice.example";
        /// <summary>
        /// Concatenated once when the type loads, so assigning productionUrl afterwards leaves
        /// these URLs unchanged.
        /// </summary>
        internal static string sessionURL = productionUrl + "/v1/sessions";
        internal static string fetchURL = productionUrl + "/v1/ads/fetch";
        internal static string installUrl = productionUrl + "/v1/apps/install";
        internal static string impressionUrl = productionUrl + "/v1/ads/impression";
        internal static string clickUrl = productionUrl + "/v1/ads/click";
        internal static string storageFileName = "selvovik.json";
        internal static float CACHE_TIMEOUT = 10.0f;
        internal static string LOGGER_PREFIX = "[selvoVik] ";

        /// <summary>
        /// NormalAd sets NORMAL_BANNER as its adType. The values are explicit, so reordering the
        /// members does not change them.
        /// </summary>
        internal enum AD_TYPE
        {
            ICON = 0,
            FULLPAGE = 1,
            MEDIUM_BANNER = 2,
            NORMAL_BANNER = 3,
            RECOMMEND = 4,
        }
        /// <summary>
        /// These are the same endpoints as the single fields above, but built separately, so a path
        /// change must be made in both places. A missing key throws KeyNotFoundException.
        /// </summary>
        internal static Dictionary<string, string> URL = new Dictionary<string, string>()
        {
            {"SESSION",productionUrl + "/v1/sessions"},
            {"INSTALL",productionUrl + "/v1/apps/install"},
            {"FETCH",productionUrl + "/v1/ads/fetch"},
            {"IMPRESSION",productionUrl + "/v1/ads/impression"},
            {"CLICK",productionUrl + "/v1/ads/click"}
        };

        /// <summary>
        /// Each key maps to a distinct file name, so all assets can share one download directory
        /// without overwriting each other. Orientation variants are separate entries.
        /// </summary>
        internal static Dictionary<string, AssetSettings> ASSETS = new Dictionary<string, AssetSettings>()
        {
            {"FULLPAGE_CLOSE_BUTTON", new AssetSettings(cdnUrl + "/parts/close.png", "close.png")},
            {"RECOMMEND_HEADER_PORTRAIT", new AssetSettings(cdnUrl + "/parts/header_portrait.png", "header_portrait.png")},
            {"RECOMMEND_HEADER_LANDSCAPE", new AssetSettings(cdnUrl + "/parts/header_landscape.png", "header_landscape.png")},
            {"RECOMMEND_HEADER_BACK_BUTTON", new AssetSettings(cdnUrl + "/parts/back.png", "back.png")},
            {"RECOMMEND_INSTALL_BUTTON", new AssetSettings(cdnUrl + "/parts/install.png", "install.png")},
            {"RECOMMEND_MASK_FILE_NORMAL_PORTRAIT", new AssetSettings(cdnUrl + "/parts/recommend_mask_portrait.png", "recommend_mask_portrait.png")},
            {"RECOMMEND_MASK_FILE_NORMAL_LANDSCAPE", new AssetSettings(cdnUrl + "/parts/recommend_mask_landscape.png", "recommend_mask_landscape.png")},
            {"RECOMMEND_MASK_FILE_TALL_PORTRAIT", new AssetSettings(cdnUrl + "/parts/recommend_mask_tall_portrait.png", "recommend_mask_tall_portrait.png")},
            {"RECOMMEND_MASK_FILE_TALL_LANDSCAPE", new AssetSettings(cdnUrl + "/parts/recommend_mask_tall_landscape.png", "recommend_mask_tall_landscape.png")}
        };

        internal static Dictionary<string, float> TIME = new Dictionary<string, float>
        {
            {"SHOW", 2.5f},
            {"HIDE", 2.5f},
            {"MIN_INTERVAL", 5.0f}
        };

        internal static Dictionary<string, string> SDK = new Dictionary<string, string>()
        {
            {"PREFIX", "unity-"},
            {"VERSION", "0.2.0"}
        };
	}
}
