/*
 * Shows a single banner ad through Unity's immediate-mode GUI, on top of the shared ad behaviour
 * in BaseAd. Start fixes the banner rectangle from the orientation, and Show marks the ad as
 * shown. OnGUI draws the ad image as a clickable button while one is loaded, and a click reports
 * the click and opens the ad's store link. Hide clears the loaded data, which stops the drawing.
 */
using System.Collections;
using UnityEngine;

namespace SelvoVik
{
    [AddComponentMenu("SelvoVik/Normal Ads Helper")]
    internal class NormalAd : BaseAd
    {
        internal bool isAdShown;
        internal Rect adRect;

        public static NormalAd Instance { get; private set; }

        void Awake()
        {
            if (Instance != null && Instance != this) {
                Destroy(this);
                return;
            }
            Instance = this;
        }

        internal override void Start()
        {
            // Set before base.Start so the base setup already runs with the banner type.
            adType = Constants.AD_TYPE.NORMAL_BANNER;
            base.Start();

            float width;
            float height;
            if (Device.GetOrientation() == "portrait")
            {
                width = 100f;
                height = 480f;
            }
            else
            {
                width = 480f;
                height = 100f;
            }
            // The rect is in the standardResX by standardResY space that guiMatrix maps to the
            // screen, centred horizontally and flush with the bottom. With an 800 by 480 space in
            // landscape it would be (160, 380, 480, 100).
            adRect = new Rect((standardResX - width) * 0.5f, standardResY - height, width, height);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
        }

        internal override void Show(VoidTypeCallback callback)
        {
            base.Show(callback);

            isAdShown = true;
        }

        internal void Hide()
        {
            isAdShown = false;
            fetchData = null;
            // Clearing adImage is what stops OnGUI from drawing, and it also keeps the click
            // handler from reading the nulled fetchData.
            adImage = null;
            if (hideCallback != null)
            {
                hideCallback();
            }
        }

        internal override void ShowAds()
        {
            base.ShowAds();
        }

        internal override IEnumerator CheckCachedAds()
        {
            return base.CheckCachedAds();
        }

        //Handle GUI
        void OnGUI()
        {
            if (adImage != null)
            {
                GUI.matrix = guiMatrix;
                GUI.depth = 0;
                GUI.color = new Color(1, 1, 1, 0.75f);
                GUI.color = new Color(1, 1, 1, 1);

                // An empty GUIStyle draws only the image, without button chrome.
                if (GUI.Button(adRect, adImage, new GUIStyle()))
                {
                    Client.Click(Session.sessionId, fetchData.from_campaign_id, fetchData.campaign_creative_id, fetchData.campaign_target_id, ClickCallback, false);
                    Application.OpenURL(fetchData.market_url);
                    // Consumes the click so other GUI code this frame does not also react to it.
                    Event.current.Use();
                }
            }
        }
    }
}
