/*
 * Downloads an image from a URL on a coroutine, re-encodes it as PNG, writes it to a file and then
 * runs an optional callback. AsyncDownload fills in a default directory and starts
 * HandleAsyncDownload. HandleAsyncDownload first checks with IsInsideDirectory that the joined
 * path stays inside the directory, then waits for the request. One component is kept through the
 * static Instance.
 */
using System.Collections;
using System.IO;
using UnityEngine;

namespace SelvoVik
{
    internal class MonoClient : MonoBehaviour
    {
        public static MonoClient Instance { get; private set; }

        void Awake()
        {
            // A second copy removes only this component, leaving its GameObject and the first
            // Instance in place.
            if (Instance != null && Instance != this) {
                Destroy(this);
                return;
            }
            Instance = this;
        }

        internal IEnumerator HandleAsyncDownload(string url,
                                                 string fileName,
                                                 VoidTypeCallback callback,
                                                 string directory)
        {
            Debug.Log("HandleAsyncDownload: Downloading Information");
            // Directory and name are joined by plain concatenation, so the directory must end with
            // a separator. For "/cache/" and "../x.png" the full path is "/x.png", which fails the
            // check.
            if (!IsInsideDirectory(directory, directory + fileName))
            {
                Debug.LogWarning("Invalid file name " + fileName);
                yield break;
            }
            WWW www = new WWW(url);
            yield return www;
            if (www.error != null)
            {
                Debug.LogWarning("Error downloading " + fileName + ". Error:  " + www.error);
            }
            else
            {
                Debug.Log("Success Download @ " + directory + fileName);
                // The bytes are decoded as a texture and re-encoded, so the file is PNG whatever
                // format was served. The callback runs only after a successful write.
                byte[] bytes = www.texture.EncodeToPNG();
                File.WriteAllBytes(directory + fileName, bytes);
                if (callback != null)
                {
                    callback();
                }
            }
        }

        private static bool IsInsideDirectory(string directory, string filePath)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            // The trailing separator keeps "/cache" from matching a sibling such as
            // "/cacheold/a.png".
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseDir.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(baseDir, System.StringComparison.Ordinal);
        }

        internal void AsyncDownload(string url, string fileName, VoidTypeCallback callback, string directory)
        {
            if (string.IsNullOrEmpty(directory))
            {
                // The slash is needed because HandleAsyncDownload appends fileName directly.
                directory = Application.temporaryCachePath + "/";
            }
            StartCoroutine(HandleAsyncDownload(url, fileName, callback, directory));
        }
    }
}
