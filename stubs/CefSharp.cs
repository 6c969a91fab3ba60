// Stand-in for CefSharp (CefSharp.Common / CefSharp.WinForms), which cannot be had here.
// The types and members that src/ names, with Debian's chromium (headless) behind them, driven
// over the DevTools protocol by the client in CdpClient.cs: pages load, scripts run, frames are
// painted into the control and input is passed on.
// None of these namespaces may define Timer, Font, Rectangle, Keyboard or ModifierKeys, and
// Point/Size live only in CefSharp.Structs: src/ imports these namespaces next to
// System.Windows.Forms, System.Drawing and System.Windows.Input.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace CefSharp
{
    public static class Cef
    {
        private static readonly object oLock = new object();
        private static Cdp.CdpBrowser cdpBrowser;

        internal static Cdp.CdpBrowser Browser => cdpBrowser;

        /// <summary>
        /// Starts chromium with the cache folder as profile, and the ssl-key-log-file and
        /// proxy-server switches when given (an empty proxy is left out).
        /// </summary>
        public static bool Initialize(CefSettingsBase settings)
        {
            lock (oLock)
            {
                if (cdpBrowser != null) return true;
                List<string> lstArgs = new List<string>();
                // Only ssl-key-log-file and proxy-server are read from CefCommandLineArgs, and any
                // other entry is dropped. CefSharp passes every entry on to CEF as a command-line
                // switch.
                foreach (KeyValuePair<string, string> kv in settings.CefCommandLineArgs)
                {
                    if (kv.Key == "ssl-key-log-file" || kv.Key == "proxy-server")
                    {
                        if (!string.IsNullOrEmpty(kv.Value)) lstArgs.Add("--" + kv.Key + "=" + kv.Value);
                        if (kv.Key == "proxy-server" && !string.IsNullOrEmpty(kv.Value)) lstArgs.Add("--proxy-bypass-list=<-loopback>"); // chromium would skip the proxy for 127.0.0.1 pages
                    }
                }
                try
                {
                    cdpBrowser = Cdp.CdpBrowser.Launch(settings.CachePath, lstArgs);
                    cdpBrowser.Connection.SendAsync("Target.setDiscoverTargets", new { discover = true });
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Cef.Initialize: " + ex.Message);
                    cdpBrowser = null;
                    return false;
                }
                return true;
            }
        }

        public static void Shutdown()
        {
            lock (oLock)
            {
                cdpBrowser?.Dispose();
                cdpBrowser = null;
            }
        }
    }

    public abstract class CefSettingsBase
    {
        public string CachePath { get; set; }

        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    // Type-only interfaces: src/ passes them around but calls nothing on them.
    public interface IWebBrowser
    {
    }

    public interface IBrowser
    {
    }

    public interface IFrame
    {
    }

    public interface IRequestContext
    {
    }

    public interface IPopupFeatures
    {
    }

    public interface IWindowInfo
    {
    }

    public interface IBrowserSettings
    {
    }

    public interface IResponseFilter
    {
    }

    public interface IRequest
    {
        string Url { get; }
        string Method { get; }
        NameValueCollection Headers { get; }
    }

    public interface IResponse
    {
        string Charset { get; }
        string MimeType { get; }
        NameValueCollection Headers { get; }
        int StatusCode { get; }
    }

    public enum WindowOpenDisposition
    {
        Unknown,
        CurrentTab,
        SingletonTab,
        NewForegroundTab,
        NewBackgroundTab,
        NewPopup,
        NewWindow
    }

    public enum UrlRequestStatus
    {
        Unknown,
        Success,
        IoPending,
        Canceled,
        Failed
    }

    public class AddressChangedEventArgs : EventArgs
    {
        public AddressChangedEventArgs(string address)
        {
            Address = address;
        }

        public string Address { get; }
    }

    public class TitleChangedEventArgs : EventArgs
    {
        public TitleChangedEventArgs(string title)
        {
            Title = title;
        }

        public string Title { get; }
    }

    public class StatusMessageEventArgs : EventArgs
    {
        public StatusMessageEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
    }

    public class JavascriptResponse
    {
        public object Result { get; set; }
    }

    // Exactly the members that src/ChromeHandlers/CustomDisplayHandler.cs implements explicitly.
    public interface IDisplayHandler
    {
        void OnAddressChanged(IWebBrowser chromiumWebBrowser, AddressChangedEventArgs addressChangedArgs);
        bool OnAutoResize(IWebBrowser chromiumWebBrowser, IBrowser browser, Structs.Size newSize);
        bool OnCursorChange(IWebBrowser chromiumWebBrowser, IBrowser browser, IntPtr cursor, Enums.CursorType type, Structs.CursorInfo customCursorInfo);
        void OnTitleChanged(IWebBrowser chromiumWebBrowser, TitleChangedEventArgs titleChangedArgs);
        void OnFaviconUrlChange(IWebBrowser chromiumWebBrowser, IBrowser browser, IList<string> urls);
        void OnFullscreenModeChange(IWebBrowser chromiumWebBrowser, IBrowser browser, bool fullscreen);
        void OnLoadingProgressChange(IWebBrowser chromiumWebBrowser, IBrowser browser, double progress);
        bool OnTooltipChanged(IWebBrowser chromiumWebBrowser, ref string text);
        void OnStatusMessage(IWebBrowser chromiumWebBrowser, StatusMessageEventArgs statusMessageArgs);
        bool OnConsoleMessage(IWebBrowser chromiumWebBrowser, ConsoleMessageEventArgs consoleMessageArgs);
    }

    // Exactly the members of src/ChromeHandlers/CustomLifeSpanHandler.cs.
    public interface ILifeSpanHandler
    {
        bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);
        bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
        void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser);
        void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
    }

    // Reached through CefSharp.Handler.RequestHandler, which CustomRequestHandler derives from.
    public interface IRequestHandler
    {
        IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling);
        bool OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture);
    }

    // Reached through CefSharp.Handler.ResourceRequestHandler.
    public interface IResourceRequestHandler
    {
        IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response);
        void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength);
    }

    // The page context menu, called on right-click. The set is the stand-in's own (src/ uses
    // only CustomContextMenuHandler); it follows CefSharp's four members, with reduced
    // parameter types.
    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface IContextMenuParams
    {
        string LinkUrl { get; }
        string PageUrl { get; }
        string SelectionText { get; }
    }

    public interface IMenuModel
    {
        int Count { get; }
        bool Clear();
        bool AddItem(CefMenuCommand commandId, string label);
        bool AddSeparator();
    }

    public interface IRunContextMenuCallback
    {
        void Continue(CefMenuCommand commandId, CefEventFlags eventFlags);
        void Cancel();
    }

    public enum CefMenuCommand
    {
        NoCommand = -1,
        Back = 100,
        Forward = 101,
        Reload = 102,
        StopLoad = 104,
        Copy = 113,
        SelectAll = 116,
        Print = 131,
        ViewSource = 132,
        CustomFirst = 26500,
        CustomLast = 28500
    }

    [Flags]
    public enum CefEventFlags
    {
        None = 0,
        ShiftDown = 1 << 1,
        ControlDown = 1 << 2,
        AltDown = 1 << 3
    }
}

