/*
 * Turns every popup request into a new tab of the open FormBrowserChrome and stops CefSharp from
 * creating a separate window; the remaining lifetime callbacks do nothing.
 */
using CefSharp;
using ForBrowser;
using ForBrowser.Utils;
using System;

namespace ChromeHandlers
{
    public class CustomLifeSpanHandler : ILifeSpanHandler
    {
        public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            FormBrowserChrome myForm = (FormBrowserChrome)UtilForm.IsFormOpen("FormBrowserChrome");
            
            if (myForm != null)
            {
                // AddNewTab runs on the form's UI thread through Invoke and receives the popup's
                // target URL.
                myForm.Invoke(new Action(delegate () { myForm.AddNewTab(targetUrl); }));
            }

            newBrowser = null;
            // Returning true cancels the popup even when no form is open, so the link then opens
            // nowhere; newBrowser must still be assigned because it is an out parameter.
            return true;
        }

        public bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
            return true;
        }

        public void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
           
        }

        public void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
           
        }
    }
}
