// Stand-in for Autoupdater.NET (AutoUpdaterDotNET), which cannot be had here. Only what
// FormMain.CheckUpdate and its handler use, with no UI of its own: Start(url) fetches the XML
// feed (<item><version/><url/><mandatory/></item>), compares its version with the entry
// assembly's and raises CheckForUpdateEvent once; DownloadUpdate fetches the feed's url.
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml;

namespace AutoUpdaterDotNET
{
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public class Mandatory
    {
        public bool Value { get; set; }
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        // Set when the feed could not be fetched or read; an unreachable host gives a WebException.
        public Exception Error { get; set; }
        public bool IsUpdateAvailable { get; set; }
        public Mandatory Mandatory { get; set; } = new Mandatory();
        // The feed's version.
        public string CurrentVersion { get; set; }
        public Version InstalledVersion { get; set; }
        public string DownloadURL { get; set; }
    }

    public static class AutoUpdater
    {
        private const int TimeoutMs = 15000;

        // Folder for DownloadUpdate; null or "" means the temp folder.
        public static string DownloadPath { get; set; }
        /// <summary>
        /// Neither property is read in this stub; in Autoupdater.NET they change the dialogs it
        /// shows.
        /// </summary>
        public static bool ReportErrors { get; set; }
        public static bool ShowSkipButton { get; set; }

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        /// <summary>
        /// Runs synchronously on the calling thread and raises CheckForUpdateEvent before
        /// returning, unlike Autoupdater.NET, which checks in the background.
        /// </summary>
        public static void Start(string appCastUrl)
        {
            Assembly entry = Assembly.GetEntryAssembly();
            UpdateInfoEventArgs args = new UpdateInfoEventArgs
            {
                InstalledVersion = entry != null ? entry.GetName().Version : new Version(0, 0, 0, 0)
            };

            try
            {
                XmlDocument feed = new XmlDocument();
                using (WebResponse response = CreateRequest(appCastUrl).GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    feed.Load(stream);
                }

                XmlNode item = feed.SelectSingleNode("//item");
                string version = item == null ? null : item.SelectSingleNode("version")?.InnerText.Trim();
                if (string.IsNullOrEmpty(version))
                {
                    throw new MissingFieldException("The update feed has no <item><version>.");
                }

                args.CurrentVersion = version;
                args.DownloadURL = item.SelectSingleNode("url")?.InnerText.Trim();
                bool mandatory;
                bool.TryParse(item.SelectSingleNode("mandatory")?.InnerText.Trim(), out mandatory);
                args.Mandatory.Value = mandatory;
                args.IsUpdateAvailable = new Version(version) > args.InstalledVersion;
            }
            catch (Exception ex)
            {
                args.Error = ex;
            }

            CheckForUpdateEvent?.Invoke(args);
        }

        /// <summary>
        /// Only saves the file and returns true, unlike Autoupdater.NET, which shows a download
        /// window and then runs the downloaded file.
        /// </summary>
        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            if (args == null || string.IsNullOrEmpty(args.DownloadURL))
            {
                return false;
            }

            Uri uri = new Uri(args.DownloadURL);
            string folder = string.IsNullOrEmpty(DownloadPath) ? Path.GetTempPath() : DownloadPath;
            string fileName = Path.GetFileName(uri.LocalPath);
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "update.bin";
            }

            Directory.CreateDirectory(folder);
            string target = Path.Combine(folder, fileName);
            using (WebResponse response = CreateRequest(uri.ToString()).GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (FileStream file = File.Create(target))
            {
                stream.CopyTo(file);
            }

            return true;
        }

        private static WebRequest CreateRequest(string url)
        {
            WebRequest request = WebRequest.Create(url);
            request.Timeout = TimeoutMs;
            if (request is HttpWebRequest http)
            {
                http.ReadWriteTimeout = TimeoutMs;
            }
            return request;
        }
    }
}
