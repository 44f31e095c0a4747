/*
 * Keeps the process-wide session state in static fields. StartSession sends a request only while
 * no session is started; its callback parses the JSON reply, records the id and orientation, and
 * on success reports an install once, remembered in storage.installed.
 */
using System.Net;
using System.IO;
using UnityEngine;
using LitJson;

namespace SelvoVik
{
    internal class SessionObj
    {
        public string session_id { get; set; }
        public int supported_orientation_type { get; set; }
    }
    internal static class Session
    {
        internal static SessionObj currentSession;

        public static void StartSession(string signature)
        {
            if (sessionStarted) {
                return;
            }

            Client.StartSession(signature, StartSessionCallback);
        }

        private static void StartSessionCallback(HttpWebResponse response)
        {
            string responseStr = new StreamReader(response.GetResponseStream()).ReadToEnd();
            // The id and orientation are stored before the empty check, so a reply without an id
            // still overwrites them.
            currentSession = JsonMapper.ToObject<SessionObj>(responseStr);
            sessionId = currentSession.session_id;
            supportedOrientationType = currentSession.supported_orientation_type;
            response.Close();

            Debug.Log("RESPONSE: " + responseStr);
            Debug.Log("SESSION ID: " + sessionId);
            Debug.Log("ORIENTATION: " + supportedOrientationType);

            // sessionStarted is set only for a non-empty id, and Install runs only after that.
            if (string.IsNullOrEmpty(sessionId))
            {
                Debug.LogWarning("No session id returned");
                return;
            }
            else
            {
                sessionStarted = true;
            }

            Install();
        }

        internal static void Install()
        {
            // Once InstallSuccessful has set storage.installed, the install report is not sent
            // again.
            if (storage.installed) {
                return;
            }

            Client.Install(InstallSuccessful, testingMode);
        }

        internal static void InstallSuccessful(HttpWebResponse response)
        {
            response.Close();
            storage.installed = true;
            storageSuccess = true;
        }

        internal static bool sessionStarted = false;
        internal static string sessionId = null;
        internal static int supportedOrientationType = 1;
        internal static bool testingMode = false;
        /// <summary>
        /// Loaded once, when Session's static fields are initialized.
        /// </summary>
        internal static Storage storage = Utility.LoadStorage();
        internal static bool storageSuccess = false;
    }
}
