/*
 * Static helpers read device and application information from Unity. Model, platform and language
 * are URL-escaped, so they can go straight into a URL. GetSdkName joins a configured prefix with
 * the escaped platform name. GetOrientation reduces the screen state to "portrait" or "landscape",
 * and IsTall tests the height-to-width ratio. ShowDetails writes all of these values, along with a
 * caller-supplied signature, through Logger at debug level.
 */
using UnityEngine;

namespace SelvoVik 
{
	internal static class Device
	{
		internal static string GetIdentifier()
		{
			return SystemInfo.deviceUniqueIdentifier;
		}
		
		internal static string GetModel()
		{
			return WWW.EscapeURL(SystemInfo.deviceModel);
		}
		
		internal static string GetSdkName()
		{
			return Constants.SDK["PREFIX"] + GetPlatformName();
		}
		
		static string GetSdkVersion()
		{
			return Constants.SDK["VERSION"];
		}
		
		internal static string GetPlatformName()
        {
            return WWW.EscapeURL(Application.platform.ToString());
		}
		
		internal static string GetLanguage()
		{
			return WWW.EscapeURL(Application.systemLanguage.ToString());
		}
		
		internal static string GetOrientation()
		{
            string orientation = Screen.orientation.ToString();

            if (Application.isEditor)
            {
                // In the editor only the window's aspect decides, and a square window counts as
                // landscape.
                return (Screen.width < Screen.height) ? "portrait" : "landscape";
            }
            else
            {
                // Names such as PortraitUpsideDown and LandscapeLeft contain these words, so both
                // variants map to one value. Other values, such as AutoRotation, fall back to
                // comparing width and height.
                if (orientation.Contains("Portrait"))
                {
                    return "portrait";
                }
                else if (orientation.Contains("Landscape"))
                {
                    return "landscape";
                }
                else
                {
			        return (Screen.width < Screen.height) ? "portrait" : "landscape";
                }
            }
		}
		
		internal static bool IsTall()
		{
			// The double cast avoids integer division: 1920x1080 portrait gives about 1.78, which
			// is tall, while 1024x768 gives about 1.33, which is not. Any landscape screen gives a
			// ratio below 1.
			return (double)Screen.height / Screen.width > 1.5;
		}
		
		internal static bool IsTrackable()
		{
			return true;
		}
		
		static void ShowDetails(string signature)
		{
			Logger.Debug("-> device.showDetail");
			Logger.Debug("?????????????????????????");
			Logger.Debug("SDK Name         : " + GetSdkName());
			Logger.Debug("SDK Version      : " + GetSdkVersion());
			Logger.Debug("--------------------------------------------------");
			Logger.Debug("Tall             : " + IsTall().ToString());
			Logger.Debug("--------------------------------------------------");
			Logger.Debug("Signature        : " + signature);
			Logger.Debug("Model            : " + GetModel());
			Logger.Debug("Platform Name    : " + GetPlatformName());
			Logger.Debug("Trackable        : " + IsTrackable().ToString());
			Logger.Debug("Identifier       : " + GetIdentifier());
			Logger.Debug("Orientation Name : " + GetOrientation());
			Logger.Debug("?????????????????????????");
		}
	}
}
