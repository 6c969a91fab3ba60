/*
 * Tabbed browser window in which each TabPage holds one WebView2 as its first control, and the
 * toolbar handlers act on the selected tab's browser. The address box either navigates the
 * selected tab or, when there are no tabs, opens one through AddNewTab. AddNewTab starts the
 * browser core and attaches the title handler once the core is ready. Title changes rename the tab
 * and update the address box for the selected tab. The snapshot handler saves a screen image, a
 * full-page browser image and the page's body HTML into one folder. The capture-stop handler
 * closes every tab before calling StopCapture.
 */
using ForBrowser.Enum;
using ForBrowser.Utils;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Drawing;
using System.IO;
using System.Management;
using System.Runtime.Remoting.Channels;
using System.Windows.Forms;
using System.Text.Json;


namespace ForBrowser
{
    public partial class FormBrowserWebView2Base : FormBrowserBase
    {
        public FormBrowserWebView2Base()
        {
            InitializeComponent();
        }
        /// <summary>
        /// CoreWebView2 exists only after EnsureCoreWebView2Async completes, so the title handler
        /// can be attached only after the await.
        /// </summary>
        private async void InitializeAsync(WebView2 ObjWebView)
        {
            await ObjWebView.EnsureCoreWebView2Async();
            ObjWebView.CoreWebView2.DocumentTitleChanged += new EventHandler<object>(DocumentTitleChanged);
        }

        private void DocumentTitleChanged(object sender, object e)
        {
            // The tab is the one whose browser raised the event; the address box follows the
            // selected tab only.
            foreach (TabPage tabPage in tabControl1.TabPages)
            {
                // The sender is the CoreWebView2 that raised the event, and it is compared by
                // reference to find the tab that owns it.
                if (tabPage.Controls[0] is WebView2 webView2 && webView2.CoreWebView2 == sender)
                {
                    // A 25-character title becomes its first 20 characters followed by "...".
                    if (webView2.CoreWebView2.DocumentTitle.Length > 20)
                        tabPage.Text = webView2.CoreWebView2.DocumentTitle.Substring(0, 20) + "...";
                    else
                        tabPage.Text = webView2.CoreWebView2.DocumentTitle;
                    if (tabPage == tabControl1.SelectedTab)
                        txtURL.Text = webView2.CoreWebView2.Source;
                }
            }
        }

        private void FormWebView2Base_Shown(object sender, EventArgs e)
        {
            SetForm(this);
        }