namespace CefSharp.Structs
{
    public struct Size
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public struct CursorInfo
    {
    }

    public class DomRect
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace CefSharp.Enums
{
    public enum CursorType
    {
        Pointer = 0
    }
}

namespace CefSharp.Handler
{
    public class RequestHandler : IRequestHandler
    {
        IResourceRequestHandler IRequestHandler.GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return GetResourceRequestHandler(chromiumWebBrowser, browser, frame, request, isNavigation, isDownload, requestInitiator, ref disableDefaultHandling);
        }

        protected virtual IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return null;
        }

        bool IRequestHandler.OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            return OnOpenUrlFromTab(chromiumWebBrowser, browser, frame, targetUrl, targetDisposition, userGesture);
        }

        protected virtual bool OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            return false;
        }
    }

    public class ResourceRequestHandler : IResourceRequestHandler
    {
        IResponseFilter IResourceRequestHandler.GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return GetResourceResponseFilter(chromiumWebBrowser, browser, frame, request, response);
        }

        protected virtual IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return null;
        }

        void IResourceRequestHandler.OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
        {
            OnResourceLoadComplete(chromiumWebBrowser, browser, frame, request, response, status, receivedContentLength);
        }

        protected virtual void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
        {
        }
    }
}

namespace CefSharp.ResponseFilter
{
    // Copies the response body into the given stream (once an engine feeds it).
    public class StreamResponseFilter : IResponseFilter
    {
        /// <summary>
        /// This filter has no filtering methods of its own. FinishResource writes the whole body
        /// into Stream in one piece, and only after a successful load. CefSharp's
        /// StreamResponseFilter is instead fed the data in chunks as it arrives.
        /// </summary>
        public StreamResponseFilter(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; }
    }
}

namespace CefSharp.DevTools
{
    // Only so that `using CefSharp.DevTools;` resolves.
    public class DevToolsClient
    {
    }
}

namespace CefSharp.DevTools.Page
{
    public enum CaptureScreenshotFormat
    {
        Jpeg,
        Png,
        Webp
    }

    public class Viewport
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public double Scale { get; set; }
    }
}

namespace CefSharp.DevTools.Network
{
    // Only so that `using CefSharp.DevTools.Network;` resolves.
    public class NetworkClient
    {
    }
}

