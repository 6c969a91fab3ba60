// Stand-in for Microsoft.Web.WebView2 (Core and WinForms). The real package restores, but under
// Mono it needs WebView2Loader.dll and cannot paint. This is a compile surface only: there is no
// engine yet, so creating an environment or a CoreWebView2 fails with COMException, the type the
// form logs. A later step drives Debian chromium over the DevTools protocol behind this surface.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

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

    public class CoreWebView2Environment
    {
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            return Task.FromException<CoreWebView2Environment>(new COMException("WebView2 runtime not available"));
        }

        public CoreWebView2ContextMenuItem CreateContextMenuItem(string label, Stream iconStream, CoreWebView2ContextMenuItemKind kind)
        {
            return new CoreWebView2ContextMenuItem();
        }
    }

    public class CoreWebView2
    {
        public CoreWebView2Environment Environment { get; set; }
        public string Source { get; set; }
        public string DocumentTitle { get; set; }

        public event EventHandler<object> DocumentTitleChanged;
        public event EventHandler<CoreWebView2SourceChangedEventArgs> SourceChanged;
        public event EventHandler<CoreWebView2ContextMenuRequestedEventArgs> ContextMenuRequested;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;
        public event EventHandler<CoreWebView2WebResourceResponseReceivedEventArgs> WebResourceResponseReceived;

        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext)
        {
        }

        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            return Task.FromResult("null");
        }

        public Task<string> CallDevToolsProtocolMethodAsync(string methodName, string parametersAsJson)
        {
            return Task.FromResult("{}");
        }

        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            return Task.FromResult(string.Empty);
        }

        public void OpenDevToolsWindow()
        {
        }
    }

    public class CoreWebView2ContextMenuItem
    {
        public string Name { get; set; }

        public event EventHandler<object> CustomItemSelected;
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
        public IEnumerable<KeyValuePair<string, string>> Headers { get; set; } = new List<KeyValuePair<string, string>>();
        public int StatusCode { get; set; }

        public Task<Stream> GetContentAsync()
        {
            return Task.FromResult<Stream>(null);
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
    using System.Windows.Forms;
    using Microsoft.Web.WebView2.Core;

    public class WebView2 : Control
    {
        // Null until initialised; with no engine it stays null.
        public CoreWebView2 CoreWebView2 { get; private set; }

        public Uri Source { get; set; }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            return Task.FromException(new COMException("WebView2 runtime not available"));
        }

        public Task<string> ExecuteScriptAsync(string script)
        {
            return Task.FromResult("null");
        }

        public void GoBack()
        {
        }

        public void GoForward()
        {
        }
    }
}
