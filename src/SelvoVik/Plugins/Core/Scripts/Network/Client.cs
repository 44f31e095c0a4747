/*
 * Sends the SDK's HTTP calls: session start, ad fetch, install, impression and click each build a
 * URL with query parameters and go through AsyncRequest. AsyncRequest begins the request, and
 * AsyncResponse ends it on completion and passes the response to the caller's delegate. On an
 * error the exception is logged and the delegate is not invoked, so a caller waiting on it never
 * hears back.
 */
using System.Net;
using UnityEngine;

namespace SelvoVik
{
    internal static class Client
    {
        /// <summary>
        /// Used as the certificate check: a server certificate passes only when the SSL policy
        /// reports no errors at all.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Blocking variant: the response is disposed as soon as the callback returns, and if
        /// GetResponse throws the callback never runs; only timeouts are logged.
        /// </summary>
        private static void SyncRequest(string url, string method, SessionHttpResponseDelegate callback)
        {
            WebRequest req = WebRequest.Create(url);
            req.Method = method;
            req.Timeout = 5000;
            req.Proxy = null;
            req.Credentials = CredentialCache.DefaultCredentials;
            try
            {
                using (HttpWebResponse res = req.GetResponse() as HttpWebResponse)
                {
                    callback(res);
                }
            }
            catch (WebException e)
            {
                if (e.Status == WebExceptionStatus.Timeout)
                {
                    Debug.LogError("URL" + url + " Request Timeout");
                }
            }
        }

        public static void AsyncRequest(string url, string method, SessionHttpResponseDelegate callback)
        {
            // Logs only the part before '?', which keeps query values such as the session id out
            // of the log.
            Debug.Log(url.Split('?')[0]);
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.Method = method;
            req.Timeout = 5000;

            // This callback is process-wide on ServicePointManager, so setting it here affects
            // every later HTTPS request, not just this one.
            ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;

            try
            {
                // The request and callback travel in AsyncState as a two-element array that
                // AsyncResponse unpacks in the same order.
                req.BeginGetResponse(AsyncResponse, new object[] { req, callback });
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Async request exception " + e);
            }
        }

        private static void AsyncResponse(System.IAsyncResult result)
        {
            object[] args = (object[])result.AsyncState;
            HttpWebRequest req = (HttpWebRequest)args[0];
            SessionHttpResponseDelegate callback = (SessionHttpResponseDelegate)args[1];

            try
            {
                // EndGetResponse throws for failed requests, including HTTP error statuses, so the
                // callback runs only on success; the response is not closed here, and each
                // callback closes it.
                HttpWebResponse res = req.EndGetResponse(result) as HttpWebResponse;
                callback(res);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Async response exception " + e);
            }
        }

        internal static void StartSession(string signature, SessionHttpResponseDelegate callback)
        {
            // platform_type, sdk_version, country and platform_version are fixed values; model,
            // sdk name, locale and identifier come from Device.
            string url = Constants.sessionURL + "?signature=" + signature + "&platform_type=1&model=" + Device.GetModel() + "&trackable=true&sdk_name=" + Device.GetSdkName() + "&sdk_version=0.1.0&country=XX&locale=" + Device.GetLanguage() + "&platform_version=6.1&identifier=" + Device.GetIdentifier();
            AsyncRequest(url, "POST", callback);
        }
        internal static void Fetch(int adType, string sessionId, SessionHttpResponseDelegate callback, bool testingMode)
        {
            // adType is the integer value of Constants.AD_TYPE that BaseAd.Cache passes in.
            string url = Constants.fetchURL + "?session_id=" + sessionId + "&ad_type=" + adType;
            AsyncRequest(url, "GET", callback);
        }
        internal static void Install(SessionHttpResponseDelegate callback, bool testingMode)
        {
            string url = Constants.installUrl + "?session_id=" + Session.sessionId + "&orientation=" + Session.supportedOrientationType;
            AsyncRequest(url, "POST", callback);
        }
        internal static void Impression(string sessionId, string fromCampaignId, string campaignCreativeId, string campaignTargetId, SessionHttpResponseDelegate callback, bool testingMode)
        {
            string url = Constants.impressionUrl + "?session_id=" + sessionId + "&from_campaign_id=" + fromCampaignId + "&campaign_creative_id=" + campaignCreativeId + "&campaign_target_id=" + campaignTargetId + "&orientation_type=" + Session.supportedOrientationType;
            AsyncRequest(url, "POST", callback);
        }
        internal static void Click(string sessionId, string fromCampaignId, string campaignCreativeId, string campaignTargetId, SessionHttpResponseDelegate callback, bool testingMode)
        {
            string url = Constants.clickUrl + "?session_id=" + sessionId + "&from_campaign_id=" + fromCampaignId + "&campaign_creative_id=" + campaignCreativeId + "&campaign_target_id=" + campaignTargetId + "&orientation_type=" + Session.supportedOrientationType;
            AsyncRequest(url, "POST", callback);
        }
    }
}
