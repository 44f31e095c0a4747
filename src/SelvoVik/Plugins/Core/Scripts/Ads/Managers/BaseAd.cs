/*
 * Fetches ad metadata from the server, downloads its image and shows it, with JSON-mapped classes
 * for the server replies. Cache asks Client.Fetch for an ad. FetchCallback parses the reply into
 * cacheFetchData and raises isReadyToDownload, and FixedUpdate or CheckCachedAds clears that flag
 * when it starts CacheDownload through MonoClient. Show runs CheckCachedAds, which waits for a
 * fetch if none is cached and moves it into fetchData; ShowAds then reports an impression and
 * AddAdImage loads the downloaded file into adImage. Network callbacks only set flags, which
 * FixedUpdate reads and clears, and Start must run first because it sets tempPath, adTypeStr and
 * the GUI scale.
 */
using System.Collections;
using System.Net;
using System.IO;
using UnityEngine;
using LitJson;

namespace SelvoVik
{
    /// <summary>
    /// Holds the portrait and landscape image URLs of a fetched ad; both setters store null or
    /// empty input as an empty string, but a property never assigned still reads as null.
    /// </summary>
    internal class ImageUrlData
    {
        private string _portrait;
        private string _landscape;

        public string portrait
        {
            get
            {
                return _portrait;
            }

            set
            {
                if (string.IsNullOrEmpty(value)) {
                    _portrait = "";
                    return;
                }

                _portrait = value;
            }
        }

        public string landscape
        {
            get
            {
                return _landscape;
            }

            set
            {
                if (string.IsNullOrEmpty(value)) {
                    _landscape = "";
                    return;
                }

                _landscape = value;
            }
        }
    }
    /// <summary>
    /// Single image URL used by icon fetches; the setter stores null or empty input as an empty
    /// string, while an unassigned value reads as null.
    /// </summary>
    internal class ImageUrlIconData
    {
        private string _both;

        public string both
        {
            get
            {
                return _both;
            }

            set
            {
                if (string.IsNullOrEmpty(value)) {
                    _both = "";
                    return;
                }

                _both = value;
            }
        }
    }

    internal class RecommendAppsData {
        public string campaign_creative_id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string image_url { get; set; }
        public string market_url { get; set; }
    }

    /// <summary>
    /// Fields shared by fetch replies; JsonMapper fills them by matching these property names to
    /// the JSON keys.
    /// </summary>
    internal class BaseFetchData
    {
        public string from_campaign_id { get; set; }
        public string campaign_creative_id { get; set; }
        public string campaign_target_id { get; set; }
        public string market_url { get; set; }
    }

    internal class FetchData : BaseFetchData
    {
        public ImageUrlData image_url { get; set; }
    }
    internal class FetchDataIcon : BaseFetchData
    {
        public ImageUrlIconData image_url { get; set; }
    }
    internal class FetchDataRecommend {
        public string from_campaign_id { get; set; }
        public string campaign_target_id { get; set; }
        public System.Collections.Generic.List<RecommendAppsData> apps { get; set; }
    }

    /// <summary>
    /// Base behaviour for one ad type; subclasses set adType before Start and may override the
    /// virtual fetch, download and show steps.
    /// </summary>
    internal class BaseAd : MonoBehaviour
    {
        /// <summary>
        /// Latest fetch result waiting to be shown; CheckCachedAds moves it into fetchData and
        /// nulls it, so each fetch feeds one show.
        /// </summary>
        internal FetchData cacheFetchData;
        internal FetchData fetchData;
        internal Texture2D adImage;
        internal VoidTypeCallback cacheCallback;
        internal VoidTypeCallback hideCallback;
        /// <summary>
        /// Set from network callbacks and consumed by FixedUpdate or CheckCachedAds, which clear
        /// each flag before acting on it.
        /// </summary>
        internal bool isReadyToDownload;
        internal bool isTryToShowAd;
        internal bool isImpressionSuccess;
        internal bool isClickSuccess;
        /// <summary>
        /// Design resolution chosen by SetStandardResolution; guiMatrix scales from it to the real
        /// screen.
        /// </summary>
        internal float standardResX;
        internal float standardResY;
        internal Matrix4x4 guiMatrix;
        protected string tempPath;
        protected Constants.AD_TYPE adType;
        protected string adTypeStr;

        internal virtual void Start()
        {
            SetStandardResolution();
            adTypeStr = adType.ToString();
            // Scale only, with no offset or rotation: a 1080x1920 portrait screen with design size
            // 320x568 gives factors 3.375 and about 3.38.
            guiMatrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(Screen.width / standardResX, Screen.height / standardResY, 1));
            // The trailing slash lets a creative id be appended directly as a file name.
            tempPath = Application.temporaryCachePath + "/";