namespace CefSharp.Internals
{
    // Only so that `using CefSharp.Internals;` resolves.
    public interface IBrowserAdapter
    {
    }
}

namespace CefSharp.Web
{
    // Only so that `using CefSharp.Web;` resolves.
    public class HtmlString
    {
    }
}

namespace CefSharp.WinForms
{
    using System.Collections.Concurrent;
    using System.Drawing;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using CefSharp.DevTools.Page;
    using CefSharp.ResponseFilter;
    using CefSharp.Structs;
    using Size = System.Drawing.Size;
    using Point = System.Drawing.Point;
    using Newtonsoft.Json.Linq;

    public class CefSettings : CefSettingsBase
    {
    }

    /// <summary>
    /// One chromium page target shown in the control: frames are grabbed with captureScreenshot
    /// every 300 ms and painted, mouse, wheel and keys go back through Input.dispatch*. DevTools
    /// events are handled in order on the browser's own thread, never on the UI thread, as CEF
    /// calls its handlers.
    /// </summary>
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private static readonly ConcurrentDictionary<string, ChromiumWebBrowser> dicSessions = new ConcurrentDictionary<string, ChromiumWebBrowser>();
        private static readonly ConcurrentDictionary<string, ChromiumWebBrowser> dicTargets = new ConcurrentDictionary<string, ChromiumWebBrowser>();
        private static Cdp.CdpConnection connRouted;

        private const int iPaintEvery = 300;

        private Cdp.CdpConnection conn;
        private string sTargetId;
        private string sSessionId;
        private string sMainFrameId;
        private volatile bool bReady;
        private volatile bool bDisposed;
        private string sPendingUrl;
        private readonly Cdp.CdpEventQueue queue = new Cdp.CdpEventQueue("ChromiumWebBrowser");
        private System.Threading.Timer tPaint;
        // Held by the paint grab and by CaptureScreenshotAsync: a captureScreenshot beside another
        // one can give the first view repeated down a full-page image.
        private readonly SemaphoreSlim semCapture = new SemaphoreSlim(1, 1);
        private readonly object oFrameLock = new object();
        private Bitmap bmpFrame;
        private string sRaisedAddress;
        private string sRaisedTitle;
        private bool bAddressPending;
        private string sStatus = string.Empty;
        private int iStatusBusy;
        private int iLastClicks = 1;
        private readonly Dictionary<string, CdpResource> dicResources = new Dictionary<string, CdpResource>();
        private readonly Cdp.CdpRawBodies rawBodies = new Cdp.CdpRawBodies();
        private ContextMenuStrip cmsMenu;

        public ChromiumWebBrowser(string address, IRequestContext requestContext = null)
        {
            sPendingUrl = address;
            SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.White;
        }

        public string Address { get; private set; }
        public bool CanGoBack { get; private set; }
        public bool CanGoForward { get; private set; }

        public IRequestHandler RequestHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IDisplayHandler DisplayHandler { get; set; }

        public event EventHandler<AddressChangedEventArgs> AddressChanged;
        public event EventHandler<TitleChangedEventArgs> TitleChanged;

