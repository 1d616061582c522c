/*
 * Resolves files either from a local data folder or from a remote host, downloading and saving
 * them when they are missing locally. A single shared instance, built by the static constructor,
 * holds the host name, protocol and a lazily created downloader component. CacheFile builds the
 * local path and the URL from the same relative path, then hands the work to the downloader. The
 * downloader's completion is routed back through FileDownloadCallback to the caller's callback,
 * along with the caller's extra values. Dispose destroys the downloader's GameObject.
 */
using System;
using System.IO;
using RalviTra.Library.Net;
using UnityEngine;
using Protocol = RalviTra.Library.Net.Protocol;

namespace RalviTra.Library.Assets
{
    public sealed class AssetCacheManager : IDisposable
    {
        public static readonly AssetCacheManager Instance;
        public delegate void FileCachedCallback(bool success, string fullFileName, WWW www, params object[] values);

        private Protocol _protocol;
        private FileDownloader _fileDownloader;

        private bool _isDisposed;
        private string _hostName = "localhost";

        private AssetCacheManager()
        {
        }

        static AssetCacheManager()
        {
            Instance = new AssetCacheManager();
        }

        public string HostName
        {
            get { return _hostName; }
            // Null or empty values are ignored; otherwise slashes are trimmed from both ends, so
            // "host/" becomes "host" and GetFullUrl can add its own separator.
            set
            {
                if (string.IsNullOrEmpty(value)) return;
                _hostName = value.Trim('/');
            }
        }

        public Protocol Protocol
        {
            get { return _protocol; }
            set { _protocol = value; }
        }

        private FileDownloader FileDownloader
        {
            get
            {
                // Created on first access as a new GameObject that is kept across scene loads.
                if (_fileDownloader == null)
                {
                    _fileDownloader = new GameObject("File Downloader").AddComponent<FileDownloader>();
                    UnityEngine.Object.DontDestroyOnLoad(_fileDownloader);
                }
                return _fileDownloader;
            }
        }

        ~AssetCacheManager()
        {
            Dispose(disposing: false);
        }

        private void Dispose(bool disposing)
        {
            // Only clean up if client explicitly called dispose.
            if (!_isDisposed && disposing)
            {
                // Clean up managed and unmanaged data here.
                if (_fileDownloader != null)
                {
                    UnityEngine.Object.Destroy(_fileDownloader.gameObject);
                    _fileDownloader = null;
                }

                _hostName = null;
            }

            // We won't get a second chance.
            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // Stop the GC from calling the destructor on something already disposed.
            System.GC.SuppressFinalize(obj: this);
        }

        public string GetLocalDataPath()
        {
            // The editor and the Windows and macOS standalone players use a LocalData folder
            // beside the data folder; every other platform uses the persistent data path.
            if (Application.isEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer)
            {
                return Application.dataPath + "/../LocalData";
            }

            return Application.persistentDataPath;
        }
        
        public string GetFullPath(string relativePath)
        {
            var fullPath = GetLocalDataPath();
            // Example: relativePath "bundles/" gives base + "/bundles/", and the trailing slash is
            // then trimmed to give base + "/bundles".
            if (!relativePath.StartsWith("/")) fullPath += "/";
            fullPath += relativePath;
            return fullPath.TrimEnd('/');
        }

        public string GetFullUrl(string relativePath)
        {
            var fullUrl = HostName;
            if (!relativePath.StartsWith("/")) fullUrl += "/";
            fullUrl += relativePath;
            // Unlike GetFullPath, slashes are trimmed from both ends of the URL.
            return fullUrl.Trim('/');
        }

        public void CacheFile(string relativePath, string fileName, FileCachedCallback fileCachedCallback, params object[] values)
        {
            var fullPath = GetFullPath(relativePath);
            var fullFileName = fullPath + "/" + fileName;

            // A file already on disk is loaded locally; otherwise it is downloaded from the host
            // and saved under fullPath.
            if (File.Exists(fullFileName))
            {
                FileDownloader.Load(fullFileName, FileDownloadCallback, fileCachedCallback, values);
            }
            else
            {
                var fullUrl = GetFullUrl(relativePath) + "/" + fileName;
                FileDownloader.DownloadAndSave(Protocol, fullUrl, fullPath, fileName, FileDownloadCallback, fileCachedCallback, values);
            }
        }

        private static void FileDownloadCallback(bool success, string fullFileName, WWW www, params object[] values)
        {
            // Expects values[0] to be the caller's FileCachedCallback and values[1] its argument
            // array; with fewer than two entries no callback runs.
            if (values.Length <= 1) return;

            var fileCachedCallback = values[0] as FileCachedCallback;
            var callbackValues = values[1] as object[];
            if (fileCachedCallback != null) fileCachedCallback(success, fullFileName, www, callbackValues);
        }
    }
}
