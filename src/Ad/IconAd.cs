/*
 * Shows one small clickable icon ad in a corner of the screen, as a Unity component with one live
 * instance. Show checks the session, stores the hide callback and starts CheckCachedAds, which
 * takes the result that FetchCallback parked in cacheFetchDataIcon, or calls Cache and polls for
 * one. When FetchCallback has flagged a fresh result, the image is downloaded into tempPath under
 * its creative id before ShowAds runs, and AddAdImage then loads that file into adImage. OnGUI
 * draws the icon whenever adImage is set, and a press reports a click and opens the market URL.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Net;
using System.IO;
using LitJson;
using System.Threading;

namespace SelvoVik
{
	[AddComponentMenu("SelvoVik/Icon Ads Helper")]
	class IconAd : BaseAd
	{
		/// <summary>
		/// Set as soon as Show passes the session check, before any image has loaded; OnGUI does
		/// not read it.
		/// </summary>
		internal bool isAdShown = false;
		/// <summary>
		/// In standardResX/standardResY units; Start places it bottom-right and the positioned Show
		/// overload moves it, keeping its size.
		/// </summary>
		internal Rect adRect;

		internal FetchDataIcon fetchDataIcon;
		/// <summary>
		/// Filled by FetchCallback and moved into fetchDataIcon by CheckCachedAds, which then
		/// clears it, so each fetch result is shown once.
		/// </summary>
		internal FetchDataIcon cacheFetchDataIcon;

		public static IconAd Instance { get; private set; }

		/// <summary>
		/// Keeps one component as Instance; a later duplicate removes itself, so SelvovikManager's
		/// calls reach the first one.
		/// </summary>
		void Awake() {
			if(Instance != null && Instance != this) {
				Destroy(this);
			} else {
				Instance = this;
			}
		}

		internal override void Start ()
		{
			adType = Constants.AD_TYPE.ICON;
			base.Start();
			float bannerWidth = 54;
			float bannerHeight = 54;
			Debug.Log("Point from bottom: "+(standardResY - bannerHeight) +", Standard Res: "+standardResY+", Img Height"+bannerHeight);
			// Anchors the 54x54 icon to the bottom-right corner; with a 320x480 standard
			// resolution it sits at x 266, y 426.
			adRect = new Rect(standardResX - bannerWidth, standardResY - bannerHeight, bannerWidth, bannerHeight);
		}

		public override void FixedUpdate ()
		{
			base.FixedUpdate();
		}

		internal override void FetchCallback(HttpWebResponse response)
		{
			string jsonRes = new StreamReader(response.GetResponseStream()).ReadToEnd();
			Debug.Log("Response from server"+ jsonRes);
			cacheFetchDataIcon = JsonMapper.ToObject<FetchDataIcon>(jsonRes);
			response.Close();

			Debug.Log("FetchCallback RESPONSE: "+jsonRes);
			Debug.Log("from_campaign_id: "+cacheFetchDataIcon.from_campaign_id);
			Debug.Log("image_url: "+cacheFetchDataIcon.image_url.both);
			Debug.Log("market_url: "+cacheFetchDataIcon.market_url);
			// An empty image URL or a creative id that is not a bare file name drops the result,
			// so CheckCachedAds treats it as not fetched.
			if (System.String.IsNullOrEmpty(cacheFetchDataIcon.image_url.both)) {
				Debug.LogWarning(adTypeStr+": No image url");
				cacheFetchDataIcon = null;
				return;
			}
			if (!IsCacheFileName(cacheFetchDataIcon.campaign_creative_id)) {
				Debug.LogWarning(adTypeStr+": Invalid creative id");
				cacheFetchDataIcon = null;
				return;
			}
			// Tells CheckCachedAds that this result's image still has to be downloaded before it
			// is shown.
			isReadyToDownload = true;
		}

		/// <summary>
		/// Accepts only a bare file name: empty, ".", "..", anything with a directory part ("a/b"
		/// gives "b" from GetFileName) or invalid characters is rejected, because the id is
		/// appended to tempPath.
		/// </summary>
		private static bool IsCacheFileName(string name)
		{
			return !string.IsNullOrEmpty(name)
				&& name != "." && name != ".."
				&& name == Path.GetFileName(name)
				&& name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
		}

		internal override void CacheDownload(VoidTypeCallback callback)
		{
			MonoClient.Instance.AsyncDownload(cacheFetchDataIcon.image_url.both, cacheFetchDataIcon.campaign_creative_id, callback, tempPath);
		}

		internal void Show()
		{
			Show (null);
		}

		internal void Show(IconPosition iconPosition, float xOffset, float yOffset)
		{
			var r = adRect;
			// Uses the current width and height; an unlisted position leaves adRect unchanged.
			// BottomLeft with offsets 10 and -5 and a standard height of 480 gives x 10, y 421.
			switch(iconPosition) {
			case IconPosition.BottomLeft:
				adRect = new Rect(0 + xOffset, standardResY - r.height + yOffset, r.width, r.height);
				break;

			case IconPosition.BottomRight:
				adRect = new Rect(standardResX - r.width + xOffset, standardResY - r.height + yOffset, r.width, r.height);
				break;

			case IconPosition.TopLeft:
				adRect = new Rect(0 + xOffset, 0 + yOffset, r.width, r.height);
				break;

			case IconPosition.TopRight:
				adRect = new Rect(standardResX - r.width + xOffset, 0 + yOffset, r.width, r.height);
				break;
			}
			Show (null);
		}

		internal override void Show(VoidTypeCallback callback)
		{
			// Without a session the callback runs at once, so a caller waiting on it still gets
			// called back.
			if (!Session.sessionStarted) {
				Debug.LogWarning("Session not started");
				if (callback != null) callback();
				return;
			}
			Debug.Log("Show()");
			hideCallback = callback;
			StartCoroutine(CheckCachedAds());
			isAdShown = true;
		}

		internal override IEnumerator CheckCachedAds() 
		{ 	
			// With nothing parked, calls Cache and checks ten times, CACHE_TIMEOUT/10 seconds
			// apart; a CACHE_TIMEOUT of 5 means a check every 0.5 s.
			if(cacheFetchDataIcon == null) 
			{ 				
				Cache(null);
				float checkCacheSleepSeconds = Constants.CACHE_TIMEOUT / 10f;
				for(int i = 0; i < 10; i++) 
				{
					if(cacheFetchDataIcon != null) {
						fetchDataIcon = cacheFetchDataIcon;
						cacheFetchDataIcon = null;
						break;
					} 
					yield return new WaitForSeconds(checkCacheSleepSeconds);
				}
			}
			else {
				fetchDataIcon = cacheFetchDataIcon;
				cacheFetchDataIcon = null;
			}

			if(fetchDataIcon != null)
			{					
				// Downloads the image with ShowAds as the completion callback; without the flag
				// ShowAds runs at once.
				if(isReadyToDownload) {
					isReadyToDownload = false;
					CacheDownload(ShowAds);
				} 
				else 
				{
					Debug.Log("showAds()");
					ShowAds();
				}
			}
			else
			{
				// No result within the polling window ends the show through the hide callback.
				Debug.Log("Timeout on cached ads");
				if(hideCallback != null) {
					hideCallback();
				}
			}
		}

		internal void Hide() 
		{
			isAdShown = false;
			fetchDataIcon = null;
			// Clearing adImage is what stops OnGUI from drawing the icon.
			adImage = null;
			if(hideCallback != null) {
				hideCallback();
			}
		}

		internal override IEnumerator AddAdImage ()
		{
			string path = tempPath+fetchDataIcon.campaign_creative_id;
			if(IsCacheFileName(fetchDataIcon.campaign_creative_id) && File.Exists(path))
			{ 
				var www = new WWW("file://"+path);
				yield return www;
				adImage = www.texture;
			} 
			else 
			{
				Debug.LogWarning("No such file existed at "+path);
				if(hideCallback != null) {
					hideCallback();
				}
			}
		}

		internal override void Impression() {
			Client.Impression(Session.sessionId, fetchDataIcon.from_campaign_id, 
				fetchDataIcon.campaign_creative_id, 
				fetchDataIcon.campaign_target_id, ImpressionCallback, false);
		}

		void OnGUI()
		{
			if (adImage == null) return;
			GUI.matrix = guiMatrix;
			GUI.depth = 0; 
			GUI.color = new Color(1f, 1f, 1f, 0.75f);
			GUI.color = new Color(1f, 1f, 1f, 1f);
			// An empty GUIStyle draws only the texture; a press reports the click, opens the
			// market URL and consumes the event so other GUI code ignores it.
			if(GUI.Button(adRect, adImage, new GUIStyle())) {
				Client.Click(Session.sessionId, fetchDataIcon.from_campaign_id, 
					fetchDataIcon.campaign_creative_id, 
					fetchDataIcon.campaign_target_id, ClickCallback, false);
				Application.OpenURL(fetchDataIcon.market_url);
				Event.current.Use();
			}
		}
	}
}
