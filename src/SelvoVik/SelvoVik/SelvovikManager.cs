/*
 * Entry point that a game attaches to a GameObject to run the ad system. Awake adds the download
 * client and the five ad components beside it, each of which registers its own Instance, and the
 * public Show, Hide and Cache methods only forward to those instances. StartSession picks the
 * platform signature, starts the session and fetches the shared frame images, and Update writes
 * session storage to disk whenever it is flagged.
 */
using UnityEngine;
using System.IO;

namespace SelvoVik {
	[AddComponentMenu("SelvoVik/SelvoVik Manager")]
	public class SelvovikManager : MonoBehaviour {
        public static SelvovikManager Instance { get; private set; }

		void Awake() {
			if(Instance != null && Instance != this) {
				Destroy(this);
			} else {
				Instance = this;
			}
			// Added to this same GameObject, so the ad singletons that the public methods use
			// exist once this Awake has run.
			gameObject.AddComponent<MonoClient>();
			gameObject.AddComponent<FullpageAd>();
			gameObject.AddComponent<MediumAd>();
			gameObject.AddComponent<NormalAd>();
			gameObject.AddComponent<IconAd>();
			gameObject.AddComponent<RecommendAd>();
		}

        public void StartSession(string iPhoneSignature, string androidSignature)
        {

            string signature = null;
			// Only the iPhone player uses the iPhone signature; every other platform, including
			// the editor, gets the Android one.
			switch (Application.platform) {
			case RuntimePlatform.IPhonePlayer:
                signature = iPhoneSignature;
				break;
			default:
                signature = androidSignature;
				break;
			}
			
            // A null or empty signature starts nothing, not even the asset downloads.
            if (signature == null || signature == "") {	
				Debug.LogWarning ("No signature given");
				return;
			}	

			Session.StartSession(signature);
            DownloadAssets();
        }

		void Update() 
		{
			// Clears the flag before saving so each flagged change is written once;
			// Utility.SaveStorage writes it as JSON under persistentDataPath.
			if (Session.sessionStarted && Session.storageSuccess) {
				Session.storageSuccess = false;
				Utility.SaveStorage(Session.storage);
			}
		}

		internal void DownloadAssets()
		{
			// These frame images are read back from persistentDataPath, the RECOMMEND_ ones by
			// RecommendAd.AssignAssetImages.
			DownloadRequest(Constants.ASSETS["FULLPAGE_CLOSE_BUTTON"]);
			DownloadRequest(Constants.ASSETS["RECOMMEND_HEADER_PORTRAIT"]);
			DownloadRequest(Constants.ASSETS["RECOMMEND_HEADER_LANDSCAPE"]);
			DownloadRequest(Constants.ASSETS["RECOMMEND_HEADER_BACK_BUTTON"]);
			DownloadRequest(Constants.ASSETS["RECOMMEND_INSTALL_BUTTON"]);
			DownloadRequest(Constants.ASSETS["RECOMMEND_MASK_FILE_NORMAL_PORTRAIT"]);
			DownloadRequest(Constants.ASSETS["RECOMMEND_MASK_FILE_NORMAL_LANDSCAPE"]);
			DownloadRequest(Constants.ASSETS["RECOMMEND_MASK_FILE_TALL_PORTRAIT"]);
			DownloadRequest(Constants.ASSETS["RECOMMEND_MASK_FILE_TALL_LANDSCAPE"]);
		}

		internal void DownloadRequest(AssetSettings asset)
		{
			var path = Application.persistentDataPath + "/";
			// An existing file is never downloaded again, so each asset is fetched once per
			// install; no completion callback is passed.
			if(!File.Exists(path+asset.filename))
			{
				MonoClient.Instance.AsyncDownload(asset.url, 
					asset.filename, null, path);
			}
		}

		public void ShowFullpage(VoidTypeCallback hideCallback)
		{			
			FullpageAd.Instance.Show(hideCallback);
		}

		public void HideMedium() {
			MediumAd.Instance.Hide();
		}

		public void ShowMedium(VoidTypeCallback callback) {
			MediumAd.Instance.Show(callback);
		}

		public void HideNormal() {
			NormalAd.Instance.Hide();
		}

		public void ShowNormal(VoidTypeCallback callback) {
			NormalAd.Instance.Show(callback);
		}

        public void HideIcon()
        {
            IconAd.Instance.Hide();
        }

        public void ShowIcon()
        {
            // Uses the icon's last position, bottom-right unless a positioned show moved it.
            IconAd.Instance.Show();
        }

        public void ShowIcon(IconPosition iconPosition, float xOffset, float yOffset)
        {
			IconAd.Instance.Show(iconPosition, xOffset, yOffset);
        }

        public void ShowRecommend(VoidTypeCallback hideCallback)
        {			
			RecommendAd.Instance.Show(hideCallback);
        }

        public void CacheRecommend()
        {
			// Calls Cache ahead of ShowRecommend, so a result parked by FetchCallback can be shown
			// without waiting.
			RecommendAd.Instance.Cache(null);
        }
	}
}
