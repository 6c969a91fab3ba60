using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ForBrowser.Utils;
using Xunit;

namespace ForBrowser.Tests
{
    /// <summary>
    /// The Chrome browser form's Tor button as StartNavigation sets it up (hidden FormTor), on the
    /// Tor and Privoxy bundle stand-ins from Tools/ (privoxy on 1337, the tor.exe stand-in on 1338),
    /// with pages from a local HttpListener.
    /// </summary>
    public class TorTests : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string sBase;
        readonly string sDir;
        FormBrowserChrome frm;

        public TorTests()
        {
            sDir = TestEnv.NewWorkDir();
            // FormTor unzips Tools\*.zip from the program's folder, the working directory.
            Directory.CreateDirectory(Path.Combine(sDir, "Tools"));
            foreach (string sZip in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tools")))
                File.Copy(sZip, Path.Combine(sDir, "Tools", Path.GetFileName(sZip)));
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
                byte[] arrBody = Encoding.UTF8.GetBytes("<html><head><title>Page " + Path.GetFileNameWithoutExtension(ctx.Request.Url.AbsolutePath).ToUpperInvariant() + "</title></head><body>x</body></html>");
                ctx.Response.ContentType = "text/html; charset=UTF-8";
                ctx.Response.OutputStream.Write(arrBody, 0, arrBody.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            TestEnv.OnUi(() =>
            {
                FormTor ft = (FormTor)UtilForm.IsFormOpen("FormTor");
                if (ft != null)
                    foreach (Process p in TestEnv.Field<List<Process>>(ft, "lstProc") ?? new List<Process>())
                        if (!p.HasExited) p.Kill();
                if (frm != null && !frm.IsDisposed)
                {
                    // An open splash (another test's capture stop) also holds the form open.
                    UtilForm.IsFormOpen("FormSplash")?.Close();
                    frm.bCaptureActive = false;
                    // With a proxy set, closing relaunches ForBrowser.exe and kills this process.
                    frm.sActiveProxy = string.Empty;
                    frm.Close();
                    frm.Dispose();
                }
                UtilForm.CloseForm("FormTor");
                ResetCef();
            });
            listener.Stop();
        }

        /// <summary>
        /// Chromium takes its proxy once per process (the program relaunches for that); a test
        /// host that already started it for another test starts it afresh.
        /// </summary>
        static void ResetCef()
        {
            CefSharp.Cef.Shutdown();
            typeof(FormBrowserChrome).GetField("_isCefInitialized", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        }

        string TorLabel => frm.Controls.Find("lblTor", true)[0].Text;

        List<Process> TorProcesses => TestEnv.Field<List<Process>>(UtilForm.IsFormOpen("FormTor"), "lstProc");

        /// <summary>
        /// Opens FormTor hidden as StartNavigation does, then the Chrome form, and presses Tor.
        /// </summary>
        void OpenAndConnect()
        {
            ResetCef();
            UtilForm.OpenForm("FormTor", 0, 50, false);
            UtilForm.OpenForm("FormBrowserChrome");
            frm = (FormBrowserChrome)UtilForm.IsFormOpen("FormBrowserChrome");
            frm.btnTorActivate.PerformClick();
            Assert.True(TestEnv.WaitFor(() => TorLabel == "Connected on Tor...", 60000), TorLabel);
            Assert.Equal("http://localhost:1337", frm.sActiveProxy);
        }

        void Go(string sUrl, string sTitle)
        {
            frm.txtURL.Text = sUrl;
            TestEnv.Call(frm, "btnGo_Click", frm, EventArgs.Empty);
            TabControl tabs = TestEnv.Field<TabControl>(frm, "tabControl1");
            Assert.True(TestEnv.WaitFor(() => tabs.SelectedTab != null && tabs.SelectedTab.Text == sTitle, 30000), sUrl);
        }


        /// <summary>
        /// Tor on before the first tab: connected, and the captured page and its certificate
        /// fetch (CONNECT to port 443) both go through privoxy, which forwards to the SOCKS port.
        /// </summary>
        [Fact]
        public void TorBeforeTheFirstTabProxiesPagesAndTheCertificateFetch() => TestEnv.OnUi(() =>
        {
            string sCase = "TorTest_" + Guid.NewGuid().ToString("N");
            GlobalWeb.sParamCase = sCase;
            GlobalWeb.sParamCaseDesc = "Tor test";
            GlobalWeb.sParamInvestigator = "Tester";
            bool bActive = UtilLic.Active;
            UtilLic.Active = true;
            try
            {
                OpenAndConnect();
                frm.btnCaptureStart.PerformClick();
                Assert.True(TestEnv.WaitFor(() => frm.bCaptureActive, 10000));
                Go(sBase + "a.html", "Page A");

                string sLog = Path.Combine(sDir, "ToolsExtracted", "privoxy_4.1.0", "privoxy.log");
                Assert.Contains("Request: 127.0.0.1:" + new Uri(sBase).Port + "/a.html", File.ReadAllText(sLog));
                Assert.True(TestEnv.WaitFor(() => File.ReadAllText(sLog).Contains("Request: 127.0.0.1:443/"), 20000), File.ReadAllText(sLog));
            }
            finally
            {
                UtilLic.Active = bActive;
                string sCaseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ForBrowser", sCase);
                if (Directory.Exists(sCaseDir)) Directory.Delete(sCaseDir, true);
            }
        });

        /// <summary>
        /// New identity restarts the tor stand-in: the old one ends, the label comes back to
        /// connected, and pages load through the new SOCKS server.
        /// </summary>
        [Fact]
        public void NewIdentityRestartsTorAndReconnects() => TestEnv.OnUi(() =>
        {
            // Before any start there is no tor to renew.
            using (FormTor ftIdle = new FormTor())
                ftIdle.btnNewIdentity_Click(null, null);
            OpenAndConnect();
            Process pTor = TorProcesses.Find(p => p.StartInfo.FileName.EndsWith("tor.exe"));

            frm.btnTorNewIdentity.PerformClick();
            Assert.Equal("Connecting on Tor...", TorLabel);
            Assert.True(TestEnv.WaitFor(() => TorLabel == "Connected on Tor...", 60000), TorLabel);
            Assert.True(pTor.HasExited);
            Process pNew = TorProcesses.Find(p => p.StartInfo.FileName.EndsWith("tor.exe"));
            Assert.False(pNew.HasExited);
            Go(sBase + "b.html", "Page B");
        });

        /// <summary>
        /// Closing the browser stops privoxy and tor (what FormClosed does before it relaunches
        /// ForBrowser.exe, which can't happen inside the test host).
        /// </summary>
        [Fact]
        public void ClosingTheBrowserStopsBothProcesses() => TestEnv.OnUi(() =>
        {
            OpenAndConnect();
            List<Process> lstProc = new List<Process>(TorProcesses);
            Assert.Equal(2, lstProc.Count);
            FormTor ft = (FormTor)UtilForm.IsFormOpen("FormTor");

            typeof(FormBrowserBase).GetMethod("StopTor", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(frm, null);
            Assert.True(TestEnv.WaitFor(() => lstProc.TrueForAll(p => p.HasExited) && !TestEnv.Listening(1337) && !TestEnv.Listening(1338), 10000));
            // A second stop passes over the processes that have ended.
            ft.btnStopCmd_Click(null, null);
        });
    }
}
