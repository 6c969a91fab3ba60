/*
 * Runs a tabbed WebView2 browser and, while bCaptureActive is set, records what it sees into the
 * shared GlobalWeb log strings and folders. AddNewTab builds a tab. InitializeAsync binds the
 * tab's WebView2 to one static environment, whose profile folder is emptied and whose proxy and
 * key-log arguments are fixed when that environment is first created. A continuation on the UI
 * thread then registers preload scripts and navigates. If capture is on when a tab is created,
 * handlers attached then log its requests and responses, save response bodies as files and gather
 * certificate, nslookup and whois text for each new host; the timer or a title change saves
 * changed page sources per tab. lstPageSource is kept aligned with tab indices, so closing a tab
 * removes the entry at the same index.
 */
namespace ForBrowser
{
    #region usings
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.Json;
    using System.Text.Json.Nodes;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using ForBrowser.Utils;
    using Microsoft.Web.WebView2.Core;
    using Microsoft.Web.WebView2.WinForms;
    using Whois;
    using IOPath = System.IO.Path;
    using Path = System.IO.Path;
    #endregion

    /// <summary>
    /// txtURL, panel2, the buttons, bCaptureActive and sActiveProxy are inherited from
    /// FormBrowserBase. Each tab page holds its WebView2 as Controls[0], and the handlers below
    /// read the browser from that slot.
    /// </summary>
    public class FormBrowserWebView2 : FormBrowserBase
    {
        #region private
        /// <summary>
        /// Created in FormWebView2_Shown only when the page-source interval setting parses as a
        /// number, so it stays null otherwise.
        /// </summary>
        private System.Windows.Forms.Timer tPageSource;
        private System.Windows.Forms.TabControl tabControl1;
        /// <summary>
        /// Makes the setup in FormWebView2_Shown run on the first show only; later Shown events
        /// skip it.
        /// </summary>
        private bool bFirstRun = true;
        /// <summary>
        /// Supplies the localized splash, dialog and message box texts, looked up by key from the
        /// ForBrowser.ForBrowserStrings resources.
        /// </summary>
        readonly System.Resources.ResourceManager LocRM = new System.Resources.ResourceManager("ForBrowser.ForBrowserStrings", typeof(FormBrowserWebView2).Assembly);
        /// <summary>
        /// Last saved page source per tab, where entry i belongs to tab i. TPageSource_Tick pads it
        /// with empty strings, btnCloseTab_Click removes the closed tab's entry and closeAllTabs
        /// clears it, so the indices stay in step with the tab order.
        /// </summary>
        private List<string> lstPageSource = new List<string>();
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region static
        /// <summary>
        /// One environment for every WebView2 created by any instance of this form in the process.
        /// Once it is set, later tabs reuse it, so the proxy and key-log arguments chosen at
        /// creation apply to all of them.
        /// </summary>
        private static CoreWebView2Environment _webView2Environment;
        #endregion

        #region constructor
        /// <summary>
        /// Only builds the designer controls; no browser exists until AddNewTab creates the first
        /// tab.
        /// </summary>
        public FormBrowserWebView2()
        {
            InitializeComponent();
        }
        #endregion

