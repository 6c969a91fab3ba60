/*
 * Implements a tabbed browser form on CefSharp that, while a capture is active, records what the
 * user visits into the shared hash log GlobalWeb.sStrFileHash. Each navigation logs the address,
 * saves the host certificate, and runs nslookup and whois once per host. A timer, plus a direct
 * call after each navigation, saves a tab's page source whenever it changes. Snapshots save
 * monitor JPEGs, scrolled slices of the page with their sources, and a full-page PNG, and every
 * saved file gets a hash line. Each tab holds one ChromiumWebBrowser as Controls[0], and
 * lstPageSource is indexed by tab position. Cef is initialized on the first AddNewTab and shut
 * down when capture stops.
 */
using ForBrowser.ChromeHandlers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp;
using CefSharp.DevTools.Page;
using CefSharp.Internals;
using CefSharp.Structs;
using CefSharp.Web;
using CefSharp.WinForms;
using ForBrowser.Utils;
using Whois;

namespace ForBrowser
{
    /// <summary>
    /// Extends FormBrowserBase, which declares txtURL, the buttons, panel2, bCaptureActive,
    /// sActiveProxy, SetForm and StopCapture that this class uses but does not declare.
    /// </summary>
    public class FormBrowserChrome : FormBrowserBase
    {
        /// <summary>
        /// Created in Shown only when the page-source setting parses as a number, so it can stay
        /// null; Dispose checks for that.
        /// </summary>
        private Timer tPageSource;
        /// <summary>
        /// Static, so it is shared by every instance of the form and Cef.Initialize runs at most
        /// once per process from AddNewTab.
        /// </summary>
        private static bool _isCefInitialized = false;
        private TabControl tabControl1;
        public Label lblStatus;

        /// <summary>
        /// Looks up the localized dialog titles, prompts and splash texts from
        /// ForBrowser.ForBrowserStrings in this assembly.
        /// </summary>
        private readonly ResourceManager LocRM = new ResourceManager("ForBrowser.ForBrowserStrings", typeof(FormBrowserChrome).Assembly);

        /// <summary>
        /// Makes the setup in Shown run only on the first call.
        /// </summary>
        private bool bFirstRun = true;
        /// <summary>
        /// Holds the last saved source for each tab index. An empty entry never equals a non-empty
        /// source, so the first source read for a tab is always written. btnCloseTab_Click removes
        /// the entry together with its tab.
        /// </summary>
        private List<string> lstPageSource = new List<string>();

        private IContainer components = null;

        public FormBrowserChrome()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The event can arrive off the UI thread, so the tab update is marshalled with Invoke.
        /// </summary>
        private void Chrome_TitleChanged(object sender, CefSharp.TitleChangedEventArgs e)
        {
            this.Invoke(new MethodInvoker(() =>
            {
                // The tab is the one that holds the browser raising the event.
                TabPage tabPage = ((Control)sender).Parent as TabPage;
                if (tabPage != null)
                {
                    // Tab text is cut to 20 characters plus "...". A 30-character title shows its
                    // first 20 characters followed by "...", and the tooltip keeps the full title.
                    if (e.Title.Length > 20)
                        tabPage.Text = e.Title.Substring(0, 20) +"...";
                    else
                        tabPage.Text = e.Title;

                    tabPage.ToolTipText = e.Title;

                    // During a capture, each tab whose title changes is set in bold.
                    if (bCaptureActive)
                        tabPage.Font = new Font(tabPage.Font, FontStyle.Bold);
                }
            }
            ));
        }

