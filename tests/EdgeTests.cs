/*
 * Drives the browser form end to end from xUnit, with one fresh instance, fresh global settings
 * and a fresh case name for every test. The constructor starts a local HttpListener on a free
 * loopback port, served on a background thread that counts hits per path and keeps request bodies,
 * and a dialog driver that closes message boxes and records their text. Each test runs on the UI
 * thread through TestEnv.OnUi, opens the form, steers it through private handlers and fields, and
 * polls with TestEnv.WaitFor. Dispose stops any running capture before closing the form, then
 * stops the listener and deletes the case folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ForBrowser.Utils;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace ForBrowser.Tests
{
    /// <summary>
    /// The Edge browser form as FormMain opens it, on the WebView2 stand-in (headless chromium),
    /// with pages from a local HttpListener (and an https page on 127.0.0.1:443 with a
    /// self-signed certificate).
    /// </summary>
    public class EdgeTests : IDisposable
    {
        /// <summary>
        /// One small PNG, served for every path ending in .png and compared byte for byte with the
        /// files a capture saves.
        /// </summary>
        static readonly byte[] arrPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");
        /// <summary>
        /// 110 characters plus ".png" makes a 114-character file name, used to check how the
        /// capture names a too-long media file.
        /// </summary>
        static readonly string sLongName = new string('n', 110) + ".png";
        readonly HttpListener listener = new HttpListener();
        readonly string sBase;
        /// <summary>
        /// Hits per URL path, written by the server thread and read by the tests, so
        /// RefreshReloadsThePage can see a second request for /a.html.
        /// </summary>
        readonly ConcurrentDictionary<string, int> dicHits = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Request bodies in arrival order, kept so a test can check that a POST reached the server
        /// unchanged.
        /// </summary>
        readonly ConcurrentQueue<string> queBodies = new ConcurrentQueue<string>();
        /// <summary>
        /// Set by Open and closed in Dispose; it stays null when a test never opens the form.
        /// </summary>
        FormBrowserWebView2 frm;
        // Closes any message box, so a failure shows in the asserts instead of blocking the UI.
        readonly DialogDriver ddBoxes;
        /// <summary>
        /// Message box texts, locked because the dialog driver adds to the list while the UI thread
        /// reads it in failure messages.
        /// </summary>
        readonly List<string> lstBoxes = new List<string>();

        /// <summary>
        /// xUnit builds a new instance for each test, so this constructor resets the global state
        /// that earlier tests may have left behind.
        /// </summary>
        public EdgeTests()
        {
            TestEnv.NewWorkDir();
            UtilLic.pSerial = string.Empty;
            GlobalVar.Prop_Gen_AtCaptureEnd = string.Empty;
            GlobalVar.Prop_Gen_PageSourceEvery = string.Empty;
            GlobalWeb.lstCases = new List<clsCases>();
            // A GUID in the case name keeps each test's case folder apart, so Dispose deletes only
            // the folder this test made.
            GlobalWeb.sParamCase = "EdgeTest_" + Guid.NewGuid().ToString("N");
            GlobalWeb.sParamCaseDesc = "Edge test";
            GlobalWeb.sParamInvestigator = "Tester";
            // Binding to port 0 makes the OS pick a free port; it is read and released, and
            // HttpListener then takes the same port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int iPort = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            sBase = "http://127.0.0.1:" + iPort + "/";
            listener.Prefixes.Add(sBase);
            listener.Start();
            // A background thread, so a listener left running does not keep the test process
            // alive.
            new Thread(Serve) { IsBackground = true }.Start();
            // The callback handles only forms TestEnv can read as a message box; it returns false
            // for every other form and leaves it open.
            ddBoxes = new DialogDriver(f =>
            {
                string sText = TestEnv.MessageBoxText(f);
                if (sText == null) return false;
                lock (lstBoxes) lstBoxes.Add(sText);
                f.Close();
                return true;
            });
        }

        /// <summary>
        /// Answers requests one at a time, choosing the reply by path: /empty gets a 204, .png gets
        /// the image, .mp4 gets a few bytes typed as video, and anything else gets an HTML page.
        /// </summary>
        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose stops the listener, and that ends the thread.
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                string sPath = ctx.Request.Url.AbsolutePath;
                dicHits.AddOrUpdate(sPath, 1, (k, v) => v + 1);
                if (ctx.Request.HasEntityBody)
                    using (StreamReader sr = new StreamReader(ctx.Request.InputStream)) queBodies.Enqueue(sr.ReadToEnd());
                byte[] arrBody;
                if (sPath == "/empty")
                {
                    // No body at all, so the capture's response log must record its data as null.
                    ctx.Response.StatusCode = 204;
                    ctx.Response.Close();
                    continue;
                }
                if (sPath.EndsWith(".png"))
                {
                    ctx.Response.ContentType = "image/png";
                    arrBody = arrPng;
                }
                else if (sPath.EndsWith(".mp4"))
                {
                    ctx.Response.ContentType = "video/mp4";
                    // The bytes are not a video; only the video/mp4 type matters for how the
                    // capture names the file.
                    arrBody = Encoding.ASCII.GetBytes("not really a video");
                }
                else
                {
                    ctx.Response.ContentType = "text/html; charset=UTF-8";
                    // The page name is the file name without extension, upper-cased: "/a.html"
                    // gives "A" and the title "Page A", "/pre.html" gives "PRE".
                    arrBody = Encoding.UTF8.GetBytes(Page(Path.GetFileNameWithoutExtension(sPath).ToUpperInvariant(), ctx.Request.Url.Query));
                }
                // A pop-up the form closes drops its connection while it is answered.
                try
                {
                    ctx.Response.OutputStream.Write(arrBody, 0, arrBody.Length);
                    ctx.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Every page has link b at 0-40 px, link c at 40-80 px opening in a new tab, the logo
        /// image, and a 2500 px block so the page scrolls; the name and query add scripts.
        /// </summary>
        static string Page(string sName, string sQuery)
        {
            // The title becomes "pre:loaded" only if a preload script set window.sPre before this
            // inline script ran; otherwise it reads "pre:undefined".
            string sScript = sName == "PRE" ? "<script>document.title='pre:'+window.sPre;</script>" : string.Empty;
            // Three images, two of them the same path with different queries, one with the
            // over-long name, and fetches for a POST, a video and a 204 response.
            if (sName == "MEDIA")
                sScript = "<img src='/img/logo.png?a'><img src='/img/logo.png?b'><img src='/img/" + sLongName + "'>" +
                    "<script>fetch('/form', {method:'POST', body:'q=edge+body'}); fetch('/v/clip.mp4?id=7'); fetch('/empty');</script>";
            // The query switches add TestEnv's colour blocks, or a title change and an extra
            // paragraph 1.5 s after load.
            if (sQuery.Contains("blocks"))
                sScript += TestEnv.sColourBlocks;
            if (sQuery.Contains("retitle"))
                sScript += "<script>setTimeout(function(){document.title='Retitled';document.body.insertAdjacentHTML('beforeend','<p>more</p>');},1500);</script>";
            return "<!DOCTYPE html><html><head><title>Page " + sName + "</title></head><body style='margin:0'>" +
                "<a id='b' href='/b.html' style='display:block;height:40px'>to b</a>" +
                "<a id='c' href='/c.html' target='_blank' style='display:block;height:40px'>c in a new tab</a>" +
                "<img src='/img/logo.png'>" + sScript + "<div style='height:2500px'>" + sName + "</div></body></html>";
        }

        /// <summary>
        /// Order matters: the dialog driver stops first, then the UI thread stops an active capture
        /// and waits for it to finish before the form closes, and only then the HTTP listener
        /// stops.
        /// </summary>
        public void Dispose()
        {
            ddBoxes.Dispose();
            TestEnv.OnUi(() =>
            {
                if (frm != null && !frm.IsDisposed)
                {
                    if (frm.bCaptureActive)
                    {
                        TestEnv.Call(frm, "btnCaptureStop_Click", frm, EventArgs.Empty);
                        // The start button is enabled again only after the stop has finished, so
                        // the form is not closed halfway through writing the evidence.
                        TestEnv.WaitFor(() => frm.btnCaptureStart.Enabled, 30000);
                    }
                    UtilForm.IsFormOpen("FormSplash")?.Close();
                    frm.bCaptureActive = false;
                    frm.Close();
                    frm.Dispose();
                }
                UtilForm.IsFormOpen("DevTools")?.Close();
            });
            listener.Stop();
            // The case folder sits under the user's Documents folder, in ForBrowser and then the
            // case name this test set.
            string sCaseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ForBrowser", GlobalWeb.sParamCase);
            if (Directory.Exists(sCaseDir)) Directory.Delete(sCaseDir, true);
            // Resets the licence flag that StartCapture turned on.
            UtilLic.Active = false;
        }

        /// <summary>
        /// Opens the form by name through UtilForm and looks up the open instance; DoEvents lets it
        /// handle its pending messages before the test drives it.
        /// </summary>
        FormBrowserWebView2 Open()
        {
            UtilForm.OpenForm("FormBrowserWebView2");
            frm = (FormBrowserWebView2)UtilForm.IsFormOpen("FormBrowserWebView2");
            Application.DoEvents();
            return frm;
        }

        /// <summary>
        /// A private field, read by reflection through TestEnv.
        /// </summary>
        TabControl Tabs => TestEnv.Field<TabControl>(frm, "tabControl1");

        /// <summary>
        /// Every tab page holds its WebView2 as its first control.
        /// </summary>
        WebView2 View => (WebView2)Tabs.SelectedTab.Controls[0];

        /// <summary>
        /// Types the address and clicks Go, then waits up to 20 s until the view's source and the
        /// address box both show the URL; on failure the message also lists any message box texts.
        /// </summary>
        void Go(string sUrl)
        {
            frm.txtURL.Text = sUrl;
            TestEnv.Call(frm, "btnGo_Click", frm, EventArgs.Empty);
            Assert.True(TestEnv.WaitFor(() => View.CoreWebView2 != null && View.CoreWebView2.Source == sUrl && frm.txtURL.Text == sUrl, 20000), "address " + sUrl + " " + frm.txtURL.Text + " " + string.Join("|", lstBoxes));
        }

        /// <summary>
        /// ExecuteScriptAsync gives the result as JSON text, so a boolean comes back as true and a
        /// string comes back quoted, as in "\"stopped\"".
        /// </summary>
        string Eval(string sScript)
        {
            System.Threading.Tasks.Task<string> t = View.CoreWebView2.ExecuteScriptAsync(sScript);
            Assert.True(TestEnv.WaitFor(() => t.IsCompleted, 10000));
            return t.Result;
        }

        /// <summary>
        /// Capture start through the form's button, behind the licence the test sets active.
        /// </summary>
        void StartCapture()
        {
            // Capture start is gated on this licence flag.
            UtilLic.Active = true;
            frm.btnCaptureStart.PerformClick();
            // Once the capture is active, its hash text holds the header.
            Assert.True(TestEnv.WaitFor(() => frm.bCaptureActive, 10000));
            // The wait alone proves nothing about what was written; the header in the hash text
            // shows that the capture has begun logging.
            Assert.Contains("Start System Date: ", GlobalWeb.sStrFileHash);
        }

        /// <summary>
        /// Keeps the hash text's CRLF-separated lines that name the file part and carry an MD5, for
        /// example "..._Source.html, MD5=...". With no match the result is an empty string, and
        /// splitting that still gives one item.
        /// </summary>
        static string HashLines(string sNamePart)
        {
            return string.Join("\n", GlobalWeb.sStrFileHash.Split(new[] { "\r\n" }, StringSplitOptions.None).Where(s => s.Contains(sNamePart) && s.Contains(", MD5=")));
        }

        /// <summary>
        /// Backslashes to forward slashes, so "C:\a\b" becomes "C:/a/b" and paths compare equal to
        /// the folder saved in the case JSON.
        /// </summary>
        static string Unix(string s) => s.Replace('\\', '/');

        [Fact]
        public void GoAndEnterLoadThePageAndSetTheTabTitle() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page A", 10000), Tabs.SelectedTab.Text);

            // No scheme is typed; the form must complete it, since the box is later expected to
            // read sBase + "b.html".
            frm.txtURL.Text = "127.0.0.1:" + new Uri(sBase).Port + "/b.html";
            TestEnv.Call(frm, "txtURL_KeyUp", frm.txtURL, new KeyEventArgs(Keys.Return));
            Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page B", 10000));
            Assert.Equal(sBase + "b.html", frm.txtURL.Text);
            // Enter in the address box loads the page into the same tab and opens no new one.
            Assert.Equal(1, Tabs.TabCount);
            // The page is painted into the control.
            Assert.True(TestEnv.WaitFor(() => TestEnv.Field<System.Drawing.Bitmap>(View, "bmpFrame") != null, 5000));
        });

        [Fact]
        public void NewTabSwitchAndCloseTab() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            // The new tab becomes the selected one, so the next Go loads B there while A stays in
            // tab 0.
            TestEnv.Call(frm, "btnNewTab_Click", frm, EventArgs.Empty);
            Assert.Equal(2, Tabs.TabCount);
            Go(sBase + "b.html");

            // Changing the selected tab must copy that tab's URL into the address box.
            Tabs.SelectedIndex = 0;
            Assert.Equal(sBase + "a.html", frm.txtURL.Text);
            Tabs.SelectedIndex = 1;
            Assert.Equal(sBase + "b.html", frm.txtURL.Text);

            // A page loaded in the tab behind retitles that tab and leaves the address box alone.
            ((WebView2)Tabs.TabPages[0].Controls[0]).CoreWebView2.ExecuteScriptAsync("location = '/c.html';");
            Assert.True(TestEnv.WaitFor(() => Tabs.TabPages[0].Text == "Page C", 20000), Tabs.TabPages[0].Text);
            Assert.Equal("Page B", Tabs.TabPages[1].Text);
            Assert.Equal(sBase + "b.html", frm.txtURL.Text);

            // Closes the selected tab (B), leaving tab 0, whose page is now C.
            TestEnv.Call(frm, "btnCloseTab_Click", frm, EventArgs.Empty);
            Assert.Equal(1, Tabs.TabCount);
            Assert.Equal(sBase + "c.html", frm.txtURL.Text);
        });

        [Fact]
        public void BackAndForwardFollowTheHistory() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            Go(sBase + "b.html");

            TestEnv.Call(frm, "btnBack_Click", frm, EventArgs.Empty);
            Assert.True(TestEnv.WaitFor(() => frm.txtURL.Text == sBase + "a.html", 10000));
            TestEnv.Call(frm, "btnForward_Click", frm, EventArgs.Empty);
            Assert.True(TestEnv.WaitFor(() => frm.txtURL.Text == sBase + "b.html", 10000));
        });

        [Fact]
        public void RefreshReloadsThePage() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            // Exactly one hit before the refresh, so a count of two can only come from the reload.
            Assert.True(TestEnv.WaitFor(() => dicHits.TryGetValue("/a.html", out int i) && i == 1, 5000));
            TestEnv.Call(frm, "btnRefresh_Click", frm, EventArgs.Empty);
            Assert.True(TestEnv.WaitFor(() => dicHits["/a.html"] == 2, 10000));
        });

        [Fact]
        public void BlankTargetLinkOpensANewTab() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            // The click is run in the page, so the target='_blank' link goes through the browser's
            // new-window path.
            Eval("document.getElementById('c').click()");
            Assert.True(TestEnv.WaitFor(() => Tabs.TabCount == 2 && frm.txtURL.Text == sBase + "c.html" && Tabs.SelectedTab.Text == "Page C", 20000), Tabs.TabCount + " " + frm.txtURL.Text);
        });

        [Fact]
        public void RightClickOpenInNewTabOpensTheLink() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            WebView2 wv = View;
            // A right click on the first link (0-40 px high).
            TestEnv.Call(wv, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0));
            Assert.True(TestEnv.WaitFor(() => TestEnv.Field<ContextMenuStrip>(wv, "cmsMenu") != null, 10000));
            ContextMenuStrip cms = TestEnv.Field<ContextMenuStrip>(wv, "cmsMenu");
            string[] sItems = cms.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
            Assert.DoesNotContain("Open link in new window", sItems);
            Assert.Equal("Open in new tab", sItems.Last());
            // The last item opens b.html in a second tab, which the wait below checks through the
            // tab count and the address box.
            cms.Items[cms.Items.Count - 1].PerformClick();
            cms.Close();
            Assert.True(TestEnv.WaitFor(() => Tabs.TabCount == 2 && frm.txtURL.Text == sBase + "b.html", 20000), frm.txtURL.Text);
        });

        [Fact]
        public void PageSourceTimerAndTitleChangesSavePageSources() => TestEnv.OnUi(() =>
        {
            // Turns on the timed page-source save, so the retitle page produces at least two
            // source files within the wait below.
            GlobalVar.Prop_Gen_PageSourceEvery = "1";
            Open();
            StartCapture();
            Go(sBase + "a.html?retitle");
            string sDir = Unix(GlobalWeb.sCurrentFolderPageSource);
            Assert.True(TestEnv.WaitFor(() => Directory.GetFiles(sDir).Length >= 2, 15000), string.Join(",", Directory.GetFiles(sDir)) + " " + Tabs.SelectedTab.Text + " " + GlobalWeb.sStrFileHash);
            string[] sFiles = Directory.GetFiles(sDir).OrderBy(s => s).ToArray();
            // Each source file name ends with the tab index 0 and the host name.
            Assert.All(sFiles, s => Assert.EndsWith("_0_127.0.0.1_Source.html", s));
            Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Retitled", 5000), Tabs.SelectedTab.Text);
            // The newest source must already hold the paragraph the retitle script added after 1.5
            // s, so sources are saved again after the page changes.
            Assert.True(TestEnv.WaitFor(() => File.ReadAllText(Directory.GetFiles(sDir).OrderBy(f => f).Last()).Contains("more"), 5000), string.Join(",", Directory.GetFiles(sDir)));
            sFiles = Directory.GetFiles(sDir).OrderBy(f => f).ToArray();
            // Each saved source gets exactly one hash line, so the file count equals the count of
            // matching lines.
            Assert.Equal(sFiles.Length, HashLines("_Source.html").Split('\n').Length);
            Assert.Contains("Url: " + sBase + "a.html?retitle", GlobalWeb.sStrFileHash);

            // The next capture, its tabs closed at stop, saves the same page's source again.
            Go(sBase + "b.html");
            // Waits until B's source has been saved, so the stop that follows has a source on disk
            // from this capture.
            Assert.True(TestEnv.WaitFor(() => Directory.GetFiles(sDir).Any(f => File.ReadAllText(f).Contains(">B</div>")), 15000));
            TestEnv.Call(frm, "btnCaptureStop_Click", frm, EventArgs.Empty);
            Assert.True(TestEnv.WaitFor(() => frm.btnCaptureStart.Enabled, 30000));
            // A new capture gets a new source folder, so the folder is read again after Go.
            StartCapture();
            Go(sBase + "b.html");
            sDir = Unix(GlobalWeb.sCurrentFolderPageSource);
            Assert.True(TestEnv.WaitFor(() => Directory.GetFiles(sDir).Length > 0, 15000));
        });
        [Fact]
        public void SnapshotSavesScreenViewsSourcesAndTheFullPageWithHashes() => TestEnv.OnUi(() =>
        {
            Open();
            StartCapture();
            Go(sBase + "a.html?blocks");
            // Presses OK on the height dialog as offered, which is the first height, giving one
            // view grab.
            using (new DialogDriver(f =>
            {
                if (!(f is FormDialogComboBox)) return false;
                // The first height offered: one view.
                TestEnv.Call(f, "btnOk_Click", f, EventArgs.Empty);
                return true;
            }))
            {
                frm.btnSnapshot.PerformClick();
                Assert.True(TestEnv.WaitFor(() => frm.btnSnapshot.Enabled, 60000));
            }
            string sDir = Unix(GlobalWeb.sCurrentFolderScreenShot);
            Assert.True(TestEnv.WaitFor(() => Directory.GetFiles(sDir, "*_src.html").Length == 1, 5000));
            string[] sFiles = Directory.GetFiles(sDir).Select(Path.GetFileName).ToArray();
            string sAll = string.Join(",", sFiles);
            // One view grab as jpg, one page source, one scrolled-grab bitmap with its source, and
            // the full-page jpg whose name has no "_s_".
            Assert.True(1 == sFiles.Count(f => Regex.IsMatch(f, "_Screen_[0-9]+_s_0\\.jpg$")), sAll);
            Assert.True(1 == sFiles.Count(f => f.EndsWith("_Source.html")), sAll);
            Assert.True(1 == sFiles.Count(f => Regex.IsMatch(f, "_Pags_s_1_px_0\\.bmp$")), sAll);
            Assert.True(1 == sFiles.Count(f => f.EndsWith("_Pags_s_1_px_0_src.html")), sAll);
            // The full page from Page.captureScreenshot through the protocol call: each colour
            // block at its offset, not the first view repeated.
            string sFull = sFiles.Single(f => Regex.IsMatch(f, "_Screen_[0-9]+\\.jpg$") && !f.Contains("_s_"));
            Assert.True(TestEnv.ShowsColourBlocks(Path.Combine(sDir, sFull)));
            // Every file in the screenshot folder must have a hash line in the hash text.
            Assert.All(sFiles, f => Assert.NotEqual(string.Empty, HashLines(f)));
            Assert.Contains("<div style=\"height:2500px\">A</div>", File.ReadAllText(Path.Combine(sDir, sFiles.Single(f => f.EndsWith("_src.html")))));
            // The view grab shows the painted page, not a blank control.
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(Path.Combine(sDir, sFiles.Single(f => f.EndsWith(".bmp")))))
                Assert.Contains(Enumerable.Range(0, 40).Select(x => bmp.GetPixel(x, 10)), c => c.R < 200 || c.G < 200);

            // The highest height offered: the scrolled grabs reach the bottom of the page.
            using (TestEnv.HighestSnapshotHeight())
            {
                frm.btnSnapshot.PerformClick();
                // Waiting for the button to turn disabled first keeps the next wait from passing
                // at once, before the second snapshot has even started.
                Assert.True(TestEnv.WaitFor(() => !frm.btnSnapshot.Enabled, 5000));
                Assert.True(TestEnv.WaitFor(() => frm.btnSnapshot.Enabled, 90000));
            }
            // Minus one for the bitmap the first snapshot left in the same folder.
            int iGrabs = Directory.GetFiles(sDir, "*_Pags_s_*.bmp").Length - 1;
            double dView = double.Parse(Eval("window.innerHeight"));
            // Each grab after the first moves down by the view height less 115 px. With a 600 px
            // view and a page about 2600 px high, 5 grabs reach 600 + 4 × 485 = 2540 and fall
            // short, while 6 grabs reach 3025 and pass.
            Assert.True((iGrabs - 1) * (dView - 115) + dView >= double.Parse(Eval("document.documentElement.scrollHeight")), iGrabs + " grabs");
        });

        [Fact]
        public void RunScriptAndStopScriptFromTheScriptFolder() => TestEnv.OnUi(() =>
        {
            // A relative path, so the folder is made in the current directory, where the form must
            // look for it.
            Directory.CreateDirectory("Script");
            // The script counts ticks every 100 ms and defines StopScript, the only code that sets
            // window.sState.
            File.WriteAllText("Script/mark.js", "window.iTicks = 0; var tMark = setInterval(function () { window.iTicks++; }, 100);" +
                " function StopScript() { clearInterval(tMark); window.sState = 'stopped'; }");
            Open();
            Go(sBase + "a.html");
            string[] sOffered = null;
            using (new DialogDriver(f =>
            {
                if (!(f is FormDialogComboBox)) return false;
                ComboBox cbo = TestEnv.Field<ComboBox>(f, "cboValue");
                sOffered = cbo.Items.Cast<string>().ToArray();
                cbo.SelectedItem = "mark.js";
                TestEnv.Call(f, "btnOk_Click", f, EventArgs.Empty);
                return true;
            }))
            {
                TestEnv.Call(frm, "btnScript_Click", frm, EventArgs.Empty);
            }
            // The combo box offers exactly the files in the Script folder, here only mark.js.
            Assert.Equal(new[] { "mark.js" }, sOffered);
            Assert.True(TestEnv.WaitFor(() => Eval("window.iTicks > 2") == "true", 10000));
            // Running a script also opens a form named DevTools, which Dispose closes.
            Assert.NotNull(UtilForm.IsFormOpen("DevTools"));

            TestEnv.Call(frm, "btnScriptStop_Click", frm, EventArgs.Empty);
            // The stop button must call the page's StopScript, since nothing else sets sState.
            Assert.True(TestEnv.WaitFor(() => Eval("window.sState") == "\"stopped\"", 10000));
        });

        [Fact]
        public void JsPreLoadScriptsRunBeforeThePageScripts() => TestEnv.OnUi(() =>
        {
            // Preload scripts live under the application folder, not the working folder, so this
            // test must clean up after itself.
            string sDir = Path.Combine(Application.StartupPath, "Script", "JsPreLoad");
            // Records whether the Script folder was missing, so the finally block removes only
            // what this test made.
            bool bMadeScript = !Directory.Exists(Path.GetDirectoryName(sDir));
            Directory.CreateDirectory(sDir);
            string sFile = Path.Combine(sDir, "edgetest_pre.js");
            File.WriteAllText(sFile, "window.sPre = 'loaded';");
            try
            {
                Open();
                Go(sBase + "pre.html");
                Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "pre:loaded", 10000), Tabs.SelectedTab.Text);
            }
            finally
            {
                File.Delete(sFile);
                if (bMadeScript) Directory.Delete(Path.GetDirectoryName(sDir), true);
            }
        });

        /// <summary>
        /// Capture start and stop around an http page and an https page with a self-signed
        /// certificate on 127.0.0.1:443: the logs, the media, the certificate, the name lookups,
        /// the TLS keys, the hash log whose MD5 is the one shown, the case JSON and store.
        /// </summary>
        [Fact]
        public void CaptureStartAndStopWriteTheEvidenceFiles() => TestEnv.OnUi(() =>
        {
            using (HttpsServer https = new HttpsServer())
            {
                // The key log is shared by every capture: this one must add keys of its own.
                string[] sKeysBefore = File.Exists(GlobalWeb.sCurrentFileSSLKeys) ? File.ReadAllLines(GlobalWeb.sCurrentFileSSLKeys) : new string[0];
                Open();
                StartCapture();
                string sCapt = Unix(GlobalWeb.sCurrentFolderSave);
                // The capture's date-time string names every log file checked after the stop.
                string sDt = GlobalWeb.sCurrentDateTime;
                Go(sBase + "a.html");
                Assert.True(TestEnv.WaitFor(() => File.Exists(Path.Combine(sCapt, "127.0.0.1.cer")), 20000), string.Join(",", Directory.GetFiles(sCapt)) + " " + GlobalWeb.sStrFileHash);
                // As a user accepting the self-signed certificate.
                System.Threading.Tasks.Task<string> t = View.CoreWebView2.CallDevToolsProtocolMethodAsync("Security.setIgnoreCertificateErrors", "{\"ignore\": true}");
                Assert.True(TestEnv.WaitFor(() => t.IsCompleted, 5000));
                Go("https://127.0.0.1/s.html");
                Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Secure S", 10000));
                Assert.True(TestEnv.WaitFor(() => File.Exists(Path.Combine(sCapt, "media", "s.html")), 10000));
                // The saved page must match the Latin-1 bytes the server sent exactly, not a
                // re-encoded copy.
                Assert.Equal(HttpsServer.arrPage, File.ReadAllBytes(Path.Combine(sCapt, "media", "s.html")));

                TestEnv.Call(frm, "btnCaptureStop_Click", frm, EventArgs.Empty);
                // Stop writes the logs and the hash file; the start button comes back only when
                // that is done.
                Assert.True(TestEnv.WaitFor(() => frm.btnCaptureStart.Enabled, 30000), string.Join("|", lstBoxes));
                Assert.False(frm.bCaptureActive);

                string sReq = File.ReadAllText(Path.Combine(sCapt, "Log_Request_" + sDt + ".txt"));
                // The logs pad field names to a fixed width and use CRLF line ends, so the exact
                // strings matter.
                Assert.Contains("Url:    " + sBase + "a.html\r\nMethod: GET\r\n", sReq);
                Assert.Contains("Url:    https://127.0.0.1/s.html", sReq);
                string sResp = File.ReadAllText(Path.Combine(sCapt, "Log_Response_" + sDt + ".txt"));
                Assert.Contains("Url:        https://127.0.0.1/s.html\r\nAddress:    127.0.0.1\r\nPort:       443\r\nMimeType:   text/html", sResp);
                Assert.Contains("StatusCode: 200", sResp);
                Assert.Equal(arrPng, File.ReadAllBytes(Path.Combine(sCapt, "media", "imglogo.png")));

                X509Certificate2 cer = new X509Certificate2(File.ReadAllBytes(Path.Combine(sCapt, "127.0.0.1.cer")));
                Assert.Contains("CN=127.0.0.1", cer.Subject);
                string sHash = File.ReadAllText(Path.Combine(sCapt, "MD5_" + sDt + ".txt"));
                Assert.Contains(": nslookup 127.0.0.1\r\n", sHash);
                Assert.Contains(": whois", sHash);
                Assert.Contains("127.0.0.1.cer, MD5=", sHash);
                Assert.Contains("imglogo.png, MD5=", sHash);
                // Md5Hex gives upper-case hex, so the comparison ignores case against the MD5 the
                // capture reports.
                Assert.Equal(GlobalWeb.MyCapt.Md5, Md5Hex(File.ReadAllBytes(Path.Combine(sCapt, "MD5_" + sDt + ".txt"))), StringComparer.OrdinalIgnoreCase);

                string[] sKeys = File.ReadAllLines(Path.Combine(sCapt, "Log_SSLKeys_" + sDt + ".txt"));
                // A key log line is a label, a 32-byte random in 64 hex digits and a secret of at
                // least 64 hex digits, and it must not have been in the shared log before this
                // capture.
                Assert.Contains(sKeys, l => Regex.IsMatch(l, "^[A-Z_0-9]+ [0-9a-f]{64} [0-9a-f]{64,}$") && !sKeysBefore.Contains(l));
                Assert.Contains("MD5_" + sDt + ".txt, MD5=", File.ReadAllText(Path.Combine(sCapt, "Log_ForBrowser_" + sDt + ".txt")));
                // The case JSON lies in the parent of the capture folder and is named after the
                // case.
                string sJson = File.ReadAllText(Path.Combine(Path.GetDirectoryName(sCapt), GlobalWeb.sParamCase + ".json"));
                Assert.Contains("\"CaptureDateTime\": \"" + sDt + "\"", sJson);
                // The saved capture folder uses forward slashes, which is why sCapt went through
                // Unix.
                Assert.Equal(sCapt, System.Text.Json.JsonDocument.Parse(sJson).RootElement[0].GetProperty("LstCaptures")[0].GetProperty("CaptureFolder").GetString());
                Assert.True(File.Exists(GlobalVar.Glb_JsonCase));
                // Stopping the capture also closes every tab.
                Assert.Equal(0, Tabs.TabCount);

            }
        });

        /// <summary>
        /// The rules of the request and response logs and of the media names: POST bodies, a
        /// name already saved gets a counter, over-long names a fixed one, video by MIME type with
        /// its id, a response without a body.
        /// </summary>
        [Fact]
        public void RequestAndResponseLoggingAndMediaNaming() => TestEnv.OnUi(() =>
        {
            Open();
            StartCapture();
            Go(sBase + "media.html");
            string sMedia = Unix(GlobalWeb.sCurrentFolderMedia);
            Assert.True(TestEnv.WaitFor(() => GlobalWeb.sStrFileResponse.Contains("/empty") && GlobalWeb.sStrFileResponse.Contains("clip.mp4") && Directory.GetFiles(sMedia).Length >= 5, 15000), string.Join(",", Directory.GetFiles(sMedia)));

            // The POST the media page fetches must be logged with its method and body.
            Assert.Contains("Url:    " + sBase + "form\r\nMethod: POST\r\n", GlobalWeb.sStrFileRequest);
            Assert.Contains("Data:       q=edge+body\r\n", GlobalWeb.sStrFileRequest);
            // Requests without a body are logged with [null], unlike the plain null of the
            // bodiless 204 response below.
            Assert.Contains("Data:       [null]\r\n", GlobalWeb.sStrFileRequest);
            Assert.Contains("q=edge+body", queBodies);

            // The URL path, its separators dropped, names the file; a name taken gets a counter.
            Assert.Equal(arrPng, File.ReadAllBytes(Path.Combine(sMedia, "imglogo.png")));
            Assert.Equal(arrPng, File.ReadAllBytes(Path.Combine(sMedia, "imglogo_1.png")));
            // The 114-character name is not used; the file is saved as file_o100_1, with no
            // extension, and the response log names it so.
            Assert.Equal(arrPng, File.ReadAllBytes(Path.Combine(sMedia, "file_o100_1")));
            Assert.Contains("File name:  file_o100_1\r\n", GlobalWeb.sStrFileResponse);

            // /v/clip.mp4 becomes vclip.mp4, and the video type adds "_video.mp4" to the full
            // media path.
            string sClip = GlobalWeb.sCurrentFolderMedia + "\\vclip.mp4";
            Assert.Contains("MimeType:   video/mp4\r\n", GlobalWeb.sStrFileResponse);
            Assert.Contains("Media name: " + sClip + "_video.mp4\r\n", GlobalWeb.sStrFileResponse);
            // The video list pairs the id 7 from the URL query with the saved path, between "§§"
            // and "##".
            Assert.Contains("7§§" + sClip + "_video.mp4##", GlobalWeb.sParamVideos);

            int iEmpty = GlobalWeb.sStrFileResponse.IndexOf("Url:        " + sBase + "empty");
            // Cuts the /empty entry out of the response log, from its Url line up to the next
            // "----".
            string sEmpty = GlobalWeb.sStrFileResponse.Substring(iEmpty, GlobalWeb.sStrFileResponse.IndexOf("----", iEmpty) - iEmpty);
            Assert.Contains("StatusCode: 204\r\n", sEmpty);
            Assert.Contains("Data:       null\r\n", sEmpty);
        });

        /// <summary>
        /// BitConverter writes bytes as "AB-CD-..."; dropping the dashes leaves 32 upper-case hex
        /// digits.
        /// </summary>
        static string Md5Hex(byte[] arr)
        {
            using (MD5 md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(arr)).Replace("-", string.Empty);
        }

        /// <summary>
        /// A minimal https server on 127.0.0.1:443 with a self-signed certificate made by openssl;
        /// every request gets a small page.
        /// </summary>
        sealed class HttpsServer : IDisposable
        {
            /// <summary>A page in Latin-1, which a capture keeps as sent.</summary>
            public static readonly byte[] arrPage = Encoding.GetEncoding("ISO-8859-1").GetBytes("<html><head><title>Secure S</title></head><body>secure caf\u00e9</body></html>");

            readonly TcpListener tl = new TcpListener(IPAddress.Loopback, 443);
            readonly byte[] arrPfx;

            public HttpsServer()
            {
                string sDir = Path.Combine(Path.GetTempPath(), "edgecert_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(sDir);
                TestEnv.Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 -keyout " + sDir + "/k.pem -out " + sDir + "/c.pem");
                // Packs key and certificate into a PFX protected by "x", the password the
                // handshake uses, with 3DES encryption and a SHA-1 MAC.
                TestEnv.Run("openssl", "pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass:x -inkey " + sDir + "/k.pem -in " + sDir + "/c.pem -out " + sDir + "/c.pfx");
                arrPfx = File.ReadAllBytes(sDir + "/c.pfx");
                Directory.Delete(sDir, true);
                // Another test run may hold the port for a while.
                DateTime dtEnd = DateTime.Now.AddSeconds(60);
                while (true)
                {
                    try
                    {
                        tl.Start();
                        break;
                    }
                    catch (SocketException) when (DateTime.Now < dtEnd)
                    {
                        Thread.Sleep(500);
                    }
                }
                new Thread(Accept) { IsBackground = true }.Start();
            }

            void Accept()
            {
                while (true)
                {
                    TcpClient c;
                    // AcceptTcpClient throws once Dispose stops the listener, which ends the loop.
                    try { c = tl.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    // One thread per connection, so a slow handshake does not hold up the next
                    // client.
                    new Thread(() => Handle(c)) { IsBackground = true }.Start();
                }
            }

            void Handle(TcpClient c)
            {
                try
                {
                    using (c)
                    using (SslStream ssl = new SslStream(c.GetStream()))
                    {
                        // A read that gets nothing for 10 s throws, and the catch below ends the
                        // connection.
                        c.ReceiveTimeout = 10000;
                        // SslStream disposes the certificate after the handshake, so each
                        // connection gets its own.
                        ssl.AuthenticateAsServer(new X509Certificate2(arrPfx, "x"), false, System.Security.Authentication.SslProtocols.Tls12, false);
                        string sHead = string.Empty;
                        // Reads the request head one byte at a time up to the blank line; the path
                        // and any body are ignored, and every request gets the same page.
                        while (!sHead.EndsWith("\r\n\r\n"))
                        {
                            int b = ssl.ReadByte();
                            // The client closed the connection before the head ended, so nothing
                            // is sent.
                            if (b < 0) return;
                            sHead += (char)b;
                        }
                        byte[] arrBody = arrPage;
                        // Content-Length is the byte count of the Latin-1 page, and Connection:
                        // close ends the exchange after one reply.
                        byte[] arrHead = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=ISO-8859-1\r\nContent-Length: " + arrBody.Length + "\r\nConnection: close\r\n\r\n");
                        ssl.Write(arrHead, 0, arrHead.Length);
                        ssl.Write(arrBody, 0, arrBody.Length);
                        ssl.Flush();
                    }
                }
                catch (Exception)
                {
                }
            }

            public void Dispose()
            {
                tl.Stop();
            }
        }
    }
}