        #region target

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Posted, so the page target is made after the caller has set the handlers.
            if (sTargetId == null)
            {
                sTargetId = string.Empty;
                BeginInvoke(new Action(() =>
                {
                    Size szView = ClientSize;
                    Task.Run(() => StartTarget(szView));
                }));
            }
        }

        private void StartTarget(Size szView)
        {
            try
            {
                conn = Cef.Browser?.Connection;
                if (conn == null) return;
                lock (dicSessions)
                {
                    if (connRouted != conn)
                    {
                        conn.EventReceived += Route;
                        connRouted = conn;
                    }
                }
                string sId = (string)conn.Send("Target.createTarget", new { url = "about:blank" })["targetId"];
                sTargetId = sId;
                dicTargets[sId] = this;
                string sSession = (string)conn.Send("Target.attachToTarget", new { targetId = sId, flatten = true })["sessionId"];
                dicSessions[sSession] = this;
                sSessionId = sSession;
                conn.Send("Page.enable", null, sSession);
                conn.Send("Network.enable", new { maxTotalBufferSize = 200000000, maxResourceBufferSize = 100000000 }, sSession);
                Cdp.CdpRawBodies.Enable(conn, sSession).Wait(30000);
                sMainFrameId = (string)conn.Send("Page.getFrameTree", null, sSession)["frameTree"]["frame"]["id"];
                SetViewport(szView);
                bReady = true;
                if (bDisposed)
                {
                    CloseTarget();
                    return;
                }
                tPaint = new System.Threading.Timer(PaintTick, null, iPaintEvery, iPaintEvery);
                string sUrl = sPendingUrl;
                sPendingUrl = null;
                if (!string.IsNullOrEmpty(sUrl)) Navigate(sUrl);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ChromiumWebBrowser: " + ex.Message);
            }
        }

        private void SetViewport(Size sz)
        {
            if (sz.Width <= 0 || sz.Height <= 0) return;
            conn?.SendAsync("Emulation.setDeviceMetricsOverride", new { width = sz.Width, height = sz.Height, deviceScaleFactor = 1, mobile = false }, sSessionId);
        }

        private static void Route(string sMethod, JObject jParams, string sSession)
        {
            if (sSession != null)
            {
                // A stopped response goes on at once, not behind the page's slower events.
                if (dicSessions.TryGetValue(sSession, out ChromiumWebBrowser b) && sMethod == "Fetch.requestPaused")
                    b.rawBodies.OnPaused(b.conn, jParams, sSession);
                else if (b != null)
                    b.queue.Post(() => b.OnCdpEvent(sMethod, jParams));
                return;
            }
            // Pop-ups are not shown: OnBeforePopup of the opener decides, so the new target goes.
            if (sMethod == "Target.targetCreated")
            {
                string sOpener = (string)jParams["targetInfo"]["openerId"];
                if (sOpener != null && (string)jParams["targetInfo"]["type"] == "page" && dicTargets.TryGetValue(sOpener, out ChromiumWebBrowser b))
                    b.conn?.SendAsync("Target.closeTarget", new { targetId = (string)jParams["targetInfo"]["targetId"] });
            }
        }

        private void CloseTarget()
        {
            if (sSessionId != null) dicSessions.TryRemove(sSessionId, out _);
            if (!string.IsNullOrEmpty(sTargetId))
            {
                dicTargets.TryRemove(sTargetId, out _);
                if (conn != null && conn.IsOpen) conn.SendAsync("Target.closeTarget", new { targetId = sTargetId });
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !bDisposed)
            {
                bDisposed = true;
                tPaint?.Dispose();
                if (bReady) CloseTarget();
                queue.Dispose();
                lock (oFrameLock)
                {
                    bmpFrame?.Dispose();
                    bmpFrame = null;
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region events (browser thread)

        private class CdpResource
        {
            public CdpRequest Request;
            public CdpResponse Response;
            public IResourceRequestHandler Handler;
            public IResponseFilter Filter;
        }

        private void OnCdpEvent(string sMethod, JObject p)
        {
            if (bDisposed) return;
            switch (sMethod)
            {
                case "Network.requestWillBeSent":
                    OnRequest(p);
                    break;
                case "Network.responseReceived":
                    if (dicResources.TryGetValue((string)p["requestId"], out CdpResource resResp))
                        SetResponse(resResp, new CdpResponse(p["response"] as JObject));
                    break;
                case "Network.loadingFinished":
                    FinishResource((string)p["requestId"], UrlRequestStatus.Success);
                    break;
                case "Network.loadingFailed":
                    FinishResource((string)p["requestId"], (bool?)p["canceled"] == true ? UrlRequestStatus.Canceled : UrlRequestStatus.Failed);
                    break;
                case "Page.frameStartedLoading":
                    if ((string)p["frameId"] == sMainFrameId)
                        DisplayHandler?.OnLoadingProgressChange(this, null, 0.1);
                    break;
                case "Page.frameNavigated":
                    if (p["frame"]["parentId"] == null)
                    {
                        sMainFrameId = (string)p["frame"]["id"];
                        string sUrl = (string)p["frame"]["url"] + ((string)p["frame"]["urlFragment"] ?? string.Empty);
                        // about:blank never becomes Address here. RaiseAddress then reports only
                        // http and https addresses, and not until DOMContentLoaded or load for a
                        // cross-document navigation. CefSharp reports a main-frame address change
                        // for any scheme as it happens.
                        if (sUrl != "about:blank") Address = sUrl;
                        UpdateHistory();
                        bAddressPending = true;
                    }
                    break;
                case "Page.navigatedWithinDocument":
                    if ((string)p["frameId"] == sMainFrameId)
                    {
                        Address = (string)p["url"];
                        UpdateHistory();
                        RaiseAddress();
                    }
                    break;
                case "Page.domContentEventFired":
                    if (bAddressPending) RaiseAddress();
                    break;
                case "Page.loadEventFired":
                    if (bAddressPending) RaiseAddress();
                    // The title is read once per load event. A later change to document.title by
                    // page script raises no TitleChanged here, where CefSharp reports it. Pages
                    // whose address is not http or https never raise it.
                    RaiseTitle();
                    DisplayHandler?.OnLoadingProgressChange(this, null, 1.0);
                    break;
                case "Page.windowOpen":
                    if (LifeSpanHandler != null)
                    {
                        bool bNoJs = false;
                        // The return value of OnBeforePopup is ignored, and newBrowser is never
                        // used. Route closes every page target opened from this browser in all
                        // cases. In CefSharp, returning false lets the pop-up open.
                        LifeSpanHandler.OnBeforePopup(this, null, null, (string)p["url"], (string)p["windowName"], WindowOpenDisposition.NewForegroundTab, (bool?)p["userGesture"] == true, null, null, null, ref bNoJs, out IWebBrowser newBrowser);
                    }
                    break;
                case "Page.javascriptDialogOpening":
                    // Every alert, confirm and prompt is accepted at once without being shown.
                    // CefSharp shows a default dialog when no dialog handler is set.
                    conn.SendAsync("Page.handleJavaScriptDialog", new { accept = true }, sSessionId);
                    break;
            }
        }

        private static bool IsHttp(string sUrl)
        {
            return Uri.TryCreate(sUrl, UriKind.Absolute, out Uri u) && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps);
        }

        private void RaiseAddress()
        {
            bAddressPending = false;
            UpdateHistory();
            string sUrl = Address;
            if (sUrl == sRaisedAddress || !IsHttp(sUrl)) return;
            sRaisedAddress = sUrl;
            AddressChangedEventArgs args = new AddressChangedEventArgs(sUrl);
            DisplayHandler?.OnAddressChanged(this, args);
            AddressChanged?.Invoke(this, args);
        }

        private void RaiseTitle()
        {
            string sTitle = null;
            try
            {
                sTitle = (string)conn.Send("Runtime.evaluate", new { expression = "document.title", returnByValue = true }, sSessionId)["result"]["value"];
            }
            catch (Exception)
            {
            }
            if (string.IsNullOrEmpty(sTitle)) sTitle = Address;
            if (string.IsNullOrEmpty(sTitle) || sTitle == sRaisedTitle || !IsHttp(Address)) return;
            sRaisedTitle = sTitle;
            TitleChangedEventArgs args = new TitleChangedEventArgs(sTitle);
            DisplayHandler?.OnTitleChanged(this, args);
            TitleChanged?.Invoke(this, args);
        }

        private void UpdateHistory()
        {
            try
            {
                JObject h = conn.Send("Page.getNavigationHistory", null, sSessionId);
                int iIndex = (int)h["currentIndex"];
                int iCount = ((JArray)h["entries"]).Count;
                CanGoBack = iIndex > 0 && (string)h["entries"][iIndex - 1]["url"] != "about:blank";
                CanGoForward = iIndex < iCount - 1;
            }
            catch (Exception)
            {
            }
        }

        private void OnRequest(JObject p)
        {
            string sId = (string)p["requestId"];
            // A redirect ends the previous hop under the same id.
            if (p["redirectResponse"] is JObject jRedirect && dicResources.TryGetValue(sId, out CdpResource resPrev))
            {
                SetResponse(resPrev, new CdpResponse(jRedirect));
                FinishResource(sId, UrlRequestStatus.Success, false);
            }
            CdpRequest req = new CdpRequest(p["request"] as JObject);
            if (!IsHttp(req.Url)) return;
            CdpResource res = new CdpResource { Request = req };
            if (RequestHandler != null)
            {
                bool bDisableDefault = false;
                // Handlers always get null for IBrowser and IFrame here, and isDownload is always
                // false. CefSharp passes the live browser and frame.
                res.Handler = RequestHandler.GetResourceRequestHandler(this, null, null, req, (string)p["type"] == "Document", false, (string)p["initiator"]?["url"] ?? string.Empty, ref bDisableDefault);
            }
            dicResources[sId] = res;
        }

        private void SetResponse(CdpResource res, CdpResponse resp)
        {
            res.Response = resp;
            if (res.Handler != null) res.Filter = res.Handler.GetResourceResponseFilter(this, null, null, res.Request, resp);
        }

        private void FinishResource(string sId, UrlRequestStatus status, bool bBody = true)
        {
            byte[] arrRaw = bBody ? rawBodies.Take(sId) : null;
            if (!dicResources.TryGetValue(sId, out CdpResource res)) return;
            dicResources.Remove(sId);
            if (res.Handler == null) return;
            if (res.Response == null) SetResponse(res, new CdpResponse(null));
            long lLength = 0;
            if (bBody && status == UrlRequestStatus.Success)
            {
                // The bytes as received; a response from the cache was not stopped, so its body
                // comes from Network.getResponseBody.
                byte[] arrBody = arrRaw ?? new byte[0];
                try
                {
                    if (arrRaw == null)
                    {
                        arrBody = Cdp.CdpRawBodies.BodyBytes(conn.Send("Network.getResponseBody", new { requestId = sId }, sSessionId));
                    }
                }
                catch (Exception)
                {
                }
                lLength = arrBody.Length;
                if (res.Filter is StreamResponseFilter sf && sf.Stream != null)
                    sf.Stream.Write(arrBody, 0, arrBody.Length);
            }
            res.Handler.OnResourceLoadComplete(this, null, null, res.Request, res.Response, status, lLength);
        }

        #endregion

        #region navigation and scripts

        public void Load(string url)
        {
            if (!bReady)
                sPendingUrl = url;
            else
                Navigate(url);
        }

        private void Navigate(string sUrl)
        {
            // A typed address without a scheme is taken as http, as the address bar does.
            if (!string.IsNullOrEmpty(sUrl) && sUrl.IndexOf("://", StringComparison.Ordinal) < 0 && !sUrl.StartsWith("about:") && !sUrl.StartsWith("data:"))
                sUrl = "http://" + sUrl;
            conn.SendAsync("Page.navigate", new { url = sUrl }, sSessionId);
        }

        public void Reload()
        {
            if (bReady) conn.SendAsync("Page.reload", new { ignoreCache = false }, sSessionId);
        }

        public void Back()
        {
            GoHistory(-1);
        }

        public void Forward()
        {
            GoHistory(1);
        }

        private async void GoHistory(int iStep)
        {
            if (!bReady) return;
            try
            {
                JObject h = await conn.SendAsync("Page.getNavigationHistory", null, sSessionId);
                int iIndex = (int)h["currentIndex"] + iStep;
                JArray arr = (JArray)h["entries"];
                if (iIndex >= 0 && iIndex < arr.Count)
                    await conn.SendAsync("Page.navigateToHistoryEntry", new { entryId = (int)arr[iIndex]["id"] }, sSessionId);
            }
            catch (Exception)
            {
            }
        }

        private async Task<JToken> EvaluateAsync(string sScript)
        {
            if (!bReady) return null;
            try
            {
                JObject r = await conn.SendAsync("Runtime.evaluate", new { expression = sScript, returnByValue = true, awaitPromise = true }, sSessionId);
                // A script that throws, and any failed call, gives a Result of null. CefSharp
                // instead reports the failure through Success and Message, which this stub's
                // JavascriptResponse lacks.
                if (r["exceptionDetails"] != null) return null;
                return r["result"]?["value"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<string> GetSourceAsync()
        {
            JToken j = await EvaluateAsync("document.documentElement ? document.documentElement.outerHTML : ''");
            return j == null ? string.Empty : (string)j;
        }

        /// <summary>
        /// The result comes back as a CLR value: bool, int (or double), string, or null.
        /// </summary>
        public async Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            JToken j = await EvaluateAsync(script);
            object oResult = null;
            if (j != null)
            {
                switch (j.Type)
                {
                    case JTokenType.Boolean: oResult = (bool)j; break;
                    case JTokenType.Integer:
                        long l = (long)j;
                        oResult = (l >= int.MinValue && l <= int.MaxValue) ? (object)(int)l : (object)(double)l;
                        break;
                    case JTokenType.Float: oResult = (double)j; break;
                    case JTokenType.String: oResult = (string)j; break;
                    case JTokenType.Null: oResult = null; break;
                    default: oResult = j.ToObject<object>(); break;
                }
            }
            return new JavascriptResponse { Result = oResult };
        }

        public void ExecuteScriptAsync(string script)
        {
            if (bReady) conn.SendAsync("Runtime.evaluate", new { expression = script }, sSessionId);
        }

        public async Task<DomRect> GetContentSizeAsync()
        {
            JObject r = await conn.SendAsync("Page.getLayoutMetrics", null, sSessionId);
            JToken j = r["cssContentSize"] ?? r["contentSize"];
            return new DomRect { Width = (double)j["width"], Height = (double)j["height"] };
        }

        public async Task<byte[]> CaptureScreenshotAsync(CaptureScreenshotFormat format = CaptureScreenshotFormat.Png, int? quality = null, Viewport viewport = null, bool fromSurface = true, bool captureBeyondViewport = false)
        {
            JObject jParams = new JObject
            {
                ["format"] = format.ToString().ToLowerInvariant(),
                ["fromSurface"] = fromSurface,
                ["captureBeyondViewport"] = captureBeyondViewport
            };
            if (quality.HasValue) jParams["quality"] = quality.Value;
            if (viewport != null)
                jParams["clip"] = new JObject { ["x"] = 0, ["y"] = 0, ["width"] = viewport.Width, ["height"] = viewport.Height, ["scale"] = viewport.Scale };
            await semCapture.WaitAsync();
            try
            {
                JObject r = await conn.SendAsync("Page.captureScreenshot", jParams, sSessionId);
                return Convert.FromBase64String((string)r["data"]);
            }
            finally
            {
                semCapture.Release();
            }
        }

        #endregion

        #region painting and input

        private void PaintTick(object o)
        {
            if (bDisposed || !bReady || !semCapture.Wait(0)) return;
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
                Task<JObject> t = conn.SendAsync("Page.captureScreenshot", new { format = "jpeg", quality = 85, fromSurface = true }, sSessionId);
                if (!t.Wait(5000) || t.IsFaulted) return;
                byte[] arrData = Convert.FromBase64String((string)t.Result["data"]);
                Bitmap bmp;
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(arrData))
                using (Image img = Image.FromStream(ms))
                    bmp = new Bitmap(img);
                lock (oFrameLock)
                {
                    if (bDisposed)
                    {
                        bmp.Dispose();
                        return;
                    }
                    bmpFrame?.Dispose();
                    bmpFrame = bmp;
                }
                BeginInvoke(new Action(() => Invalidate()));
            }
            catch (Exception)
            {
            }
            finally
            {
                semCapture.Release();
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
            if (bReady) SetViewport(ClientSize);
        }



        private void SendMouse(string sType, int iX, int iY, MouseButtons b, int iClicks)
        {
            if (bReady)
                conn.SendAsync("Input.dispatchMouseEvent", new { type = sType, x = iX, y = iY, button = Cdp.CdpInput.ButtonName(b), clickCount = iClicks, modifiers = Cdp.CdpInput.Modifiers() }, sSessionId);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            // A right-button press is never sent to the page. Its release only opens the menu
            // built here, so the page gets no mousedown, mouseup or contextmenu event for it,
            // unlike CefSharp, which forwards right clicks.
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
            UpdateStatus(e.X, e.Y);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (bReady)
                conn.SendAsync("Input.dispatchMouseEvent", new { type = "mouseWheel", x = e.X, y = e.Y, deltaX = 0, deltaY = -e.Delta, modifiers = Cdp.CdpInput.Modifiers() }, sSessionId);
        }

        private static string LinkAtScript(int iX, int iY)
        {
            return "(function(){var e=document.elementFromPoint(" + iX + "," + iY + ");while(e&&!e.href)e=e.parentElement;return e?String(e.href):'';})()";
        }

        /// <summary>
        /// The status message is the link under the mouse, as CEF reports it on hover.
        /// </summary>
        private async void UpdateStatus(int iX, int iY)
        {
            if (!bReady || Interlocked.Exchange(ref iStatusBusy, 1) == 1) return;
            try
            {
                string sLink = (string)(await EvaluateAsync(LinkAtScript(iX, iY))) ?? string.Empty;
                if (sLink != sStatus)
                {
                    sStatus = sLink;
                    queue.Post(() => DisplayHandler?.OnStatusMessage(this, new StatusMessageEventArgs(sLink)));
                }
            }
            finally
            {
                Interlocked.Exchange(ref iStatusBusy, 0);
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return true;
        }


        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (bReady)
                conn.SendAsync("Input.dispatchKeyEvent", new { type = "rawKeyDown", windowsVirtualKeyCode = (int)e.KeyCode, nativeVirtualKeyCode = (int)e.KeyCode, key = Cdp.CdpInput.KeyName(e.KeyCode), modifiers = Cdp.CdpInput.Modifiers() }, sSessionId);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (bReady && (!char.IsControl(e.KeyChar) || e.KeyChar == '\r'))
                conn.SendAsync("Input.dispatchKeyEvent", new { type = "char", text = e.KeyChar.ToString(), unmodifiedText = e.KeyChar.ToString(), modifiers = Cdp.CdpInput.Modifiers() }, sSessionId);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (bReady)
                conn.SendAsync("Input.dispatchKeyEvent", new { type = "keyUp", windowsVirtualKeyCode = (int)e.KeyCode, nativeVirtualKeyCode = (int)e.KeyCode, key = Cdp.CdpInput.KeyName(e.KeyCode), modifiers = Cdp.CdpInput.Modifiers() }, sSessionId);
        }

        #endregion

        #region context menu

        private async void ShowContextMenu(Point pt)
        {
            string sLink = (string)(await EvaluateAsync(LinkAtScript(pt.X, pt.Y))) ?? string.Empty;
            string sSelection = (string)(await EvaluateAsync("String(window.getSelection())")) ?? string.Empty;
            CdpContextMenuParams prm = new CdpContextMenuParams(sLink, Address ?? string.Empty, sSelection);
            // The default menu holds only Back, Forward and Reload. CefSharp's default model also
            // carries entries such as print and view-source.
            CdpMenuModel model = new CdpMenuModel();
            model.AddItem(CefMenuCommand.Back, "Back");
            model.AddItem(CefMenuCommand.Forward, "Forward");
            model.AddItem(CefMenuCommand.Reload, "Reload");

            MenuHandler?.OnBeforeContextMenu(this, null, null, prm, model);
            if (MenuHandler != null && MenuHandler.RunContextMenu(this, null, null, prm, model, new CdpMenuCallback(this, prm)))
                return;
            if (model.Count == 0) return;

            cmsMenu?.Dispose();
            cmsMenu = new ContextMenuStrip();
            foreach (KeyValuePair<CefMenuCommand, string> kv in model.lstItems)
            {
                if (kv.Value == null)
                {
                    cmsMenu.Items.Add(new ToolStripSeparator());
                    continue;
                }
                CefMenuCommand cmd = kv.Key;
                ToolStripMenuItem item = new ToolStripMenuItem(kv.Value) { Tag = cmd };
                if (cmd == CefMenuCommand.Back) item.Enabled = CanGoBack;
                if (cmd == CefMenuCommand.Forward) item.Enabled = CanGoForward;
                item.Click += (s, e) => RunMenuCommand(cmd, prm);
                cmsMenu.Items.Add(item);
            }
            cmsMenu.Closed += (s, e) => MenuHandler?.OnContextMenuDismissed(this, null, null);
            cmsMenu.Show(this, pt);
        }

        private void RunMenuCommand(CefMenuCommand cmd, IContextMenuParams prm)
        {
            if (MenuHandler != null && MenuHandler.OnContextMenuCommand(this, null, null, prm, cmd, CefEventFlags.None))
                return;
            switch (cmd)
            {
                case CefMenuCommand.Back: Back(); break;
                case CefMenuCommand.Forward: Forward(); break;
                case CefMenuCommand.Reload: Reload(); break;
            }
        }

        private class CdpContextMenuParams : IContextMenuParams
        {
            public CdpContextMenuParams(string sLink, string sPage, string sSelection)
            {
                LinkUrl = sLink;
                PageUrl = sPage;
                SelectionText = sSelection;
            }

            public string LinkUrl { get; }
            public string PageUrl { get; }
            public string SelectionText { get; }
        }

        private class CdpMenuModel : IMenuModel
        {
            // A null label is a separator.
            public readonly List<KeyValuePair<CefMenuCommand, string>> lstItems = new List<KeyValuePair<CefMenuCommand, string>>();

            public int Count => lstItems.Count;

            public bool Clear()
            {
                lstItems.Clear();
                return true;
            }

            public bool AddItem(CefMenuCommand commandId, string label)
            {
                lstItems.Add(new KeyValuePair<CefMenuCommand, string>(commandId, label ?? string.Empty));
                return true;
            }

            public bool AddSeparator()
            {
                lstItems.Add(new KeyValuePair<CefMenuCommand, string>(CefMenuCommand.NoCommand, null));
                return true;
            }
        }

        private class CdpMenuCallback : IRunContextMenuCallback
        {
            private readonly ChromiumWebBrowser browser;
            private readonly IContextMenuParams prm;

            public CdpMenuCallback(ChromiumWebBrowser b, IContextMenuParams p)
            {
                browser = b;
                prm = p;
            }

            public void Continue(CefMenuCommand commandId, CefEventFlags eventFlags)
            {
                browser.BeginInvoke(new Action(() => browser.RunMenuCommand(commandId, prm)));
            }

            public void Cancel()
            {
            }
        }

        #endregion
    }

    internal class CdpRequest : IRequest
    {
        public CdpRequest(JObject j)
        {
            Url = (string)j["url"] + ((string)j["urlFragment"] ?? string.Empty);
            Method = (string)j["method"];
            Headers = CdpResponse.ToHeaders(j["headers"] as JObject);
        }

        public string Url { get; }
        public string Method { get; }
        public NameValueCollection Headers { get; }
    }

    /// <summary>
    /// The charset comes lowercase, as CEF gives it ("utf-8").
    /// </summary>
    internal class CdpResponse : IResponse
    {
        public CdpResponse(JObject j)
        {
            Headers = ToHeaders(j?["headers"] as JObject);
            StatusCode = j == null ? 0 : (int)j["status"];
            MimeType = j == null ? string.Empty : ((string)j["mimeType"] ?? string.Empty);
            string sCharset = (string)j?["charset"];
            if (string.IsNullOrEmpty(sCharset))
            {
                string sType = Headers["Content-Type"] ?? string.Empty;
                int iPos = sType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                sCharset = iPos < 0 ? string.Empty : sType.Substring(iPos + 8).Split(';')[0].Trim().Trim('"');
            }
            Charset = sCharset.ToLowerInvariant();
        }

        public string Charset { get; }
        public string MimeType { get; }
        public NameValueCollection Headers { get; }
        public int StatusCode { get; }

        internal static NameValueCollection ToHeaders(JObject j)
        {
            NameValueCollection nvc = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            if (j == null) return nvc;
            foreach (JProperty prop in j.Properties())
            {
                foreach (string sValue in ((string)prop.Value ?? string.Empty).Split('\n'))
                    nvc.Add(prop.Name, sValue);
            }
            return nvc;
        }
    }
}