        private void btnGo_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                if (tabControl1.SelectedTab.Controls[0] is WebView2 webView2)
                {
                    string sUrl = txtURL.Text;
                    if (!sUrl.StartsWith("http://") && !sUrl.StartsWith("https://"))
                        sUrl = "http://" + sUrl;
                    webView2.Source = new Uri(sUrl);
                }
            }
            else
                AddNewTab(txtURL.Text);
        }

        private void btnNewTab_Click(object sender, EventArgs e)
        {
            AddNewTab(txtURL.Text);
        }

        private void btnCloseTab_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                TabPage tabPage = tabControl1.SelectedTab;
                // The page is removed before it is disposed, and disposing it also disposes its
                // WebView2 child. The address box then shows the source of whichever tab the
                // TabControl selects next.
                tabControl1.TabPages.Remove(tabPage);
                tabPage.Dispose();
                if (tabControl1.TabCount > 0)
                {
                    if (tabControl1.SelectedTab.Controls[0] is WebView2 webView2)
                    {
                        txtURL.Text = webView2.CoreWebView2.Source.ToString();
                    }
                }
            }
        }

        private async void btnSnapshot_Click(object sender, EventArgs e)
        {

            // Files go to the desktop unless bCaptureActive is set, in which case
            // GlobalWeb.sCurrentFolderScreenShot is used. Each file name joins the formatted
            // timestamp, a kind label and the current tick count.
            Bitmap bmp = UtilWin.CaptureScreen(true);
            string sSaveFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (bCaptureActive)
                sSaveFolder = GlobalWeb.sCurrentFolderScreenShot;
            bmp.Save(Path.Combine(sSaveFolder, DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Screen_" + DateTime.Now.Ticks.ToString() + ".jpg"));
            bmp.Dispose();

            string screenshotPath = Path.Combine(sSaveFolder, DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Browser_" + DateTime.Now.Ticks.ToString() + ".png");
            if (bCaptureActive)
                screenshotPath = Path.Combine(sSaveFolder, DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Browser_" + DateTime.Now.Ticks.ToString() + ".png");
            
            // Check if the TabControl has tabs.
            if (tabControl1.TabCount > 0)
            {
                // Check in posto che il controllo nella scheda sia un WebView.
                if (tabControl1.SelectedTab.Controls[0] is WebView2 webView)
                {
                    string RawLayoutMetrics = await webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Page.getLayoutMetrics", "{}");

                    // Costruzione stringa parametri
                    string sParams = "{ \"captureBeyondViewport\": true }";
                    // captureBeyondViewport asks the DevTools protocol to capture past the visible
                    // viewport; the JSON reply carries the image as base64 in its data field.
                    string ImageResults = await webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Page.captureScreenshot", sParams);

                    dynamic obj = System.Text.Json.Nodes.JsonNode.Parse(ImageResults);

                    string imgData = (string)obj["data"];

                    // The stream stays open because a Bitmap loaded from a stream needs it for the
                    // Bitmap's lifetime; both are released once the image is saved.
                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(imgData));
                    Bitmap bitmap = (Bitmap)Bitmap.FromStream(ms);

                    bitmap.Save(screenshotPath);
                    bitmap.Dispose();
                    ms.Dispose();

                    // Per estrarre il codice HTML.
                    var source = await webView.CoreWebView2.ExecuteScriptAsync($"document.body.outerHTML");
                    // ExecuteScriptAsync returns the script result JSON-encoded, so the HTML
                    // arrives as a quoted, escaped string and is deserialized back to plain text
                    // before it is written.
                    object htmldecoded = JsonSerializer.Deserialize(source, typeof(string));

                    File.WriteAllText(Path.Combine(sSaveFolder, DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Source_" + DateTime.Now.Ticks.ToString() + ".html"), (string)htmldecoded);

                }
            }

        }

        /// <summary>
        /// Back, forward and reload do nothing when there are no tabs.
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                if (tabControl1.SelectedTab.Controls[0] is WebView2 webView)
                {
                    webView.GoBack();
                }
            }
        }

        private void btnForward_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                if (tabControl1.SelectedTab.Controls[0] is WebView2 webView)
                {
                    webView.GoForward();
                }
            }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                if (tabControl1.SelectedTab.Controls[0] is WebView2 webView)
                {
                    webView.CoreWebView2.Reload();
                }
            }
        }

        /// <summary>
        /// The new tab starts with a fixed label, which DocumentTitleChanged replaces once the page
        /// reports its title.
        /// </summary>
        private void AddNewTab(string sUrl)
        {
            // Create a new TabPage.
            TabPage newTabPage = new TabPage();

            // Set the title of the TabPage.
            newTabPage.Text = "Nuova scheda";

            // Add the TabPage to the TabControl.
            tabControl1.TabPages.Add(newTabPage);

            // Selecting the new last page first makes SelectedTab below refer to it when the
            // WebView2 is parented.
            tabControl1.SelectTab(tabControl1.TabCount - 1);

            // Create a new WebView control.
            WebView2 webView = new WebView2();
            // This call is not awaited. InitializeAsync returns at its first await, so parenting
            // and the Source assignment run before the core is ready, and the title handler is
            // attached only when initialization finishes.
            InitializeAsync(webView);
            webView.Parent = tabControl1.SelectedTab;
            webView.Dock = DockStyle.Fill; // Set the dock style to fill the TabPage.


            if (string.IsNullOrEmpty(sUrl))
                sUrl = GlobalVar.Prop_Gen_Url;

            if (!sUrl.StartsWith("http://") && !sUrl.StartsWith("https://"))
                sUrl = "http://" + sUrl;

            webView.Source = new Uri(sUrl);
        }

        private void btnCaptureStop_Click(object sender, EventArgs e)
        {
            // Walking from the last index down keeps RemoveAt(i) from shifting pages that are
            // still to be visited. Only pages whose first control is a WebView2 are removed, and
            // StopCapture runs once the loop ends.
            for (int i = tabControl1.TabCount - 1; i >= 0; i--)
            {
                if (tabControl1.TabPages[i].Controls[0] is WebView2 webView)
                {
                    // 1. Dispose the WebView2 control.
                    webView.Dispose();

                    // 2. Remove the TabPage from the TabControl.
                    tabControl1.TabPages.RemoveAt(i);
                }
                
            }
            
            StopCapture();
        }

    }
}
