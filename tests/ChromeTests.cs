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
                    arrBody = Encoding.UTF8.GetBytes("<html><head><title>Page " + sName + "</title></head><body style='margin:0'>" +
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
    }
}