        #region load/init/close
        /// <summary>
        /// Initializes the WebView2 control of a tab, creating the shared environment on first use
        /// </summary>
        private async Task InitializeAsync(WebView2 objWebView)
        {
            // A control that is already bound returns here, so the event handlers below are never
            // attached to it a second time.
            if (objWebView.CoreWebView2 != null) return;

            // ✅ Creazione o riutilizzo dell’environment condiviso
            if (_webView2Environment == null)
            {
                // The WebView2 profile folder sits at the root of the drive holding the
                // executable. For example, an exe in C:\Tools\ForBrowser uses C:\FBWV2E. This
                // assembly is the executable; the entry assembly is null in a second AppDomain.
                FileInfo f = new FileInfo(IOPath.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                // GetPathRoot keeps the trailing separator, for example "C:\", so the
                // concatenation gives "C:\FBWV2E" with no extra separator needed.
                string drive = IOPath.GetPathRoot(f.FullName);
                string sPathWebView2Exe = drive + "FBWV2E";

                // Logica di pulizia
                if (!Directory.Exists(sPathWebView2Exe))
                {
                    Directory.CreateDirectory(sPathWebView2Exe);
                }
                else
                {
                    DirectoryInfo di = new DirectoryInfo(sPathWebView2Exe);
                    foreach (FileInfo file in di.EnumerateFiles())
                        file.Delete();
                    // Subfolders are deleted one by one; a failure is logged and the loop goes on
                    // with the next folder.
                    foreach (DirectoryInfo dir in di.EnumerateDirectories())
                    {
                        try { dir.Delete(true); }
                        catch (Exception ex) { OLog.Log(LogTarget.File, "ERROR: " + ex.Message, true); }
                    }
                }

                // The key-log path is quoted so that a path with spaces stays one browser
                // argument.
                var options = new CoreWebView2EnvironmentOptions
                {
                    AdditionalBrowserArguments =
                        $"--ssl-key-log-file=\"{GlobalWeb.sCurrentFileSSLKeys}\"",
                };

                // Se serve Proxy, UNICO PUNTO DI CREAZIONE
                var ft = (FormTor)UtilForm.IsFormOpen("FormTor");
                // The proxy is added only when FormTor is open and reports Tor active at the
                // moment the environment is first created; a later change of Tor state does not
                // reach this environment.
                if (ft != null && ft.bTorIsActive)
                    options.AdditionalBrowserArguments += $" --proxy-server={ft.sProxyUrl}";

                // With a null first argument, CreateAsync uses the installed WebView2 runtime, and
                // the cleaned folder serves as the user data folder.
                try
                {
                    _webView2Environment = await CoreWebView2Environment.CreateAsync(null, sPathWebView2Exe, options);
                }
                catch (COMException ex)
                {
                    OLog.Log(LogTarget.File, "ERROR during WebView2 environment initialization: " + ex.Message, true);
                    // Rethrowing after logging leaves _webView2Environment null, so the next tab
                    // tries again, and it faults the returned task so AddNewTab shows its error
                    // message.
                    throw;
                }
            }

            // After this await CoreWebView2 is non-null and the control shares the static
            // environment.
            await objWebView.EnsureCoreWebView2Async(_webView2Environment);

            // The title and source handlers feed the tab caption, the address box and the per-host
            // capture steps; the context menu handler swaps the new-window item for a new-tab
            // item.
            objWebView.CoreWebView2.DocumentTitleChanged += DocumentTitleChanged;
            objWebView.CoreWebView2.SourceChanged += CoreWebView2_SourceChanged;
            objWebView.CoreWebView2.ContextMenuRequested += CoreWebView2_ContextMenuRequested;

            // Capture handlers are attached only if capture is on when the tab is created; a tab
            // opened earlier never logs requests or responses, even after capture starts.
            if (bCaptureActive)
            {
                string filter = "*";
                // The "*" filter with the All context makes WebResourceRequested fire for every
                // resource the page loads, not only the main document.
                objWebView.CoreWebView2.AddWebResourceRequestedFilter(filter, CoreWebView2WebResourceContext.All);
                objWebView.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
                objWebView.CoreWebView2.WebResourceResponseReceived += CoreWebView2_WebResourceResponseReceived;
            }

            // Setting Handled without a NewWindow cancels the popup; the target URI opens as a new
            // tab of this form instead.
            objWebView.CoreWebView2.NewWindowRequested += (sender, args) =>
            {
                args.Handled = true;
                AddNewTab(args.Uri);
            };
        }
        /// <summary>
        /// Unlike InitializeAsync, this creates a new environment and wipes the profile folder on
        /// every call and reads the entry assembly location. Being async void, its callers continue
        /// before initialization ends.
        /// </summary>
        private async void InitializeAsync_v0(WebView2 objWebView)
        {
            // For example, an entry assembly in D:\App\bin gives the folder D:\FBWV2E.
            FileInfo f = new FileInfo(IOPath.GetDirectoryName(Assembly.GetEntryAssembly().Location));
            string drive = IOPath.GetPathRoot(f.FullName);
            string sPathWebView2Exe = drive + "FBWV2E";

            // Logica di pulizia
            if (!Directory.Exists(sPathWebView2Exe))
                Directory.CreateDirectory(sPathWebView2Exe);
            else
            {
                DirectoryInfo di = new DirectoryInfo(sPathWebView2Exe);
                foreach (FileInfo file in di.EnumerateFiles())
                    file.Delete();
                foreach (DirectoryInfo dir in di.EnumerateDirectories())
                {
                    try { dir.Delete(true); }
                    catch (Exception ex) { OLog.Log(LogTarget.File, "ERROR: " + ex.Message, true); }
                }
            }

            // The proxy choice depends first on btnTorNewIdentity.Enabled and then on FormTor
            // being open and active; only that path adds the proxy argument.
            if (btnTorNewIdentity.Enabled)
            {
                var ft = (FormTor)UtilForm.IsFormOpen("FormTor");
                if (ft != null)
                {
                    if (ft.bTorIsActive)
                    {
                        var options = new CoreWebView2EnvironmentOptions
                        {
                            AdditionalBrowserArguments = "--proxy-server=" + ft.sProxyUrl,
                        };
                        var env = await CoreWebView2Environment.CreateAsync(null, sPathWebView2Exe, options);
                        await objWebView.EnsureCoreWebView2Async(env);
                    }
                    else
                    {
                        var env = await CoreWebView2Environment.CreateAsync(null, sPathWebView2Exe, null);
                        await objWebView.EnsureCoreWebView2Async(env);
                    }
                }
            }
            else
            {
                var env = await CoreWebView2Environment.CreateAsync(null, sPathWebView2Exe, null);
                await objWebView.EnsureCoreWebView2Async(env);
            }

            objWebView.CoreWebView2.DocumentTitleChanged += DocumentTitleChanged;
            objWebView.CoreWebView2.SourceChanged += CoreWebView2_SourceChanged;
            objWebView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            objWebView.CoreWebView2.ContextMenuRequested += CoreWebView2_ContextMenuRequested;

            if (bCaptureActive)
            {
                string filter = "*";
                objWebView.CoreWebView2.AddWebResourceRequestedFilter(filter, CoreWebView2WebResourceContext.All);
                objWebView.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
                objWebView.CoreWebView2.WebResourceResponseReceived += CoreWebView2_WebResourceResponseReceived;
            }

            // This lambda loads the requested window into the same CoreWebView2 and marks the
            // event handled.
            objWebView.CoreWebView2.NewWindowRequested += (sender, args) =>
            {
                args.NewWindow = objWebView.CoreWebView2;
                args.Handled = true;
            };
        }

        /// <summary>
        /// Works on the menu WebView2 builds for the right-click. The item named
        /// "openLinkInNewWindow" is removed and, for a link, an "Open in new tab" command is
        /// appended that opens the link through AddNewTab.
        /// </summary>
        private void CoreWebView2_ContextMenuRequested(object sender, CoreWebView2ContextMenuRequestedEventArgs e)
        {
            var menuList = e.MenuItems;
            // The environment used for the new menu item is taken from the selected tab's control;
            // since every tab shares _webView2Environment, any tab's environment serves.
            var c = tabControl1.SelectedTab.Controls[0] as WebView2;
            // Verifica se il menù contiene l'opzione "Apri il collegamento in una nuova finestra" (Edge)
            // se superiore ad altri items crea exception
            if (c != null)
            {
                // Only the first match is removed, and the break ends the loop right after
                // RemoveAt so the shifted indices are never visited.
                for (int idx = 0; idx < menuList.Count; idx++)
                {
                    if (menuList[idx].Name == "openLinkInNewWindow")
                    {
                        menuList.RemoveAt(idx);   // Rimuove l'opzione
                        break;
                    }
                }

                // Se il menù contiene un link, aggiungiamo l'opzione "Apri in nuova scheda"
                if (e.ContextMenuTarget.HasLinkUri)
                {
                    // A null icon stream creates a text-only item; Command makes it raise
                    // CustomItemSelected when chosen.
                    var openInNewTabItem = c.CoreWebView2.Environment.CreateContextMenuItem("Open in new tab", null, CoreWebView2ContextMenuItemKind.Command);

                    // Associa l'azione custom
                    openInNewTabItem.CustomItemSelected += (send, args) =>
                {
                    // The link comes from the menu's event arguments captured by this lambda, so
                    // it is the link that was right-clicked when the menu opened.
                    var link = e.ContextMenuTarget.LinkUri.ToString();
                    AddNewTab(link);
                };

                    // Aggiunge l'opzione al menù
                    menuList.Insert(menuList.Count, openInNewTabItem);
                }
            }
        }
        /// <summary>
        /// Handled set to true suppresses the separate window; the URI opens through AddNewTab.
        /// </summary>
        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Gestisce l'evento NewWindowRequested opsit.
            e.Handled = true;
            // Chiamata a AddNewTab passando il link
            AddNewTab(e.Uri);
        }
        /// <summary>
        /// Runs on each source change while capture is on, but works on the selected tab's browser
        /// rather than the sender. It saves the host's certificate once and, the first time a host
        /// is seen, appends nslookup and whois output to the hash log.
        /// </summary>
        private void CoreWebView2_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            if (bCaptureActive)
            {
                if (tabControl1.TabCount > 0)
                {
                    var webView = tabControl1.SelectedTab.Controls[0] as WebView2;

                    // A tab still initializing has no CoreWebView2 and is skipped.
                    if (webView != null && webView.CoreWebView2 != null)
                    {
                        // Verify certificate host if not already saved
                        if (!File.Exists(GlobalWeb.sCurrentFolderSave + "\\" + new Uri(webView.CoreWebView2.Source).Host + ".cer"))
                        {
                            UtilWeb.SaveWebsiteCertificate2(GlobalWeb.sCurrentFolderSave + "\\" + new Uri(webView.CoreWebView2.Source).Host + ".cer", new Uri(webView.CoreWebView2.Source).Host, sActiveProxy);
                            GlobalWeb.sStrFileHash += UtilString.AddHashes(GlobalWeb.sCurrentFolderSave + "\\" + new Uri(webView.CoreWebView2.Source).Host + ".cer");
                        }
                        // Make host resolution if not already resolved
                        if (!GlobalWeb.sHosts.Contains(new Uri(webView.CoreWebView2.Source).Host))
                        {
                            // The host is recorded before the lookups, so a failed whois is not
                            // retried on later navigations to the same host.
                            GlobalWeb.sHosts.Add(new Uri(webView.CoreWebView2.Source).Host);
                            string sCmd = "nslookup " + GlobalWeb.sHosts[GlobalWeb.sHosts.Count - 1];
                            string sCmdResult = GlobalWeb.sHosts[GlobalWeb.sHosts.Count - 1].IndexOfAny("&|<>^\"%();` \t\r\n".ToCharArray()) < 0
                                ? UtilWin.ExecuteCommandWithRet(sCmd, false)
                                : "invalid host";
                            // sSplitGeneric is a format string whose placeholder receives the
                            // timestamp, the command and its output.
                            GlobalWeb.sStrFileHash += string.Format(GlobalWeb.sSplitGeneric, DateTime.Now.ToString() + ": " + sCmd + "\r\n" + sCmdResult);
                            using (var whois = new WhoisLookup())
                            {
                                try
                                {
                                    // These assign the library-wide defaults, so they apply to
                                    // every later WhoisLookup as well as this one.
                                    WhoisOptions.Defaults.Encoding = System.Text.Encoding.UTF8;
                                    WhoisOptions.Defaults.TimeoutSeconds = 15;

                                    var response = whois.Lookup(GlobalWeb.sHosts[GlobalWeb.sHosts.Count - 1].Replace("www.", ""));
                                    GlobalWeb.sStrFileHash += string.Format(GlobalWeb.sSplitGeneric, DateTime.Now.ToString() + ": whois " + GlobalWeb.sHosts[GlobalWeb.sHosts.Count - 1].Replace("www.", "") + "\r\n" + response.Content);
                                }
                                catch (Exception ex)
                                {
                                    // A failed whois is written to the hash log with its message
                                    // instead of propagating, so the handler finishes normally.
                                    GlobalWeb.sStrFileHash += string.Format(GlobalWeb.sSplitGeneric, DateTime.Now.ToString() + ": whois Exception " + GlobalWeb.sHosts[GlobalWeb.sHosts.Count - 1].Replace("www.", "") + "\r\n" + ex.Message);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Updates the caption of the tab whose browser raised the event and, during capture, logs
        /// the URL and runs a page-source pass after a short wait.
        /// </summary>
        private async void DocumentTitleChanged(object sender, object e)
        {
            if (tabControl1.TabCount > 0)
            {
                // The tab is the one whose browser raised the event; the address box follows the
                // selected tab only.
                TabPage tabPage = tabControl1.TabPages.Cast<TabPage>().FirstOrDefault(t => (t.Controls[0] as WebView2)?.CoreWebView2 == sender);
                var webView = tabPage?.Controls[0] as WebView2;

                if (webView != null)
                {
                    // Titles longer than 20 characters are cut, so a 25-character title shows its
                    // first 20 characters plus "...".
                    if (webView.CoreWebView2.DocumentTitle.Length > 20)
                        tabPage.Text = webView.CoreWebView2.DocumentTitle.Substring(0, 20) + "...";
                    else tabPage.Text = webView.CoreWebView2.DocumentTitle;
                    // Other tabs' titles change their captions only, never the address box.
                    if (tabPage == tabControl1.SelectedTab)
                        txtURL.Text = webView.CoreWebView2.Source;
                    // The URL goes into the hash log through the sSplitUrl format; the direct call
                    // to TPageSource_Tick saves every tab whose source changed, not only this one.
                    if (bCaptureActive)
                    {
                        GlobalWeb.sStrFileHash += string.Format(GlobalWeb.sSplitUrl, webView.CoreWebView2.Source);
                        // Alla prima acquisizione attendere qualche secondo prima di prelevare page source
                        await Task.Delay(500);
                        // Launch async when change page url
                        TPageSource_Tick(null, null);
                    }
                }
            }
        }
        /// <summary>
        /// Reads each response body once into a memory stream, saves non-empty bodies under a name
        /// derived from the URL path, and appends a text block with URL, address, port, MIME type,
        /// headers, status, file names and a data preview to GlobalWeb.sStrFileResponse.
        /// </summary>
        private async void CoreWebView2_WebResourceResponseReceived(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            CoreWebView2WebResourceRequest request = e.Request;
            CoreWebView2WebResourceResponseView response = e.Response;
            // The same stream supplies both the UTF-8 text for the log preview and the raw bytes
            // saved to disk.
            MemoryStream myStream = new MemoryStream();
            string sContent = string.Empty;
            try
            {
                // Leggi il corpo della risposta come array di byte
                var content = await response.GetContentAsync();
                // "null" marks a response with no content stream; a COMException while reading
                // leaves the "[failed to load]" marker instead.
                sContent = "null";
                if (content != null)
                {
                    content.CopyTo(myStream);
                    myStream.Position = 0;
                    // Decoding is UTF-8 whatever the type, so binary bodies read as garbled text
                    // in the preview only; the saved file takes the bytes from myStream unchanged.
                    sContent = Encoding.UTF8.GetString(myStream.ToArray());
                }
            }
            catch (COMException)
            {
                // A body that can't be read still gets its log entry; myStream stays empty, so no
                // file is written for it.
                sContent = "Content: [failed to load]";
            }

            string sFileName = string.Empty;
            string sOutFile = string.Empty;
            string sOutMultimediaName = string.Empty;
            string sOutVideoFile = string.Empty;
            // Valid, parse url
            if (Uri.TryCreate(request.Uri, UriKind.RelativeOrAbsolute, out Uri uri))
            {
                // Get mimeType (from the path: a query would hide the extension)
                string mimeType = System.Web.MimeMapping.GetMimeMapping(uri.GetLeftPart(UriPartial.Path));
                // Invalid characters for file name and path - remove all for local filename
                string regexSearch = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
                // On Windows the invalid-file-name set includes '/' and '\', so the regex strips
                // separators too. A path such as "/img/logo.png" becomes "imglogo.png", and
                // GetFileName then returns that whole string.
                Regex r = new Regex($"[{Regex.Escape(regexSearch)}]");
                string sLocalPath = uri.LocalPath;
                sLocalPath = r.Replace(sLocalPath, "");
                // Get filename from url
                sFileName = Path.GetFileName(sLocalPath);
                // A path with nothing left, such as "/", produces no file name, so nothing is
                // saved and only the log entry is written.
                if (!string.IsNullOrEmpty(sFileName))
                {
                    // File name too long
                    if (sFileName.Length > 100)
                    {
                        // Names longer than 100 characters are replaced by "file_o100_" and the
                        // shared counter, which also drops their extension.
                        GlobalWeb.iFileCntOver100++;
                        sFileName = "file_o100_" + GlobalWeb.iFileCntOver100.ToString();
                    }
                    // Build outpath
                    sOutFile = GlobalWeb.sCurrentFolderMedia + "\\" + sFileName;
                    // Add known extension if not exist
                    if (mimeType == "image/jpeg" || mimeType == "image/webp")
                    {
                        // JPEG and WebP bodies without an extension get ".jpg"; names that already
                        // have one keep it.
                        if (Path.GetExtension(sFileName) == string.Empty)
                            sFileName += ".jpg";
                        sOutFile = GlobalWeb.sCurrentFolderMedia + "\\" + sFileName;
                    }
                    // If exist add count
                    if (File.Exists(sOutFile))
                    {
                        // On a name clash the shared counter is appended to the name stem, for
                        // example "logo.png" with the counter at 3 becomes "logo_3.png"; the
                        // counter is global, not per name.
                        GlobalWeb.iFileCntResp++;
                        string sNome = Path.GetFileNameWithoutExtension(sFileName);
                        if (string.IsNullOrEmpty(sNome))
                            sNome = "NoName";
                        sFileName = sFileName.Replace(sNome, (sNome + "_" + GlobalWeb.iFileCntResp.ToString()));
                        sOutFile = GlobalWeb.sCurrentFolderMedia + "\\" + sFileName;
                    }
                    // Save file if not empty
                    if (myStream.Length > 0)
                    {
                        // Empty bodies are not written, yet the computed path still appears in the
                        // log block.
                        UtilWin.SaveFileStream(sOutFile, myStream);
                        GlobalWeb.sStrFileHash += UtilString.AddHashes(sOutFile);
                    }
                    // Check if video and add to get multimedia url in logger
                    if (mimeType.IndexOf("video/") >= 0 || mimeType.IndexOf("audio/") >= 0)
                    {
                        // The MIME type splits into kind and subtype, so "video/mp4" gives
                        // sOutFile + "_video.mp4". That name and the URL's "id" query value are
                        // appended to sParamVideos as "id§§path##", with an empty id when the
                        // query has none.
                        string[] spl = mimeType.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                        sOutMultimediaName = sOutFile + "_" + spl[0] + "." + spl[1];

                        // gli id dei video # id utilizzato nella request get di utb
                        string sIdVideo = System.Web.HttpUtility.ParseQueryString(uri.Query).Get("id");
                        // aggiungi video e sua path
                        GlobalWeb.sParamVideos += sIdVideo + "§§" + sOutMultimediaName + "##";
                    }
                }
                // Logging
                string sRespOut = string.Empty;
                sRespOut += "------------------------------------------------------------------" + "\r\n";
                sRespOut += "Url:        " + request.Uri + "\r\n";
                // Resolve host address
                try
                {
                    // The lookup runs synchronously for every logged response; only the first
                    // address is shown, and a failure puts the exception message in the Address
                    // line.
                    IPAddress[] addresses = Dns.GetHostAddresses(uri.Host);
                    string ipAddress = addresses.Length > 0 ? addresses[0].ToString() : "Unavailable";
                    sRespOut += "Address:    " + ipAddress + "\r\n";
                }
                catch (Exception ex)
                {
                    sRespOut += "Address:    " + ex.Message + "\r\n";
                }
                sRespOut += "Port:       " + uri.Port.ToString() + "\r\n";
                sRespOut += "MimeType:   " + mimeType + "\r\n";
                // Each response header is written as "header: name -> value", one per line.
                foreach (var header in response.Headers)
                {
                    sRespOut += "header: " + header.Key.ToString() + " -> " + header.Value.ToString() + "\r\n";
                }
                sRespOut += "StatusCode: " + response.StatusCode.ToString() + "\r\n";
                if (!string.IsNullOrEmpty(sFileName))
                    sRespOut += "File name:  " + sFileName + "\r\n";
                if (!string.IsNullOrEmpty(sOutFile))
                    sRespOut += "File path:  " + sOutFile + "\r\n";
                if (!string.IsNullOrEmpty(sOutMultimediaName))
                    sRespOut += "Media name: " + sOutMultimediaName + "\r\n";
                // The preview keeps at most 250 characters and marks longer bodies as trimmed.
                if (!string.IsNullOrEmpty(sContent))
                {
                    if (sContent.Length < 250)
                        sRespOut += "Data:       " + sContent + "\r\n";
                    else sRespOut += "Data:       " + sContent.Substring(0, 250) + " (content trimmed)\r\n";
                }
                sRespOut += "------------------------------------------------------------------" + "\r\n";
                sRespOut += "------------------------------------------------------------------" + "\r\n\r\n";
                GlobalWeb.sStrFileResponse += sRespOut;
            }
            else
            {
                // Bad url
                string sRespOut = string.Empty;
                // A URL that Uri.TryCreate rejects is logged by itself, with no file, MIME type or
                // headers.
                sRespOut += "------------------------------------------------------------------" + "\r\n";
                sRespOut += "BAD Url:        " + request.Uri + "\r\n";
                sRespOut += "------------------------------------------------------------------" + "\r\n";
                sRespOut += "------------------------------------------------------------------" + "\r\n\r\n";
                GlobalWeb.sStrFileResponse += sRespOut;
            }
        }
        /// <summary>
        /// Builds one text block per request with URL, method, headers and a body preview, adds the
        /// stream-capture check result when enabled, and appends it to GlobalWeb.sStrFileRequest.
        /// </summary>
        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            var headers = e.Request.Headers; // Intestazioni della richiesta
            string body = null; // Inizializza il corpo come null

            // Verifica se il corpo della richiesta è disponibile
            Stream content = e.Request.Content;
            // Requests without a body, such as plain GETs, have no content stream, so the preview
            // shows "[null]".
            if (content != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    content.CopyTo(ms);
                    ms.Position = 0; // Riporta il cursore all'inizio (se necessario)
                    body = Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            // Recupera l'URL della richiesta
            string url = e.Request.Uri.ToString();

            // Crea un elenco delle intestazioni (senza accedere a _headers direttamente)
            var headerStringBuilder = new StringBuilder();
            // Each request header becomes one "header: name -> value" line in the block.
            foreach (var header in headers)
            {
                headerStringBuilder.AppendLine("header: " + header.Key + " -> " + header.Value);
            }

            var sOut = string.Empty;
            sOut += "------------------------------------------------------------------" + "\r\n";
            sOut += "Url:    " + url + "\r\n";
            sOut += "Method: " + e.Request.Method + "\r\n";
            sOut += headerStringBuilder.ToString();
            // As in the response log, bodies of 250 characters or more are cut to their first 250
            // and marked as trimmed.
            if (!string.IsNullOrEmpty(body))
            {
                if (body.Length < 250)
                    sOut += "Data:       " + body + "\r\n";
                else sOut += "Data:       " + body.Substring(0, 250) + " (content trimmed)\r\n";
            }
            else sOut += "Data:       [null]" + "\r\n";

            // Check parsing stream file
            if (bCaptureActive && (GlobalVar.Prop_Gen_CaptureStream.ToLower().Equals("true")))
            {
                // The check runs only if FormStreamCapture is open; its CheckUrl text, when not
                // empty, is added to this request's block.
                var fsc = (FormStreamCapture)UtilForm.IsFormOpen("FormStreamCapture");
                if (fsc != null)
                {
                    // CheckUrl gets the full request URL; an empty return adds nothing.
                    var ret = fsc.CheckUrl(url);
                    if (!string.IsNullOrEmpty(ret))
                        sOut += ret;
                }
            }

            // Fine
            sOut += "------------------------------------------------------------------" + "\r\n\r\n";
            // Scrittura nel log delle richieste
            GlobalWeb.sStrFileRequest += sOut;
        }
        /// <summary>
        /// On first show only: registers the form through SetForm, removes the WebView2 folder next
        /// to the current directory and starts the page-source timer if an interval is configured.
        /// </summary>
        private void FormWebView2_Shown(object sender, EventArgs e)
        {
            if (bFirstRun)
            {
                SetForm(this);
                // The path is relative, so it is resolved against the current working directory,
                // not the executable folder.
                if (Directory.Exists("ForBrowser.exe.WebView2"))
                    Directory.Delete("ForBrowser.exe.WebView2", true);

                // Avvio Timer se settato
                if (!string.IsNullOrEmpty(GlobalVar.Prop_Gen_PageSourceEvery))
                {
                    // The setting is in seconds and TryParse uses the current culture; for example
                    // "2.5" gives an interval of 2500 ms. A value that doesn't parse leaves the
                    // timer unset.
                    double d = 1;
                    if (double.TryParse(GlobalVar.Prop_Gen_PageSourceEvery, out d))
                    {
                        tPageSource = new System.Windows.Forms.Timer();
                        tPageSource.Interval = Convert.ToInt32(d * 1000);
                        tPageSource.Tick += TPageSource_Tick;
                        tPageSource.Enabled = true;
                    }
                }

                bFirstRun = false;
            }
        }
        /// <summary>
        /// For each tab, fetches the body's outer HTML and writes it to the page-source folder only
        /// if it differs from the last source saved for that tab index, adding a hash line for it.
        /// </summary>
        private async void TPageSource_Tick(object sender, EventArgs e)
        {
            if (bCaptureActive)
            {
                for (int i = 0; i < tabControl1.TabCount; i++)
                {
                    // The cast relies on AddNewTab having placed a WebView2 in every tab.
                    var webView = tabControl1.TabPages[i].Controls[0] as WebView2;
                    if (webView.CoreWebView2 != null)
                    {
                        Uri myUri;
                        // Only absolute sources are saved; their host becomes part of the file
                        // name.
                        if (Uri.TryCreate(webView.Source.ToString(), UriKind.Absolute, out myUri))
                        {
                            // The tab index and host in the name keep files from different tabs
                            // apart when they are saved in the same tick.
                            string sSaveFile = DateTime.Now.ToString("yyyy-dd-MM_HH-mm-ss.ffff") + "_" + i.ToString() + "_" + myUri.Host + "_Source.html";
                            // Save last pagesource to avoid save no differences in tab
                            // An earlier tab still initializing added no entry, so this adds up to i.
                            while (lstPageSource.Count < i + 1) lstPageSource.Add(string.Empty);
                            // ExecuteScriptAsync returns JSON, so the HTML arrives as a quoted,
                            // escaped string and a missing body arrives as the text null.
                            string html = await webView.CoreWebView2.ExecuteScriptAsync("document.body.outerHTML"); // get html without evil scripts
                            // A tab closed during the call moves the later tabs; the next tick
                            // takes them.
                            if (i >= tabControl1.TabCount || webView.Parent != tabControl1.TabPages[i]) continue;
                            // String di HTML completata e non il body vuoto
                            if (!string.IsNullOrEmpty(html) && !html.Equals("null") && !html.Equals("\"<body></body>\""))
                            {
                                // Deserializing the JSON string gives the plain HTML that is
                                // compared and written.
                                string sHTML = JsonSerializer.Deserialize(html, typeof(string)).ToString();
                                if (!string.IsNullOrEmpty(sHTML))
                                {
                                    // A source equal to the previous one for this tab index is not
                                    // written again.
                                    if (!lstPageSource[i].Equals(sHTML))
                                    {
                                        // Save if source is different
                                        string sFullPath = System.IO.Path.Combine(GlobalWeb.sCurrentFolderPageSource, sSaveFile);
                                        // The hash line records the time, full path and what
                                        // CalculateHashesOnString returns for the HTML.
                                        GlobalWeb.sStrFileHash += DateTime.Now.ToString() + ": " + sFullPath + ", " + UtilString.CalculateHashesOnString(sHTML) + "\r\n";
                                        File.WriteAllText(sFullPath, sHTML);
                                        lstPageSource[i] = sHTML;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region private event
        /// <summary>
        /// With an empty address box, the configured default URL is used and shown. Navigation goes
        /// to the selected tab, or a first tab is created when none exists.
        /// </summary>
        private void btnGo_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtURL.Text))
            {
                string s = GlobalVar.Prop_Gen_Url;
                if (!s.StartsWith("http://")
                    && !s.StartsWith("https://"))
                    s = "http://" + s;
                txtURL.Text = s;
            }
            if (tabControl1.TabCount > 0)
            {
                var webView = tabControl1.SelectedTab.Controls[0] as WebView2;

                if (webView != null)
                {
                    string url = txtURL.Text;
                    // The same prefixing applies to typed text; a URL that UtilWeb.IsValidUri
                    // rejects is ignored without a message.
                    if (!url.StartsWith("http://")
                        && !url.StartsWith("https://"))
                        url = "http://" + url;
                    // Assigning Source starts navigation in the selected tab's browser.
                    if (UtilWeb.IsValidUri(url))
                        webView.Source = new Uri(url);
                }
            }
            else
            {
                AddNewTab(txtURL.Text);
                // Once a tab exists, the shared environment and its proxy setting are fixed, and
                // the Tor activation button is disabled here.
                btnTorActivate.Enabled = false;
            }
        }
        /// <summary>
        /// Opens an empty tab and moves focus to the address box for typing.
        /// </summary>
        private void btnNewTab_Click(object sender, EventArgs e)
        {
            AddNewTab(string.Empty);
            txtURL.Focus();
        }
        /// <summary>
        /// Closes the selected tab: disposes its browser, drops its page-source entry, removes the
        /// page and shows the URL of the tab selected next.
        /// </summary>
        private void btnCloseTab_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                var selectedWebView = tabControl1.SelectedTab.Controls[0] as WebView2;
                // The page-source entry is removed using SelectedIndex before the tab page goes,
                // because removing the page changes the selection and shifts later tabs down by
                // one.
                if (selectedWebView != null) selectedWebView.Dispose(); // Rilascia le risorse di WebView
                // Rimuovi pagesource precedente
                if (lstPageSource.Count > tabControl1.SelectedIndex)
                    lstPageSource.RemoveAt(tabControl1.SelectedIndex);
                tabControl1.TabPages.Remove(tabControl1.SelectedTab);

                // After the removal the control selects another tab, whose URL goes into the
                // address box.
                if (tabControl1.TabCount > 0)
                {
                    var webView = tabControl1.SelectedTab.Controls[0] as WebView2;
                    if (webView != null)
                        txtURL.Text = webView.CoreWebView2.Source.ToString();
                }
            }
        }
        /// <summary>
        /// Captures every screen, then for the selected tab saves its source, asks for a maximum
        /// height, scrolls through the page once to count steps and again to save a bitmap and
        /// source per view, restores the scroll position and saves a full-page image through
        /// DevTools.
        /// </summary>
        private async void btnSnapshot_Click(object sender, EventArgs e)
        {
            // The button stays disabled until the whole sequence finishes, so a second click can't
            // start an overlapping capture.
            btnSnapshot.Enabled = false;
            // The screenshot marker goes into the hash log before the hash lines of the files
            // saved below.
            GlobalWeb.sStrFileHash += GlobalWeb.sSplitScreenshot;
            // Simple screenshot of screen(s)
            List<Bitmap> bmps = new List<Bitmap>();
            // One bitmap is taken per screen, for all screens.
            for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
            {
                bmps.Add(UtilWin.CaptureScreens(true, i));
            }
            FormSplash fs = new FormSplash();
            fs.Show();
            fs.SetMessage(LocRM.GetString("SnapshotSaving.Splash")); //"Wait, screenshot saving..."
            string sSaveFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // Files go to the desktop unless capture is on, in which case they go to the capture
            // screenshot folder.
            if (bCaptureActive)
                sSaveFolder = GlobalWeb.sCurrentFolderScreenShot;
            // Ticks added to the date keep two snapshots in the same second from sharing a name.
            string sSaveFile = DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Screen_" + DateTime.Now.Ticks.ToString() + ".jpg";
            for (int i = 0; i < bmps.Count; i++)
            {
                // Screen i is saved with "_s_i" before the extension, for example "_s_0.jpg" for
                // the first screen.
                string sFilename = sSaveFile.Replace(".jpg", "_s_" + i.ToString() + ".jpg");
                bmps[i].Save(Path.Combine(sSaveFolder, sFilename).Replace('\\', Path.DirectorySeparatorChar));
                bmps[i].Dispose();
                GlobalWeb.sStrFileHash += UtilString.AddHashes(Path.Combine(sSaveFolder, sFilename));
            }

            // Screenshot of the selected tab
            sSaveFile = DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Screen_" + DateTime.Now.Ticks.ToString() + ".jpg";
            // The path for the DevTools full-page image is chosen now and written at the end of
            // the method.
            string screenshotPath = Path.Combine(sSaveFolder, sSaveFile);
            if (tabControl1.TabCount > 0)
            {
                var webView = tabControl1.SelectedTab.Controls[0] as WebView2;

                if (webView != null)
                {
                    // Save pagesource
                    sSaveFile = DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Source.html";
                    // SavePageSource is async void, so the source is written in the background
                    // while the steps below run.
                    SavePageSource(webView, Path.Combine(sSaveFolder, sSaveFile));

                    // take screenshot with webView2
                    sSaveFile = DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Pags.bmp";
                    // Add max heigth choice
                    List<string> combos = new List<string>();
                    // The choices are 1 to 10 times the control height, for example 800, 1600, up
                    // to 8000 for an 800-pixel view.
                    for (int cntheight = 1; cntheight < 11; cntheight++)
                    {
                        combos.Add((cntheight * webView.Height).ToString());
                    }
                    string sTitle = LocRM.GetString("ScreenshotHeight.Title");
                    string sMsg = LocRM.GetString("ScreenshotHeight.Msg");
                    // FormDialogComboBox
                    var dlgCb = new FormDialogComboBox(sTitle, sMsg, combos.ToArray());
                    dlgCb.ShowDialog();
                    // 2000 applies when the dialog returns nothing; text that doesn't parse makes
                    // TryParse set 0, so neither scroll loop runs and no per-view images are
                    // saved.
                    int iMaxHeight = 2000;
                    if (!string.IsNullOrEmpty(dlgCb.sRet))
                        int.TryParse(dlgCb.sRet, out iMaxHeight);
                    // Determine position
                    var script = $@"
                        (function () {{
                            return document.documentElement.scrollTop;
                        }})();";
                    // The scroll position comes back as a JSON number; anything after a decimal
                    // point is cut off, so "123.5" becomes 123.
                    var sResult = await webView.CoreWebView2.ExecuteScriptAsync(script);
                    if (sResult.Contains(".")) sResult = sResult.Substring(0, sResult.IndexOf("."));
                    // This position is restored after each pass and added to the pixel offset in
                    // the file names.
                    decimal iCurrentScrollPos = Convert.ToDecimal(sResult);
                    int iTotalStep = 0;
                    decimal iHeightTotal = 0;
                    // Returns true once the window is scrolled to the last screenful of the
                    // document.
                    var scriptDocEnd = $@"
                        (function () {{
                            //return (window.innerHeight + Math.round(window.scrollY)) >= document.body.offsetHeight;
                            var scrollableHeight = document.documentElement.scrollHeight - window.innerHeight;
                            return window.scrollY >= scrollableHeight;
                        }})();";
                    var resultDocEnd = await webView.CoreWebView2.ExecuteScriptAsync(scriptDocEnd);
                    // The first pass only counts steps. Each step adds the control height until
                    // the page end or the maximum is reached, so with an 800-pixel view and a 2000
                    // maximum it counts at most three steps, since 2400 is the first total over
                    // 2000.
                    while (resultDocEnd.ToLower().Equals("false") && iHeightTotal < iMaxHeight)
                    {
                        iTotalStep++;
                        iHeightTotal += webView.Height;
                        // attendere almeno 15 fps
                        await Task.Delay(125);
                        // Each scroll advances by the window height less 115 pixels, so
                        // consecutive views overlap.
                        await webView.CoreWebView2.ExecuteScriptAsync($"document.documentElement.scrollTop += window.innerHeight-115;");
                        await Task.Delay(125);
                        resultDocEnd = await webView.CoreWebView2.ExecuteScriptAsync(scriptDocEnd);
                        int iCntTrue = 0;
                        // At the apparent end the check is repeated once a second, up to five
                        // times; content that loads late and lengthens the page turns the result
                        // back to false and the counting goes on.
                        while (resultDocEnd.ToLower().Equals("true") && iCntTrue < 5)
                        {
                            await Task.Delay(1000);
                            resultDocEnd = await webView.CoreWebView2.ExecuteScriptAsync(scriptDocEnd);
                            iCntTrue++;
                        }
                    }
                    // Step numbers start at 1 and show in the splash as step/total.
                    int iStep = 1;
                    // reset pagina all'inizio 
                    await Task.Delay(500);
                    // The page returns to where the user had it before the capture pass starts.
                    script = $"document.documentElement.scrollTop=" + iCurrentScrollPos.ToString() + ";";
                    await webView.CoreWebView2.ExecuteScriptAsync(script);
                    await Task.Delay(500);
                    resultDocEnd = await webView.CoreWebView2.ExecuteScriptAsync(scriptDocEnd);
                    // The progress text is made by replacing "..." in the localized message with "
                    // step/total...".
                    fs.SetMessage(LocRM.GetString("SnapshotSaving.Splash").Replace("...", " " + iStep.ToString() + "/" + iTotalStep.ToString() + "..."));
                    decimal iHeight = 0;
                    bool bDocEndSaved = false;
                    // If the first pass counted no steps, for example because the page already fit
                    // or was already at the end, no per-view captures are taken. The step at the
                    // page end is saved too.
                    while ((resultDocEnd.ToLower().Equals("false") || !bDocEndSaved) && iHeight < iMaxHeight && iTotalStep > 0)
                    {
                        // The view at the page end is captured once: this flag turns true there,
                        // and the loop condition then ends after this capture.
                        bDocEndSaved = resultDocEnd.ToLower().Equals("true");
                        // ^Before screenshot wait
                        await Task.Delay(500);
                        // The splash is hidden so that it does not appear in the grab of the
                        // control.
                        fs.Hide();
                        // The grab waits until the screen is painted again without the splash.
                        await Task.Delay(500);
                        webView.Focus();
                        // The bitmap is saved, disposed and then hashed into the hash log.
                        Bitmap bmp = UtilWin.TakeComponentScreenShot(webView);
                        // The name carries the step and an offset of the start position plus whole
                        // control heights, for example step 2 from 0 with an 800-pixel view gives
                        // "_s_2_px_800"; the 115-pixel overlap is not subtracted.
                        string sFilename = sSaveFile.Replace(".bmp", "_s_" + iStep.ToString() + "_px_" + (iHeight + iCurrentScrollPos).ToString() + ".bmp");
                        bmp.Save(Path.Combine(sSaveFolder, sFilename).Replace('\\', Path.DirectorySeparatorChar));
                        bmp.Dispose();
                        GlobalWeb.sStrFileHash += UtilString.AddHashes(Path.Combine(sSaveFolder, sFilename));
                        // Save source
                        string sSourceHTMLFile = sSaveFile.Replace(".bmp", "_s_" + iStep.ToString() + "_px_" + (iHeight + iCurrentScrollPos).ToString() + "_src.html");
                        SavePageSource(webView, Path.Combine(sSaveFolder, sSourceHTMLFile));
                        // The height limit counts control heights, not the distance actually
                        // scrolled.
                        iHeight += webView.Height;
                        // Past the limit the loop ends without another scroll or end check.
                        if (iHeight < iMaxHeight)
                        {
                            // ^Scroll next wait
                            await Task.Delay(250);
                            // Same overlapped scroll as in the counting pass, with short waits
                            // before and after.
                            await webView.CoreWebView2.ExecuteScriptAsync($"document.documentElement.scrollTop += window.innerHeight-115;");
                            await Task.Delay(250);
                            iStep++;
                            fs.SetMessage(LocRM.GetString("SnapshotSaving.Splash").Replace("...", " " + iStep.ToString() + "/" + iTotalStep.ToString() + "..."));
                            fs.Show();
                            // The new end check decides whether another view is captured.
                            resultDocEnd = await webView.CoreWebView2.ExecuteScriptAsync(scriptDocEnd);
                        }
                    }
                    // Reset height
                    script = $"document.documentElement.scrollTop=" + iCurrentScrollPos.ToString() + ";";
                    // The original scroll position is restored before the full-page capture.
                    await webView.CoreWebView2.ExecuteScriptAsync(script);
                    await Task.Delay(500);
                    fs.SetMessage(LocRM.GetString("SnapshotSaving.Splash"));
                    fs.Show();
                    await Task.Delay(500);

                    // Native screenshot of the whole scrollable page
                    string RawLayoutMetrics = await webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Page.getLayoutMetrics", "{}");
                    string sParams = "{ \"captureBeyondViewport\": true }";
                    // captureBeyondViewport lets DevTools render the whole scrollable page in one
                    // image rather than only the visible view.
                    Task<string> captureTask = webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Page.captureScreenshot", sParams);
                    try
                    {
                        string ImageResults = await captureTask;
                        // The DevTools reply is JSON whose "data" field holds the image as base64.
                        dynamic json = JsonNode.Parse(ImageResults);
                        string imgData = (string)json["data"];
                        MemoryStream ms = new MemoryStream(Convert.FromBase64String(imgData));
                        // The decoded bytes are written unchanged to the path chosen earlier, then
                        // hashed into the hash log.
                        FileStream file = new FileStream(screenshotPath, FileMode.Create, FileAccess.Write);
                        ms.WriteTo(file);
                        file.Close();
                        ms.Close();
                        GlobalWeb.sStrFileHash += UtilString.AddHashes(screenshotPath);
                    }
                    catch (Exception ex)
                    {
                        // A failed capture is only logged, so the splash still closes and the
                        // button is re-enabled.
                        OLog.Log(LogTarget.File, "ERROR: " + ex.Message, true);
                    }
                }
            }
            // Reached after all steps, whether or not a tab was open.
            fs.Close();
            btnSnapshot.Enabled = true;
        }
        /// <summary>
        /// Callers can't await this method, so the file appears after the script call returns, and
        /// a later file operation on it may run first.
        /// </summary>
        private async void SavePageSource(WebView2 webView, string sTargetFilename)
        {
            // save completed html full page
            string html = await webView.CoreWebView2.ExecuteScriptAsync("document.body.outerHTML"); // get html without evil scripts
            // The script result is JSON; a string result deserializes to the HTML and the text
            // null deserializes to null.
            var htmldecoded = JsonSerializer.Deserialize(html, typeof(string));
            // A null or empty body writes nothing, so no hash line is added either.
            if (!string.IsNullOrEmpty((string)htmldecoded))
            {
                GlobalWeb.sStrFileHash += DateTime.Now.ToString() + ": " + sTargetFilename + ", " + UtilString.CalculateHashesOnString((string)htmldecoded) + "\r\n";
                File.WriteAllText(sTargetFilename, (string)htmldecoded);
            }
        }
        /// <summary>
        /// Back, forward and refresh act only on the selected tab's browser and do nothing when no
        /// tab is open.
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                var webView = tabControl1.SelectedTab.Controls[0] as WebView2;

                if (webView != null)
                    webView.GoBack();
            }
        }
        /// <summary>
        /// GoForward does nothing when the browser's history has no forward entry.
        /// </summary>
        private void btnForward_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                var webView = tabControl1.SelectedTab.Controls[0] as WebView2;

                if (webView != null)
                    webView.GoForward();
            }
        }
        /// <summary>
        /// Reload uses CoreWebView2 directly, so it expects the selected tab to have finished
        /// initializing.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                var webView = tabControl1.SelectedTab.Controls[0] as WebView2;

                if (webView != null)
                    webView.CoreWebView2.Reload();
            }
        }
        /// <summary>
        /// Keeps the address box on the selected tab's URL and, during capture, logs each tab
        /// switch with the sSplitUrl format.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl1.SelectedTab != null)
            {
                // AddNewTab selects the new page before attaching its WebView2, so the selection
                // change it causes finds no control here and leaves the address box alone.
                if (tabControl1.SelectedTab.Controls.Count > 0)
                {
                    var webView = tabControl1.SelectedTab.Controls[0] as WebView2;

                    if (webView != null)
                    {
                        txtURL.Text = webView.CoreWebView2.Source;
                        if (bCaptureActive)
                        {
                            // The URL goes into the hash log as a separator line, the same format
                            // DocumentTitleChanged uses.
                            GlobalWeb.sStrFileHash += string.Format(GlobalWeb.sSplitUrl, txtURL.Text);
                        }
                    }
                }
            }
            else txtURL.Text = string.Empty;
        }
        /// <summary>
        /// Adds and selects a page, attaches a new WebView2 to it and starts InitializeAsync; the
        /// continuation then registers preload scripts and navigates, so the first page already
        /// gets them.
        /// </summary>
        private void AddNewTab(string sUrl)
        {
            TabPage newTab = new TabPage();
            newTab.Text = "New Tab";

            tabControl1.TabPages.Add(newTab);
            // Selecting before the browser is attached matters for
            // tabControl1_SelectedIndexChanged, which then finds an empty page.
            tabControl1.SelectTab(tabControl1.TabCount - 1);

            var webView = new WebView2();
            // Parenting the control to the selected page makes it Controls[0] of the new tab, the
            // slot every handler reads.
            webView.Parent = tabControl1.SelectedTab;
            webView.Dock = System.Windows.Forms.DockStyle.Fill;

            // Inizializzazione asincrona
            InitializeAsync(webView).ContinueWith(async t =>
            {
                // The continuation runs on the UI thread because of
                // FromCurrentSynchronizationContext. A faulted initialization shows a message and
                // leaves the tab blank.
                if (t.IsFaulted)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to initialize WebView2.");
                    return;
                }
                // Carica la directory "Script/JsPreLoad" sotto il path di esecuzione
                // Se ci sono file js caricali all'avvio della pagina come script
                string jsFolder = IOPath.Combine(System.Windows.Forms.Application.StartupPath, "Script", "JsPreLoad");
                if (Directory.Exists(jsFolder))
                {
                    // Each .js file is registered to run at every document creation in this tab,
                    // so it applies to all later pages too.
                    var jsFiles = Directory.GetFiles(jsFolder, "*.js");
                    foreach (var jsFile in jsFiles)
                    {
                        // Leggi il contenuto del file JS
                        string script = File.ReadAllText(jsFile);

                        // Aggiungi lo script da eseguire che viene chiamato a ogni caricamento del documento
                        await webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script);
                    }
                }
                // Solo dopo che l'inizializzazione è completata, navighiamo verso l'URL
                if (!string.IsNullOrEmpty(sUrl))
                {
                    if (!sUrl.StartsWith("http://")
                        && !sUrl.StartsWith("https://"))
                        sUrl = "http://" + sUrl;
                    // Assigning Source here, after initialization and script registration, starts
                    // the first navigation.
                    if (UtilWeb.IsValidUri(sUrl))
                        webView.Source = new Uri(sUrl);
                }
                // The address box shows the prefixed URL, or stays empty for a blank tab.
                txtURL.Text = sUrl;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        /// <summary>
        /// Works like AddNewTab but registers no preload scripts before navigating.
        /// </summary>
        private void AddNewTab_v1(string sUrl)
        {
            TabPage newTab = new TabPage();
            newTab.Text = "New Tab";

            tabControl1.TabPages.Add(newTab);
            tabControl1.SelectTab(tabControl1.TabCount - 1);

            var webView = new WebView2();
            webView.Parent = tabControl1.SelectedTab;
            webView.Dock = System.Windows.Forms.DockStyle.Fill;

            // Inizializzazione asincrona del WebView2
            InitializeAsync(webView).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // Gestisci eventuali errori durante l'inizializzazione
                    System.Windows.Forms.MessageBox.Show("Failed to initialize WebView2.");
                    return;
                }
                // Solo dopo che l'inizializzazione è completata, navighiamo verso l'URL
                if (!string.IsNullOrEmpty(sUrl))
                {
                    if (!sUrl.StartsWith("http://")
                        && !sUrl.StartsWith("https://"))
                        sUrl = "http://" + sUrl;
                    if (UtilWeb.IsValidUri(sUrl))
                        webView.Source = new Uri(sUrl);
                }
                txtURL.Text = sUrl;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        /// <summary>
        /// Uses InitializeAsync_v0 without waiting for it, so Source is assigned while
        /// initialization may still be running.
        /// </summary>
        private void AddNewTab_v0(string sUrl)
        {
            TabPage newTab = new TabPage();
            newTab.Text = "Nuova scheda";

            tabControl1.TabPages.Add(newTab);
            tabControl1.SelectTab(tabControl1.TabCount - 1);

            var webView = new WebView2(); // Usa WebView invece di WebBrowser
            // The call returns at its first await, and the method goes on at once.
            InitializeAsync_v0(webView); // Inizializza WebView2
            webView.Parent = tabControl1.SelectedTab;
            webView.Dock = System.Windows.Forms.DockStyle.Fill;
            // Same scheme prefixing and validity check as AddNewTab.
            if (!string.IsNullOrEmpty(sUrl))
            {
                if (!sUrl.StartsWith("http://")
                    && !sUrl.StartsWith("https://"))
                    sUrl = "http://" + sUrl;
                if (UtilWeb.IsValidUri(sUrl))
                    webView.Source = new Uri(sUrl);
            }
            txtURL.Text = sUrl;
        }

        /// <summary>
        /// Tabs are closed before StopCapture runs.
        /// </summary>
        private void btnCaptureStop_Click(object sender, EventArgs e)
        {
            closeAllTabs();
            StopCapture();
        }

        /// <summary>
        /// Lists the files in the relative Script folder, runs the chosen one in the selected tab
        /// and then opens the DevTools window for that tab whether a script was chosen or not.
        /// </summary>
        private void btnScript_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                var webView = tabControl1.SelectedTab.Controls[0] as WebView2;
                // Retrive files from folder Script
                string[] arrFiles = Directory.GetFiles("Script").Select(file => Path.GetFileName(file)).ToArray();
                FormDialogComboBox f = new FormDialogComboBox(LocRM.GetString("Javascript.Select.Title"), LocRM.GetString("Javascript.Select.Msg"), arrFiles);
                f.ShowDialog();
                if (!string.IsNullOrEmpty(f.sRet))
                {
                    // The file is read relative to the current working directory; the script
                    // result is not awaited.
                    string sJs = File.ReadAllText("Script/" + f.sRet);
                    if (webView != null)
                    {
                        webView.ExecuteScriptAsync(sJs);
                    }
                }
                if (webView != null)
                {
                    // The DevTools window is opened for the selected tab even when the dialog was
                    // cancelled.
                    webView.CoreWebView2.OpenDevToolsWindow();
                }
            }
        }

        /// <summary>
        /// When tabs are open, asks whether to close them all; tabs kept open keep only the
        /// handlers they were created with.
        /// </summary>
        private void btnCaptureStart_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                if (MessageBox.Show(LocRM.GetString("TabsOpened.Msg"), LocRM.GetString("TabsOpened.Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    closeAllTabs();
                }
            }
        }
        /// <summary>
        /// Walks backwards so RemoveAt(i) never shifts a page that is still to be visited; a page
        /// without a WebView2 is left in place.
        /// </summary>
        private void closeAllTabs()
        {
            // Starting at the last index, each removal leaves the lower indices unchanged.
            for (int i = tabControl1.TabCount - 1; i >= 0; i--)
            {
                var webView = tabControl1.TabPages[i].Controls[0] as WebView2;
                if (webView != null)
                {
                    webView.Dispose(); // Rilascia le risorse di WebView
                    tabControl1.TabPages.RemoveAt(i); // Rimuove il tab dalla TabControl
                }
            }
            // The saved sources went with their tabs.
            lstPageSource.Clear();
            // With no tabs left the address box is cleared.
            txtURL.Text = string.Empty;
        }
        #endregion

        /// <summary>
        /// Enter in the address box does the same as clicking Go.
        /// </summary>
        private void txtURL_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Return)
                btnGo_Click(sender, null);
        }

