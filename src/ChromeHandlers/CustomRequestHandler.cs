/*
 * Decides per request whether traffic is captured and whether a Ctrl-click opens a new tab.
 * Resource capture is enabled only while the open FormBrowserChrome has bCaptureActive set;
 * otherwise null leaves requests to CefSharp's default handling.
 */
using CefSharp;
using CefSharp.Handler;
using ForBrowser;
using ForBrowser.Utils;
using System;
using System.Windows.Input;

namespace ChromeHandlers
{
    public class CustomRequestHandler : RequestHandler
    {
        
        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            FormBrowserChrome fc = (FormBrowserChrome)UtilForm.IsFormOpen("FormBrowserChrome");
            if (fc != null)
            {
                // A fresh handler per request gives each response its own memory buffer.
                if (fc.bCaptureActive) return new CustomResourceRequestHandler();
            }

            return null;
        }

        protected override bool OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            FormBrowserChrome fbc = (FormBrowserChrome)UtilForm.IsFormOpen("FormBrowserChrome");

            // The equality test needs Control alone: Ctrl+Shift is a different value and falls
            // through to normal navigation. Returning true cancels navigation in the current tab
            // once AddNewTab has the URL.
            if (Keyboard.Modifiers == ModifierKeys.Control && fbc != null && !String.IsNullOrEmpty(targetUrl))
            {
                fbc.Invoke(new Action(delegate () { fbc.AddNewTab(targetUrl); }));
                return true;
            }
            else
                return false;
        }

    }
}
