/*
 * Drives FormBrowserChrome as the program opens it. Its private handlers are called through
 * TestEnv.Call, and pages come from an HttpListener that a background thread serves on a free
 * loopback port. The browser tests navigate with Go and wait on tab titles, the address box or
 * dicHits, the per-path request counts. The capture tests go further. One snapshots the page
 * during a live capture. Another runs a whole capture against an https server in a child process
 * and checks the evidence tree left on disk. A third feeds resources straight into
 * ChromeHandlers.CustomResourceRequestHandler to check media names and log blocks. Dispose closes
 * the form on the UI thread and stops the listener.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ForBrowser.Utils;
using Xunit;

namespace ForBrowser.Tests
{
    /// <summary>
    /// The Chrome browser form as FormMain opens it, on the CefSharp stand-in (headless chromium),
    /// with pages from a local HttpListener.
    /// </summary>
    public class ChromeTests : IDisposable
    {
        /// <summary>
        /// The PNG bytes that the listener serves for /img/logo.png. The capture test also writes
        /// them as the site's logo.png, and the resource-handler test uses them as a body.
        /// </summary>
        static readonly byte[] arrPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");
        readonly HttpListener listener = new HttpListener();
        readonly string sBase;
        /// <summary>
        /// Requests counted by URL path. RefreshReloadsThePage reads this to tell a real reload
        /// from a cached one.
        /// </summary>
        readonly System.Collections.Concurrent.ConcurrentDictionary<string, int> dicHits = new System.Collections.Concurrent.ConcurrentDictionary<string, int>();
        /// <summary>
        /// Set by Open. Dispose closes it if a test left it open.
        /// </summary>
        FormBrowserChrome frm;

        public ChromeTests()
        {
            TestEnv.NewWorkDir();
            // No licence serial: the browser form then does not call into FormMain on load.
            UtilLic.pSerial = string.Empty;
            // Binding port 0 makes the OS choose a free port. The TcpListener is stopped at once
            // so the HttpListener can take that port under the same loopback prefix.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int iPort = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            sBase = "http://127.0.0.1:" + iPort + "/";
            listener.Prefixes.Add(sBase);
            listener.Start();
            // A background thread, so a serve loop still blocked in GetContext does not keep the
            // test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once the listener is stopped in Dispose. That exception ends
                // the thread.
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                string sPath = ctx.Request.Url.AbsolutePath;
                // Counted before the answer is written, so a request counts even if the client
                // drops the connection.
                dicHits.AddOrUpdate(sPath, 1, (k, i) => i + 1);
                byte[] arrBody;
                if (sPath == "/img/logo.png")
                {
                    ctx.Response.ContentType = "image/png";
                    arrBody = arrPng;
                }
                else
                {
                    // The page name comes from the path. For example, "/b.html" gives "B", so the
                    // title is "Page B", which the tests wait for as the tab text.
                    string sName = Path.GetFileNameWithoutExtension(sPath).ToUpperInvariant();
                    ctx.Response.ContentType = "text/html; charset=UTF-8";
                    // The layout is fixed on purpose: link b fills y 0 to 40, link c (target
                    // _blank) fills y 40 to 80, then the logo, then a 2500 px div that makes the
                    // page scroll. The query "?blocks" adds TestEnv.sColourBlocks for the
                    // full-page image check.
                    arrBody = Encoding.UTF8.GetBytes("<!DOCTYPE html><html><head><title>Page " + sName + "</title></head><body style='margin:0'>" +
                        "<a id='b' href='/b.html' style='display:block;height:40px'>to b</a>" +
                        "<a id='c' href='/c.html' target='_blank' style='display:block;height:40px'>c in a new tab</a>" +
                        "<img src='/img/logo.png'><div style='height:2500px'>" + sName + "</div>" + (ctx.Request.Url.Query == "?blocks" ? TestEnv.sColourBlocks : string.Empty) + "</body></html>");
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

        public void Dispose()
        {
            // The form is UI state, so it is closed on the UI thread, and only if a test opened it
            // and it is still alive.
            TestEnv.OnUi(() =>
            {
                if (frm != null && !frm.IsDisposed)
                {
                    // A splash left by an earlier test's capture stop would refuse the close.
                    UtilForm.IsFormOpen("FormSplash")?.Close();
                    // The capture flag is cleared before the close, so no test's capture state
                    // carries into the close.
                    frm.bCaptureActive = false;
                    frm.Close();
                    frm.Dispose();
                }
            });
            GlobalWeb.ufsw.Stop();
            listener.Stop();
        }

        FormBrowserChrome Open()
        {
            // Opened through UtilForm, as the program opens it, and the instance is then fetched
            // by name from the open forms.
            UtilForm.OpenForm("FormBrowserChrome");
            frm = (FormBrowserChrome)UtilForm.IsFormOpen("FormBrowserChrome");
            return frm;
        }

        /// <summary>
        /// The form's private tab control, read through reflection.
        /// </summary>
        TabControl Tabs => TestEnv.Field<TabControl>(frm, "tabControl1");

        /// <summary>
        /// Each tab holds its ChromiumWebBrowser as its first control. The cast throws if a tab
        /// holds anything else.
        /// </summary>
        CefSharp.WinForms.ChromiumWebBrowser Browser => (CefSharp.WinForms.ChromiumWebBrowser)Tabs.SelectedTab.Controls[0];

        static T Await<T>(System.Threading.Tasks.Task<T> t)
        {
            // The assert fails after 20 s if the task has not finished, so reading Result never
            // blocks.
            Assert.True(TestEnv.WaitFor(() => t.IsCompleted, 20000));
            return t.Result;
        }

        /// <summary>
        /// Returns the JavaScript value of the script in the selected tab's page.
        /// </summary>
        object Eval(string sScript) => Await(Browser.EvaluateScriptAsync(sScript)).Result;

        void Go(string sUrl)
        {
            frm.txtURL.Text = sUrl;
            TestEnv.Call(frm, "btnGo_Click", frm, EventArgs.Empty);
            // Both the engine's address and the address box must show the URL. This proves the
            // page was loaded and that the form copied the address back.
            Assert.True(TestEnv.WaitFor(() => Browser.Address == sUrl && frm.txtURL.Text == sUrl, 20000), "address " + sUrl);
        }

        [Fact]
        public void GoAndEnterLoadThePageAndSetTheTabTitle() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page A", 10000));

            frm.txtURL.Text = sBase + "b.html";
            // Enter in the address box loads the page through the key-up handler, with no click on
            // Go.
            TestEnv.Call(frm, "txtURL_KeyUp", frm.txtURL, new KeyEventArgs(Keys.Return));
            Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page B", 10000));
            Assert.Equal(sBase + "b.html", frm.txtURL.Text);
            // Going somewhere from the box reuses the current tab.
            Assert.Equal(1, Tabs.TabCount);
        });

        [Fact]
        public void BackAndForwardFollowTheHistory() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            Go(sBase + "b.html");
            // The history updates after the load, so the test waits for CanGoBack before pressing
            // Back.
            Assert.True(TestEnv.WaitFor(() => Browser.CanGoBack, 5000));

            TestEnv.Call(frm, "btnBack_Click", frm, EventArgs.Empty);
            Assert.True(TestEnv.WaitFor(() => frm.txtURL.Text == sBase + "a.html" && Browser.CanGoForward, 10000));
            TestEnv.Call(frm, "btnForward_Click", frm, EventArgs.Empty);
            Assert.True(TestEnv.WaitFor(() => frm.txtURL.Text == sBase + "b.html", 10000));
        });

        [Fact]
        public void NewTabSwitchAndCloseTab() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            TestEnv.Call(frm, "btnNewTab_Click", frm, EventArgs.Empty);
            Assert.Equal(2, Tabs.TabCount);
            Go(sBase + "b.html");

            // Selecting a tab makes the address box show that tab's address.
            Tabs.SelectedIndex = 0;
            Assert.Equal(sBase + "a.html", frm.txtURL.Text);
            Tabs.SelectedIndex = 1;
            Assert.Equal(sBase + "b.html", frm.txtURL.Text);

            // A page loaded in the tab behind retitles that tab and leaves the address box alone.
            ((CefSharp.WinForms.ChromiumWebBrowser)Tabs.TabPages[0].Controls[0]).ExecuteScriptAsync("location = '/c.html';");
            Assert.True(TestEnv.WaitFor(() => Tabs.TabPages[0].Text == "Page C", 20000), Tabs.TabPages[0].Text);
            Assert.Equal("Page B", Tabs.TabPages[1].Text);
            Assert.Equal(sBase + "b.html", frm.txtURL.Text);

            // This closes the selected tab (index 1). The tab that stays shows c.html, loaded
            // behind the scenes above, in the address box.
            frm.btnCloseTab_Click(frm, EventArgs.Empty);
            Assert.Equal(1, Tabs.TabCount);
            Assert.Equal(sBase + "c.html", frm.txtURL.Text);
        });

        [Fact]
        public void BlankTargetLinkOpensANewTab() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            // Link c has target _blank, so clicking it from script must open a second tab and
            // select it.
            Browser.ExecuteScriptAsync("document.getElementById('c').click();");
            Assert.True(TestEnv.WaitFor(() => Tabs.TabCount == 2 && frm.txtURL.Text == sBase + "c.html", 20000), Tabs.TabCount + " " + frm.txtURL.Text);
        });

        [Fact]
        public void RefreshReloadsThePage() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page A", 10000));
            // Exactly one request so far, which makes the later count of 2 a sure sign of a
            // reload.
            Assert.Equal(1, dicHits["/a.html"]);
            frm.btnRefresh_Click(frm, EventArgs.Empty);
            Assert.True(TestEnv.WaitFor(() => dicHits["/a.html"] == 2, 10000));
        });

        [Fact]
        public void WindowOpenOpensANewTab() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            // The form titles the selected tab: page A's title comes first.
            Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page A", 10000));
            Browser.ExecuteScriptAsync("window.open('/d.html');");
            // The pop-up lands in a new selected tab, which takes page D's title and address.
            Assert.True(TestEnv.WaitFor(() => Tabs.TabCount == 2 && Tabs.SelectedTab.Text == "Page D", 20000), Tabs.TabCount + " " + frm.txtURL.Text);
            Assert.Equal(sBase + "d.html", frm.txtURL.Text);
        });

        [Fact]
        public void HoverOnALinkShowsItInTheStatusBar() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page A", 10000));
            // MouseEventArgs takes (button, clicks, x, y, delta). The point (10, 10) lies inside
            // link b's 40 px block, so the status bar shows its full address.
            TestEnv.Call(Browser, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 10, 10, 0));
            Assert.True(TestEnv.WaitFor(() => frm.lblStatus.Text == sBase + "b.html", 10000), frm.lblStatus.Text);
            // The point y = 200 is past both links (0 to 80) and the logo and falls in the plain
            // div, so the status text must clear.
            TestEnv.Call(Browser, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 10, 200, 0));
            Assert.True(TestEnv.WaitFor(() => frm.lblStatus.Text == string.Empty, 10000), frm.lblStatus.Text);
        });

        [Fact]
        public void RightClickOnALinkOffersOpenInNewTab() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page A", 10000));
            CefSharp.WinForms.ChromiumWebBrowser chrome = Browser;
            // A right-click over link b. The browser control keeps its menu in the private field
            // cmsMenu, which the test polls until it is visible.
            TestEnv.Call(chrome, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0));
            ContextMenuStrip cms = null;
            Assert.True(TestEnv.WaitFor(() => (cms = TestEnv.Field<ContextMenuStrip>(chrome, "cmsMenu")) != null && cms.Visible, 10000));
            ToolStripItem item = cms.Items.Cast<ToolStripItem>().Single(i => i.Text == "Open in new tab");
            cms.Close();
            item.PerformClick();
            // The chosen item opens link b in a second tab and selects it.
            Assert.True(TestEnv.WaitFor(() => Tabs.TabCount == 2 && Tabs.SelectedTab.Text == "Page B", 20000), Tabs.TabCount + " " + frm.txtURL.Text);
        });

        /// <summary>
        /// The Script button runs ScrollToEnd.js from the Script folder; Stop script stops it
        /// before the page's end.
        /// </summary>
        [Fact]
        public void ScriptFromTheScriptFolderRunsOnThePageAndStopScriptStopsIt() => TestEnv.OnUi(() =>
        {
            string sDir = Directory.GetCurrentDirectory();
            // The shipped Script folder is copied into the working folder, so the script button
            // finds its files from there.
            string sShipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Script");
            Directory.CreateDirectory(Path.Combine(sDir, "Script"));
            foreach (string sFile in Directory.GetFiles(sShipped))
                File.Copy(sFile, Path.Combine(sDir, "Script", Path.GetFileName(sFile)));
            Open();
            Go(sBase + "a.html");
            Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page A", 10000));
            // The page starts unscrolled, so any later scrollTop above 0 comes from the script.
            Assert.Equal(0, Convert.ToInt32(Eval("document.documentElement.scrollTop")));
            string[] sOffered = null;
            using (new DialogDriver(f =>
            {
                if (!(f is FormDialogComboBox)) return false;
                // Records the scripts offered, then confirms the first, which is the only one.
                sOffered = TestEnv.Field<ComboBox>(f, "cboValue").Items.Cast<string>().ToArray();
                TestEnv.Call(f, "btnOk_Click", f, EventArgs.Empty);
                return true;
            }))
                TestEnv.Call(frm, "btnScript_Click", frm, EventArgs.Empty);
            Assert.Equal(new[] { "ScrollToEnd.js" }, sOffered);
            Assert.True(TestEnv.WaitFor(() => Convert.ToInt32(Eval("document.documentElement.scrollTop")) > 0, 10000));

            frm.btnScriptStop.PerformClick();
            // WaitFor with a condition that never holds serves as a 1 s pause; its result is not
            // used.
            TestEnv.WaitFor(() => false, 1000);
            int iStopped = Convert.ToInt32(Eval("document.documentElement.scrollTop"));
            TestEnv.WaitFor(() => false, 1000);
            // Two readings a second apart that match show the scrolling has stopped. The next line
            // shows it stopped before the page's bottom.
            Assert.Equal(iStopped, Convert.ToInt32(Eval("document.documentElement.scrollTop")));
            Assert.True(iStopped < Convert.ToInt32(Eval("document.documentElement.scrollHeight - window.innerHeight")));
        });

        /// <summary>
        /// Lower-case hex of the file's MD5, the form used in the "name, MD5=hex" hash lines.
        /// </summary>
        static string Md5Hex(string sFile)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(File.ReadAllBytes(sFile)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Snapshot during a capture: the height dialog stays active over the splash; the screen
        /// grab, the page source, one scrolled view grab with its source (one viewport chosen) and
        /// the full-page PNG, all in ScreenShot/, each with its hash line.
        /// </summary>
        [Fact]
        public void SnapshotDuringACaptureSavesTheGrabsWithTheirHashLines() => TestEnv.OnUi(() =>
        {
            // A unique case name, so the case folder under the user's documents is new. It is
            // deleted in finally.
            string sCase = "ChromeSnap_" + Guid.NewGuid().ToString("N");
            string sCaseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ForBrowser", sCase);
            GlobalWeb.sParamCase = sCase;
            // The licence flag is saved and restored in finally, because it is process-wide state.
            bool bActive = UtilLic.Active;
            UtilLic.Active = true;
            // A window manager, which activates the splash each time FormBase brings it to the front.
            Process wm = Process.Start(new ProcessStartInfo("openbox") { UseShellExecute = false });
            try
            {
                Open();
                frm.btnCaptureStart.PerformClick();
                // The capture counts as started once the flag is set and the hash log holds its
                // start line.
                Assert.True(TestEnv.WaitFor(() => frm.bCaptureActive && (GlobalWeb.sStrFileHash ?? "").Contains("Start System Date: "), 10000));
                Go(sBase + "a.html?blocks");
                Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page A", 10000));
                // The height dialog, opened while the splash shows, stays the active form until answered.
                int iChecks = 0;
                bool bDialogActive = true;
                using (new DialogDriver(f =>
                {
                    if (!(f is FormDialogComboBox)) return false;
                    bDialogActive &= Form.ActiveForm == f;
                    if (++iChecks < 8) return false;
                    TestEnv.Call(f, "btnOk_Click", f, EventArgs.Empty);
                    return true;
                }))
                {
                    frm.btnSnapshot.PerformClick();
                    // A snapshot is done once its full-page PNG exists and the button is enabled
                    // again.
                    Assert.True(TestEnv.WaitFor(() => Directory.GetFiles(GlobalWeb.sCurrentFolderScreenShot, "*.png").Length == 1 && frm.btnSnapshot.Enabled, 60000));
                }
                Assert.True(bDialogActive);
                string[] sFiles = Directory.GetFiles(GlobalWeb.sCurrentFolderScreenShot).Select(Path.GetFileName).OrderBy(x => x).ToArray();
                // Five files: the screen JPEG, the page source, one scrolled BMP grab with its
                // source, and the full-page PNG.
                Assert.Equal(5, sFiles.Length);
                Assert.Single(sFiles, x => x.Contains("_Screen_") && x.EndsWith("_s_0.jpg"));
                Assert.Single(sFiles, x => x.EndsWith("_Source.html"));
                Assert.Single(sFiles, x => x.Contains("_Pags_s_1_px_0.bmp"));
                Assert.Single(sFiles, x => x.Contains("_Pags_s_1_px_0_src.html"));
                Assert.Single(sFiles, x => x.Contains("_Browser_") && x.EndsWith(".png"));
                foreach (string sName in sFiles)
                    Assert.Contains(sName + ", MD5=" + Md5Hex(Path.Combine(GlobalWeb.sCurrentFolderScreenShot, sName)), GlobalWeb.sStrFileHash);
                // The full page: each colour block at its offset, not the first view repeated.
                Assert.True(TestEnv.ShowsColourBlocks(Path.Combine(GlobalWeb.sCurrentFolderScreenShot, sFiles.Single(x => x.EndsWith(".png")))));
                // The saved source holds the tall div with the page name.
                Assert.Contains("<div style=\"height:2500px\">A</div>", File.ReadAllText(Path.Combine(GlobalWeb.sCurrentFolderScreenShot, sFiles.Single(x => x.EndsWith("_Source.html")))));

                // The highest height offered: the scrolled grabs reach the bottom of the page.
                using (TestEnv.HighestSnapshotHeight())
                {
                    frm.btnSnapshot.PerformClick();
                    Assert.True(TestEnv.WaitFor(() => Directory.GetFiles(GlobalWeb.sCurrentFolderScreenShot, "*.png").Length == 2 && frm.btnSnapshot.Enabled, 90000));
                }
                // Minus one for the BMP grab that the first snapshot left in the same folder.
                int iGrabs = Directory.GetFiles(GlobalWeb.sCurrentFolderScreenShot, "*_Pags_s_*.bmp").Length - 1;
                double dView = Convert.ToDouble(Eval("window.innerHeight"));
                // Each grab after the first adds dView - 115 px, so the grabs reach the bottom if
                // (iGrabs - 1) * (dView - 115) + dView is at least scrollHeight. For a 600 px view
                // and a 2700 px page, that takes 6 grabs: 5 * 485 + 600 = 3025.
                Assert.True((iGrabs - 1) * (dView - 115) + dView >= Convert.ToDouble(Eval("document.documentElement.scrollHeight")), iGrabs + " grabs");
            }
            finally
            {
                wm.Kill();
                UtilLic.Active = bActive;
                if (Directory.Exists(sCaseDir)) Directory.Delete(sCaseDir, true);
            }
        });

        /// <summary>
        /// The capture as the program runs it, in a child process (capture stop ends it): an https
        /// page with a self-signed certificate the user's NSS store trusts, then capture stop. It
        /// leaves the evidence tree and starts ForBrowser.exe again with the case arguments.
        /// </summary>
        [Fact]
        public void CaptureStartAndStopLeaveTheEvidenceAndRestartWithTheCase()
        {
            string sBin = AppDomain.CurrentDomain.BaseDirectory;
            string sDir = TestEnv.NewWorkDir();
            // A private HOME for the child, so its browser uses the NSS database made below and
            // its files land under this folder.
            string sHome = Path.Combine(sDir, "home");
            string sSite = Path.Combine(sDir, "site");
            Directory.CreateDirectory(Path.Combine(sHome, ".pki", "nssdb"));
            Directory.CreateDirectory(sSite);
            // In Latin-1, as the server declares it.
            File.WriteAllBytes(Path.Combine(sSite, "a.html"), Encoding.GetEncoding("ISO-8859-1").GetBytes("<!DOCTYPE html><html><head><title>Secure A</title></head><body><img src='logo.png'><p>secure page caf\u00e9</p></body></html>"));
            File.WriteAllBytes(Path.Combine(sSite, "logo.png"), arrPng);
            // openssl writes its key and certificate here, and the python server serves this
            // folder.
            Directory.SetCurrentDirectory(sSite);
            TestEnv.Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 2 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 -addext basicConstraints=critical,CA:FALSE");
            // An empty-password NSS database in the child's HOME. The "P,," trust flags then mark
            // the certificate as a trusted TLS peer.
            TestEnv.Run("certutil", "-N -d sql:" + sHome + "/.pki/nssdb --empty-password");
            TestEnv.Run("certutil", "-A -d sql:" + sHome + "/.pki/nssdb -n fbtest -t P,, -i c.pem");
            // The child: a tiny host that calls CaptureChild below, beside the program.
            string sHost = Path.Combine(sBin, "ChromeCaptureChild.exe");
            // The host loads this test assembly from a[0] and calls CaptureChild with the URL and
            // case from a[1] and a[2]; its exit code is what CaptureChild returns. STAThread is
            // set for the WinForms forms.
            File.WriteAllText(Path.Combine(sDir, "host.cs"), "class H { [System.STAThread] static int Main(string[] a) { return (int)System.Reflection.Assembly.LoadFrom(a[0]).GetType(\"ForBrowser.Tests.ChromeTests\").GetMethod(\"CaptureChild\").Invoke(null, new object[] { a[1], a[2] }); } }");
            TestEnv.Run("mcs", "-out:\"" + sHost + "\" \"" + Path.Combine(sDir, "host.cs") + "\"");
            string sCase = "ChromeCapt_" + Guid.NewGuid().ToString("N");
            // The case store and whether FBCCP existed are noted here, so finally can put the
            // program's folder back as it was.
            string sStore = Path.Combine(sBin, GlobalVar.Glb_JsonCase);
            byte[] arrStore = File.Exists(sStore) ? File.ReadAllBytes(sStore) : null;
            bool bCache = Directory.Exists(Path.Combine(sBin, "FBCCP"));
            // One second earlier, so a store written in the same second still counts as newer.
            DateTime dtStart = DateTime.Now.AddSeconds(-1);
            Process server = null, child = null, restarted = null;
            try
            {
                // python serves the site over TLS on a free port and prints the port first. The
                // extensions map makes .html go out as ISO-8859-1, the encoding a.html was written
                // in.
                server = Process.Start(new ProcessStartInfo("python3", "-c \"import http.server,ssl;http.server.SimpleHTTPRequestHandler.extensions_map['.html']='text/html; charset=ISO-8859-1';s=http.server.ThreadingHTTPServer(('127.0.0.1',0),http.server.SimpleHTTPRequestHandler);c=ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER);c.load_cert_chain('c.pem','k.pem');s.socket=c.wrap_socket(s.socket,server_side=True);print(s.server_address[1],flush=True);s.serve_forever()\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = sSite });
                // stderr is read and thrown away, so the server cannot stall on a full pipe.
                server.ErrorDataReceived += (o, e) => { };
                server.BeginErrorReadLine();
                string sUrl = "https://127.0.0.1:" + server.StandardOutput.ReadLine().Trim() + "/a.html";

                ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + sHost + "\" \"" + typeof(ChromeTests).Assembly.Location + "\" " + sUrl + " " + sCase) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                // MONO_IOMAP=all lets Mono map backslash paths and path case, since the program
                // builds Windows-style paths.
                psi.EnvironmentVariables["HOME"] = sHome;
                psi.EnvironmentVariables["MONO_IOMAP"] = "all";
                child = Process.Start(psi);
                StringBuilder sbOut = new StringBuilder();
                // The two handlers run on separate threads, so they share a lock on the builder.
                child.OutputDataReceived += (o, e) => { lock (sbOut) sbOut.AppendLine(e.Data); };
                child.ErrorDataReceived += (o, e) => { lock (sbOut) sbOut.AppendLine(e.Data); };
                child.BeginOutputReadLine();
                child.BeginErrorReadLine();
                Assert.True(child.WaitForExit(120000), "child still running");
                // Killed by its own capture stop, after starting the program again.
                Assert.Equal(137, child.ExitCode);
                // In /proc cmdline the arguments are separated by NULs, so the case must be the
                // argument right after ForBrowser.exe. The child's output goes into the failure
                // message.
                Assert.True(TestEnv.WaitFor(() => (restarted = FindProcess("ForBrowser.exe\0" + sCase)) != null, 10000), sbOut.ToString());
                // The three arguments after the program are the case, description and investigator
                // that CaptureChild set.
                Assert.Equal(new[] { sCase, "Chrome capture", "Tester" }, File.ReadAllText("/proc/" + restarted.Id + "/cmdline").Split('\0').SkipWhile(x => !x.EndsWith("ForBrowser.exe")).Skip(1).Take(3).ToArray());

                string sCaseDir = Path.Combine(sHome, "ForBrowser", sCase);
                // The capture left exactly one stamped folder. Its name is also in every log file
                // name.
                string sStamp = Path.GetFileName(Directory.GetDirectories(sCaseDir).Single());
                string sCap = Path.Combine(sCaseDir, sStamp);
                foreach (string sSub in new[] { "media", "PageSource", "ScreenShot" })
                    Assert.True(Directory.Exists(Path.Combine(sCap, sSub)), sSub);
                Assert.Equal(File.ReadAllBytes(Path.Combine(sSite, "logo.png")), File.ReadAllBytes(Path.Combine(sCap, "media", "logo.png")));
                // The media copy keeps the bytes as served, so a.html is still Latin-1.
                Assert.Equal(File.ReadAllBytes(Path.Combine(sSite, "a.html")), File.ReadAllBytes(Path.Combine(sCap, "media", "a.html")));
                Assert.Contains("secure page", File.ReadAllText(Directory.GetFiles(Path.Combine(sCap, "PageSource"), "*_0_127.0.0.1_Source.html").Single()));
                using (System.Security.Cryptography.X509Certificates.X509Certificate2 cer = new System.Security.Cryptography.X509Certificates.X509Certificate2(Path.Combine(sCap, "127.0.0.1.cer")))
                    Assert.Equal("CN=127.0.0.1", cer.Subject);
                Assert.Equal(File.ReadAllText("/etc/hosts"), File.ReadAllText(Path.Combine(sCap, "hosts")));
                string sReq = File.ReadAllText(Path.Combine(sCap, "Log_Request_" + sStamp + ".txt"));
                Assert.Contains("Url:    " + sUrl + "\r\nMethod: GET\r\n", sReq);
                string sResp = File.ReadAllText(Path.Combine(sCap, "Log_Response_" + sStamp + ".txt"));
                Assert.Contains("MimeType:   image/png\r\n", sResp);
                Assert.Contains("StatusCode: 200\r\nFile name:  logo.png\r\n", sResp);
                // The SSL key log holds the TLS traffic-secret lines a browser writes to its key
                // log file.
                Assert.Contains("_TRAFFIC_SECRET ", File.ReadAllText(Path.Combine(sCap, "Log_SSLKeys_" + sStamp + ".txt")));
                string sMd5File = Path.Combine(sCap, "MD5_" + sStamp + ".txt");
                string sHashes = File.ReadAllText(sMd5File);
                Assert.Contains(": nslookup 127.0.0.1\r\n", sHashes);
                Assert.Contains("in-addr.arpa", sHashes);
                // The whois lookup for the IP failed, and only an exception line was logged for
                // it.
                Assert.Contains(": whois Exception 127.0.0.1\r\n", sHashes);
                Assert.Contains("127.0.0.1.cer, MD5=" + Md5Hex(Path.Combine(sCap, "127.0.0.1.cer")), sHashes);
                Assert.Contains("logo.png, MD5=" + Md5Hex(Path.Combine(sCap, "media", "logo.png")), sHashes);
                Assert.Contains("Log_SSLKeys_" + sStamp + ".txt, MD5=", sHashes);
                // The MD5 file's own hash goes into the case JSON and the program log.
                string sMd5 = Md5Hex(sMd5File);
                Assert.Contains("\"Md5\": \"" + sMd5 + "\"", File.ReadAllText(Path.Combine(sCaseDir, sCase + ".json")));
                Assert.Contains("MD5_" + sStamp + ".txt, MD5=" + sMd5, File.ReadAllText(Path.Combine(sCap, "Log_ForBrowser_" + sStamp + ".txt")));
                Assert.True(File.GetLastWriteTime(sStore) > dtStart);
            }
            finally
            {
                // restarted is null if an assert failed before it was found, so the process is
                // looked up again. Any process still running is killed.
                foreach (Process p in new[] { child, server, restarted ?? FindProcess("ForBrowser.exe\0" + sCase) })
                {
                    if (p != null && !p.HasExited) p.Kill();
                    p?.Dispose();
                }
                // The child's chromium ends a second after it (its key log file is under the home).
                TestEnv.WaitFor(() => FindProcess(sHome) == null, 10000);
                File.Delete(sHost);
                // Puts back the program's case store, or removes it if the test created it.
                if (arrStore != null) File.WriteAllBytes(sStore, arrStore); else File.Delete(sStore);
                if (!bCache && Directory.Exists(Path.Combine(sBin, "FBCCP"))) Directory.Delete(Path.Combine(sBin, "FBCCP"), true);
                Directory.Delete(sDir, true);
            }
        }

        /// <summary>
        /// A process whose command line holds the text, if one runs.
        /// </summary>
        static Process FindProcess(string sArg)
        {
            // Only numeric /proc entries are processes, and the test's own process is skipped. A
            // process that ends during the scan makes its read throw; that is ignored and the scan
            // goes on. The first match is returned.
            foreach (string sProc in Directory.GetDirectories("/proc"))
            {
                try
                {
                    if (int.TryParse(Path.GetFileName(sProc), out int iPid) && iPid != Process.GetCurrentProcess().Id && File.ReadAllText(Path.Combine(sProc, "cmdline")).Contains(sArg))
                        return Process.GetProcessById(iPid);
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// The child's part: as the program runs (its folder as working folder, its settings), with
        /// the licence taken as active, the capture of one page, then capture stop, which restarts
        /// the program and ends this process. Returns only on failure.
        /// </summary>
        public static int CaptureChild(string sUrl, string sCase)
        {
            try
            {
                // Runs as the program does, from its own folder with its own config file, so
                // relative paths and settings resolve there.
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                ALConf.fileName = GlobalVar.Glb_AssemblyName + "Config.txt";
                GlobalVar.ReadConfig();
                // No serial, but the licence is taken as active, so the capture buttons work.
                UtilLic.pSerial = string.Empty;
                UtilLic.Active = true;
                GlobalWeb.sParamCase = sCase;
                GlobalWeb.sParamCaseDesc = "Chrome capture";
                GlobalWeb.sParamInvestigator = "Tester";
                UtilForm.OpenForm("FormBrowserChrome");
                FormBrowserChrome frmChild = (FormBrowserChrome)UtilForm.IsFormOpen("FormBrowserChrome");
                frmChild.btnCaptureStart.PerformClick();
                // Each exit code marks one failure: 3 means the capture never started, 4 means the
                // page was not captured, 2 means an exception, and 5 means the process outlived
                // capture stop by 20 s.
                if (!TestEnv.WaitFor(() => (GlobalWeb.sStrFileHash ?? "").Contains("Start System Date: "), 10000)) return 3;
                frmChild.txtURL.Text = sUrl;
                TestEnv.Call(frmChild, "btnGo_Click", frmChild, EventArgs.Empty);
                // The page counts as captured once the whois line is logged, a page source exists
                // and the logo shows in the response log.
                if (!TestEnv.WaitFor(() => GlobalWeb.sStrFileHash.Contains("whois Exception") && Directory.GetFiles(GlobalWeb.sCurrentFolderPageSource).Length > 0 && (GlobalWeb.sStrFileResponse ?? "").Contains("logo.png"), 60000))
                {
                    Console.WriteLine("no page: " + GlobalWeb.sStrFileHash + GlobalWeb.sStrFileResponse);
                    return 4;
                }
                TestEnv.Field<Button>(frmChild, "btnCaptureStop").PerformClick();
                // Capture stop is expected to kill this process during the pause; reaching the
                // return means it did not.
                TestEnv.WaitFor(() => false, 20000);
                return 5;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return 2;
            }
        }

        sealed class Req : CefSharp.IRequest
        {
            public string Url { get; set; }
            public string Method => "GET";
            public System.Collections.Specialized.NameValueCollection Headers { get; } = new System.Collections.Specialized.NameValueCollection { { "Accept", "*/*" } };
        }

        /// <summary>
        /// A minimal response with status 200 and one Server header. The headers show up as header
        /// lines in the response log.
        /// </summary>
        sealed class Resp : CefSharp.IResponse
        {
            public string Charset { get; set; }
            public string MimeType { get; set; }
            public System.Collections.Specialized.NameValueCollection Headers { get; } = new System.Collections.Specialized.NameValueCollection { { "Server", "test" } };
            public int StatusCode => 200;
        }

        /// <summary>
        /// One resource through the handler as the engine calls it: the body through the filter,
        /// then load complete.
        /// </summary>
        static void Resource(string sUrl, string sMime, string sCharset, byte[] arrBody)
        {
            // A new handler for each resource, fed the way the engine feeds it; the browser, frame
            // and callback arguments are null.
            CefSharp.IResourceRequestHandler h = new ChromeHandlers.CustomResourceRequestHandler();
            Req req = new Req { Url = sUrl };
            Resp resp = new Resp { MimeType = sMime, Charset = sCharset };
            object oFilter = h.GetResourceResponseFilter(null, null, null, req, resp);
            // The filter's private Stream property, found through reflection, is where the body is
            // written, as the engine's filtering would.
            Stream stream = (Stream)oFilter.GetType().GetProperty("Stream", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(oFilter);
            stream.Write(arrBody, 0, arrBody.Length);
            h.OnResourceLoadComplete(null, null, null, req, resp, CefSharp.UrlRequestStatus.Success, arrBody.Length);
        }

        /// <summary>
        /// Media naming (folders flattened, clashes counted, .jpg added to extension-less images,
        /// long names replaced, audio/video written again with their type) and the request and
        /// response log blocks (utf-8 bodies excerpted up to 250 characters).
        /// </summary>
        [Fact]
        public void ResourceHandlerNamesMediaAndWritesTheLogBlocks()
        {
            string sMedia = Path.Combine(TestEnv.NewWorkDir(), "media");
            Directory.CreateDirectory(sMedia);
            GlobalWeb.sCurrentFolderMedia = sMedia;
            // These statics gather across calls, so they are cleared to make the asserts see only
            // this test's resources.
            GlobalWeb.sStrFileHash = GlobalWeb.sStrFileRequest = GlobalWeb.sStrFileResponse = GlobalWeb.sParamVideos = string.Empty;
            GlobalWeb.iFileCntResp = GlobalWeb.iFileCntOver100 = 0;
            Resource("http://127.0.0.1:81/img/logo.png", "image/png", "", arrPng);
            Resource("http://127.0.0.1:81/other/logo.png", "image/png", "", arrPng);
            Resource("http://127.0.0.1:81/photo", "image/jpeg", "", arrPng);
            Resource("http://127.0.0.1:81/v/clip?id=7", "video/mp4", "", arrPng);
            Resource("http://127.0.0.1:81/" + new string('n', 101), "text/plain", "", arrPng);
            Resource("http://127.0.0.1:81/", "text/html", "utf-8", Encoding.UTF8.GetBytes(new string('x', 300)));
            Resource("http://127.0.0.1:81/short.txt", "text/plain", "utf-8", Encoding.UTF8.GetBytes("hello"));
            Resource("http://127.0.0.1:81/latin.txt", "text/plain", "iso-8859-1", Encoding.UTF8.GetBytes("latin body"));

            // A trace of the names: "/img/logo.png" becomes imglogo.png, "/photo" of image/jpeg
            // becomes photo.jpg, and "/v/clip?id=7" gives vclip plus vclip_video.mp4. The
            // 101-character name becomes file_o100_1. "/" leaves no file. The sort is Ordinal, so
            // the expected order is fixed.
            Assert.Equal(new[] { "file_o100_1", "imglogo.png", "latin.txt", "otherlogo.png", "photo.jpg", "short.txt", "vclip", "vclip_video.mp4" },
                Directory.GetFiles(sMedia).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal).ToArray());
            // The video entry records the query's id value, then "§§", then the rewritten file
            // path, then "##".
            Assert.Equal("7§§" + sMedia + "\\vclip_video.mp4##", GlobalWeb.sParamVideos);
            Assert.Contains("imglogo.png, MD5=" + Md5Hex(Path.Combine(sMedia, "imglogo.png")), GlobalWeb.sStrFileHash);
            // The same URL again clashes with imglogo.png, so the new copy gets the counter suffix
            // _1.
            Resource("http://127.0.0.1:81/img/logo.png", "image/png", "", arrPng);
            Assert.True(File.Exists(Path.Combine(sMedia, "imglogo_1.png")));

            Assert.Contains("------------------------------------------------------------------\r\nUrl:    http://127.0.0.1:81/photo\r\nMethod: GET\r\nheader: Accept -> */*\r\n------------------------------------------------------------------\r\n\r\n", GlobalWeb.sStrFileRequest);
            Assert.Contains("Url:        http://127.0.0.1:81/photo\r\nAddress:    127.0.0.1\r\nPort:       81\r\nMimeType:   image/jpeg\r\nCharset:    \r\nheader: Server -> test\r\nStatusCode: 200\r\nFile name:  photo.jpg\r\nFile path:  " + sMedia + "\\photo.jpg\r\n---", GlobalWeb.sStrFileResponse);
            Assert.Contains("Media name: " + sMedia + "\\vclip_video.mp4\r\n", GlobalWeb.sStrFileResponse);
            // The 300-character utf-8 body is cut to 250 characters and marked as trimmed.
            Assert.Contains("StatusCode: 200\r\nData:       " + new string('x', 250) + " (content trimmed)\r\n", GlobalWeb.sStrFileResponse);
            Assert.Contains("Data:       hello\r\n", GlobalWeb.sStrFileResponse);
            // The iso-8859-1 body gets no Data excerpt, as only utf-8 bodies are excerpted.
            Assert.DoesNotContain("latin body", GlobalWeb.sStrFileResponse);
        }

        /// <summary>
        /// During a capture the page source timer writes a tab's source only when it changed.
        /// </summary>
        [Fact]
        public void PageSourceIsSavedOnlyWhenItChanged() => TestEnv.OnUi(() =>
        {
            string sDir = Path.Combine(TestEnv.NewWorkDir(), "PageSource");
            Directory.CreateDirectory(sDir);
            Open();
            Go(sBase + "a.html");
            Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page A", 10000));
            // The folder is set only after the load, so only the timer ticks below write sources
            // into it.
            GlobalWeb.sCurrentFolderPageSource = sDir;
            GlobalWeb.sStrFileHash = string.Empty;
            frm.bCaptureActive = true;
            // The tick handler is called directly with a null sender and null args, rather than
            // waiting for the timer.
            Action tick = () => TestEnv.Call(frm, "TPageSource_Tick", null, null);
            tick();
            Assert.True(TestEnv.WaitFor(() => Directory.GetFiles(sDir).Length == 1, 10000));
            tick();
            TestEnv.WaitFor(() => false, 1000);
            // An unchanged page gives no second file, even after a one-second wait.
            Assert.Single(Directory.GetFiles(sDir));
            // The script ends in 1, so its value is a plain number instead of the DOM node.
            Eval("document.body.appendChild(document.createTextNode('changed')); 1");
            tick();
            Assert.True(TestEnv.WaitFor(() => Directory.GetFiles(sDir).Length == 2, 10000));
            string sNew = Directory.GetFiles(sDir).OrderBy(x => x).Last();
            Assert.Contains("changed", File.ReadAllText(sNew));
            // The name ends with the tab index 0 and the page's host.
            Assert.Matches(@"_0_127\.0\.0\.1_Source\.html$", sNew);
            Assert.Contains(", MD5=" + Md5Hex(sNew), GlobalWeb.sStrFileHash);
        });
    }
}
