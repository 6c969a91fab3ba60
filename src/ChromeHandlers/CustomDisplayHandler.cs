/*
 * Implements CefSharp's display callbacks explicitly, so the browser reaches them only through the
 * IDisplayHandler interface, and most of them forward to a protected virtual method that a
 * subclass can override; those defaults do nothing or return false. Two callbacks also drive the
 * status label of an open FormBrowserChrome: loading progress shows "Loading..." until the page
 * completes, and status messages show the hovered link only when it is an absolute http or https
 * address. Each label change goes through the form's Invoke, which runs it on the thread that owns
 * the form's controls.
 */
using CefSharp;
using CefSharp.Enums;
using ForBrowser;
using ForBrowser.Utils;
using System;
using System.Collections.Generic;

namespace ChromeHandlers
{
    class CustomDisplayHandler : IDisplayHandler
    {
        void IDisplayHandler.OnAddressChanged(IWebBrowser chromiumWebBrowser, AddressChangedEventArgs addressChangedArgs)
        {
            this.OnAddressChanged(chromiumWebBrowser, addressChangedArgs);
        }

        protected virtual void OnAddressChanged(IWebBrowser chromiumWebBrowser, AddressChangedEventArgs addressChangedArgs)
        {
            
        }

        bool IDisplayHandler.OnAutoResize(IWebBrowser chromiumWebBrowser, IBrowser browser, CefSharp.Structs.Size newSize)
        {
            return this.OnAutoResize(chromiumWebBrowser, browser, newSize);
        }

        /// <summary>
        /// Returning false leaves the resize to CefSharp's default handling; an override returns
        /// true once it has resized the browser itself.
        /// </summary>
        protected virtual bool OnAutoResize(IWebBrowser chromiumWebBrowser, IBrowser browser, CefSharp.Structs.Size newSize)
        {
            return false;
        }

        bool IDisplayHandler.OnCursorChange(IWebBrowser chromiumWebBrowser, IBrowser browser, IntPtr cursor, CursorType type, CefSharp.Structs.CursorInfo customCursorInfo)
        {
            return this.OnCursorChange(chromiumWebBrowser, browser, cursor, type, customCursorInfo);
        }

        /// <summary>
        /// False lets the browser apply the cursor itself; an override returns true when it has
        /// already set the cursor.
        /// </summary>
        protected virtual bool OnCursorChange(IWebBrowser chromiumWebBrowser, IBrowser browser, IntPtr cursor, CursorType type, CefSharp.Structs.CursorInfo customCursorInfo)
        {
            return false;
        }

        void IDisplayHandler.OnTitleChanged(IWebBrowser chromiumWebBrowser, TitleChangedEventArgs titleChangedArgs)
        {
            this.OnTitleChanged(chromiumWebBrowser, titleChangedArgs);
        }

        protected virtual void OnTitleChanged(IWebBrowser chromiumWebBrowser, TitleChangedEventArgs titleChangedArgs)
        {
          
        }

        void IDisplayHandler.OnFaviconUrlChange(IWebBrowser chromiumWebBrowser, IBrowser browser, IList<string> urls)
        {
            this.OnFaviconUrlChange(chromiumWebBrowser, browser, urls);
        }

        protected virtual void OnFaviconUrlChange(IWebBrowser chromiumWebBrowser, IBrowser browser, IList<string> urls)
        {
            
        }

        void IDisplayHandler.OnFullscreenModeChange(IWebBrowser chromiumWebBrowser, IBrowser browser, bool fullscreen)
        {
            this.OnFullscreenModeChange(chromiumWebBrowser, browser, fullscreen);

        }

        protected virtual void OnFullscreenModeChange(IWebBrowser chromiumWebBrowser, IBrowser browser, bool fullscreen)
        {
            
        }

        void IDisplayHandler.OnLoadingProgressChange(IWebBrowser chromiumWebBrowser, IBrowser browser, double progress)
        {
            // The overridable hook runs first and the label update below runs regardless, so a
            // subclass cannot suppress the label change.
            this.OnLoadingProgressChange(chromiumWebBrowser, browser, progress);

            // IsFormOpen looks the form up by name; a null result skips the label update.
            FormBrowserChrome fbc = (FormBrowserChrome)UtilForm.IsFormOpen("FormBrowserChrome");
            if (fbc != null)
            {
                String sMessage = "Loading...";
                // Only an exact progress of 1.0 clears the label: 0.4 or 0.99 keep "Loading...",
                // and 1.0 sets it to empty.
                if (progress.Equals(1.00)) sMessage = String.Empty;

                fbc.Invoke(new Action(delegate() { fbc.lblStatus.Text = sMessage; }));
            }
        }

        protected virtual void OnLoadingProgressChange(IWebBrowser chromiumWebBrowser, IBrowser browser, double progress)
        {
           
        }

        bool IDisplayHandler.OnTooltipChanged(IWebBrowser chromiumWebBrowser, ref string text)
        {
            return this.OnTooltipChanged(chromiumWebBrowser, ref text);
        }

        protected virtual bool OnTooltipChanged(IWebBrowser chromiumWebBrowser, ref string text)
        {
            return false;
        }

        void IDisplayHandler.OnStatusMessage(IWebBrowser chromiumWebBrowser, StatusMessageEventArgs statusMessageArgs)
        {
            // Starts empty so any message that is not a web address, such as a javascript: link or
            // an empty value, clears the label instead of leaving old text.
            String sStatusText = String.Empty;
            // UriKind.Absolute rejects relative text, and the scheme test then drops ftp, file,
            // mailto and other absolute URIs.
            if (Uri.TryCreate(statusMessageArgs.Value, UriKind.Absolute, out Uri uriResult) && 
                (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
            {
                sStatusText = uriResult.ToString();
            }

            FormBrowserChrome fbc = (FormBrowserChrome)UtilForm.IsFormOpen("FormBrowserChrome");
            if (fbc != null) fbc.Invoke(new Action(delegate () { fbc.lblStatus.Text = sStatusText; }));
        }
        
        protected virtual void OnStatusMessage(IWebBrowser chromiumWebBrowser, StatusMessageEventArgs statusMessageArgs)
        {
            
        }

        bool IDisplayHandler.OnConsoleMessage(IWebBrowser chromiumWebBrowser, ConsoleMessageEventArgs consoleMessageArgs)
        {
            return this.OnConsoleMessage(chromiumWebBrowser, consoleMessageArgs);
        }

        protected virtual bool OnConsoleMessage(IWebBrowser chromiumWebBrowser, ConsoleMessageEventArgs consoleMessageArgs)
        {
           
            return false;
        }
    }
}
