/*
 * Adds custom entries to the CefSharp page menu and runs them on the owning FormBrowserChrome.
 * OnBeforeContextMenu appends the items to the menu CEF has built. OnContextMenuCommand maps the
 * chosen ID back to a form action. Both rely on the three IDs declared at the top.
 */
using CefSharp;
using ForBrowser;
using System;

namespace ChromeHandlers
{
    /// <summary>
    /// The page menu of the Chrome form: "Open in new tab" over a link, as the Edge form offers,
    /// plus reload and close of the tab. The commands run on the form's UI thread.
    /// </summary>
    class CustomContextMenuHandler : IContextMenuHandler
    {
        /// <summary>
        /// IDs start at CustomFirst, the start of CEF's range for client commands. The three values
        /// must stay distinct because the switch below matches on them.
        /// </summary>
        private const CefMenuCommand cmdOpenInNewTab = CefMenuCommand.CustomFirst;
        private const CefMenuCommand cmdRefresh = CefMenuCommand.CustomFirst + 1;
        private const CefMenuCommand cmdCloseTab = CefMenuCommand.CustomFirst + 2;

        private readonly FormBrowserChrome frmBrowser;

        public CustomContextMenuHandler(FormBrowserChrome frm)
        {
            frmBrowser = frm;
        }

        void IContextMenuHandler.OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            // A separator goes in only when CEF already placed items, so an otherwise empty menu
            // does not open with a divider.
            if (model.Count > 0) model.AddSeparator();
            // The link entry appears only over a link, so LinkUrl is non-empty whenever
            // cmdOpenInNewTab arrives.
            if (!string.IsNullOrEmpty(parameters.LinkUrl))
                model.AddItem(cmdOpenInNewTab, "Open in new tab");
            model.AddItem(cmdRefresh, "Reload");
            model.AddItem(cmdCloseTab, "Close tab");
        }

        bool IContextMenuHandler.OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            string sLink = parameters.LinkUrl;
            switch (commandId)
            {
                case cmdOpenInNewTab:
                    // BeginInvoke queues the call on the form's UI thread and returns at once, so
                    // CEF's callback does not wait for the tab to open.
                    frmBrowser.BeginInvoke(new Action(() => frmBrowser.AddNewTab(sLink)));
                    return true;
                case cmdRefresh:
                    frmBrowser.BeginInvoke(new Action(() => frmBrowser.btnRefresh_Click(frmBrowser, EventArgs.Empty)));
                    return true;
                case cmdCloseTab:
                    frmBrowser.BeginInvoke(new Action(() => frmBrowser.btnCloseTab_Click(frmBrowser, EventArgs.Empty)));
                    return true;
            }
            // Any other ID returns false, which leaves CEF to handle its built-in commands itself.
            return false;
        }

        void IContextMenuHandler.OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
        {
        }

        bool IContextMenuHandler.RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            // Returning false lets CefSharp show the menu its default way, using the model built
            // above.
            return false;
        }
    }
}