        /// <summary>
        /// Tabs are closed on exit only when capture is not active.
        /// </summary>
        private void FormBrowserWebView2_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (!bCaptureActive) closeAllTabs();
        }

        /// <summary>
        /// Runs StopScript() in the selected tab's page without waiting for the result; a page that
        /// defines no such function only raises an error inside the page.
        /// </summary>
        private void btnScriptStop_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                var webView = tabControl1.SelectedTab.Controls[0] as WebView2;
                if (webView != null)
                {
                    webView.ExecuteScriptAsync("StopScript();");
                }
            }
        }

        #region designer
        /// <summary>
        /// Disposes the designer container if one exists, then hands disposal to the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates tabControl1, puts it in the inherited panel2 and wires the inherited buttons and
        /// text box to the handlers above, along with the FormClosing and Shown events.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBrowserWebView2));
            this.tabControl1 = new System.Windows.Forms.TabControl();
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
            // btnCaptureStart
            // 
            this.btnCaptureStart.Click += new System.EventHandler(this.btnCaptureStart_Click);
            // 
            // btnScriptStop
            // 
            this.btnScriptStop.Click += new System.EventHandler(this.btnScriptStop_Click);
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // FormBrowserWebView2
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "FormBrowserWebView2";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormBrowserWebView2_FormClosing);
            this.Shown += new System.EventHandler(this.FormWebView2_Shown);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
