using System;
using System.IO;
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
        static readonly byte[] arrPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");
        readonly HttpListener listener = new HttpListener();
        readonly string sBase;
        readonly System.Collections.Concurrent.ConcurrentDictionary<string, int> dicHits = new System.Collections.Concurrent.ConcurrentDictionary<string, int>();
        FormBrowserChrome frm;

        public ChromeTests()
        {
            TestEnv.NewWorkDir();
            // No licence serial: the browser form then does not call into FormMain on load.
            UtilLic.pSerial = string.Empty;
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int iPort = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            sBase = "http://127.0.0.1:" + iPort + "/";
            listener.Prefixes.Add(sBase);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                string sPath = ctx.Request.Url.AbsolutePath;
                dicHits.AddOrUpdate(sPath, 1, (k, i) => i + 1);
                byte[] arrBody;
                if (sPath == "/img/logo.png")
                {
                    ctx.Response.ContentType = "image/png";
                    arrBody = arrPng;
                }
                else
                {
                    string sName = Path.GetFileNameWithoutExtension(sPath).ToUpperInvariant();
                    ctx.Response.ContentType = "text/html; charset=UTF-8";
                    arrBody = Encoding.UTF8.GetBytes("<!DOCTYPE html><html><head><title>Page " + sName + "</title></head><body style='margin:0'>" +
                        "<a id='b' href='/b.html' style='display:block;height:40px'>to b</a>" +
                        "<a id='c' href='/c.html' target='_blank' style='display:block;height:40px'>c in a new tab</a>" +
                        "<img src='/img/logo.png'><div style='height:2500px'>" + sName + "</div></body></html>");
                }
                ctx.Response.OutputStream.Write(arrBody, 0, arrBody.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            TestEnv.OnUi(() =>
            {
                if (frm != null && !frm.IsDisposed)
                {
                    // A splash left by an earlier test's capture stop would refuse the close.
                    UtilForm.IsFormOpen("FormSplash")?.Close();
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
            UtilForm.OpenForm("FormBrowserChrome");
            frm = (FormBrowserChrome)UtilForm.IsFormOpen("FormBrowserChrome");
            return frm;
        }

        TabControl Tabs => TestEnv.Field<TabControl>(frm, "tabControl1");

        CefSharp.WinForms.ChromiumWebBrowser Browser => (CefSharp.WinForms.ChromiumWebBrowser)Tabs.SelectedTab.Controls[0];

        static T Await<T>(System.Threading.Tasks.Task<T> t)
        {
            Assert.True(TestEnv.WaitFor(() => t.IsCompleted, 20000));
            return t.Result;
        }

        object Eval(string sScript) => Await(Browser.EvaluateScriptAsync(sScript)).Result;

        void Go(string sUrl)
        {
            frm.txtURL.Text = sUrl;
            TestEnv.Call(frm, "btnGo_Click", frm, EventArgs.Empty);
            Assert.True(TestEnv.WaitFor(() => Browser.Address == sUrl && frm.txtURL.Text == sUrl, 20000), "address " + sUrl);
        }

        [Fact]
        public void GoAndEnterLoadThePageAndSetTheTabTitle() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page A", 10000));

            frm.txtURL.Text = sBase + "b.html";
            TestEnv.Call(frm, "txtURL_KeyUp", frm.txtURL, new KeyEventArgs(Keys.Return));
            Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page B", 10000));
            Assert.Equal(sBase + "b.html", frm.txtURL.Text);
            Assert.Equal(1, Tabs.TabCount);
        });

        [Fact]
        public void BackAndForwardFollowTheHistory() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            Go(sBase + "b.html");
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

            Tabs.SelectedIndex = 0;
            Assert.Equal(sBase + "a.html", frm.txtURL.Text);
            Tabs.SelectedIndex = 1;
            Assert.Equal(sBase + "b.html", frm.txtURL.Text);

            frm.btnCloseTab_Click(frm, EventArgs.Empty);
            Assert.Equal(1, Tabs.TabCount);
            Assert.Equal(sBase + "a.html", frm.txtURL.Text);
        });

        [Fact]
        public void BlankTargetLinkOpensANewTab() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            Browser.ExecuteScriptAsync("document.getElementById('c').click();");
            Assert.True(TestEnv.WaitFor(() => Tabs.TabCount == 2 && frm.txtURL.Text == sBase + "c.html", 20000), Tabs.TabCount + " " + frm.txtURL.Text);
        });

        [Fact]
        public void RefreshReloadsThePage() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page A", 10000));
            Assert.Equal(1, dicHits["/a.html"]);
            frm.btnRefresh_Click(frm, EventArgs.Empty);
            Assert.True(TestEnv.WaitFor(() => dicHits["/a.html"] == 2, 10000));
        });

        [Fact]
        public void WindowOpenOpensANewTab() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            Browser.ExecuteScriptAsync("window.open('/d.html');");
            Assert.True(TestEnv.WaitFor(() => Tabs.TabCount == 2 && Tabs.SelectedTab.Text == "Page D", 20000), Tabs.TabCount + " " + frm.txtURL.Text);
            Assert.Equal(sBase + "d.html", frm.txtURL.Text);
        });

        [Fact]
        public void HoverOnALinkShowsItInTheStatusBar() => TestEnv.OnUi(() =>
        {
            Open();
            Go(sBase + "a.html");
            Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page A", 10000));
            TestEnv.Call(Browser, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 10, 10, 0));
            Assert.True(TestEnv.WaitFor(() => frm.lblStatus.Text == sBase + "b.html", 10000), frm.lblStatus.Text);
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
            TestEnv.Call(chrome, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0));
            ContextMenuStrip cms = null;
            Assert.True(TestEnv.WaitFor(() => (cms = TestEnv.Field<ContextMenuStrip>(chrome, "cmsMenu")) != null && cms.Visible, 10000));
            ToolStripItem item = cms.Items.Cast<ToolStripItem>().Single(i => i.Text == "Open in new tab");
            cms.Close();
            item.PerformClick();
            Assert.True(TestEnv.WaitFor(() => Tabs.TabCount == 2 && Tabs.SelectedTab.Text == "Page B", 20000), Tabs.TabCount + " " + frm.txtURL.Text);
        });

        [Fact]
        public void ScriptFromTheScriptFolderRunsOnThePage() => TestEnv.OnUi(() =>
        {
            string sDir = Directory.GetCurrentDirectory();
            string sShipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Script");
            Directory.CreateDirectory(Path.Combine(sDir, "Script"));
            foreach (string sFile in Directory.GetFiles(sShipped))
                File.Copy(sFile, Path.Combine(sDir, "Script", Path.GetFileName(sFile)));
            Open();
            Go(sBase + "a.html");
            Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page A", 10000));
            Assert.Equal(0, Convert.ToInt32(Eval("document.documentElement.scrollTop")));
            string[] sOffered = null;
            using (new DialogDriver(f =>
            {
                if (!(f is FormDialogComboBox)) return false;
                sOffered = TestEnv.Field<ComboBox>(f, "cboValue").Items.Cast<string>().ToArray();
                TestEnv.Call(f, "btnOk_Click", f, EventArgs.Empty);
                return true;
            }))
                TestEnv.Call(frm, "btnScript_Click", frm, EventArgs.Empty);
            Assert.Equal(new[] { "ScrollToEnd.js" }, sOffered);
            Assert.True(TestEnv.WaitFor(() => Convert.ToInt32(Eval("document.documentElement.scrollTop")) > 0, 10000));
        });

        static string Md5Hex(string sFile)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(File.ReadAllBytes(sFile)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Snapshot during a capture: the screen grab, the page source, one scrolled view grab with
        /// its source (one viewport chosen) and the full-page PNG, all in ScreenShot/, each with
        /// its hash line.
        /// </summary>
        [Fact]
        public void SnapshotDuringACaptureSavesTheGrabsWithTheirHashLines() => TestEnv.OnUi(() =>
        {
            string sCase = "ChromeSnap_" + Guid.NewGuid().ToString("N");
            string sCaseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ForBrowser", sCase);
            GlobalWeb.sParamCase = sCase;
            bool bActive = UtilLic.Active;
            UtilLic.Active = true;
            try
            {
                Open();
                frm.btnCaptureStart.PerformClick();
                Assert.True(TestEnv.WaitFor(() => frm.bCaptureActive && (GlobalWeb.sStrFileHash ?? "").Contains("Start System Date: "), 10000));
                Go(sBase + "a.html");
                Assert.True(TestEnv.WaitFor(() => Tabs.SelectedTab.Text == "Page A", 10000));
                using (new DialogDriver(f =>
                {
                    if (!(f is FormDialogComboBox)) return false;
                    TestEnv.Call(f, "btnOk_Click", f, EventArgs.Empty);
                    return true;
                }))
                {
                    frm.btnSnapshot.PerformClick();
                    Assert.True(TestEnv.WaitFor(() => Directory.GetFiles(GlobalWeb.sCurrentFolderScreenShot, "*.png").Length == 1 && frm.btnSnapshot.Enabled, 60000));
                }
                string[] sFiles = Directory.GetFiles(GlobalWeb.sCurrentFolderScreenShot).Select(Path.GetFileName).OrderBy(x => x).ToArray();
                Assert.Equal(5, sFiles.Length);
                Assert.Single(sFiles, x => x.Contains("_Screen_") && x.EndsWith("_s_0.jpg"));
                Assert.Single(sFiles, x => x.EndsWith("_Source.html"));
                Assert.Single(sFiles, x => x.Contains("_Pags_s_1_px_0.bmp"));
                Assert.Single(sFiles, x => x.Contains("_Pags_s_1_px_0_src.html"));
                Assert.Single(sFiles, x => x.Contains("_Browser_") && x.EndsWith(".png"));
                foreach (string sName in sFiles)
                    Assert.Contains(sName + ", MD5=" + Md5Hex(Path.Combine(GlobalWeb.sCurrentFolderScreenShot, sName)), GlobalWeb.sStrFileHash);
                // The full page: the PNG header's height covers the 2500 px block.
                byte[] arrPngFull = File.ReadAllBytes(Path.Combine(GlobalWeb.sCurrentFolderScreenShot, sFiles.Single(x => x.EndsWith(".png"))));
                Assert.True((arrPngFull[22] << 8 | arrPngFull[23]) >= 2500);
                Assert.Contains("<div style=\"height:2500px\">A</div>", File.ReadAllText(Path.Combine(GlobalWeb.sCurrentFolderScreenShot, sFiles.Single(x => x.EndsWith("_Source.html")))));
            }
            finally
            {
                UtilLic.Active = bActive;
                if (Directory.Exists(sCaseDir)) Directory.Delete(sCaseDir, true);
            }
        });
    }
}
