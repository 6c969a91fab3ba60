/*
 * Each CheckUrl call sorts a request URL by its path extension. The first time a manifest URL
 * appears in a capture, it gets a numbered .ts file and an ffmpeg process that copies the stream
 * into it. Request threads share the saves in lstSaves under oLock, and the list box is touched
 * only through BeginInvoke. StopStreamCapture swaps out the list and resets the counter, asks each
 * ffmpeg to quit, waits against one shared deadline, then hashes the files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ForBrowser
{
    /// <summary>
    /// Hidden companion that recognises media streams (HLS .m3u8 and DASH .mpd manifests) among
    /// the requests of a capture and saves each one into the media folder with ffmpeg. CheckUrl is
    /// called from the browsers' request threads; StopStreamCapture at capture stop ends the
    /// running saves and adds their hash lines.
    /// </summary>
    public class FormStreamCapture : FormBase
    {
        private ListBox lstStreams;

        private class StreamSave
        {
            public string sUrl;
            public string sFile;
            public Process pFfmpeg;
            public StringBuilder sbErrors = new StringBuilder();
        }

        private readonly object oLock = new object();
        private List<StreamSave> lstSaves = new List<StreamSave>();
        /// <summary>
        /// Numbers this capture's streams so that names never clash: two index.m3u8 become
        /// Stream_1_index.ts and Stream_2_index.ts.
        /// </summary>
        private int iStreamCnt = 0;

        private static bool bIsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public FormStreamCapture()
        {
            InitializeComponent();
        }

        /// <summary>
        /// For a stream manifest URL: starts saving the stream (once per URL and capture) and
        /// returns the request-log lines naming the stream and its file. "" for other URLs.
        /// </summary>
        public string CheckUrl(string sUrl)
        {
            Uri uri;
            if (!Uri.TryCreate(sUrl, UriKind.Absolute, out uri)) return string.Empty;
            // Relative, unparsable or non-http(s) addresses return "" with no log line.
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) return string.Empty;

            string sType;
            // Only the path counts, so a query such as ?token=1 does not hide the extension, and
            // case is ignored: /live/Index.M3U8 gives HLS.
            string sExt = Path.GetExtension(uri.AbsolutePath).ToLowerInvariant();
            if (sExt == ".m3u8") sType = "HLS";
            else if (sExt == ".mpd") sType = "DASH";
            else return string.Empty;

            StreamSave ss = null;
            lock (oLock)
            {
                foreach (StreamSave s in lstSaves)
                {
                    // AbsoluteUri includes the query, so the same playlist with a new query string
                    // counts as a new stream.
                    if (s.sUrl == uri.AbsoluteUri)
                    {
                        ss = s;
                        break;
                    }
                }
                if (ss == null)
                {
                    iStreamCnt++;
                    string sName = Path.GetFileNameWithoutExtension(uri.AbsolutePath);
                    // Characters not allowed in file names are dropped; the name may end up empty,
                    // giving Stream_3_.ts.
                    foreach (char c in Path.GetInvalidFileNameChars()) sName = sName.Replace(c.ToString(), "");
                    ss = new StreamSave();
                    ss.sUrl = uri.AbsoluteUri;
                    ss.sFile = GlobalWeb.sCurrentFolderMedia + "\\" + "Stream_" + iStreamCnt.ToString() + "_" + sName + ".ts";
                    // StartSave runs inside the lock, so a second request for the URL waits and
                    // then finds this entry. A failed start is listed too and is not retried in
                    // this capture.
                    StartSave(ss);
                    lstSaves.Add(ss);
                    // BeginInvoke needs a window handle, so a form never shown gets no list entry;
                    // the save still runs.
                    if (IsHandleCreated)
                    {
                        BeginInvoke(new Action(() => lstStreams.Items.Add(sType + ": " + ss.sUrl)));
                    }
                }
            }

            string sRet = "Stream " + sType + ": " + ss.sUrl + "\r\n";
            // A null process means the start failed, and sbErrors holds the exception message.
            if (ss.pFfmpeg != null)
                sRet += "Stream file: " + ss.sFile + "\r\n";
            else
                sRet += "Stream file: not saved, " + ss.sbErrors.ToString().Trim() + "\r\n";
            return sRet;
        }

        private void StartSave(StreamSave ss)
        {
            // Process arguments are not path-mapped, so away from Windows the file gets '/'.
            string sArgFile = bIsWindows ? ss.sFile : ss.sFile.Replace('\\', '/');
            // -y overwrites, -c copy keeps the codecs, stderr carries only errors, and stdin is
            // redirected for the "q" sent at stop.
            ProcessStartInfo psi = new ProcessStartInfo(bIsWindows ? "ffmpeg.exe" : "ffmpeg",
                "-hide_banner -nostats -loglevel error -y -i \"" + ss.sUrl + "\" -c copy -flush_packets 1 -f mpegts \"" + sArgFile + "\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardError = true
            };
            try
            {
                Process p = new Process();
                p.StartInfo = psi;
                // This runs on another thread while CheckUrl or the stop may read the builder,
                // hence the lock on it.
                p.ErrorDataReceived += (o, e) =>
                {
                    if (e.Data != null)
                    {
                        lock (ss.sbErrors) ss.sbErrors.AppendLine(e.Data);
                    }
                };
                p.Start();
                p.BeginErrorReadLine();
                ss.pFfmpeg = p;
                OLog.Log(LogTarget.File, "INFO: stream save started: " + ss.sUrl + " -> " + ss.sFile, false);
            }
            catch (Exception ex)
            {
                ss.sbErrors.Append(ex.Message);
                OLog.Log(LogTarget.File, "ERROR: stream save " + ss.sUrl + ": " + ex.Message, false);
            }
        }

        /// <summary>
        /// Ends the running saves and adds the hash line of each saved stream. ffmpeg ends on "q"
        /// between packets; a live playlist keeps it waiting for new segments, so it is killed after
        /// a while. The MPEG-TS file, flushed at each packet, is whole either way.
        /// </summary>
        public void StopStreamCapture()
        {
            List<StreamSave> lstStop;
            lock (oLock)
            {
                // The swap happens under the lock and the work outside it, so CheckUrl calls made
                // meanwhile start the next capture's saves.
                lstStop = lstSaves;
                lstSaves = new List<StreamSave>();
                iStreamCnt = 0;
            }

            foreach (StreamSave ss in lstStop)
            {
                try
                {
                    if (ss.pFfmpeg != null && !ss.pFfmpeg.HasExited)
                    {
                        ss.pFfmpeg.StandardInput.Write("q");
                        ss.pFfmpeg.StandardInput.Flush();
                    }
                }
                catch (Exception ex)
                {
                    OLog.Log(LogTarget.File, "WARNING: stream save stop " + ss.sUrl + ": " + ex.Message, false);
                }
            }

            // There is one deadline for all saves: if the first needs 2.5 s, the next waits at
            // most 0.5 s. Math.Max keeps the wait from going negative.
            DateTime dtKill = DateTime.Now.AddSeconds(3);
            foreach (StreamSave ss in lstStop)
            {
                if (ss.pFfmpeg == null) continue;
                try
                {
                    int iWait = Math.Max(0, (int)(dtKill - DateTime.Now).TotalMilliseconds);
                    if (!ss.pFfmpeg.WaitForExit(iWait)) ss.pFfmpeg.Kill();
                    // This unlimited wait also lets the redirected error reading finish before
                    // sbErrors is read.
                    ss.pFfmpeg.WaitForExit();
                    string sErrors;
                    lock (ss.sbErrors) sErrors = ss.sbErrors.ToString().Trim();
                    if (sErrors.Length > 0)
                        OLog.Log(LogTarget.File, "WARNING: stream save " + ss.sUrl + ": " + sErrors, false);
                    ss.pFfmpeg.Dispose();
                }
                catch (Exception ex)
                {
                    OLog.Log(LogTarget.File, "ERROR: stream save stop " + ss.sUrl + ": " + ex.Message, false);
                }

                // This check runs even after a stop error, so a partly written file still gets its
                // hash line.
                if (File.Exists(ss.sFile))
                    GlobalWeb.sStrFileHash += UtilString.AddHashes(ss.sFile);
                else
                    OLog.Log(LogTarget.File, "WARNING: stream not saved: " + ss.sUrl, false);
            }
        }

        private void InitializeComponent()
        {
            this.lstStreams = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // lstStreams
            // 
            this.lstStreams.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstStreams.HorizontalScrollbar = true;
            this.lstStreams.Name = "lstStreams";
            // 
            // FormStreamCapture
            // 
            this.ClientSize = new System.Drawing.Size(420, 160);
            this.Controls.Add(this.lstStreams);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FormStreamCapture";
            this.ShowInTaskbar = false;
            this.Text = "Stream capture";
            this.ResumeLayout(false);
        }
    }
}
