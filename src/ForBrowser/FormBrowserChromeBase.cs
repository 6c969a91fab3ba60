/*
 * Hosts one Chromium browser per tab inside tabControl1, which is placed in panel2 inherited from
 * FormBrowserBase, and drives the browser of the selected tab from the toolbar buttons. When
 * bCaptureActive is set, several things change: new browsers get a CustomRequestHandler, address
 * changes save the site's certificate once per host, tab titles turn bold, and snapshots go to a
 * capture folder instead of the desktop. A snapshot writes a screen capture, then a full-page
 * browser PNG, then the page source, in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp.Structs;
using CefSharp.WinForms;

using CefSharp;
using ChromeHandlers;
using CefSharp.DevTools;
using CefSharp.DevTools.Page;

namespace ForBrowser
{
    public class FormBrowserChromeBase : FormBrowserBase
    {
        private System.Windows.Forms.TabControl tabControl1;
        private System.ComponentModel.IContainer components = null;

        public FormBrowserChromeBase()
        {
            this.InitializeComponent();
        }


        private void Chrome_TitleChanged(object sender, TitleChangedEventArgs e)
        {
            // Browser events arrive off the UI thread, so tab controls are touched only through
            // Invoke. The title is applied to the tab that holds the browser raising the event.
            this.Invoke((MethodInvoker)delegate
            {
                // AddNewTab sets each browser's Parent to its TabPage; a browser not parented to a
                // TabPage leaves the event without effect.
                TabPage tabPage = ((Control)sender).Parent as TabPage;
                if(tabPage != null)
                {
                    // A 25-character title, for example, shows its first 20 characters plus "...",
                    // while the tooltip keeps the full title.
                    if(e.Title.Length > 20) 
                        tabPage.Text = e.Title.Substring(0, 20)+"...";
                    else
                        tabPage.Text = e.Title;
                    tabPage.ToolTipText = e.Title;
                    if (bCaptureActive) tabPage.Font = new Font(tabPage.Font, FontStyle.Bold);
                }
            });
        }

        private void Chrome_AddressChanged(object sender, AddressChangedEventArgs e)
        {
            // The URL box follows the selected tab only; the capture step uses the address of the
            // browser raising the event.
            this.Invoke((MethodInvoker)delegate {
                if (tabControl1.SelectedTab == ((Control)sender).Parent)
                    txtURL.Text = e.Address;
            });
            if (bCaptureActive)
            {
                // The file is named after the address host, so an address with host h gives h.cer;
                // an existing file skips the save, making it once per host per folder.
                if (!File.Exists(GlobalWeb.sCurrentFolderSave + "\\" + new Uri(e.Address).Host + ".cer"))
                    UtilWeb.SaveWebsiteCertificate(GlobalWeb.sCurrentFolderSave + "\\" + new Uri(e.Address).Host + ".cer", e.Address, sActiveProxy);                

            }
        }



        /// <summary>
        /// Shown fires when the window is first displayed, after construction has built the
        /// controls.
        /// </summary>
        private void FormChromeBase_Shown(object sender, EventArgs e)
        {            
            SetForm(this);
        }

        private void btnGo_Click(object sender, EventArgs e)
        {     
            // With no tabs open, Go opens a new tab at the typed URL instead of navigating.
            if(tabControl1.TabCount>0)
            {
                // The browser is taken as the first control of the selected page, where AddNewTab
                // places it; any other control makes the click do nothing.
                if (tabControl1.SelectedTab.Controls[0] is ChromiumWebBrowser wb)wb.Load(txtURL.Text);                    
            }
            else
            {                
                AddNewTab(txtURL.Text);
            }            
        }

        private void btnNewTab_Click(object sender, EventArgs e)
        {
            AddNewTab(GlobalVar.Prop_Gen_Url);
        }

        private void btnCloseTab_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                TabPage tabPage = tabControl1.SelectedTab;
                // Removing a page does not dispose it, so it is disposed explicitly, which also
                // disposes the browser it contains.
                tabControl1.TabPages.Remove(tabPage);
                tabPage.Dispose();
                // The URL box is refreshed from whichever tab is selected after the removal.
                if (tabControl1.TabCount > 0)
                {
                    if (tabControl1.SelectedTab.Controls[0] is ChromiumWebBrowser wb) txtURL.Text = wb.Address;
                }
            }
        }

        private void btnSnapshot_Click(object sender, EventArgs e)
        {     
            GetScreenShots();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                if (tabControl1.SelectedTab.Controls[0] is ChromiumWebBrowser wb) wb.Refresh();
            }
        }

        private void btnForward_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                if (tabControl1.SelectedTab.Controls[0] is ChromiumWebBrowser wb)
                    if(wb.CanGoForward)
                        wb.Forward();
            }
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                if (tabControl1.SelectedTab.Controls[0] is ChromiumWebBrowser wb)
                    if(wb.CanGoBack) 
                        wb.Back();
            }
        }

        private void AddNewTab(String sUrl)
        {
            TabPage oPage = new TabPage();
            oPage.Text = "Nuova scheda";
            tabControl1.TabPages.Add(oPage);
            // The new page is selected first because the browser below is parented through
            // SelectedTab.
            tabControl1.SelectTab((tabControl1.TabCount-1));

            
            ChromiumWebBrowser oChrome = new ChromiumWebBrowser(sUrl);
            oChrome.Parent = tabControl1.SelectedTab;
            oChrome.Dock = DockStyle.Fill;            
            txtURL.Text = GlobalVar.Prop_Gen_Url;
            // The capture flag is read only when the tab is created, so tabs opened earlier keep
            // no custom request handler.
            if (bCaptureActive)
            {
                oChrome.RequestHandler = new CustomRequestHandler();
            }
            oChrome.AddressChanged += Chrome_AddressChanged;
            oChrome.TitleChanged += Chrome_TitleChanged;
        }

        private async void GetScreenShots()
        {
            // The screen is captured before the splash window is shown.
            Bitmap bmp = UtilWin.CaptureScreen(true);
            FormSplash fs = new FormSplash();
            fs.Show();
            fs.SetMessage("Salvataggio Snapshot, attendere...");

            string sSaveFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (bCaptureActive) sSaveFolder = GlobalWeb.sCurrentFolderScreenShot;                      

            // Ticks are appended after the formatted time, so repeated snapshots get distinct
            // names.
            bmp.Save(Path.Combine(sSaveFolder,
                DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Screen_" + DateTime.Now.Ticks.ToString() + ".jpg"));
            bmp.Dispose();
            // Awaiting here keeps the three outputs in order and the splash open until the browser
            // image is written.
            await GetScreenShotAsync();

            ChromiumWebBrowser oChrome = tabControl1.SelectedTab?.Controls[0] as ChromiumWebBrowser;
            if (oChrome != null)
            {
                String sHTML = await oChrome.GetSourceAsync();
                // Ticks are appended as for the images, so a second snapshot within the same
                // formatted time does not overwrite the source.
                File.WriteAllText(Path.Combine(sSaveFolder,
                    DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Source_" + DateTime.Now.Ticks.ToString() + ".html"), sHTML);
            }
            
            fs.Close();
        }

        private async Task GetScreenShotAsync()
        {
            ChromiumWebBrowser chrome = tabControl1.SelectedTab?.Controls[0] as ChromiumWebBrowser;
            if (chrome != null)
            {
                // The viewport is sized to the whole content, not the visible area, so the PNG
                // covers the full page; a Scale of 1 keeps image pixels equal to content size.
                DomRect contentSize = await chrome.GetContentSizeAsync();
                var viewport = new Viewport
                {
                    Width = contentSize.Width,
                    Height = contentSize.Height,
                    Scale = 1
                };

                // Quality is left null because it applies only to JPEG output.
                var data = await chrome.CaptureScreenshotAsync(CaptureScreenshotFormat.Png, null, viewport, true, true);
                // The path defaults to the desktop and is replaced by the screenshot folder while
                // capture is active, matching GetScreenShots.
                String screenshotPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Browser_" + DateTime.Now.Ticks.ToString() + ".png");
                if (bCaptureActive) screenshotPath = Path.Combine(GlobalWeb.sCurrentFolderScreenShot,
                    DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Browser_" + DateTime.Now.Ticks.ToString() + ".png");


                File.WriteAllBytes(screenshotPath, data);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in this class beyond null, so this branch does not run.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Attaches this class's click handlers to buttons inherited from FormBrowserBase and docks
        /// the tab control in panel2; layout is suspended around the changes and resumed at the
        /// end.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBrowserChromeBase));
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
            // tabControl1
            // 
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(800, 414);
            this.tabControl1.TabIndex = 0;
            // 
            // FormBrowserChromeBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 21F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormBrowserChromeBase";
            this.Text = "ForBrowser - Chrome";
            this.Shown += new System.EventHandler(this.FormChromeBase_Shown);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
