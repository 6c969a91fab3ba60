/*
 * Captures each response it is attached to: the body is buffered through a response filter, and
 * when loading completes it is saved into the current media folder, audio and video get an extra
 * typed copy, and request and response descriptions are appended to shared log strings on
 * GlobalWeb. The filter must be handed out before completion for the buffer to hold anything;
 * without it the saved file is empty. The GlobalWeb counters and strings accumulate across every
 * request handled, and this code only ever appends to them.
 */
using CefSharp;
using CefSharp.Handler;
using CefSharp.ResponseFilter;
using ForBrowser;
using ForBrowser.Utils;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace ChromeHandlers
{
    public class CustomResourceRequestHandler : ResourceRequestHandler
    {
        /// <summary>
        /// One buffer per handler instance; every filter this instance returns writes into the same
        /// stream.
        /// </summary>
        readonly MemoryStream memoryStream = new MemoryStream();

        protected override IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return new StreamResponseFilter(memoryStream);
        }

        protected override void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
        {
            var bytes = memoryStream.ToArray();
            var resourceString = string.Empty;
            // The comparison is exact and case-sensitive, so "UTF-8" or an empty charset leaves
            // resourceString empty and the log gets no Data line.
            if (response.Charset == "utf-8")
            {
                resourceString = Encoding.UTF8.GetString(bytes);
            }

            String sFileName = String.Empty;
            String sFilePath = String.Empty;
            String sMediaPath = String.Empty;
            String sFileHashSHA256 = String.Empty;
            
            Uri uri = new Uri(request.Url);
            // On Windows the invalid file-name characters include both slashes, so stripping them
            // flattens the whole path: a local path of /img/icons/logo.png becomes
            // imgiconslogo.png, which GetFileName then returns unchanged; a bare / becomes empty
            // and no file is saved.
            string sInvalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            var removeInvalidChars = new Regex(string.Format("[{0}]", Regex.Escape(sInvalidChars)));
            String sLocalPath = uri.LocalPath;
            sLocalPath = removeInvalidChars.Replace(sLocalPath, "");
            
            sFileName = Path.GetFileName(sLocalPath);
            if (!String.IsNullOrEmpty(sFileName))
            {

                // Names over 100 characters are replaced by file_o100_ plus a running counter, for
                // example file_o100_3, with no extension.
                if (sFileName.Length > 100)
                {
                    GlobalWeb.iFileCntOver100++;
                    sFileName = "file_o100_" + (GlobalWeb.iFileCntOver100).ToString();
                }

                sFilePath = GlobalWeb.sCurrentFolderMedia + "\\" + sFileName;
                if (response.MimeType == "image/jpeg" || response.MimeType == "image/webp")
                {
                    // Both JPEG and WebP bodies get .jpg when the name has no extension.
                    if (Path.GetExtension(sFileName) == String.Empty) sFileName += ".jpg";
                    sFilePath = GlobalWeb.sCurrentFolderMedia + "\\" + sFileName;
                }

                // On a clash the shared counter is appended before the extension: if logo.png
                // exists and the counter reaches 7, the file becomes logo_7.png; a name such as
                // .jpg with no stem becomes NoName_7.jpg.
                if (File.Exists(sFilePath))
                {
                    GlobalWeb.iFileCntResp++;
                    String sFileNameWithoutExtension = Path.GetFileNameWithoutExtension(sFileName);
                    if (String.IsNullOrEmpty(sFileNameWithoutExtension)) sFileNameWithoutExtension = "NoName";
                    sFileName = sFileNameWithoutExtension + '_' + (GlobalWeb.iFileCntResp).ToString() + Path.GetExtension(sFileName);

                    sFilePath = GlobalWeb.sCurrentFolderMedia + "\\" + sFileName;
                }

                File.WriteAllBytes(sFilePath, bytes);

                // Adds whatever AddHashes returns for the written file to the shared hash text.
                GlobalWeb.sStrFileHash += UtilString.AddHashes(sFilePath);

                if ((response.MimeType.IndexOf("video/") >= 0) || (response.MimeType.IndexOf("audio/") >= 0))
                {
                    String[] arrMimeType = response.MimeType.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);

                    // The extra copy takes the MIME parts as a suffix: for video/mp4 and a saved
                    // path ending in clip, the copy ends in clip_video.mp4.
                    sMediaPath = sFilePath + "_" + removeInvalidChars.Replace(arrMimeType[0], "") + "." + removeInvalidChars.Replace(arrMimeType[1], "");
                    File.WriteAllBytes(sMediaPath, bytes);

                    String sParamID = HttpUtility.ParseQueryString(uri.Query).Get("id");
                    
                    // Entries pair the id query value with the media path using §§ and end with
                    // ##; a missing id gives null, which concatenates as nothing.
                    GlobalWeb.sParamVideos += sParamID + "§§" + sMediaPath + "##";
                }
            }

            String sLogData = string.Empty;
            sLogData += "------------------------------------------------------------------\r\n";
            sLogData += "Url:    " + request.Url + "\r\n";
            sLogData += "Method: " + request.Method + "\r\n";
            foreach (object oHeader in request.Headers)
            {
                sLogData += "header: " + oHeader.ToString() + " -> " + request.Headers[oHeader.ToString()] + "\r\n";
            }
            
            String sURL = request.Url;
            // Stream detection runs only when the setting reads true in any letter case and the
            // capture form is open; its text lands inside the request block.
            if (GlobalVar.Prop_Gen_CaptureStream.ToLower().Equals("true"))
            {
                FormStreamCapture fsc = (FormStreamCapture)UtilForm.IsFormOpen("FormStreamCapture");
                if (fsc != null)
                {
                    String sStreamInfo = fsc.CheckUrl(sURL);
                    if (!String.IsNullOrEmpty(sStreamInfo)) sLogData += sStreamInfo;
                }
            }
            sLogData += "------------------------------------------------------------------\r\n\r\n";


            GlobalWeb.sStrFileRequest += sLogData;


            String sHost = "Unknown host";
            try
            {
                // A blocking DNS lookup per completed resource; the first address is logged, an
                // empty result shows Unavailable, and a failure keeps Unknown host after writing a
                // warning or error to the file log.
                IPAddress[] addresses = Dns.GetHostAddresses(uri.Host);
                sHost = addresses.Length > 0 ? addresses[0].ToString() : "Unavailable";
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // Handle the exception here
                Console.WriteLine("Error resolving hostname: " + ex.Message);
                OLog.Log(LogTarget.File, "WARNING: resolving hostname (" + uri.Host + "), " + ex.Message, false);
            }
            catch (Exception ex)
            {
                // Handle the exception here
                Console.WriteLine("An unexpected error occurred: " + ex.Message);
                OLog.Log(LogTarget.File, "ERROR: An unexpected error occurred (" + uri.Host + "), " + ex.Message, false);
            }

            String sLogResponse = string.Empty;
            sLogResponse += "------------------------------------------------------------------\r\n";
            sLogResponse += "Url:        " + request.Url + "\r\n";
            sLogResponse += "Address:    " + sHost + "\r\n";
            sLogResponse += "Port:       " + uri.Port.ToString() + "\r\n";
            sLogResponse += "MimeType:   " + response.MimeType + "\r\n";
            sLogResponse += "Charset:    " + response.Charset + "\r\n";
            foreach (object oHeader in response.Headers)
            {
                sLogResponse += "header: " + oHeader.ToString() + " -> " + response.Headers[oHeader.ToString()] + "\r\n";
            }
            sLogResponse += "StatusCode: " + response.StatusCode.ToString() + "\r\n";
            
            if (!String.IsNullOrEmpty(sFileName)) sLogResponse += "File name:  " + sFileName + "\r\n";
            if (!String.IsNullOrEmpty(sFilePath)) sLogResponse += "File path:  " + sFilePath + "\r\n";
            if (!String.IsNullOrEmpty(sMediaPath)) sLogResponse += "Media name: " + sMediaPath + "\r\n";
            
            if (!String.IsNullOrEmpty(resourceString))
            {
                // Bodies are cut to 250 characters: a 1000-character page logs its first 250
                // followed by (content trimmed).
                if (resourceString.Length < 250) sLogResponse += "Data:       " + resourceString + "\r\n";
                else sLogResponse += "Data:       " + resourceString.Substring(0, 250) + " (content trimmed)\r\n";
            }
            sLogResponse += "------------------------------------------------------------------\r\n";
            sLogResponse += "------------------------------------------------------------------\r\n\r\n";


            GlobalWeb.sStrFileResponse += sLogResponse;
        }
    }
}
