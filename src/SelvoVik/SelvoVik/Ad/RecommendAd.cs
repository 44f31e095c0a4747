/*
 * Shows a full-screen list of recommended apps, each with an icon, name, description and install
 * button. FetchCallback parks a checked multi-app result and sets isReadyToDownload, after which
 * FixedUpdate downloads every app icon into tempPath ahead of time. CheckCachedAds, started
 * through Show, moves the parked result into fetchDataRecommend or calls Cache and polls for one.
 * ShowAds loads the shared RECOMMEND_ frame images once, records one impression per app and loads
 * the icons in order into iconTextures. OnGUI draws only while the list is shown and every icon
 * has loaded, and Hide or the back button closes it.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Net;
using System.IO;
using LitJson;
using System.Collections.Generic;

namespace SelvoVik
{
	[AddComponentMenu("SelvoVik/Recommend Ads Helper")]
	class RecommendAd : BaseAd
	{
		internal bool isAdShown = false;
		internal Rect adRect;
		/// <summary>
		/// Number of apps in the last accepted result; download counting, impressions, icon loading
		/// and drawing all loop up to it.
		/// </summary>
		internal int appCount = 0;
		/// <summary>
		/// Counts finished icon downloads; FetchCallback resets it to zero for each new result.
		/// </summary>
		internal int cacheDownloadCount = 0;
		internal GUIStyle recStyle = new GUIStyle ();

		internal FetchDataRecommend fetchDataRecommend;
		internal FetchDataRecommend cacheFetchDataRecommend;

		/// <summary>
		/// Icons in app order; OnGUI indexes it by app position, so the list is drawn only once it
		/// holds appCount entries.
		/// </summary>
		internal List<Texture2D> iconTextures = new List<Texture2D>(); 
		/// <summary>
		/// Shared frame images keyed by their Constants.ASSETS key, filled once by
		/// AssignAssetImages.
		/// </summary>
		internal Dictionary<string, Texture2D> assetImages = new Dictionary<string, Texture2D>();

		public static RecommendAd Instance { get; private set; }

		void Awake() {
			if(Instance != null && Instance != this) {
				Destroy(this);
			} else {
				Instance = this;
			}
		}

		internal override void Start ()
		{
			adType = Constants.AD_TYPE.RECOMMEND;
			base.Start();

			recStyle.wordWrap = true;
			adRect = new Rect(0, 0, standardResX, standardResY);
		}

		/// <summary>
		/// Runs every physics step: a freshly fetched result has its icons downloaded here with no
		/// callback, so they are already in tempPath when the list is shown. Base FixedUpdate is
		/// not called.
		/// </summary>
		public override void FixedUpdate ()
		{
			if(isReadyToDownload) {
				isReadyToDownload = false;
				Debug.Log(adTypeStr + ": Downloading ads");
				RecommendCacheDownload(null);
			}

			if(isImpressionSuccess) {
				isImpressionSuccess = false;
				Debug.Log(adTypeStr + ": Impression Success");
			}

			if(isClickSuccess) {
				isClickSuccess = false;
				Debug.Log(adTypeStr + ": Click Success");
			}
		}
			

		internal override void FetchCallback(HttpWebResponse response)
		{
			string jsonRes = new StreamReader(response.GetResponseStream()).ReadToEnd();
			Debug.Log("Response from server"+ jsonRes);
			cacheFetchDataRecommend = JsonMapper.ToObject<FetchDataRecommend>(jsonRes);
			response.Close();

			Debug.Log("FetchCallback RESPONSE: "+jsonRes);
			Debug.Log("from_campaign_id: "+cacheFetchDataRecommend.from_campaign_id);
			// An empty app list, or any app whose creative id is not a bare file name, discards
			// the whole result.
			if (cacheFetchDataRecommend.apps.Count == 0) {
				Debug.LogWarning(adTypeStr+": No image url");
				cacheFetchDataRecommend = null;
				return;
			}
			for (int i = 0; i < cacheFetchDataRecommend.apps.Count; i++) {
				if (!IsCacheFileName(cacheFetchDataRecommend.apps[i].campaign_creative_id)) {
					Debug.LogWarning(adTypeStr+": Invalid creative id");
					cacheFetchDataRecommend = null;
					return;
				}
			}
			appCount = cacheFetchDataRecommend.apps.Count;
			cacheDownloadCount = 0;
			isReadyToDownload = true;
		}

		private static bool IsCacheFileName(string name)
		{
			return !string.IsNullOrEmpty(name)
				&& name != "." && name != ".."
				&& name == Path.GetFileName(name)
				&& name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
		}

		/// <summary>
		/// Starts one download per app, each reporting to RecommendCacheDownloadSuccess; the given
		/// callback replaces any earlier one.
		/// </summary>
		internal void RecommendCacheDownload(VoidTypeCallback callback) {
			cacheCallback = callback;
			Debug.Log ("Total apps count: "+appCount);
			for (int i = 0; i < appCount; i++) {
				MonoClient.Instance.AsyncDownload (
					cacheFetchDataRecommend.apps[i].image_url, 
					cacheFetchDataRecommend.apps[i].campaign_creative_id, 
					RecommendCacheDownloadSuccess,
					tempPath);
			}
		}

		internal void RecommendCacheDownloadSuccess() {
			cacheDownloadCount++;
			Debug.Log ("Cache download completes and success: "+cacheDownloadCount);
			// Fires the callback once, after the last of appCount downloads: with 3 apps the third
			// success triggers it. It is cleared before the call so a further success cannot run
			// it again.
			if (appCount == cacheDownloadCount && cacheCallback != null) {
				var temp = cacheCallback;
				cacheCallback = null;
				temp.Invoke ();
			}
		}

		internal override IEnumerator CheckCachedAds() 
		{
			if(cacheFetchDataRecommend == null) 
			{ 				
				Cache(null);
				// Same polling as the icon ad: ten checks, CACHE_TIMEOUT/10 seconds apart.
				float checkCacheSleepSeconds = Constants.CACHE_TIMEOUT / 10f;
				for(int i = 0; i < 10; i++) 
				{
					if(cacheFetchDataRecommend != null) {
						fetchDataRecommend = cacheFetchDataRecommend;
						cacheFetchDataRecommend = null;
						break;
					} 
					yield return new WaitForSeconds(checkCacheSleepSeconds);
				}
			}
			else {
				fetchDataRecommend = cacheFetchDataRecommend;
				cacheFetchDataRecommend = null;
			}

			if(fetchDataRecommend != null)
			{					
				// If FixedUpdate has already started the downloads, the flag is clear and ShowAds
				// runs at once.
				if(isReadyToDownload) {
					isReadyToDownload = false;
					RecommendCacheDownload(ShowAds);
				} 
				else 
				{
					Debug.Log("showAds()");
					ShowAds();
				}
			}
			else
			{
				Debug.Log("Timeout on cached ads");
				if(hideCallback != null) {
					hideCallback();
				}
			}
		}

		internal override void Show(VoidTypeCallback callback)
		{
			base.Show (callback);
			isAdShown = true;
		}

		internal void Hide() 
		{
			isAdShown = false;
			fetchData = null;
			adImage = null;
			if(hideCallback != null) {
				hideCallback();
			}
		}

		internal override void ShowAds()
		{
			// Frame images load only while the dictionary is empty, so later shows reuse them.
			if (assetImages.Count == 0) StartCoroutine(AssignAssetImages());
			Impression();
			StartCoroutine(AddAdImage ());
		}

		internal IEnumerator AssignAssetImages()
		{
			foreach (var asset in Constants.ASSETS) {
				// Files here are written by SelvovikManager.DownloadRequest; assets not yet on
				// disk are skipped and later look up as null textures.
				var path = Application.persistentDataPath + "/" + asset.Value.filename;
				if (asset.Key.StartsWith("RECOMMEND_") && File.Exists(path)) {
					var www = new WWW("file://" + path);
					yield return www;
					assetImages[asset.Key] = www.texture;
				}
			}
		}

		Texture2D AssetImage(string key)
		{
			Texture2D image;
			// A missing key leaves image null, which is returned instead of throwing.
			assetImages.TryGetValue(key, out image);
			return image;
		}

		internal override IEnumerator AddAdImage ()
		{
			iconTextures.Clear ();
			string path = "";
			for (int i = 0; i < appCount; i++) {
				path = tempPath + fetchDataRecommend.apps [i].campaign_creative_id;
				// A missing icon file is skipped, so iconTextures stays short of appCount and
				// OnGUI never draws this result; the hide callback runs for each missing file.
				if (IsCacheFileName(fetchDataRecommend.apps [i].campaign_creative_id) && File.Exists(path)) {
					var www = new WWW("file://"+path);
					yield return www;
					iconTextures.Add (www.texture);
				} else {
					Debug.LogWarning("No such file existed at "+path);
					if(hideCallback != null) {
						hideCallback();
					}
				}
			}
		}

		internal override void Impression() {

			for (int i = 0; i < appCount; i++) {
				// One impression per app, using each app's creative id with the shared campaign
				// and target ids.
				Client.Impression(Session.sessionId, fetchDataRecommend.from_campaign_id, 
					fetchDataRecommend.apps[i].campaign_creative_id, 
					fetchDataRecommend.campaign_target_id, ImpressionCallback, false);
			}
		}

		void OnGUI()
		{
			if (!isAdShown || fetchDataRecommend == null || iconTextures.Count != appCount) return;
			
			GUI.matrix = guiMatrix;
			GUI.depth = 0; 

			string orientation = Device.GetOrientation().ToUpper();
			// Keys combine height class and upper-cased orientation; if Device.GetOrientation
			// returns "portrait" on a tall device, this looks up
			// RECOMMEND_MASK_FILE_TALL_PORTRAIT, one of the keys SelvovikManager downloads.
			GUI.DrawTexture(adRect, AssetImage("RECOMMEND_MASK_FILE_" + (Device.IsTall() ? "TALL_" : "NORMAL_") + orientation));
			GUI.DrawTexture(new Rect(0, 0, adRect.width, 44), AssetImage("RECOMMEND_HEADER_" + orientation));
			// The back button hides the list and returns, so no rows are drawn or clicked in that
			// frame.
			if (GUI.Button(new Rect(5, 7, 30, 30), AssetImage("RECOMMEND_HEADER_BACK_BUTTON"), new GUIStyle())) {
				Hide();
				Event.current.Use();
				return;
			}

			for (int i = 0; i < appCount; i++) {
				var app = fetchDataRecommend.apps[i];
				// Rows start below the 44-unit header, 60 apart: app 2 starts at 170. With a
				// 320-wide rect the text gets 160 units and the install button sits at x 240.
				float top = 50 + i * 60;
				GUI.DrawTexture(new Rect(10, top, 50, 50), iconTextures[i]);
				GUI.Label(new Rect(70, top, adRect.width - 160, 20), app.name, recStyle);
				GUI.Label(new Rect(70, top + 20, adRect.width - 160, 30), app.description, recStyle);
				// Each install press reports a click for that app's creative id and opens its
				// market URL.
				if (GUI.Button(new Rect(adRect.width - 80, top + 10, 70, 30), AssetImage("RECOMMEND_INSTALL_BUTTON"), new GUIStyle())) {
					Client.Click(Session.sessionId, fetchDataRecommend.from_campaign_id, 
						app.campaign_creative_id, 
						fetchDataRecommend.campaign_target_id, ClickCallback, false);
					Application.OpenURL(app.market_url);
					Event.current.Use();
				}
			}
		}
	}
}
