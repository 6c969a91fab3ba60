// Stand-in for CefSharp (CefSharp.Common / CefSharp.WinForms), which cannot be had here.
// It is a compile surface only: the types and members that src/ names, with no engine behind
// them. Methods do nothing or return empty values. A later step drives Debian chromium over the
// DevTools protocol behind this same surface.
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
        public static bool Initialize(CefSettingsBase settings)
        {
            return true;
        }

        public static void Shutdown()
        {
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

    // The page context menu. src/ has no implementation yet (CustomContextMenuHandler is missing),
    // so this set is the stand-in's own; it follows CefSharp's four members, with reduced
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
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using CefSharp.DevTools.Page;
    using CefSharp.Structs;

    public class CefSettings : CefSettingsBase
    {
    }

    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        public ChromiumWebBrowser(string address, IRequestContext requestContext = null)
        {
            Address = address;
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

        public void Load(string url)
        {
            Address = url;
        }

        public void Back()
        {
        }

        public void Forward()
        {
        }

        public Task<string> GetSourceAsync()
        {
            return Task.FromResult(string.Empty);
        }

        public Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            return Task.FromResult(new JavascriptResponse());
        }

        public void ExecuteScriptAsync(string script)
        {
        }

        public Task<DomRect> GetContentSizeAsync()
        {
            return Task.FromResult(new DomRect());
        }

        public Task<byte[]> CaptureScreenshotAsync(CaptureScreenshotFormat format = CaptureScreenshotFormat.Png, int? quality = null, Viewport viewport = null, bool fromSurface = true, bool captureBeyondViewport = false)
        {
            return Task.FromResult(new byte[0]);
        }
    }
}