            // Downloads go through MonoClient.Instance, so one is added to this object when none
            // exists.
            if (MonoClient.Instance == null) {
                gameObject.AddComponent<MonoClient>();
            }
        }

        /// <summary>
        /// Picks a design resolution from the long-to-short side ratio, height/width in portrait
        /// and width/height otherwise; thresholds are tested from the largest down and the first
        /// match wins. Example: a 640x960 portrait screen gives 1.5, which is not above 1.5 but is
        /// above 1.3, so 360x480 is used.
        /// </summary>
        internal void SetStandardResolution()
        {
            float ratio;
            if (Device.GetOrientation() == "portrait")
            {
                ratio = (float)Screen.height / Screen.width;
                if (ratio > 1.7)
                {
                    standardResX = 320f;
                    standardResY = 568f;
                }
                else if (ratio > 1.6)
                {
                    standardResX = 320f;
                    standardResY = 532f;
                }
                else if (ratio == 1.6)
                {
                    standardResX = 320f;
                    standardResY = 512f;
                }
                else if (ratio > 1.5)
                {
                    standardResX = 320f;
                    standardResY = 480f;
                }
                else if (ratio > 1.3)
                {
                    standardResX = 360f;
                    standardResY = 480f;
                }
                else
                {
                    standardResX = 600f;
                    standardResY = 480f;
                }
            }
            else
            {
                ratio = (float)Screen.width / Screen.height;
                if (ratio > 1.7)
                {
                    standardResX = 568f;
                    standardResY = 320f;
                }
                else if (ratio > 1.6)
                {
                    standardResX = 532f;
                    standardResY = 320f;
                }
                else if (ratio == 1.6)
                {
                    standardResX = 512f;
                    standardResY = 320f;
                }
                else if (ratio > 1.5)
                {
                    standardResX = 480f;
                    standardResY = 320f;
                }
                else if (ratio > 1.3)
                {
                    standardResX = 480f;
                    standardResY = 360f;
                }
                else
                {
                    standardResX = 480f;
                    standardResY = 600f;
                }
            }
        }

        internal void Cache(VoidTypeCallback callback)
        {
            // Without a session no fetch is sent; the callback, if any, runs at once so the caller
            // is not left waiting.
            if (!Session.sessionStarted)
            {
                Debug.LogWarning("Session not started");
                if (callback != null)
                {
                    callback();
                }
                return;
            }

            // The callback is stored, not run; the fetch result arrives later in FetchCallback.
            cacheCallback = callback;
            Client.Fetch((int)adType, Session.sessionId, FetchCallback, Session.testingMode);
        }

        internal virtual void FetchCallback(HttpWebResponse response)
        {
            string responseStr = new StreamReader(response.GetResponseStream()).ReadToEnd();
            Debug.Log("Response from server" + responseStr);
            cacheFetchData = JsonMapper.ToObject<FetchData>(responseStr);
            response.Close();

            Debug.Log("FetchCallback RESPONSE: " + responseStr);
            Debug.Log("from_campaign_id: " + cacheFetchData.from_campaign_id);
            Debug.Log("image_url: " + cacheFetchData.image_url);
            Debug.Log("market_url: " + cacheFetchData.market_url);

            // Only the landscape URL is required; dropping the data leaves isReadyToDownload
            // false, so nothing is downloaded and CheckCachedAds keeps waiting.
            if (string.IsNullOrEmpty(cacheFetchData.image_url.landscape))
            {
                Debug.LogWarning(adTypeStr + ": No image url");
                cacheFetchData = null;
                return;
            }

            // The download itself is started by FixedUpdate or CheckCachedAds, whichever clears
            // this flag first.
            isReadyToDownload = true;
        }

        /// <summary>
        /// Chooses the portrait or landscape URL from the current device orientation and hands the
        /// download to MonoClient.
        /// </summary>
        internal virtual void CacheDownload(VoidTypeCallback callback)
        {
            string imageUrl;
            if (Device.GetOrientation() == "portrait")
            {
                imageUrl = cacheFetchData.image_url.portrait;
            }
            else
            {
                imageUrl = cacheFetchData.image_url.landscape;
            }
            Debug.Log("Download Image URL" + imageUrl);

            // tempPath and the creative id are passed so that AddAdImage can later look for
            // tempPath plus that same id.
            MonoClient.Instance.AsyncDownload(imageUrl, cacheFetchData.campaign_creative_id, callback, tempPath);
        }