        /// <summary>
        /// Runs for a navigation in any tab, because every browser made in AddNewTab subscribes
        /// here.
        /// </summary>
        private void Chrome_AddressChanged(object sender, CefSharp.AddressChangedEventArgs e)
        {
            // The capture steps run on the UI thread, as the page source timer does, so the tabs,
            // the source list and the hash log are touched from one thread. They use the address
            // of the browser raising the event; the URL box follows the selected tab only.
            this.Invoke(new MethodInvoker(() =>
            {
                if (tabControl1.SelectedTab == ((Control)sender).Parent)
                    txtURL.Text = e.Address;

                if (bCaptureActive)
                {
                    // The address is placed into the GlobalWeb.sSplitUrl template and appended to
                    // the hash log.
                    GlobalWeb.sStrFileHash += string.Format(GlobalWeb.sSplitUrl, e.Address);
                    string sHost = new Uri(e.Address).Host;

                    // The certificate is fetched through sActiveProxy only when no file for that
                    // host exists yet. Its hashes are appended right after it is saved.
                    if (!File.Exists(GlobalWeb.sCurrentFolderSave + "\\" + sHost + ".cer"))
                    {
                        UtilWeb.SaveWebsiteCertificate(GlobalWeb.sCurrentFolderSave + "\\" + sHost + ".cer", e.Address, sActiveProxy);
                        GlobalWeb.sStrFileHash += UtilString.AddHashes(GlobalWeb.sCurrentFolderSave + "\\" + sHost + ".cer");
                    }

                    // Hosts are looked up once each.
                    if (!GlobalWeb.sHosts.Contains(sHost))
                    {
                        GlobalWeb.sHosts.Add(sHost);

                        // Count - 1 is the host just added above.
                        string sTmp = "nslookup " + GlobalWeb.sHosts[GlobalWeb.sHosts.Count - 1];

                        // The time, the command and its output go into the log inside the
                        // GlobalWeb.sSplitGeneric template.
                        string sRet = UtilWin.ExecuteCommandWithRet(sTmp, false);
                        GlobalWeb.sStrFileHash += string.Format(GlobalWeb.sSplitGeneric, DateTime.Now.ToString() + ": " + sTmp + "\r\n" + sRet);

                        using (WhoisLookup lookup = new Whois.WhoisLookup())
                        {
                            // These set the library-wide WhoisOptions defaults (UTF-8, 15 s
                            // timeout) before the lookup.
                            WhoisOptions.Defaults.Encoding = Encoding.UTF8;
                            WhoisOptions.Defaults.TimeoutSeconds = 15;

                            try
                            {
                                WhoisResponse response = lookup.Lookup(GlobalWeb.sHosts[GlobalWeb.sHosts.Count - 1].Replace("www.", ""));
                                GlobalWeb.sStrFileHash += string.Format(GlobalWeb.sSplitGeneric, DateTime.Now.ToString() + ": whois " + GlobalWeb.sHosts[GlobalWeb.sHosts.Count - 1].Replace("www.", "") + "\r\n" + response.Content);
                            }
                            catch (Exception ex)
                            {
                                GlobalWeb.sStrFileHash += string.Format(GlobalWeb.sSplitGeneric, DateTime.Now.ToString() + ": whois Exception " + GlobalWeb.sHosts[GlobalWeb.sHosts.Count - 1].Replace("www.", "") + "\r\n" + ex.Message);
                            }
                        }   
                    }

                    // Checks the new page's source at once instead of waiting for the next timer
                    // tick. The null arguments are not used by the handler.
                    TPageSource_Tick(null, null);
                }
            }
            ));
        }
                
        /// <summary>
        /// On the first show, registers the form with SetForm and starts the page source timer if
        /// Prop_Gen_PageSourceEvery is set.
        /// </summary>
        private void FormBrowserChrome_Shown(object sender, EventArgs e)
        {
            if (bFirstRun)
            {
                SetForm(this);

                if (!string.IsNullOrEmpty(GlobalVar.Prop_Gen_PageSourceEvery))
                {
                    double iSourceEvery = 1;

                    // The setting is a number of seconds, parsed with the current culture. Text
                    // that does not parse leaves the timer uncreated.
                    if (double.TryParse(GlobalVar.Prop_Gen_PageSourceEvery, out iSourceEvery))
                    {
                        tPageSource = new Timer();
                        // Seconds become milliseconds: "2.5" gives 2500 ms.
                        tPageSource.Interval = Convert.ToInt32(iSourceEvery * 1000);
                        tPageSource.Tick += TPageSource_Tick;
                        tPageSource.Enabled = true;
                    }
                }
                
                bFirstRun = false;
            }
        }

