// Stand-in for Microsoft.Web.WebView2 (Core and WinForms). The real package restores, but under
// Mono it needs WebView2Loader.dll and cannot paint. Here the members src/ uses hand the work on to
// Debian's chromium (headless), driven over the DevTools protocol by the client in CdpClient.cs:
// one chromium per environment, one page target per WebView2 control, frames painted into the
// control, input passed on, and the CoreWebView2 events raised on the UI thread.
// Failures to start come out as COMException, the type the form logs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2WebResourceContext
    {
        All
    }

    public enum CoreWebView2ContextMenuItemKind
    {
        Command
    }

    public class CoreWebView2EnvironmentOptions
    {
        public string AdditionalBrowserArguments { get; set; }
    }

    /// <summary>
    /// One chromium process with the given profile folder and switches. Its DevTools events are
    /// routed to the CoreWebView2 of their page target.
    /// </summary>
    public class CoreWebView2Environment
    {
        internal Cdp.CdpBrowser Browser { get; private set; }
        internal readonly ConcurrentDictionary<string, CoreWebView2> dicSessions = new ConcurrentDictionary<string, CoreWebView2>();
        internal readonly ConcurrentDictionary<string, CoreWebView2> dicTargets = new ConcurrentDictionary<string, CoreWebView2>();

        /// <summary>
        /// browserExecutableFolder is ignored in this stub and chromium is started by
        /// CdpBrowser.Launch, unlike WebView2, which loads its runtime from that folder when one is
        /// given.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            List<string> lstArgs = SplitArguments(options?.AdditionalBrowserArguments);
            return Task.Run(() =>
            {
                CoreWebView2Environment env = new CoreWebView2Environment();
                try
                {
                    env.Browser = Cdp.CdpBrowser.Launch(userDataFolder, lstArgs);
                    env.Browser.Connection.EventReceived += env.Route;
                    env.Browser.Connection.Send("Target.setDiscoverTargets", new { discover = true });
                }
                catch (Exception ex)
                {
                    env.Browser?.Dispose();
                    throw new COMException("WebView2 environment could not start chromium: " + ex.Message);
                }
                return env;
            });
        }

        /// <summary>
        /// Splits a command line as Windows does for simple cases: blanks separate, double quotes
        /// group and are dropped (--a="b c" gives --a=b c).
        /// </summary>
        private static List<string> SplitArguments(string sLine)
        {
            List<string> lst = new List<string>();
            if (string.IsNullOrEmpty(sLine)) return lst;
            StringBuilder sb = new StringBuilder();
            bool bQuoted = false;
            bool bAny = false;
            foreach (char c in sLine)
            {
                if (c == '"')
                {
                    bQuoted = !bQuoted;
                    bAny = true;
                }
                else if (char.IsWhiteSpace(c) && !bQuoted)
                {
                    if (bAny) lst.Add(sb.ToString());
                    sb.Clear();
                    bAny = false;
                }
                else
                {
                    sb.Append(c);
                    bAny = true;
                }
            }
            if (bAny) lst.Add(sb.ToString());
            // An empty switch value (--proxy-server= with no proxy) is left out.
            lst.RemoveAll(s => s.EndsWith("=", StringComparison.Ordinal));
            return lst;
        }

        /// <summary>
        /// iconStream and kind are ignored in this stub and the label also becomes the item's Name,
        /// unlike WebView2, which keeps the icon and the kind of the item.
        /// </summary>
        public CoreWebView2ContextMenuItem CreateContextMenuItem(string label, Stream iconStream, CoreWebView2ContextMenuItemKind kind)
        {
            return new CoreWebView2ContextMenuItem(label, label, null);
        }

        private void Route(string sMethod, JObject p, string sSession)
        {
            if (sSession != null)
            {
                // A stopped response goes on at once, not behind the page's slower events.
                if (dicSessions.TryGetValue(sSession, out CoreWebView2 core) && sMethod == "Fetch.requestPaused")
                    core.rawBodies.OnPaused(core.Connection, p, sSession);
                else if (core != null)
                    core.Post(() => core.OnCdpEvent(sMethod, p));
                return;
            }
            JObject jInfo = p["targetInfo"] as JObject;
            if (jInfo == null || (string)jInfo["type"] != "page") return;
            if (sMethod == "Target.targetInfoChanged" && dicTargets.TryGetValue((string)jInfo["targetId"], out CoreWebView2 coreInfo))
                coreInfo.Post(() => coreInfo.OnTargetInfo(jInfo));
            else if (sMethod == "Target.targetCreated" && (string)jInfo["openerId"] != null && dicTargets.TryGetValue((string)jInfo["openerId"], out CoreWebView2 coreOpener))
                coreOpener.Post(() => coreOpener.OnPopupTarget((string)jInfo["targetId"]));
        }
    }

    public class CoreWebView2
    {
        private readonly Cdp.CdpEventQueue queue = new Cdp.CdpEventQueue("CoreWebView2");
        private readonly SynchronizationContext syncUi;
        private readonly List<Regex> lstFilters = new List<Regex>();
        // Requests in flight, by DevTools request id (DevTools thread only).
        private readonly Dictionary<string, CoreWebView2WebResourceResponseView> dicLoading = new Dictionary<string, CoreWebView2WebResourceResponseView>();
        private readonly Dictionary<string, CoreWebView2WebResourceRequest> dicRequests = new Dictionary<string, CoreWebView2WebResourceRequest>();
        internal readonly Cdp.CdpRawBodies rawBodies = new Cdp.CdpRawBodies();
        // Held by the control's paint grab and by protocol calls: a captureScreenshot beside
        // another one can give the first view repeated down a full-page image.
        internal readonly SemaphoreSlim semCapture = new SemaphoreSlim(1, 1);
        // Popup targets of this page, and handled popups whose target has not shown up yet.
        private readonly List<string> lstPopups = new List<string>();
        private int iPopupsToClose;
        private string sMainFrameId;
        private string sTitleUrl;
        private string sTitleText;
        private volatile bool bClosed;

        private const string sTitleBinding = "__wv2TitleChanged";
        private const string sTitleWatch = "(function () { if (window.top !== window) return; var sLast = null; function check() { if (document.title !== sLast) { sLast = document.title; try { window." + sTitleBinding + "(String(sLast)); } catch (e) { } } }" +
            " new MutationObserver(check).observe(document, { subtree: true, childList: true, characterData: true }); })();";

        internal Cdp.CdpConnection Connection { get; private set; }
        internal string SessionId { get; private set; }
        internal string TargetId { get; private set; }

        internal CoreWebView2(CoreWebView2Environment env, SynchronizationContext sync)
        {
            Environment = env;
            syncUi = sync ?? new SynchronizationContext();
        }

        public CoreWebView2Environment Environment { get; private set; }
        public string Source { get; private set; } = "about:blank";
        public string DocumentTitle { get; private set; } = string.Empty;

        public event EventHandler<object> DocumentTitleChanged;
        public event EventHandler<CoreWebView2SourceChangedEventArgs> SourceChanged;
        public event EventHandler<CoreWebView2ContextMenuRequestedEventArgs> ContextMenuRequested;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;
        public event EventHandler<CoreWebView2WebResourceResponseReceivedEventArgs> WebResourceResponseReceived;

        #region target

        internal async Task StartAsync(int iWidth, int iHeight)
        {
            Connection = Environment.Browser.Connection;
            TargetId = (string)(await Connection.SendAsync("Target.createTarget", new { url = "about:blank" }).ConfigureAwait(false))["targetId"];
            Environment.dicTargets[TargetId] = this;
            SessionId = (string)(await Connection.SendAsync("Target.attachToTarget", new { targetId = TargetId, flatten = true }).ConfigureAwait(false))["sessionId"];
            Environment.dicSessions[SessionId] = this;
            await Connection.SendAsync("Page.enable", null, SessionId).ConfigureAwait(false);
            await Connection.SendAsync("Network.enable", new { maxTotalBufferSize = 200000000, maxResourceBufferSize = 100000000 }, SessionId).ConfigureAwait(false);
            await Cdp.CdpRawBodies.Enable(Connection, SessionId).ConfigureAwait(false);
            // document.title changes come back through a binding, as chromium raises no event for them.
            await Connection.SendAsync("Runtime.enable", null, SessionId).ConfigureAwait(false);
            await Connection.SendAsync("Runtime.addBinding", new { name = sTitleBinding }, SessionId).ConfigureAwait(false);
            await Connection.SendAsync("Page.addScriptToEvaluateOnNewDocument", new { source = sTitleWatch }, SessionId).ConfigureAwait(false);
            JObject jTree = await Connection.SendAsync("Page.getFrameTree", null, SessionId).ConfigureAwait(false);
            sMainFrameId = (string)jTree["frameTree"]["frame"]["id"];
            SetViewport(iWidth, iHeight);
        }

        internal void SetViewport(int iWidth, int iHeight)
        {
            if (iWidth <= 0 || iHeight <= 0 || bClosed || SessionId == null) return;
            Connection.SendAsync("Emulation.setDeviceMetricsOverride", new { width = iWidth, height = iHeight, deviceScaleFactor = 1, mobile = false }, SessionId);
        }

        internal void Close()
        {
            if (bClosed) return;
            bClosed = true;
            if (SessionId != null) Environment.dicSessions.TryRemove(SessionId, out _);
            if (TargetId != null)
            {
                Environment.dicTargets.TryRemove(TargetId, out _);
                if (Connection.IsOpen) Connection.SendAsync("Target.closeTarget", new { targetId = TargetId });
            }
            queue.Post(() =>
            {
                foreach (CoreWebView2WebResourceResponseView v in dicLoading.Values) v.Finish(false);
                dicLoading.Clear();
            });
            queue.Dispose();
        }

        internal void Post(Action a)
        {
            if (!bClosed) queue.Post(a);
        }

        private void PostUi(Action a)
        {
            syncUi.Post(_ =>
            {
                if (!bClosed) a();
            }, null);
        }

        #endregion

        #region events (DevTools thread, raised on the UI thread)

        internal void OnCdpEvent(string sMethod, JObject p)
        {
            switch (sMethod)
            {
                case "Page.frameNavigated":
                    if (p["frame"]["parentId"] == null)
                    {
                        sMainFrameId = (string)p["frame"]["id"];
                        string sUrl = (string)p["frame"]["url"] + ((string)p["frame"]["urlFragment"] ?? string.Empty);
                        PostUi(() => SetSource(sUrl));
                    }
                    break;
                case "Page.navigatedWithinDocument":
                    if ((string)p["frameId"] == sMainFrameId)
                    {
                        string sUrl = (string)p["url"];
                        PostUi(() => SetSource(sUrl));
                    }
                    break;
                case "Page.windowOpen":
                    string sPopupUrl = (string)p["url"];
                    PostUi(() => RaiseNewWindow(sPopupUrl));
                    break;
                case "Runtime.bindingCalled":
                    if ((string)p["name"] == sTitleBinding) ReadTitle(null);
                    break;
                case "Page.domContentEventFired":
                case "Page.loadEventFired":
                    ReadTitle(null);
                    break;
                // Every alert, confirm or prompt is accepted at once without being shown in this
                // stub, unlike WebView2, which shows its own dialog and waits for the user.
                case "Page.javascriptDialogOpening":
                    Connection.SendAsync("Page.handleJavaScriptDialog", new { accept = true }, SessionId);
                    break;
                case "Network.requestWillBeSent":
                    OnRequest(p);
                    break;
                case "Network.responseReceived":
                    OnResponse((string)p["requestId"], p["response"] as JObject, false);
                    break;
                case "Network.loadingFinished":
                case "Network.loadingFailed":
                    string sId = (string)p["requestId"];
                    dicRequests.Remove(sId);
                    byte[] arrRaw = rawBodies.Take(sId);
                    if (dicLoading.TryGetValue(sId, out CoreWebView2WebResourceResponseView view))
                    {
                        dicLoading.Remove(sId);
                        view.Finish(sMethod == "Network.loadingFinished", arrRaw);
                    }
                    break;
            }
        }

        internal void OnTargetInfo(JObject jInfo)
        {
            ReadTitle((string)jInfo["title"]);
        }

        /// <summary>
        /// The page's document.title with its address; for a page without a title, what chromium
        /// shows for it.
        /// </summary>
        private void ReadTitle(string sFallback)
        {
            string sUrl = null;
            string sTitle = null;
            try
            {
                JToken j = Connection.Send("Runtime.evaluate", new { expression = "[location.href, document.title]", returnByValue = true }, SessionId, 10000)["result"]["value"];
                sUrl = (string)j[0];
                sTitle = (string)j[1];
            }
            catch (Exception)
            {
            }
            if (sUrl == null) return;
            if (string.IsNullOrEmpty(sTitle)) sTitle = string.IsNullOrEmpty(sFallback) ? sUrl : sFallback;
            PostUi(() =>
            {
                sTitleUrl = sUrl;
                sTitleText = sTitle;
                RaiseTitle();
            });
        }

        /// <summary>
        /// The title is raised once the page it belongs to is the Source, so the handlers read a
        /// matching Source; a blank page raises nothing.
        /// </summary>
        private void RaiseTitle()
        {
            if (sTitleUrl != Source || Source == "about:blank" || sTitleText == DocumentTitle) return;
            DocumentTitle = sTitleText;
            DocumentTitleChanged?.Invoke(this, null);
        }

        private void SetSource(string sUrl)
        {
            if (sUrl == Source) return;
            Source = sUrl;
            SourceChanged?.Invoke(this, new CoreWebView2SourceChangedEventArgs());
            RaiseTitle();
        }

        internal void RaiseNewWindow(string sUrl)
        {
            // In this stub NewWindow is never read, so a webview set there gets no popup. An
            // unhandled request leaves chromium's popup page open but never shown, unlike
            // WebView2, which opens a window of its own for it.
            CoreWebView2NewWindowRequestedEventArgs args = new CoreWebView2NewWindowRequestedEventArgs { Uri = sUrl };
            NewWindowRequested?.Invoke(this, args);
            // Without a window to show it in, a handled popup's page is closed.
            if (args.Handled)
            {
                Post(() =>
                {
                    if (lstPopups.Count > 0)
                    {
                        Connection.SendAsync("Target.closeTarget", new { targetId = lstPopups[0] });
                        lstPopups.RemoveAt(0);
                    }
                    else
                    {
                        iPopupsToClose++;
                    }
                });
            }
        }

        internal void OnPopupTarget(string sTargetId)
        {
            if (iPopupsToClose > 0)
            {
                iPopupsToClose--;
                Connection.SendAsync("Target.closeTarget", new { targetId = sTargetId });
            }
            else
            {
                lstPopups.Add(sTargetId);
            }
        }

        internal void RaiseContextMenu(CoreWebView2ContextMenuRequestedEventArgs args)
        {
            ContextMenuRequested?.Invoke(this, args);
        }

        private static bool IsHttp(string sUrl)
        {
            return sUrl != null && (sUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || sUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
        }

        private void OnRequest(JObject p)
        {
            string sId = (string)p["requestId"];
            // A redirect ends the previous hop under the same id: its response has no body.
            if (p["redirectResponse"] is JObject jRedirect)
            {
                OnResponse(sId, jRedirect, true);
                if (dicLoading.TryGetValue(sId, out CoreWebView2WebResourceResponseView viewPrev))
                {
                    dicLoading.Remove(sId);
                    viewPrev.Finish(true);
                }
            }
            JObject jReq = p["request"] as JObject;
            string sUrl = (string)jReq["url"] + ((string)jReq["urlFragment"] ?? string.Empty);
            if (!IsHttp(sUrl)) return;
            CoreWebView2WebResourceRequest req = new CoreWebView2WebResourceRequest
            {
                Uri = sUrl,
                Method = (string)jReq["method"],
                Headers = ToHeaders(jReq["headers"] as JObject)
            };
            byte[] arrBody = PostBody(sId, jReq);
            if (arrBody != null) req.Content = new MemoryStream(arrBody);
            dicRequests[sId] = req;

            bool bMatch;
            lock (lstFilters)
                bMatch = lstFilters.Exists(r => r.IsMatch(sUrl));
            // The event is posted to the UI thread after chromium has already sent the request, so
            // handlers can neither change nor answer it. In WebView2 the request waits for the
            // handlers, which may edit it or set a response.
            if (bMatch)
                PostUi(() => WebResourceRequested?.Invoke(this, new CoreWebView2WebResourceRequestedEventArgs { Request = req }));
        }

        private byte[] PostBody(string sId, JObject jReq)
        {
            if (jReq["postDataEntries"] is JArray arrEntries)
            {
                MemoryStream ms = new MemoryStream();
                foreach (JToken j in arrEntries)
                {
                    if (j["bytes"] == null) continue;
                    byte[] arr = Convert.FromBase64String((string)j["bytes"]);
                    ms.Write(arr, 0, arr.Length);
                }
                return ms.ToArray();
            }
            if (jReq["postData"] != null) return Encoding.UTF8.GetBytes((string)jReq["postData"]);
            if ((bool?)jReq["hasPostData"] == true)
            {
                try
                {
                    return Encoding.UTF8.GetBytes((string)Connection.Send("Network.getRequestPostData", new { requestId = sId }, SessionId, 10000)["postData"]);
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        private void OnResponse(string sId, JObject jResp, bool bRedirect)
        {
            if (jResp == null || !dicRequests.TryGetValue(sId, out CoreWebView2WebResourceRequest req)) return;
            CoreWebView2WebResourceResponseView view = new CoreWebView2WebResourceResponseView(this, sId, bRedirect)
            {
                StatusCode = (int)jResp["status"],
                Headers = ToHeaders(jResp["headers"] as JObject)
            };
            if (!bRedirect) dicLoading[sId] = view;
            PostUi(() => WebResourceResponseReceived?.Invoke(this, new CoreWebView2WebResourceResponseReceivedEventArgs { Request = req, Response = view }));
        }

        private static List<KeyValuePair<string, string>> ToHeaders(JObject j)
        {
            List<KeyValuePair<string, string>> lst = new List<KeyValuePair<string, string>>();
            if (j == null) return lst;
            foreach (JProperty prop in j.Properties())
                lst.Add(new KeyValuePair<string, string>(prop.Name, (string)prop.Value ?? string.Empty));
            return lst;
        }

        #endregion

        #region methods

        /// <summary>
        /// uri is a pattern where * stands for any text, as WebView2 filters go.
        /// </summary>
        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext)
        {
            // resourceContext is ignored in this stub, and OnRequest matches only http and https
            // addresses, unlike WebView2, which also filters by the kind of resource.
            Regex r = new Regex("^" + Regex.Escape(uri ?? string.Empty).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            lock (lstFilters)
                lstFilters.Add(r);
        }

        /// <summary>
        /// The JSON text of the script's value; "null" for undefined, for values that have no JSON
        /// form, and when the script throws.
        /// </summary>
        public async Task<string> ExecuteScriptAsync(string javaScript)
        {
            JObject r = await SendAsync("Runtime.evaluate", new JObject { ["expression"] = javaScript, ["returnByValue"] = true });
            if (r["exceptionDetails"] != null) return "null";
            JToken v = r["result"]?["value"];
            return v == null ? "null" : v.ToString(Formatting.None);
        }

        public async Task<string> CallDevToolsProtocolMethodAsync(string methodName, string parametersAsJson)
        {
            JObject jParams = string.IsNullOrWhiteSpace(parametersAsJson) ? new JObject() : JObject.Parse(parametersAsJson);
            await semCapture.WaitAsync();
            try
            {
                JObject r = await SendAsync(methodName, jParams);
                return r.ToString(Formatting.None);
            }
            finally
            {
                semCapture.Release();
            }
        }

        public async Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            JObject r = await SendAsync("Page.addScriptToEvaluateOnNewDocument", new JObject { ["source"] = javaScript });
            return (string)r["identifier"];
        }

        private async Task<JObject> SendAsync(string sMethod, JObject jParams)
        {
            if (bClosed || SessionId == null) throw new InvalidOperationException("The CoreWebView2 is closed");
            try
            {
                return await Connection.SendAsync(sMethod, jParams, SessionId);
            }
            catch (Cdp.CdpException ex)
            {
                throw new COMException(sMethod + ": " + ex.Message);
            }
        }

        public void Navigate(string uri)
        {
            // The address is sent without a check and a failed navigation is dropped in this stub,
            // unlike WebView2, which throws ArgumentException for an invalid uri.
            if (!bClosed) Connection.SendAsync("Page.navigate", new { url = uri }, SessionId);
        }

        public void Reload()
        {
            if (!bClosed) Connection.SendAsync("Page.reload", new { ignoreCache = false }, SessionId);
        }

        public void GoBack()
        {
            GoHistory(-1);
        }

        public void GoForward()
        {
            GoHistory(1);
        }

        private async void GoHistory(int iStep)
        {
            try
            {
                JObject h = await SendAsync("Page.getNavigationHistory", new JObject());
                int iIndex = (int)h["currentIndex"] + iStep;
                JArray arr = (JArray)h["entries"];
                // An about:blank history entry is skipped here, so going back from the first
                // loaded page does nothing, unlike WebView2, which returns to it.
                if (iIndex >= 0 && iIndex < arr.Count && (string)arr[iIndex]["url"] != "about:blank")
                    await SendAsync("Page.navigateToHistoryEntry", new JObject { ["entryId"] = (int)arr[iIndex]["id"] });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens chromium's own DevTools front end for this page in a window of its own.
        /// </summary>
        public void OpenDevToolsWindow()
        {
            if (bClosed) return;
            string sHost = "127.0.0.1:" + Environment.Browser.Port;
            System.Windows.Forms.Form frm = new System.Windows.Forms.Form { Text = "DevTools - " + Source, Width = 1000, Height = 700, Name = "DevTools" };
            WinForms.WebView2 wv = new WinForms.WebView2 { Dock = System.Windows.Forms.DockStyle.Fill, Parent = frm };
            frm.Show();
            wv.EnsureCoreWebView2Async(Environment).ContinueWith(t =>
            {
                if (!t.IsFaulted && !wv.IsDisposed)
                    wv.CoreWebView2.Navigate("http://" + sHost + "/devtools/inspector.html?ws=" + sHost + "/devtools/page/" + TargetId);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        #endregion
    }

    public class CoreWebView2ContextMenuItem
    {
        internal readonly Action aDefault;

        internal CoreWebView2ContextMenuItem(string sName, string sLabel, Action aRun)
        {
            Name = sName;
            Label = sLabel;
            aDefault = aRun;
        }

        public string Name { get; }
        public string Label { get; }

        public event EventHandler<object> CustomItemSelected;

        /// <summary>
        /// A built-in item does its own work; one made by CreateContextMenuItem raises
        /// CustomItemSelected.
        /// </summary>
        internal void Select()
        {
            if (aDefault != null)
                aDefault();
            else
                CustomItemSelected?.Invoke(this, null);
        }
    }

    public class CoreWebView2ContextMenuTarget
    {
        public bool HasLinkUri { get; set; }
        public string LinkUri { get; set; }
    }

    public class CoreWebView2ContextMenuRequestedEventArgs : EventArgs
    {
        public IList<CoreWebView2ContextMenuItem> MenuItems { get; } = new List<CoreWebView2ContextMenuItem>();
        public CoreWebView2ContextMenuTarget ContextMenuTarget { get; set; }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public string Uri { get; set; }
        public bool Handled { get; set; }
        public CoreWebView2 NewWindow { get; set; }
    }

    public class CoreWebView2SourceChangedEventArgs : EventArgs
    {
    }

    public class CoreWebView2WebResourceRequest
    {
        public string Uri { get; set; }
        public string Method { get; set; }
        public Stream Content { get; set; }
        public IEnumerable<KeyValuePair<string, string>> Headers { get; set; } = new List<KeyValuePair<string, string>>();
    }

    public class CoreWebView2WebResourceResponseView
    {
        private readonly CoreWebView2 core;
        private readonly string sRequestId;
        private readonly bool bNoBody;
        private readonly TaskCompletionSource<bool> tcsLoaded = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private byte[] arrBodyRaw;

        internal CoreWebView2WebResourceResponseView(CoreWebView2 c, string sId, bool bRedirect)
        {
            core = c;
            sRequestId = sId;
            bNoBody = bRedirect;
        }

        public IEnumerable<KeyValuePair<string, string>> Headers { get; set; } = new List<KeyValuePair<string, string>>();
        public int StatusCode { get; set; }

        /// <summary>
        /// Loading ended; arrRaw is the body as the server sent it, when it was read on its way.
        /// </summary>
        internal void Finish(bool bLoaded, byte[] arrRaw = null)
        {
            arrBodyRaw = arrRaw;
            tcsLoaded.TrySetResult(bLoaded);
        }

        /// <summary>
        /// Waits for the body to finish loading. null when the response has no body (redirects,
        /// empty bodies); COMException when it failed to load or chromium no longer holds it.
        /// </summary>
        public async Task<Stream> GetContentAsync()
        {
            if (bNoBody || StatusCode == 204 || StatusCode == 304) return null;
            foreach (KeyValuePair<string, string> kv in Headers)
            {
                if (string.Equals(kv.Key, "Content-Length", StringComparison.OrdinalIgnoreCase) && kv.Value.Trim() == "0") return null;
            }
            if (!await tcsLoaded.Task) throw new COMException("The response content failed to load");
            if (arrBodyRaw != null) return arrBodyRaw.Length == 0 ? null : new MemoryStream(arrBodyRaw);
            JObject r;
            try
            {
                r = await core.Connection.SendAsync("Network.getResponseBody", new { requestId = sRequestId }, core.SessionId);
            }
            catch (Exception ex)
            {
                throw new COMException("The response content is not available: " + ex.Message);
            }
            byte[] arrBody = Cdp.CdpRawBodies.BodyBytes(r);
            return arrBody.Length == 0 ? null : new MemoryStream(arrBody);
        }
    }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        public CoreWebView2WebResourceRequest Request { get; set; }
    }

    public class CoreWebView2WebResourceResponseReceivedEventArgs : EventArgs
    {
        public CoreWebView2WebResourceRequest Request { get; set; }
        public CoreWebView2WebResourceResponseView Response { get; set; }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.Web.WebView2.Core;

    /// <summary>
    /// Shows its page target: frames are grabbed with captureScreenshot every 300 ms and painted;
    /// mouse, wheel and keys go back through Input.dispatch*; a right click raises
    /// ContextMenuRequested and shows the resulting menu.
    /// </summary>
    public class WebView2 : Control
    {
        private const int iPaintEvery = 300;

        private Task tInit;
        private Uri uriPending;
        private System.Threading.Timer tPaint;
        private int iLastClicks = 1;
        private readonly object oFrameLock = new object();
        private Bitmap bmpFrame;
        private SynchronizationContext syncUi;
        private ContextMenuStrip cmsMenu;

        public WebView2()
        {
            SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.White;
        }

        // Null until initialised.
        public CoreWebView2 CoreWebView2 { get; private set; }

        /// <summary>
        /// Setting it before initialisation starts it, and the page loads once it is done.
        /// </summary>
        public Uri Source
        {
            get
            {
                return CoreWebView2 != null ? new Uri(CoreWebView2.Source) : uriPending;
            }
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (CoreWebView2 != null)
                {
                    CoreWebView2.Navigate(value.AbsoluteUri);
                }
                else
                {
                    uriPending = value;
                    EnsureCoreWebView2Async();
                }
            }
        }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (tInit == null) tInit = InitAsync(environment);
            return tInit;
        }

        private async Task InitAsync(CoreWebView2Environment env)
        {
            syncUi = SynchronizationContext.Current;
            if (env == null) env = await CoreWebView2Environment.CreateAsync();
            CoreWebView2 core = new CoreWebView2(env, syncUi);
            try
            {
                await core.StartAsync(ClientSize.Width, ClientSize.Height);
            }
            catch (Exception ex)
            {
                core.Close();
                throw new COMException("WebView2 page could not be created: " + ex.Message);
            }
            if (IsDisposed)
            {
                core.Close();
                throw new ObjectDisposedException(nameof(WebView2));
            }
            CoreWebView2 = core;
            tPaint = new System.Threading.Timer(PaintTick, null, iPaintEvery, iPaintEvery);
            if (uriPending != null)
            {
                core.Navigate(uriPending.AbsoluteUri);
                uriPending = null;
            }
        }

        public Task<string> ExecuteScriptAsync(string script)
        {
            if (CoreWebView2 == null) throw new InvalidOperationException("CoreWebView2 is not initialised");
            return CoreWebView2.ExecuteScriptAsync(script);
        }

        public void GoBack()
        {
            CoreWebView2?.GoBack();
        }

        public void GoForward()
        {
            CoreWebView2?.GoForward();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                tPaint?.Dispose();
                CoreWebView2?.Close();
                cmsMenu?.Dispose();
                lock (oFrameLock)
                {
                    bmpFrame?.Dispose();
                    bmpFrame = null;
                }
            }
            base.Dispose(disposing);
        }

        #region painting and input

        private void PaintTick(object o)
        {
            CoreWebView2 core = CoreWebView2;
            if (core == null || IsDisposed || !core.semCapture.Wait(0)) return;
            try
            {
                bool bShown = false;
                try
                {
                    bShown = IsHandleCreated && Visible;
                }
                catch (Exception)
                {
                }
                if (!bShown) return;
                Task<JObject> t = core.Connection.SendAsync("Page.captureScreenshot", new { format = "jpeg", quality = 85, fromSurface = true }, core.SessionId);
                if (!t.Wait(5000) || t.IsFaulted) return;
                byte[] arrData = Convert.FromBase64String((string)t.Result["data"]);
                Bitmap bmp;
                using (MemoryStream ms = new MemoryStream(arrData))
                using (Image img = Image.FromStream(ms))
                    bmp = new Bitmap(img);
                lock (oFrameLock)
                {
                    if (IsDisposed)
                    {
                        bmp.Dispose();
                        return;
                    }
                    bmpFrame?.Dispose();
                    bmpFrame = bmp;
                }
                syncUi?.Post(_ =>
                {
                    if (!IsDisposed) Invalidate();
                }, null);
            }
            catch (Exception)
            {
            }
            finally
            {
                core.semCapture.Release();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            lock (oFrameLock)
            {
                if (bmpFrame != null)
                    e.Graphics.DrawImageUnscaled(bmpFrame, 0, 0);
                else
                    e.Graphics.Clear(BackColor);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            CoreWebView2?.SetViewport(ClientSize.Width, ClientSize.Height);
        }


        private void Send(string sMethod, object oParams)
        {
            CoreWebView2 core = CoreWebView2;
            if (core != null) core.Connection.SendAsync(sMethod, oParams, core.SessionId);
        }

        private void SendMouse(string sType, int iX, int iY, MouseButtons b, int iClicks)
        {
            Send("Input.dispatchMouseEvent", new { type = sType, x = iX, y = iY, button = Cdp.CdpInput.ButtonName(b), clickCount = iClicks, modifiers = Cdp.CdpInput.Modifiers() });
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            // A right press is never passed to the page in this stub, so the page's own
            // contextmenu handlers do not run, unlike WebView2, where the page sees the click
            // before the menu is requested.
            if (e.Button == MouseButtons.Right) return;
            iLastClicks = Math.Max(1, e.Clicks);
            SendMouse("mousePressed", e.X, e.Y, e.Button, iLastClicks);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Right)
                ShowContextMenu(e.Location);
            else
                SendMouse("mouseReleased", e.X, e.Y, e.Button, iLastClicks);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            SendMouse("mouseMoved", e.X, e.Y, e.Button, 0);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            Send("Input.dispatchMouseEvent", new { type = "mouseWheel", x = e.X, y = e.Y, deltaX = 0, deltaY = -e.Delta, modifiers = Cdp.CdpInput.Modifiers() });
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return true;
        }


        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            Send("Input.dispatchKeyEvent", new { type = "rawKeyDown", windowsVirtualKeyCode = (int)e.KeyCode, nativeVirtualKeyCode = (int)e.KeyCode, key = Cdp.CdpInput.KeyName(e.KeyCode), modifiers = Cdp.CdpInput.Modifiers() });
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (!char.IsControl(e.KeyChar) || e.KeyChar == '\r')
                Send("Input.dispatchKeyEvent", new { type = "char", text = e.KeyChar.ToString(), unmodifiedText = e.KeyChar.ToString(), modifiers = Cdp.CdpInput.Modifiers() });
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            Send("Input.dispatchKeyEvent", new { type = "keyUp", windowsVirtualKeyCode = (int)e.KeyCode, nativeVirtualKeyCode = (int)e.KeyCode, key = Cdp.CdpInput.KeyName(e.KeyCode), modifiers = Cdp.CdpInput.Modifiers() });
        }

        #endregion

        #region context menu

        /// <summary>
        /// The default items (with openLinkInNewWindow over a link) go to ContextMenuRequested,
        /// whose handlers may change the list; the list as left is shown.
        /// </summary>
        private async void ShowContextMenu(Point pt)
        {
            // The menu holds at most five items of its own. No menu appears when the script that
            // looks for a link fails. WebView2 offers chromium's full default menu instead.
            CoreWebView2 core = CoreWebView2;
            if (core == null) return;
            string sLink;
            try
            {
                sLink = (string)JToken.Parse(await core.ExecuteScriptAsync("(function(){var e=document.elementFromPoint(" + pt.X + "," + pt.Y + ");while(e&&!e.href)e=e.parentElement;return e?String(e.href):'';})()")) ?? string.Empty;
            }
            catch (Exception)
            {
                return;
            }
            CoreWebView2ContextMenuRequestedEventArgs args = new CoreWebView2ContextMenuRequestedEventArgs
            {
                ContextMenuTarget = new CoreWebView2ContextMenuTarget { HasLinkUri = sLink.Length > 0, LinkUri = sLink }
            };
            if (sLink.Length > 0)
            {
                args.MenuItems.Add(new CoreWebView2ContextMenuItem("openLinkInNewWindow", "Open link in new window", () => core.RaiseNewWindow(sLink)));
                args.MenuItems.Add(new CoreWebView2ContextMenuItem("copyLinkLocation", "Copy link", () => Clipboard.SetText(sLink)));
            }
            args.MenuItems.Add(new CoreWebView2ContextMenuItem("back", "Back", core.GoBack));
            args.MenuItems.Add(new CoreWebView2ContextMenuItem("forward", "Forward", core.GoForward));
            args.MenuItems.Add(new CoreWebView2ContextMenuItem("reload", "Reload", core.Reload));
            core.RaiseContextMenu(args);
            if (IsDisposed || args.MenuItems.Count == 0) return;

            cmsMenu?.Dispose();
            cmsMenu = new ContextMenuStrip();
            foreach (CoreWebView2ContextMenuItem item in args.MenuItems)
            {
                cmsMenu.Items.Add(new ToolStripMenuItem(item.Label, null, (s, e) => item.Select()) { Name = item.Name });
            }
            cmsMenu.Show(this, pt);
        }

        #endregion
    }
}
