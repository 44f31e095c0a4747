/*
 * Shows one medium banner ad through Unity's immediate-mode GUI, building on the base ad class.
 * Start sets the ad type, then sizes the banner by orientation and places it along the bottom of
 * the standard resolution. OnGUI draws the banner once an image is present, and a click reports to
 * Client and opens the market URL. Hide clears the data and image, which stops the drawing.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using LitJson;

namespace SelvoVik
{
	[AddComponentMenu("SelvoVik/Medium Ads Helper")]
	class MediumAd : BaseAd
	{
		internal bool isAdShown = false;
		internal Rect adRect;

		public static MediumAd Instance { get; private set; }

		void Awake() {
			// A second instance removes only its own component and keeps the first one.
			if(Instance != null && Instance != this) {
				Destroy(this);
			} else {
				Instance = this;
			}
		}

		internal override void Start ()
		{
			adType = Constants.AD_TYPE.MEDIUM_BANNER;
			base.Start();
			float bannerWidth;
			float bannerHeight;
			if(Device.GetOrientation() == "portrait") {
				bannerWidth = 312;
				bannerHeight = 65;
			} else {
				bannerWidth = 480;
				bannerHeight = 100;
			}
			// Centered horizontally and flush with the bottom edge; for example, a standard width
			// of 480 places a 312-wide portrait banner at x = 84.
			adRect = new Rect((standardResX - bannerWidth)*0.5f, standardResY - bannerHeight, bannerWidth, bannerHeight);
		}

		public override void FixedUpdate ()
		{
			base.FixedUpdate();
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
			base.ShowAds();
		}

		internal override IEnumerator CheckCachedAds ()
		{
			return base.CheckCachedAds ();
		}

		void OnGUI()
		{
			if(adImage == null) return;
			GUI.matrix = guiMatrix;
			GUI.depth = 0; 
			GUI.color = new Color(1f, 1f, 1f, 0.75f);
			GUI.color = new Color(1f, 1f, 1f, 1f);
			if(GUI.Button(adRect, adImage, new GUIStyle())) {
				Client.Click(Session.sessionId, fetchData.from_campaign_id, 
					fetchData.campaign_creative_id, 
					fetchData.campaign_target_id, ClickCallback, false);
				Application.OpenURL(fetchData.market_url);
				// Consumes the click so other GUI controls don't also react to it.
				Event.current.Use();
			}
		}
	}
}