        /// <summary>
        /// Runs on the UI thread from the timer or from Chrome_AddressChanged. For each tab with an
        /// absolute address it reads the source and writes a new file only when the source differs
        /// from the last one saved for that index. Being async void, it returns to its caller at
        /// the first await, and the tabs are then read one after another.
        /// </summary>
        private async void TPageSource_Tick(object sender, EventArgs e)
        {
            if (bCaptureActive)
            {
                for (int i = 0; i < tabControl1.TabCount; i++)
                {
                    // A direct cast: every tab is expected to hold the browser as its first
                    // control.
                    CefSharp.WinForms.ChromiumWebBrowser chrome = (CefSharp.WinForms.ChromiumWebBrowser)tabControl1.TabPages[i].Controls[0];

                    Uri myUri;

                    // Tabs whose address is not an absolute URI, such as a blank new tab, are
                    // skipped.
                    if (Uri.TryCreate(chrome.Address, UriKind.Absolute, out myUri))
                    {
                        // The name holds a timestamp down to ten-thousandths of a second, the tab
                        // index and the host, e.g. "<time>_1_example.org_Source.html".
                        string sSaveFile = DateTime.Now.ToString("yyyy-dd-MM_HH-mm-ss.ffff") + "_" + i.ToString() + "_" + myUri.Host + "_Source.html";
                        
                        // Appends an empty entry so that index i can be read and compared below.
                        if (lstPageSource.Count < (i+1))
                            lstPageSource.Add(string.Empty);

                        string sHTML = await chrome.GetSourceAsync();

                        if (!string.IsNullOrEmpty(sHTML))
                        {
                            // A source that has not changed is not written again, so a static page
                            // polled every 2 s is saved once.
                            if (!lstPageSource[i].Equals(sHTML))
                            {
                                string sFullPath = Path.Combine(GlobalWeb.sCurrentFolderPageSource, sSaveFile);

                                // The hash line is computed from the string in memory and logged
                                // before the file is written.
                                GlobalWeb.sStrFileHash += DateTime.Now.ToString() + ": " + sFullPath + ", " + UtilString.CalculateHashesOnString(sHTML) + "\r\n";
                                File.WriteAllText(sFullPath, sHTML);

                                lstPageSource[i] = sHTML;
                            }
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// An empty box falls back to the default URL. Go loads into the selected tab, or creates
        /// the first tab when none exists.
        /// </summary>
        private void btnGo_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtURL.Text))
                txtURL.Text = GlobalVar.Prop_Gen_Url;

            if (tabControl1.TabCount > 0)
            {
                CefSharp.WinForms.ChromiumWebBrowser chrome = tabControl1.SelectedTab.Controls[0] as CefSharp.WinForms.ChromiumWebBrowser;
                if (chrome != null)
                    chrome.Load(txtURL.Text);
            }
            else
            {
                AddNewTab(txtURL.Text);
                // btnTorActivate is disabled once a browser exists. The proxy is passed to Cef
                // only when it is initialized in AddNewTab.
                btnTorActivate.Enabled = false;
            }   
        }

        /// <summary>
        /// Opens a blank tab and focuses the address box for typing.
        /// </summary>
        private void btnNewTab_Click(object sender, EventArgs e)
        {
            AddNewTab(string.Empty);
            txtURL.Focus();
        }

        /// <summary>
        /// Public, and also called in a loop by closeAllTabs. It closes the selected tab and drops
        /// the lstPageSource entry at the same index, so later entries stay aligned with later
        /// tabs.
        /// </summary>
        public void btnCloseTab_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                TabPage tabPage = tabControl1.SelectedTab;

                // The entry may not exist if no source was ever saved for this tab.
                if (lstPageSource.Count > tabControl1.SelectedIndex)
                    lstPageSource.RemoveAt(tabControl1.SelectedIndex);

                // Under Mono, removing the page that holds the focus (after a click in it or a
                // snapshot) throws; the focus goes to the address box first.
                txtURL.Focus();
                tabControl1.TabPages.Remove(tabPage);
                // Disposing the page also disposes its child controls, including the browser.
                tabPage.Dispose();

                // The box takes the address of whichever tab is selected after the removal.
                if (tabControl1.TabCount > 0)
                {
                    CefSharp.WinForms.ChromiumWebBrowser chrome = tabControl1.SelectedTab.Controls[0] as CefSharp.WinForms.ChromiumWebBrowser;

                    if (chrome != null)
                        txtURL.Text = chrome.Address;
                }
            }
        }

        /// <summary>
        /// The button stays disabled until GetScreenShots re-enables it at its end. GetScreenShots
        /// is async void, so this handler returns at its first await.
        /// </summary>
        private void btnSnapshot_Click(object sender, EventArgs e)
        {
            btnSnapshot.Enabled = false;
            GetScreenShots();
        }