        public virtual void FixedUpdate()
        {
            if (isReadyToDownload)
            {
                // Cleared before downloading so the fetch is downloaded once, with no callback;
                // CheckCachedAds then finds the flag unset and shows directly.
                isReadyToDownload = false;
                Debug.Log(adTypeStr + ": Downloading ads");
                this.CacheDownload(null);
            }

            // Impression and click results only produce log lines here.
            if (isImpressionSuccess)
            {
                isImpressionSuccess = false;
                Debug.Log(adTypeStr + ": Impression Success");
            }

            if (isClickSuccess)
            {
                isClickSuccess = false;
                Debug.Log(adTypeStr + ": Click Success");
            }
        }

        internal virtual void Show(VoidTypeCallback callback)
        {
            if (!Session.sessionStarted)
            {
                Debug.LogWarning("Session not started");
                if (callback != null)
                {
                    callback();
                }
                return;
            }

            Debug.Log("Show()");
            hideCallback = callback;
            // Waiting for a fetch needs frames to pass, hence a coroutine.
            StartCoroutine(CheckCachedAds());
        }
        internal virtual IEnumerator CheckCachedAds()
        {
            if (cacheFetchData == null)
            {
                // No cached fetch: request one and check for it up to nine times, waiting a tenth
                // of CACHE_TIMEOUT after each miss.
                Cache(null);
                var timeout = Constants.CACHE_TIMEOUT / 10;
                for (var count = 1; count < 10; count++)
                {
                    if (cacheFetchData != null)
                    {
                        // Nulling the cache after handing over means the next Show starts a fresh
                        // fetch.
                        fetchData = cacheFetchData;
                        cacheFetchData = null;
                        break;
                    }
                    else
                    {
                        yield return new WaitForSeconds(timeout);
                    }
                }
            }
            else
            {
                fetchData = cacheFetchData;
                cacheFetchData = null;
            }

            if (fetchData != null)
            {
                // Still set means FixedUpdate has not started the download; clearing it keeps
                // FixedUpdate from starting a second one, and ShowAds is passed as the completion
                // callback.
                if (isReadyToDownload)
                {
                    isReadyToDownload = false;
                    this.CacheDownload(ShowAds);
                }
                else
                {
                    Debug.Log("showAds()");
                    ShowAds();
                }
            }
            else
            {
                // No fetch arrived in time; hideCallback tells the caller nothing will be shown.
                Debug.Log("Timeout on cached ads");
                if (hideCallback != null)
                {
                    hideCallback();
                }
            }
        }
        /// <summary>
        /// The impression is reported before the image loads, so it is sent even if AddAdImage
        /// later finds no file.
        /// </summary>
        internal virtual void ShowAds()
        {
            Impression();
            StartCoroutine(AddAdImage());
        }
        internal virtual IEnumerator AddAdImage()
        {
            // Same tempPath plus creative id that CacheDownload passed to the download.
            string filePath = tempPath + fetchData.campaign_creative_id;
            // Ids that resolve outside the cache directory, such as ones containing ../, are
            // turned away before the file is opened.
            if (IsInsideTempPath(filePath) && System.IO.File.Exists(filePath))
            {
                WWW www = new WWW("file://" + filePath);
                yield return www;
                adImage = www.texture;
            }
            else
            {
                Debug.LogWarning("No such file existed at " + filePath);
                if (hideCallback != null)
                {
                    hideCallback();
                }
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and accepts the file only if its full path begins
        /// with the cache directory; an empty tempPath means the current directory.
        /// </summary>
        private bool IsInsideTempPath(string filePath)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(tempPath) ? "." : tempPath);
            // Without a trailing separator, a base of /cache would also match /cache2/file.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseDir.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(baseDir, System.StringComparison.Ordinal);
        }

        internal virtual void Impression()
        {
            // Sends the ids of the ad being shown; the reply only sets isImpressionSuccess.
            Client.Impression(Session.sessionId, fetchData.from_campaign_id, fetchData.campaign_creative_id, fetchData.campaign_target_id, ImpressionCallback, false);
        }

        /// <summary>
        /// Called from the asynchronous request completion; it closes the response and leaves the
        /// logging to FixedUpdate through the flag.
        /// </summary>
        internal virtual void ImpressionCallback(HttpWebResponse response)
        {
            response.Close();
            isImpressionSuccess = true;
        }

        /// <summary>
        /// Same pattern for clicks; isClickSuccess is logged and cleared in FixedUpdate.
        /// </summary>
        internal virtual void ClickCallback(HttpWebResponse response)
        {
            response.Close();
            isClickSuccess = true;
        }
    }
}
