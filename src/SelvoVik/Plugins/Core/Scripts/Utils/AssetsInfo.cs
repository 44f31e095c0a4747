/*
 * Pairs remote image URLs with the bare file names they are saved under, and keeps a fixed set of
 * such pairs as static fields.
 */
namespace SelvoVik
{
    internal class AssetSettings
    {
        public string url;
        public string filename;
        /// <summary>
        /// The filename holds no directory part, since it is meant to be appended to a directory
        /// path, as MonoClient does with its fileName.
        /// </summary>
        public AssetSettings(string sUrl, string sFilename)
        {
            url = sUrl;
            filename = sFilename;
        }
    }

	/// <summary>
	/// These URLs are written out in full rather than built from Constants.cdnUrl, so the CDN
	/// environment override does not reach them.
	/// </summary>
	internal class AssetsInfo
	{
        internal static AssetSettings CLOSE_BUTTON = new AssetSettings("https://cdn.adservice.example/parts/close.png", "close.png");
        internal static AssetSettings HEADER = new AssetSettings("https://cdn.adservice.example/parts/header.png", "header.png");
        internal static AssetSettings BACK_BUTTON = new AssetSettings("https://cdn.adservice.example/parts/back.png", "back.png");
        internal static AssetSettings INSTALL_BUTTON = new AssetSettings("https://cdn.adservice.example/parts/install.png", "install.png");
        internal static AssetSettings MASK_FILE = new AssetSettings("https://cdn.adservice.example/parts/recommend_mask.png", "recommend_mask.png");
        internal static AssetSettings MASK_FILE_TALL = new AssetSettings("https://cdn.adservice.example/parts/recommend_mask_tall.png", "recommend_mask_tall.png");
	}
}
