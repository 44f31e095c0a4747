/*
 * A single full-screen ad component draws an ad image centred over a dimmed backdrop, using
 * Unity's immediate-mode GUI. Start sets the ad type, runs the base setup, and then builds the
 * layout rects in the base class's standard resolution, picking the size by orientation. ShowAds
 * loads the close-button texture from persistent storage if it is not loaded yet, then defers to
 * the base. OnGUI draws only while adImage is set. Closing clears the ad data and calls
 * hideCallback, while tapping the ad reports a click and opens the market URL.
 */
using UnityEngine;
using System.Collections;
using System.IO;

namespace SelvoVik 
{
	[AddComponentMenu("SelvoVik/Fullpage Ads Helper")]
	internal class FullpageAd : BaseAd
	{
		public static FullpageAd Instance { get; private set;}

		internal Texture2D closeBtnImage;

		internal Texture2D bgImage;

		internal Rect fullpageAdRect;

		internal Rect closeBtnRect;
		
		internal Rect bgRect;

		void Awake()
		{
			// The first instance wins; a later duplicate destroys only its own component and
			// leaves its GameObject in place.
			if (Instance != null && Instance != this)
			{
				Destroy(this);
				return;
			}
			Instance = this;
		}

		internal override void Start()
		{
			adType = Constants.AD_TYPE.FULLPAGE;
			
			base.Start();
			
			float adWidth, adHeight;
			
			if (Device.GetOrientation() == "portrait")
			{
				adWidth = 265;
				adHeight = 480;
			}
			else
			{
				adWidth = 480;
				adHeight = 265;
			}

			// The ad is centred in the standard resolution, for example a 480x320 standard in
			// landscape gives the rect (0, 27.5, 480, 265).
			fullpageAdRect = new Rect((standardResX - adWidth) * 0.5f, (standardResY - adHeight) * 0.5f, adWidth, adHeight);
			// A 37x37 square pinned to the ad's top-right corner, so it overlaps the ad image.
			closeBtnRect = new Rect(fullpageAdRect.xMax - 37, fullpageAdRect.yMin, 37, 37);
			bgRect = new Rect(0, 0, standardResX, standardResY);

			bgImage = new Texture2D(1,1);
			bgImage.SetPixel(1, 1, Color.black);
			bgImage.Apply();
		}

		internal IEnumerator AssignCloseBtn()
		{
			var tmpCloseBtnPath = Application.persistentDataPath + "/" + AssetsInfo.CLOSE_BUTTON.filename;
			
			if (File.Exists(tmpCloseBtnPath))
			{
				var tmpFetchWWW = new WWW("file://" + tmpCloseBtnPath);
				
				yield return tmpFetchWWW;
				
				closeBtnImage = tmpFetchWWW.texture;
			}
			else
			{
				Debug.LogWarning("No such file existed at " + tmpCloseBtnPath);
			}
		}
		
		public override void FixedUpdate()
		{
			base.FixedUpdate();
		}

		internal override void Show(VoidTypeCallback callback)
		{
			base.Show(callback);
		}

		internal override void ShowAds()
		{
			if (closeBtnImage == null) StartCoroutine(AssignCloseBtn());
			
			base.ShowAds();
		}
		
		internal override IEnumerator CheckCachedAds()
		{
			return base.CheckCachedAds();
		}

		void OnGUI()
		{
			if (adImage != null)
			{
				GUI.matrix = guiMatrix;
				GUI.depth = 0;

				// The backdrop is tinted to 75% alpha, and the colour is reset to opaque so that
				// the buttons drawn next are not faded.
				GUI.color = new Color(1f, 1f, 1f, 0.75f);
				GUI.DrawTexture(bgRect, bgImage);
				GUI.color = new Color(1f, 1f, 1f, 1f);

				// The close button is checked before the ad, which contains it; consuming the
				// event keeps the overlapping ad and backdrop buttons from also reacting to the
				// same click.
				if(closeBtnImage != null && GUI.Button(closeBtnRect, closeBtnImage, new GUIStyle()))
				{
					fetchData = null;
					adImage = null;

					if(hideCallback != null) hideCallback();

					Event.current.Use();
				}
				
				if(GUI.Button(fullpageAdRect, adImage, new GUIStyle()))
				{
					Client.Click(
						Session.sessionId,
						fetchData.from_campaign_id,
						fetchData.campaign_creative_id,
						fetchData.campaign_target_id,
						ClickCallback,
						false
					);
					
					Application.OpenURL(fetchData.market_url);

					Event.current.Use();
				}
				
				// An invisible full-screen button that only swallows clicks outside the ad, so
				// they do nothing while the ad is up.
				if(GUI.Button(bgRect, bgImage, new GUIStyle()))
				{
					Event.current.Use();
				}
			}
		}
	}
}