        public void btnRefresh_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                CefSharp.WinForms.ChromiumWebBrowser chrome = tabControl1.SelectedTab.Controls[0] as CefSharp.WinForms.ChromiumWebBrowser;
                if (chrome != null)
                    chrome.Reload();
            }
        }

        private void btnForward_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                CefSharp.WinForms.ChromiumWebBrowser chrome = tabControl1.SelectedTab.Controls[0] as CefSharp.WinForms.ChromiumWebBrowser;
                if (chrome != null)
                {
                    // Navigates only when the browser reports history in that direction.
                    if (chrome.CanGoForward)
                        chrome.Forward();
                }
            }
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                CefSharp.WinForms.ChromiumWebBrowser chrome = tabControl1.SelectedTab.Controls[0] as CefSharp.WinForms.ChromiumWebBrowser;
                if (chrome != null)
                {
                    if (chrome.CanGoBack)
                        chrome.Back();
                }
            }
        }

        /// <summary>
        /// Order matters: every browser is closed and disposed first, then capture stops, and
        /// Cef.Shutdown runs last.
        /// </summary>
        private void btnCaptureStop_Click(object sender, EventArgs e)
        {
            closeAllTabs();

            txtURL.Text = string.Empty;

            StopCapture();

            Cef.Shutdown();
        }

        /// <summary>
        /// Lists the files in the relative "Script" folder, lets the user pick one, and runs its
        /// text in the selected tab. An empty choice runs nothing.
        /// </summary>
        private void btnScript_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {

                // Only bare file names are shown, and the path is rebuilt below as "Script/" plus
                // the choice.
                string[] arrFiles = Directory.GetFiles("Script").Select(file => Path.GetFileName(file)).ToArray();
                FormDialogComboBox fdcb = new FormDialogComboBox(LocRM.GetString("Javascript.Select.Title"), LocRM.GetString("Javascript.Select.Msg"), arrFiles);
                fdcb.ShowDialog();

                if (!string.IsNullOrEmpty(fdcb.sRet))
                {
                    string sScript = File.ReadAllText("Script/" + fdcb.sRet);

                    CefSharp.WinForms.ChromiumWebBrowser chrome = tabControl1.SelectedTab.Controls[0] as CefSharp.WinForms.ChromiumWebBrowser;
                    if (chrome != null)
                    {
                        chrome.ExecuteScriptAsync(sScript);
                    }
                }
            }
        }

        private void btnScriptStop_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                CefSharp.WinForms.ChromiumWebBrowser chrome = tabControl1.SelectedTab.Controls[0] as CefSharp.WinForms.ChromiumWebBrowser;
                if (chrome != null)
                {
                    // Calls the StopScript function that the script run before defines in the page.
                    chrome.ExecuteScriptAsync("StopScript();");
                }
            }
        }

        /// <summary>
        /// Keeps the address box on the selected tab and, during a capture, logs the address of the
        /// tab switched to. With no tab selected the box is cleared.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl1.SelectedTab != null)
            {
                if (tabControl1.SelectedTab.Controls.Count > 0)
                {
                    CefSharp.WinForms.ChromiumWebBrowser chrome = tabControl1.SelectedTab.Controls[0] as CefSharp.WinForms.ChromiumWebBrowser;

                    if (chrome != null)
                    {
                        txtURL.Text = chrome.Address;

                        if (bCaptureActive)
                        {
                            GlobalWeb.sStrFileHash += string.Format(GlobalWeb.sSplitUrl, txtURL.Text);
                        }                        
                    }
                }
            }

            else
                txtURL.Text = string.Empty;
        }

        /// <summary>
        /// Tabs are closed on form close only when no capture is active.
        /// </summary>
        private void FormBrowserChrome_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!bCaptureActive)
                closeAllTabs();
        }

        /// <summary>
        /// Adds and selects a tab before creating the browser, because the browser's Parent is
        /// SelectedTab. The first call in the process also initializes Cef.
        /// </summary>
        public void AddNewTab(string sUrl)
        {
            TabPage tabPage = new TabPage();
            tabPage.Text = "New Tab";
            tabControl1.TabPages.Add(tabPage);
            tabControl1.SelectTab(tabControl1.TabCount - 1);

            if (!_isCefInitialized)
            {
                // The cache folder "FBCCP" is resolved against the current directory. It is
                // deleted and recreated so the process starts with an empty cache. A failed delete
                // is logged, and startup goes on with the existing folder.
                string sCachePath = Path.GetFullPath("FBCCP");

                if (Directory.Exists(sCachePath))
                {
                    try
                    {
                        Directory.Delete(sCachePath, true);
                    }
                    catch(Exception ex)
                    {
                        OLog.Log(LogTarget.File, "ERROR: " + ex.Message, true);
                    }
                }

                CefSettings settings = new CefSettings();
                Directory.CreateDirectory(sCachePath);
                settings.CachePath = sCachePath;
                // Chromium writes TLS session secrets to GlobalWeb.sCurrentFileSSLKeys.
                settings.CefCommandLineArgs.Add("ssl-key-log-file", GlobalWeb.sCurrentFileSSLKeys);

                // The proxy is set only when FormTor is open: its proxy URL if Tor is active,
                // otherwise an empty proxy-server. With the form closed, no proxy argument is
                // added.
                FormTor fTor = (FormTor)UtilForm.IsFormOpen("FormTor");
                if (fTor != null)
                {
                    if (fTor.bTorIsActive)
                    {
                        settings.CefCommandLineArgs.Add("proxy-server", fTor.sProxyUrl);
                    }
                    else
                    {
                        settings.CefCommandLineArgs.Add("proxy-server", string.Empty);
                    }
                }

                Cef.Initialize(settings);
                _isCefInitialized = true;
            }
            // A null request context makes the browser use the global one.
            CefSharp.WinForms.ChromiumWebBrowser chrome = new CefSharp.WinForms.ChromiumWebBrowser(sUrl, (IRequestContext)null)
            {
                Parent = tabControl1.SelectedTab,
                Dock = DockStyle.Fill,
            };
            
            txtURL.Text = sUrl;

            chrome.Parent = tabControl1.SelectedTab;
            chrome.Dock = DockStyle.Fill;

            chrome.RequestHandler = new CustomRequestHandler();

            // Every browser shares these two handlers, which find their own tab through
            // sender.Parent.
            chrome.AddressChanged += Chrome_AddressChanged;
            chrome.TitleChanged += Chrome_TitleChanged;
            chrome.LifeSpanHandler = new CustomLifeSpanHandler();
            chrome.MenuHandler = new CustomContextMenuHandler(this);
            chrome.DisplayHandler = new CustomDisplayHandler();
        }
                
        /// <summary>
        /// In order, this marks a snapshot in the log, saves every monitor as a JPEG, and saves the
        /// selected tab's source. It then asks for a height limit and scrolls once to count steps.
        /// After returning to the start it scrolls again, saving a bitmap and a source per step. It
        /// restores the scroll position, saves a full-page PNG, closes the splash and re-enables
        /// the button.
        /// </summary>
        private async void GetScreenShots()
        {
            GlobalWeb.sStrFileHash += GlobalWeb.sSplitScreenshot;

            List<Bitmap> bmps = new List<Bitmap>();
            
            // Monitors are grabbed before the splash is shown, so the splash is not in them.
            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                bmps.Add(UtilWin.CaptureScreens(true, i));
            }

            FormSplash fs = new FormSplash();
            fs.Show();
            fs.SetMessage(LocRM.GetString("SnapshotSaving.Splash"));

            // Folder precedence: the capture folder during a capture, then the configured path,
            // then the desktop.
            string sSaveFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            
            if (!string.IsNullOrEmpty(GlobalVar.Prop_Gen_ScreenShotPath))
                sSaveFolder = GlobalVar.Prop_Gen_ScreenShotPath;

            if (bCaptureActive)
                sSaveFolder = GlobalWeb.sCurrentFolderScreenShot;

            // Ticks keep names unique within one second. Two monitors give
            // "..._Screen_<ticks>_s_0.jpg" and "..._s_1.jpg".
            string sSaveFile = DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Screen_" + DateTime.Now.Ticks.ToString() + ".jpg";

            for (int i = 0; i < bmps.Count; i++)
            {
                string sFilename = sSaveFile.Replace(".jpg", "_s_" + i.ToString() + ".jpg");
                // GDI+ takes the path as given (MONO_IOMAP does not reach it), so the capture
                // folder's backslashes become separators.
                bmps[i].Save(Path.Combine(sSaveFolder, sFilename).Replace('\\', Path.DirectorySeparatorChar));
                bmps[i].Dispose();
                // Hashes are taken from the file saved on disk.
                GlobalWeb.sStrFileHash += UtilString.AddHashes(Path.Combine(sSaveFolder, sFilename));
            }

            if (tabControl1.SelectedTab != null)
            {
                CefSharp.WinForms.ChromiumWebBrowser chrome = tabControl1.SelectedTab.Controls[0] as CefSharp.WinForms.ChromiumWebBrowser;

                if (chrome != null)
                {
                    sSaveFile = DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Source.html";
                    // SavePageSource is async void and is not awaited, so the file is written
                    // later while this method goes on.
                    SavePageSource(chrome, Path.Combine(sSaveFolder, sSaveFile));

                    sSaveFile = DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Pags.bmp";

                    List<string> lstScreenshotHeightOptions = new List<string>();
                    // The options are 1 to 10 times the browser height: a 700 px browser offers
                    // 700, 1400 and so on up to 7000.
                    for (int i = 1; i < 11; i++)
                        lstScreenshotHeightOptions.Add((i * chrome.Height).ToString());

                    string sTitle = LocRM.GetString("ScreenshotHeight.Title");
                    string sMsg = LocRM.GetString("ScreenshotHeight.Msg");

                    FormDialogComboBox dlgCb = new FormDialogComboBox(sTitle, sMsg, lstScreenshotHeightOptions.ToArray());
                    dlgCb.ShowDialog();

                    // 2000 applies when the dialog returns nothing. Non-numeric text would make
                    // TryParse leave 0, which allows no steps.
                    int iMaxHeight = 2000;
                    if (!string.IsNullOrEmpty(dlgCb.sRet))
                        int.TryParse(dlgCb.sRet, out iMaxHeight);

                    // Get position
                    string script = @"
                        (function () {
                            return document.documentElement.scrollTop;
                        })();";

                    // The starting scroll position is saved for the two restores. A fraction is
                    // cut at the '.', so "812.5" becomes 812.
                    CefSharp.JavascriptResponse result = await chrome.EvaluateScriptAsync(script);

                    string sResult = string.Format("{0}", result.Result);
                    if (sResult.Contains("."))
                        sResult = sResult.Substring(0, sResult.IndexOf("."));

                    decimal iCurrentScrollPos = Convert.ToDecimal(sResult); 

                    int iTotalStep = 0;
                    int iHeightTotal = 0;

                    string scriptDocEnd = @"
                        (function () {
                            //return (window.innerHeight + Math.round(window.scrollY)) >= document.body.offsoetHeight;
                            var scrollableHeight = document.documentElement.scrollHeight - window.innerHeight;
                            return window.scrollY >= scrollableHeight;
                        })();";

                    // The bool result formats as "True" or "False", hence the ToLower comparisons.
                    // True means the page is scrolled to its bottom.
                    CefSharp.JavascriptResponse ResultDocEnd = await chrome.EvaluateScriptAsync(scriptDocEnd);
                    string sResultDocEnd = string.Format("{0}", ResultDocEnd.Result);
                    // This pass only counts steps for the "n/total" splash text. It stops at the
                    // page end or at the height limit: with a 700 px browser and a 2000 limit it
                    // stops after 3 steps (700, 1400, 2100).
                    while (sResultDocEnd.ToLower().Equals("false") && iHeightTotal < iMaxHeight)
                    {
                        iTotalStep++;
                        iHeightTotal += chrome.Height;

                        await Task.Delay(125);
                        // Each scroll moves a viewport minus 115 px, so consecutive views overlap
                        // by 115 px. ExecuteScriptAsync does not wait for the script, hence the
                        // delays around it.
                        chrome.ExecuteScriptAsync("document.documentElement.scrollTop += window.innerHeight-115;");
                        await Task.Delay(125);

                        ResultDocEnd = await chrome.EvaluateScriptAsync(scriptDocEnd);
                        sResultDocEnd = string.Format("{0}", ResultDocEnd.Result);

                        int iCntTrue = 0;
                        // At the bottom the check repeats up to 5 times, 1 s apart. If the page
                        // grows meanwhile, the flag turns false and the outer loop keeps
                        // scrolling.
                        while(sResultDocEnd.ToLower().Equals("true") && iCntTrue < 5)
                        {
                            await Task.Delay(1000);
                            
                            ResultDocEnd = await chrome.EvaluateScriptAsync(scriptDocEnd);
                            sResultDocEnd = string.Format("{0}", ResultDocEnd.Result);

                            iCntTrue++;
                        }
                    }
                    
                    int iStep = 1;

                    // Return Position
                    await Task.Delay(500);

                    // Scrolls back to the saved position so the capture pass starts where the user
                    // was.
                    script = "document.documentElement.scrollTop=" + iCurrentScrollPos.ToString() + ";";
                    chrome.ExecuteScriptAsync(script);

                    await Task.Delay(500);

                    ResultDocEnd = await chrome.EvaluateScriptAsync(scriptDocEnd);
                    sResultDocEnd = string.Format("{0}", ResultDocEnd.Result);

                    fs.SetMessage(LocRM.GetString("SnapshotSaving.Splash").Replace("...", " " + iStep.ToString() + "/" + iTotalStep.ToString() + "..."));
                    int iHeight = 0;
                    bool bDocEndSaved = false;
                    // Capture pass: one bitmap and one source file per step until the step at the
                    // page end is saved, or the height limit. iTotalStep > 0 skips pages that did
                    // not scroll in the first pass.
                    while ((sResultDocEnd.ToLower().Equals("false") || !bDocEndSaved) && iHeight < iMaxHeight && iTotalStep > 0)
                    {                        
                        // Taken from the state before this step's grab, so the step at the page
                        // end is captured once and the next check ends the loop.
                        bDocEndSaved = sResultDocEnd.ToLower().Equals("true");
                        await Task.Delay(500);
                        // The splash is hidden so it does not appear in the component screenshot.
                        fs.Hide();
                        // The grab waits until the screen is painted again without the splash.
                        await Task.Delay(500);

                        chrome.Focus();

                        Bitmap bmp = UtilWin.TakeComponentScreenShot(chrome);

                        // The name carries the step and the offset: starting at 300 with a 700 px
                        // browser, step 2 gives "..._Pags_s_2_px_1000.bmp".
                        string sFilename = sSaveFile.Replace(".bmp", "_s_" + iStep.ToString() + "_px_" + (iHeight + iCurrentScrollPos).ToString() + ".bmp");
                        bmp.Save(Path.Combine(sSaveFolder, sFilename).Replace('\\', Path.DirectorySeparatorChar));
                        bmp.Dispose();
                        GlobalWeb.sStrFileHash += UtilString.AddHashes(Path.Combine(sSaveFolder, sFilename));

                        string sSourceHTMLFile = sSaveFile.Replace(".bmp", "_s_" + iStep.ToString() + "_px_" + (iHeight + iCurrentScrollPos).ToString() + "_src.html");                        
                        SavePageSource(chrome, Path.Combine(sSaveFolder, sSourceHTMLFile));

                        // Once iHeight reaches the limit there is no further scroll, and the loop
                        // condition ends the pass.
                        iHeight += chrome.Height;

                        if (iHeight < iMaxHeight)
                        {
                            await Task.Delay(250);
                            chrome.ExecuteScriptAsync("document.documentElement.scrollTop += window.innerHeight-115;");
                            await Task.Delay(250);

                            iStep++;
                            fs.SetMessage(LocRM.GetString("SnapshotSaving.Splash").Replace("...", " " + iStep.ToString() + "/" + iTotalStep.ToString() + "..."));
                            fs.Show();

                            ResultDocEnd = await chrome.EvaluateScriptAsync(scriptDocEnd);
                            sResultDocEnd = string.Format("{0}", ResultDocEnd.Result);
                        }                                                
                    }

                    // Return Position
                    script = "document.documentElement.scrollTop=" + iCurrentScrollPos.ToString() + ";";
                    chrome.ExecuteScriptAsync(script);

                    await Task.Delay(500);
                    fs.SetMessage(LocRM.GetString("SnapshotSaving.Splash"));
                    fs.Show();

                    await Task.Delay(500);
                    fs.SetMessage(LocRM.GetString("SnapshotSaving.Splash"));
                    fs.Show();

                    // The full-page PNG is awaited, so it is saved before the splash closes.
                    await GetScreenShotAsync();
                }
            }

            fs.Close();

            btnSnapshot.Enabled = true;
        }

        /// <summary>
        /// Empty source writes nothing. The hash line is logged before the write. As async void it
        /// cannot be awaited by callers.
        /// </summary>
        private async void SavePageSource(CefSharp.WinForms.ChromiumWebBrowser chrome, string sTargetFilename)
        {
            string sHTML = await chrome.GetSourceAsync();
            if (!string.IsNullOrEmpty(sHTML))
            {
                GlobalWeb.sStrFileHash += DateTime.Now.ToString() + ": " + sTargetFilename + ", " + UtilString.CalculateHashesOnString(sHTML) + "\r\n";
                File.WriteAllText(sTargetFilename, sHTML);
            }
        }

        /// <summary>
        /// Uses the DevTools screenshot with a viewport set to the whole content size and
        /// captureBeyondViewport, giving one PNG of the full page. Errors are logged to file and
        /// not rethrown.
        /// </summary>
        private async Task GetScreenShotAsync()
        {
            if (tabControl1.SelectedTab != null)
            {
                CefSharp.WinForms.ChromiumWebBrowser chrome = tabControl1.SelectedTab.Controls[0] as CefSharp.WinForms.ChromiumWebBrowser;
                if (chrome != null)
                {
                    try
                    {
                        DomRect contentSize = await chrome.GetContentSizeAsync();
                        Viewport viewPort = new Viewport
                        {
                            Width = contentSize.Width,
                            Height = contentSize.Height,
                            Scale = 1
                        };
                        byte[] data = await chrome.CaptureScreenshotAsync(CaptureScreenshotFormat.Png, viewport: viewPort, captureBeyondViewport: true, fromSurface: true);

                        // The desktop path is built first and replaced by the capture screenshot
                        // folder during a capture.
                        string screenshotPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Browser_" + DateTime.Now.Ticks.ToString() + ".png");

                        if (bCaptureActive)
                            screenshotPath = Path.Combine(GlobalWeb.sCurrentFolderScreenShot, DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Browser_" + DateTime.Now.Ticks.ToString() + ".png");

                        File.WriteAllBytes(screenshotPath, data);

                        GlobalWeb.sStrFileHash += UtilString.AddHashes(screenshotPath);
                    }
                    catch (Exception ex)
                    {
                        OLog.Log(LogTarget.File, "ERROR: " + ex.Message, true);
                    }
                }
            }            
        }

        /// <summary>
        /// Each iteration closes the currently selected tab through btnCloseTab_Click, which also
        /// trims lstPageSource. Counting down keeps index i valid as the tab count falls.
        /// </summary>
        private void closeAllTabs()
        {
            for (int i = tabControl1.TabCount - 1; i >= 0; i--)
            {
                CefSharp.WinForms.ChromiumWebBrowser chrome = tabControl1.TabPages[i].Controls[0] as CefSharp.WinForms.ChromiumWebBrowser;
                if (chrome != null)
                {
                    btnCloseTab_Click(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// With tabs open, asks whether to close them and closes them all on Yes.
        /// </summary>
        private void btnCaptureStart_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                if (MessageBox.Show(
                    LocRM.GetString("TabsOpened.Msg"), 
                    LocRM.GetString("TabsOpened.Title"), 
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) 
                    == DialogResult.Yes)
                {
                    closeAllTabs();
                }
            }
        }

        /// <summary>
        /// Enter in the address box acts as Go. The null EventArgs is not read by btnGo_Click.
        /// </summary>
        private void txtURL_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                btnGo_Click(sender, null);
        }

        protected override void Dispose(bool disposing)
        {            
            // The page source timer is made in Shown, outside the components.
            if (disposing && tPageSource != null)
                tPageSource.Dispose();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the inherited buttons and address box to this class's handlers, and places
        /// tabControl1 and lblStatus in the inherited panel2. Layout and text come from the form's
        /// resources through ApplyResources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBrowserChrome));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.lblStatus = new System.Windows.Forms.Label();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCloseTab
            // 
            this.btnCloseTab.Click += new System.EventHandler(this.btnCloseTab_Click);
            // 
            // btnNewTab
            // 
            this.btnNewTab.Click += new System.EventHandler(this.btnNewTab_Click);
            // 
            // btnSnapshot
            // 
            this.btnSnapshot.Click += new System.EventHandler(this.btnSnapshot_Click);
            // 
            // btnGo
            // 
            this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // txtURL
            // 
            resources.ApplyResources(this.txtURL, "txtURL");
            this.txtURL.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtURL_KeyUp);
            // 
            // btnForward
            // 
            this.btnForward.Click += new System.EventHandler(this.btnForward_Click);
            // 
            // btnBack
            // 
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lblStatus);
            this.panel2.Controls.Add(this.tabControl1);
            // 
            // btnCaptureStop
            // 
            this.btnCaptureStop.Click += new System.EventHandler(this.btnCaptureStop_Click);
            // 
            // btnScript
            // 
            this.btnScript.Click += new System.EventHandler(this.btnScript_Click);
            // 
            // btnScriptStop
            // 
            this.btnScriptStop.Click += new System.EventHandler(this.btnScriptStop_Click);
            // 
            // btnCaptureStart
            // 
            this.btnCaptureStart.Click += new System.EventHandler(this.btnCaptureStart_Click);
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // lblStatus
            // 
            resources.ApplyResources(this.lblStatus, "lblStatus");
            this.lblStatus.Name = "lblStatus";
            // 
            // FormBrowserChrome
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "FormBrowserChrome";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormBrowserChrome_FormClosing);
            this.Shown += new System.EventHandler(this.FormBrowserChrome_Shown);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
