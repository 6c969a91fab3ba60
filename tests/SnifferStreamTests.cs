/*
 * Exercises network and stream capture against a local HttpListener. The cases are the startup
 * software check with StartNavigation opening a hidden packet sniffer, a loopback sniff that files
 * a pcap with its hash line, and HLS/DASH detection in FormStreamCapture.CheckUrl with the saved
 * stream logged and hashed. NewCaptureFolder sets the GlobalWeb paths and clears sStrFileHash and
 * sStrFileRequest, so assertions on those strings see only what the test caused. ffmpeg and
 * ffprobe are run through TestEnv to build and verify a real stream.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ForBrowser.Utils;
using Xunit;

namespace ForBrowser.Tests
{
    public class SnifferStreamTests
    {
        /// <summary>
        /// The capture folders as GlobalWeb.Reset makes them, under the test's working folder.
        /// </summary>
        private static string NewCaptureFolder(string sDir)
        {
            // The GlobalWeb paths use backslashes, as the program logs them. The returned path
            // uses Path.Combine for real file access.
            GlobalWeb.sCurrentDateTime = DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr);
            GlobalWeb.sCurrentFolderSave = sDir + "\\ForBrowser\\Case1\\" + GlobalWeb.sCurrentDateTime;
            GlobalWeb.sCurrentFolderMedia = GlobalWeb.sCurrentFolderSave + "\\media";
            Directory.CreateDirectory(GlobalWeb.sCurrentFolderMedia);
            GlobalWeb.sStrFileHash = string.Empty;
            GlobalWeb.sStrFileRequest = string.Empty;
            return Path.Combine(sDir, "ForBrowser", "Case1", GlobalWeb.sCurrentDateTime);
        }

        /// <summary>
        /// An HTTP server on 127.0.0.1 answering each path with serve(path), 404 for null.
        /// </summary>
        private static HttpListener StartServer(Func<string, byte[]> serve, out string sBase)
        {
            // Port 0 lets the OS choose a free port. The TcpListener is stopped right away so the
            // HttpListener can bind that port.
            TcpListener tl = new TcpListener(IPAddress.Loopback, 0);
            tl.Start();
            int iPort = ((IPEndPoint)tl.LocalEndpoint).Port;
            tl.Stop();
            sBase = "http://127.0.0.1:" + iPort + "/";
            HttpListener hl = new HttpListener();
            hl.Prefixes.Add(sBase);
            hl.Start();
            new Thread(() =>
            {
                // Requests are served one at a time until Stop makes GetContext throw, which ends
                // the thread.
                while (hl.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = hl.GetContext(); }
                    catch { return; }
                    // The leading slash is trimmed, so "/index.m3u8" becomes "index.m3u8" and the
                    // root becomes "".
                    byte[] bData = serve(ctx.Request.Url.AbsolutePath.TrimStart('/'));
                    ctx.Response.StatusCode = bData == null ? 404 : 200;
                    if (bData != null) ctx.Response.OutputStream.Write(bData, 0, bData.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return hl;
        }

        private static string Md5Hex(string sFile)
        {
            // Lower-case two-digit hex, the form matched against the program's "MD5=" field.
            return string.Concat(MD5.Create().ComputeHash(File.ReadAllBytes(sFile)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// The first licence check's software check finds the system's libpcap in Npcap's place
        /// (no box), so StartNavigation opens the packet sniffer, hidden.
        /// </summary>
        [Fact]
        public void CheckSoftwareFindsLibpcapAndStartNavigationOpensTheSniffer() => TestEnv.OnUi(() =>
        {
            TestEnv.NewWorkDir();
            // Npcap is marked missing, so CheckSoftware has to look for libpcap. Any message box
            // would be answered No and recorded in lstSeen.
            GlobalVar.Glb_NpcapInstalled = false;
            using (FormMain frm = new FormMain())
            using (DialogDriver dd = new DialogDriver(f => { if (TestEnv.MessageBoxText(f) == null) return false; f.DialogResult = DialogResult.No; return true; }))
            {
                try
                {
                    TestEnv.Call(frm, "CheckSoftware");
                    // No box appeared, which means libpcap counted as found.
                    Assert.Empty(dd.lstSeen);
                    TestEnv.Call(frm, "StartNavigation");
                    Form fps = UtilForm.IsFormOpen("FormPacketSniffer");
                    Assert.NotNull(fps);
                    Assert.False(fps.Visible);
                }
                finally
                {
                    // Closes by name every form StartNavigation may have opened.
                    UtilForm.CloseForm(new[] { "FormRecorder", "FormPacketSniffer", "FormTor", "FormStreamCapture" });
                }
            }
        });

        [Fact]
        public void SnifferOnTheLoopbackChosenInSettingsFilesThePcapWithItsHashLine() => TestEnv.OnUi(() =>
        {
            string sDir = TestEnv.NewWorkDir();
            string sCapture = NewCaptureFolder(sDir);

            // Settings: the interface list holds the loopback; choosing it and saving sets it.
            using (FormSettings frm = new FormSettings())
            {
                frm.Show();
                Application.DoEvents();
                ComboBox cbo = TestEnv.Field<ComboBox>(frm, "cboGen_Interface_");
                // The loopback appears either as plain "lo" or as a description ending in "(lo)".
                string sLo = cbo.Items.Cast<string>().FirstOrDefault(s => s == "lo" || s.EndsWith("(lo)"));
                Assert.NotNull(sLo);
                cbo.SelectedItem = sLo;
                TestEnv.Call(frm, "btnSave_Click", frm, EventArgs.Empty);
                frm.Close();
                Assert.Equal(sLo, GlobalVar.Prop_Gen_Interface);
            }

            // A unique body text to search for in the captured packet bytes.
            string sMarker = "FB-SNIFF-" + Guid.NewGuid().ToString("N");
            string sBase;
            UtilForm.OpenForm("FormPacketSniffer", 100, 100, false);
            FormPacketSniffer fps = (FormPacketSniffer)UtilForm.IsFormOpen("FormPacketSniffer");
            try
            {
                using (HttpListener hl = StartServer(s => Encoding.ASCII.GetBytes(sMarker), out sBase))
                using (HttpClient hc = new HttpClient())
                {
                    fps.btnCaptureStart_Click(fps, EventArgs.Empty);
                    Assert.True(fps.btnCaptureStop.Enabled);
                    for (int i = 0; i < 3; i++)
                    {
                        Assert.Equal(sMarker, hc.GetStringAsync(sBase + "page" + i + ".html").Result);
                    }
                    // A short pause so the last packets are captured before stopping.
                    Thread.Sleep(200);
                    fps.btnCaptureStop_Click(fps, EventArgs.Empty);
                    hl.Stop();
                }
                Assert.False(fps.btnCaptureStop.Enabled);
            }
            finally
            {
                UtilForm.CloseForm("FormPacketSniffer");
            }

            // The pcap ends up in the capture folder, and no copy is left in the working folder.
            string sPcap = Path.Combine(sCapture, GlobalVar.Glb_NetCaptureFile);
            Assert.True(File.Exists(sPcap));
            Assert.False(File.Exists(GlobalVar.Glb_NetCaptureFile));
            byte[] bPcap = File.ReadAllBytes(sPcap);
            // The libpcap file-format magic, read little-endian from the first four bytes.
            Assert.Equal(0xa1b2c3d4u, BitConverter.ToUInt32(bPcap, 0));
            Assert.Contains(sMarker, Encoding.ASCII.GetString(bPcap));
            // The hash line uses the program's form: the backslash path, ", MD5=", lower-case hex,
            // then CRLF.
            Assert.Contains(GlobalWeb.sCurrentFolderSave + "\\" + GlobalVar.Glb_NetCaptureFile + ", MD5=" + Md5Hex(sPcap) + "\r\n", GlobalWeb.sStrFileHash);
        });

        [Fact]
        public void HlsStreamRequestedDuringCaptureIsSavedLoggedAndHashed() => TestEnv.OnUi(() =>
        {
            string sDir = TestEnv.NewWorkDir();
            string sCapture = NewCaptureFolder(sDir);
            string sHls = Path.Combine(sDir, "hls");
            Directory.CreateDirectory(sHls);
            // A 3 s test stream with 1 s HLS segments and a keyframe every 10 frames (1 s at 10
            // fps), which yields at least three .ts files.
            TestEnv.Run("ffmpeg", "-nostdin -v error -f lavfi -i testsrc=size=160x120:rate=10 -f lavfi -i sine=frequency=440 -t 3 -c:v libx264 -preset ultrafast -g 10 -c:a aac -f hls -hls_time 1 -hls_list_size 0 -hls_segment_filename \"" + sHls + "/seg%d.ts\" \"" + sHls + "/index.m3u8\"");
            int iSegments = Directory.GetFiles(sHls, "*.ts").Length;
            Assert.True(iSegments >= 3);

            // Incremented on the server thread while the UI thread polls it, hence Interlocked.
            int iSegServed = 0;
            string sBase;
            GlobalVar.Prop_Gen_CaptureStream = "True";
            UtilForm.OpenForm("FormStreamCapture", 100, 50, false);
            FormStreamCapture fsc = (FormStreamCapture)UtilForm.IsFormOpen("FormStreamCapture");
            try
            {
                using (HttpListener hl = StartServer(s =>
                {
                    string sFile = Path.Combine(sHls, s);
                    // The root returns a page naming the manifest. Any other unknown path gets a
                    // 404.
                    if (!File.Exists(sFile)) return s == "" ? Encoding.ASCII.GetBytes("<video src=\"index.m3u8\"></video>") : null;
                    if (s.EndsWith(".ts"))
                    {
                        Interlocked.Increment(ref iSegServed);
                        return File.ReadAllBytes(sFile);
                    }
                    // Served as a live playlist, so the save runs until the capture stops.
                    return Encoding.ASCII.GetBytes(File.ReadAllText(sFile).Replace("#EXT-X-ENDLIST", ""));
                }, out sBase))
                {
                    // The page and its manifest pass through CheckUrl on a request thread, as the
                    // browsers log them.
                    Thread tRequests = new Thread(() =>
                    {
                        foreach (string sUrl in new[] { sBase, sBase + "index.m3u8" })
                        {
                            string sLog = "Url:    " + sUrl + "\r\n";
                            if (GlobalVar.Prop_Gen_CaptureStream.ToLower().Equals("true")) sLog += fsc.CheckUrl(sUrl);
                            GlobalWeb.sStrFileRequest += sLog;
                        }
                    });
                    tRequests.Start();
                    tRequests.Join();
                    // Waits until the saver has fetched every segment at least once.
                    Assert.True(TestEnv.WaitFor(() => iSegServed >= iSegments, 15000));
                    Thread.Sleep(500);
                    fsc.StopStreamCapture();
                    hl.Stop();
                }
            }
            finally
            {
                UtilForm.CloseForm("FormStreamCapture");
            }

            // The stream is saved as Stream_1_<manifest name>.ts under media.
            string sSaved = Path.Combine(sCapture, "media", "Stream_1_index.ts");
            Assert.True(File.Exists(sSaved));
            string sProbe = TestEnv.Run("ffprobe", "-v error -show_entries stream=codec_type -of csv=p=0 \"" + sSaved + "\"");
            Assert.Contains("video", sProbe);
            Assert.Contains("audio", sProbe);
            string sFileName = GlobalWeb.sCurrentFolderMedia + "\\Stream_1_index.ts";
            // The request log must match exactly: the two Url lines in order, then CheckUrl's two
            // lines, which appear for the manifest only.
            Assert.Equal("Url:    " + sBase + "\r\nUrl:    " + sBase + "index.m3u8\r\nStream HLS: " + sBase + "index.m3u8\r\nStream file: " + sFileName + "\r\n", GlobalWeb.sStrFileRequest);
            Assert.Contains(sFileName + ", MD5=" + Md5Hex(sSaved) + "\r\n", GlobalWeb.sStrFileHash);
        });

        [Fact]
        public void CheckUrlRecognisesOnlyHlsAndDashManifests() => TestEnv.OnUi(() =>
        {
            string sDir = TestEnv.NewWorkDir();
            NewCaptureFolder(sDir);
            UtilForm.OpenForm("FormStreamCapture", 100, 50, false);
            FormStreamCapture fsc = (FormStreamCapture)UtilForm.IsFormOpen("FormStreamCapture");
            try
            {
                // None of these is a manifest: a page, a segment, .m3u8 only in the query, a
                // non-HTTP scheme, and text that is not a URL.
                foreach (string sUrl in new[] { "http://127.0.0.1:1/page.html", "http://127.0.0.1:1/seg0.ts", "http://127.0.0.1:1/play?u=a.m3u8", "ftp://127.0.0.1:1/a.m3u8", "not a url" })
                {
                    Assert.Equal(string.Empty, fsc.CheckUrl(sUrl));
                }
                // The extension match ignores case and the query string.
                string sHls = fsc.CheckUrl("http://127.0.0.1:1/live/Index.M3U8?token=1");
                Assert.StartsWith("Stream HLS: http://127.0.0.1:1/live/Index.M3U8?token=1\r\nStream file: ", sHls);
                Assert.StartsWith("Stream DASH: https://127.0.0.1:1/dash/manifest.mpd\r\n", fsc.CheckUrl("https://127.0.0.1:1/dash/manifest.mpd"));
                // A manifest requested again (a live playlist reloads) keeps its one save.
                Assert.Equal(sHls, fsc.CheckUrl("http://127.0.0.1:1/live/Index.M3U8?token=1"));
                fsc.StopStreamCapture();
            }
            finally
            {
                UtilForm.CloseForm("FormStreamCapture");
            }
            // Nothing reached the closed port, so nothing was saved or hashed.
            Assert.Equal(string.Empty, GlobalWeb.sStrFileHash);
        });
    }
}
