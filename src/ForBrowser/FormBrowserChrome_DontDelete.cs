/*
 * Runs a tabbed Chromium browser window in which each tab page holds one ChromiumWebBrowser as its
 * first child control, and the toolbar buttons act on the browser of the selected tab. The flag
 * bCaptureActive links the handlers. Tabs opened while it is set get a CustomRequestHandler and
 * are drawn bold, a site certificate is saved once per host, and screenshots go to the session
 * folder instead of the desktop. Starting a capture resets GlobalWeb and starts the recorder and
 * sniffer forms if they are open. Stopping closes the capture tabs, stops those forms, moves their
 * output files into the session folders and re-enables the form's closing.
 */
using CefSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp.DevTools.Page;
using CefSharp.DevTools.Network;
using CefSharp.WinForms;
using ForBrowser.ChromeHandlers;
using CefSharp.Handler;
using FluentFTP;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;

namespace ForBrowser
{
    public class FormBrowserChrome_DontDelete : FormBase
    {
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panelControls;
        private TextBox txtURL;
        private Button btnForward;
        private ImageList imageList1;
        private Button btnBack;
        private Button btnRefresh;
        private Button btnSnapshot;
        private Button btnGo;
        private Panel panel2;
        private Button btnNewTab;
        private TabControl tabControl1;
        private Button btnCloseTab;
        private Button btnCaptureStop;
        private Button btnCaptureStart;
        /// <summary>
        /// Set only between capture start and stop; it is read when tabs are created, titles and
        /// addresses change, screenshots are saved and the form tries to close.
        /// </summary>
        private bool bCaptureActive = false;
        private IContainer components = null;

        public FormBrowserChrome_DontDelete()
        {
            InitializeComponent();
        }
        private void FormBrowserChrome_Shown(object sender, EventArgs e)
        {
            SetForm(this);
            // Owner drawing lets tabControl1_DrawItem paint each label, which is how capture tabs
            // are shown in bold.
            tabControl1.DrawMode = TabDrawMode.OwnerDrawFixed; 
        }
        private void btnNewTab_Click(object sender, EventArgs e)
        {
            AddNewTab(GlobalVar.Prop_Gen_Url);

        }
        /// <summary>
        /// The page is added and selected before the browser is built, so SelectedTab is the new
        /// page when chrome.Parent is set; the browser thus becomes Controls[0] of the page, which
        /// every other handler relies on.
        /// </summary>
        private void AddNewTab(string sUrl)
        {
            TabPage page = new TabPage();
            page.Text = "Nuova scheda";
            tabControl1.TabPages.Add(page);
            tabControl1.SelectTab(tabControl1.TabCount - 1);

            ChromiumWebBrowser chrome = new ChromiumWebBrowser(sUrl);
            chrome.Parent = tabControl1.SelectedTab;
            chrome.Dock = DockStyle.Fill;
            txtURL.Text = GlobalVar.Prop_Gen_Url;
            // Only tabs created during a capture get a request handler, and a non-null
            // RequestHandler is what DrawItem and capture stop later use to recognise a capture
            // tab.
            if (bCaptureActive)
            {
                chrome.RequestHandler = new CustomRequestHandler();
            }

            // Both handlers wrap their UI work in Invoke because the browser may raise these
            // events from a thread other than the form's.
            chrome.AddressChanged += Chrome_AddressChanged;
            chrome.TitleChanged += Chrome_TitleChanged;
        }
        private void Chrome_TitleChanged(object sender,TitleChangedEventArgs e)
        {
            this.Invoke((MethodInvoker)(() =>
            {
                // The tab is the one that holds the browser raising the event.
                TabPage tabPage = ((Control)sender).Parent as TabPage;
                if (tabPage != null)
                {
                    // A 25-character title shows as its first 20 characters plus "...", and a
                    // 20-character title shows unchanged; the tooltip always keeps the full title.
                    if(e.Title.Length > 20 )
                        tabPage.Text = e.Title.Substring(0, 20) + "...";
                    else
                        tabPage.Text = e.Title;

                    tabPage.ToolTipText = e.Title;
                    if(bCaptureActive)
                        tabPage.Font = new Font(tabPage.Font, FontStyle.Bold);
                }

            }));
        }
        private void Chrome_AddressChanged(object sender, AddressChangedEventArgs e)
        {
            // The address bar follows the selected tab only; the certificate check uses the address
            // of the browser raising the event.
            this.Invoke((MethodInvoker)(() =>
            {
                if (tabControl1.SelectedTab == ((Control)sender).Parent)
                    txtURL.Text = e.Address;
            }));
            if (bCaptureActive)
            {
                if(!File.Exists(GlobalWeb.sCurrentFolderSave +@"\"+ new Uri(e.Address).Host + ".cer"))
                    UtilWeb.SaveWebsiteCertificate(GlobalWeb.sCurrentFolderSave + @"\" + new Uri(e.Address).Host + ".cer", e.Address, string.Empty);
            }
        }
        /// <summary>
        /// Loads the typed text into the selected tab's browser, or opens a first tab on it when no
        /// tab exists.
        /// </summary>
        private void btnGo_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                ChromiumWebBrowser chrome = tabControl1.SelectedTab.Controls[0] as ChromiumWebBrowser;
                if (chrome != null)
                    chrome.Load(txtURL.Text);
            }
            else
                AddNewTab(txtURL.Text);
        }

        /// <summary>
        /// Back, forward and refresh all assume the browser is Controls[0] of the selected page and
        /// do nothing when there are no tabs.
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                ChromiumWebBrowser chrome = tabControl1.SelectedTab.Controls[0] as ChromiumWebBrowser;
                if (chrome != null)
                    if (chrome.CanGoBack)
                        chrome.Back();
            }
        }

        private void btnForward_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                ChromiumWebBrowser chrome = tabControl1.SelectedTab.Controls[0] as ChromiumWebBrowser;
                if (chrome != null)
                    if (chrome.CanGoForward)
                        chrome.Forward();
            }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            {
                ChromiumWebBrowser chrome = tabControl1.SelectedTab.Controls[0] as ChromiumWebBrowser;
                if (chrome != null)
                    chrome.Refresh();
            }
        }

        private void btnCloseTab_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabCount > 0)
            { 
                TabPage tabPage = tabControl1.SelectedTab;
                tabControl1.TabPages.Remove(tabPage);
                // Disposing the removed page also disposes the browser it contains.
                tabPage.Dispose();
                // After the removal another tab is selected if any remain, and the address bar is
                // set to that tab's current address.
                if (tabControl1.TabCount > 0)
                {
                    ChromiumWebBrowser chrome = tabControl1.SelectedTab.Controls[0] as ChromiumWebBrowser;
                    if (chrome != null)
                        txtURL.Text = chrome.Address;
                }
            }
        }

        private async void btnCaptureStart_Click(object sender, EventArgs e)
        {
            // The buttons are switched before the await so the start button cannot be pressed
            // again while GlobalWeb.Reset runs; the flag is set only after the reset completes.
            btnCaptureStart.Enabled = false;
            btnCaptureStop.Enabled = true;
            await GlobalWeb.Reset();

            bCaptureActive = true;

            // The recorder and the sniffer are started by calling their click handlers directly,
            // and only if their forms are open.
            FormRecorder fR = (FormRecorder)Utils.UtilForm.IsFormOpen("FormRecorder");
            if (fR != null)
            {
                fR.btnRec_Click(this, new EventArgs());
            }

            FormPacketSniffer fPS = (FormPacketSniffer)Utils.UtilForm.IsFormOpen("FormPacketSniffer");
            if(fPS != null)
            {
                fPS.btnCaptureStart_Click(sender, new EventArgs());
            }
        }

        private async void btnCaptureStop_Click(object sender, EventArgs e)
        {
            // Both buttons stay disabled until all saving has finished, and they are re-enabled at
            // the end of the method.
            btnCaptureStart.Enabled = false;
            btnCaptureStop.Enabled = false;
            bCaptureActive = false;

            // The loop runs backwards because closing a page shifts the indexes of later pages.
            // With tab 0 plain and tabs 1 and 2 opened during capture, i=2 is closed, then i=1,
            // and tab 0 is kept. Each capture tab is selected first because btnCloseTab_Click
            // closes the selected page.
            for (int i = tabControl1.TabCount - 1; i >= 0; i--)
            {
                ChromiumWebBrowser chrome = tabControl1.TabPages[i].Controls[0] as ChromiumWebBrowser;
                if (chrome != null)
                {
                    if (chrome.RequestHandler != null)
                    {
                        tabControl1.SelectTab(i);
                        btnCloseTab_Click(this, new EventArgs());
                    }
                }
            }
            FormSplash fs = new FormSplash();
            fs.Show();
            fs.SetMessage("Salvataggio video e audio in corso, attendere...");
            FormRecorder fR = (FormRecorder)Utils.UtilForm.IsFormOpen("FormRecorder");
            if (fR != null)
            {
                fR.btnStop_Click(this, new EventArgs());

                    bool bRis = false;
                    // The merge runs on a worker thread. If it succeeds, the merged file is moved
                    // as ForVideoAndAudio.avi; otherwise the separate video and audio files are
                    // moved. Awaiting the continuation means these moves finish before the splash
                    // message changes.
                    await Task.Factory.StartNew(() => {

                        bRis = fR.MergeAudioAndVideo();

                    }).ContinueWith((task) => {

                        if (bRis)
                        {
                            if (File.Exists(GlobalVar.Glb_CaptVideoAndAudioAVI))
                                File.Move(GlobalVar.Glb_CaptVideoAndAudioAVI, GlobalWeb.sCurrentFolderForVideo + @"\ForVideoAndAudio.avi");
                        }
                        else
                        {
                            if (File.Exists(GlobalVar.Glb_CaptVideo))
                                File.Move(GlobalVar.Glb_CaptVideo, GlobalWeb.sCurrentFolderForVideo + @"\ForVideo.avi");
                            if (File.Exists(GlobalVar.Glb_CaptAudio))
                                File.Move(GlobalVar.Glb_CaptAudio, GlobalWeb.sCurrentFolderForVideo + @"\ForAudio.wav");
                        }
                    });
            }

            fs.SetMessage("Salvataggio file cattura, attendere...");
            FormPacketSniffer fPS = (FormPacketSniffer)Utils.UtilForm.IsFormOpen("FormPacketSniffer");
            if (fPS != null)
            {
                fPS.btnCaptureStop_Click(this, new EventArgs());

                // The network capture file keeps its name when it is moved into the session
                // folder.
                if (File.Exists(GlobalVar.Glb_NetCaptureFile))
                    File.Move(GlobalVar.Glb_NetCaptureFile, GlobalWeb.sCurrentFolderSave +@"\"+ GlobalVar.Glb_NetCaptureFile);
            }
            fs.Close();

            btnCaptureStart.Enabled = true;
            btnCaptureStop.Enabled = false;
        }

        private void btnSnapshot_Click(object sender, EventArgs e)
        {
            GetScreenShots();
        }

        /// <summary>
        /// Saves, in order, a full-page PNG through DevTools, a bitmap of the screen and the page's
        /// HTML source. Files go to the desktop, or to the session screenshot folder during a
        /// capture. The tick count in the image names keeps two snapshots taken within the same
        /// formatted time apart.
        /// </summary>
        private async void GetScreenShots()
        {
             await GetScreenShotAsync();
             
            // Cattura lo screenshot della finestra del browser
            Bitmap bmp = UtilWin.CaptureScreen(true);
            string sSaveFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (this.bCaptureActive)
                sSaveFolder = GlobalWeb.sCurrentFolderScreenShot;

            bmp.Save(Path.Combine(sSaveFolder ,DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr)+"_Screen_"+DateTime.Now.Ticks.ToString()+ ".jpg"));
            bmp.Dispose();

            ChromiumWebBrowser chrome = tabControl1.SelectedTab?.Controls[0] as ChromiumWebBrowser;
            if (chrome != null)
            {
                // Ottieni il codice sorgente HTML
                string sHTML = await chrome.GetSourceAsync();
                // Salva il codice sorgente HTML in un file
                File.WriteAllText(System.IO.Path.Combine(sSaveFolder, DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Source.html"), sHTML);

            }
        }

        private async Task GetScreenShotAsync()
        {
            ChromiumWebBrowser chrome = tabControl1.SelectedTab?.Controls[0] as ChromiumWebBrowser;
            if (chrome != null)
            {
                // The content size is read first so the viewport covers the whole page; with
                // captureBeyondViewport set and Scale 1, the PNG has the page's full width and
                // height.
                var contentSize = await chrome.GetContentSizeAsync();

                // Set the Viewport on the call to CaptureScreenshotAsync to capture the full page
                var viewport = new Viewport
                {
                    Width = contentSize.Width,
                    Height = contentSize.Height,
                    Scale = 1
                };

                // Capture the screenshot
                var data = await chrome.CaptureScreenshotAsync(CefSharp.DevTools.Page.CaptureScreenshotFormat.Png, viewport: viewport, captureBeyondViewport: true);

                string screenshotPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                        DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Browser_" + DateTime.Now.Ticks.ToString() + ".png");

                if (bCaptureActive)
                    screenshotPath = Path.Combine(GlobalWeb.sCurrentFolderScreenShot,
                        DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + "_Browser_" + DateTime.Now.Ticks.ToString() + ".png");

                File.WriteAllBytes(screenshotPath, data);
            }
        }

        /// <summary>
        /// Paints each tab label centred in its rectangle, blue when selected, and bold when the
        /// tab's browser has a request handler, meaning it was opened during a capture.
        /// </summary>
        private void tabControl1_DrawItem(object sender, DrawItemEventArgs e)
        {
            Graphics g = e.Graphics;
            Brush br;
            TabPage tp = tabControl1.TabPages[e.Index];
            bool bCaptureTab = false;
            // A page can be painted before its browser is attached, because AddNewTab adds the
            // page first, so the control count is checked before reading Controls[0].
            if(tp.Controls.Count>0)
            {
                ChromiumWebBrowser chrome = tp.Controls[0] as ChromiumWebBrowser;
                if (chrome != null)
                {
                    if (chrome.RequestHandler != null)
                    {
                        bCaptureTab = true;
                    }
                }
            }
            Rectangle r = tabControl1.GetTabRect(e.Index);

            if (e.State == DrawItemState.Selected)
            {
                br = new SolidBrush(Color.Blue);
            }
            else
            {
                br = new SolidBrush(e.ForeColor);

            }
            // The new font copies the size of e.Font but measures it in pixels.
            Font defFont = new Font(e.Font.FontFamily, e.Font.Size,
               bCaptureTab ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);

            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            g.DrawString(tabControl1.TabPages[e.Index].Text, defFont, br, r, sf);
            // The brush, font and format are made per paint.
            br.Dispose();
            defFont.Dispose();
            sf.Dispose();
        }

        /// <summary>
        /// Keeps the address bar in step with the selected tab, and clears it when no tab is
        /// selected.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl1.SelectedTab != null)
            {
                if (tabControl1.SelectedTab.Controls.Count > 0)
                {
                    ChromiumWebBrowser chrome = tabControl1.SelectedTab.Controls[0] as ChromiumWebBrowser;
                    if (chrome != null)
                        txtURL.Text = chrome.Address;
                }
                
            }
            else
                txtURL.Text = string.Empty;
        }

        private void FormBrowserChrome_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The form cannot close while a capture is running; otherwise it also closes the
            // recorder, watermark and sniffer forms by name.
            if (bCaptureActive)
            {
                MessageBox.Show("Attenzione la cattura è attiva, terminare la cattura per procedere", "Cattura attiva", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
                return;
            }
            else
            {
                Utils.UtilForm.CloseForm(new String[] { "FormRecorder", "FormWatermark", "FormPacketSniffer" });
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a two-row table with a 50-pixel toolbar row and a fill row for the tabs. Each
        /// button takes its icon from imageList1 by index 0 to 8, and the stop button starts
        /// disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormBrowserChrome_DontDelete));
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.panelControls = new Panel();
            this.btnCaptureStop = new Button();
            this.imageList1 = new ImageList(this.components);
            this.btnCaptureStart = new Button();
            this.btnCloseTab = new Button();
            this.btnNewTab = new Button();
            this.btnSnapshot = new Button();
            this.btnGo = new Button();
            this.btnRefresh = new Button();
            this.txtURL = new TextBox();
            this.btnForward = new Button();
            this.btnBack = new Button();
            this.panel2 = new Panel();
            this.tabControl1 = new TabControl();
            this.tableLayoutPanel1.SuspendLayout();
            this.panelControls.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.panelControls, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new Size(800, 450);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panelControls
            // 
            this.panelControls.Controls.Add(this.btnCaptureStop);
            this.panelControls.Controls.Add(this.btnCaptureStart);
            this.panelControls.Controls.Add(this.btnCloseTab);
            this.panelControls.Controls.Add(this.btnNewTab);
            this.panelControls.Controls.Add(this.btnSnapshot);
            this.panelControls.Controls.Add(this.btnGo);
            this.panelControls.Controls.Add(this.btnRefresh);
            this.panelControls.Controls.Add(this.txtURL);
            this.panelControls.Controls.Add(this.btnForward);
            this.panelControls.Controls.Add(this.btnBack);
            this.panelControls.Dock = DockStyle.Fill;
            this.panelControls.Location = new Point(3, 3);
            this.panelControls.Name = "panelControls";
            this.panelControls.Size = new Size(794, 44);
            this.panelControls.TabIndex = 0;
            // 
            // btnCaptureStop
            // 
            this.btnCaptureStop.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnCaptureStop.Enabled = false;
            this.btnCaptureStop.ImageIndex = 8;
            this.btnCaptureStop.ImageList = this.imageList1;
            this.btnCaptureStop.Location = new Point(752, 7);
            this.btnCaptureStop.Name = "btnCaptureStop";
            this.btnCaptureStop.Size = new Size(37, 29);
            this.btnCaptureStop.TabIndex = 9;
            this.btnCaptureStop.UseVisualStyleBackColor = true;
            this.btnCaptureStop.Click += new EventHandler(this.btnCaptureStop_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = (ImageListStreamer)resources.GetObject("imageList1.ImageStream");
            this.imageList1.TransparentColor = Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "ArrowLeft.png");
            this.imageList1.Images.SetKeyName(1, "ArrowRight.png");
            this.imageList1.Images.SetKeyName(2, "Refresh_B.png");
            this.imageList1.Images.SetKeyName(3, "camera_B.png");
            this.imageList1.Images.SetKeyName(4, "internet_B.png");
            this.imageList1.Images.SetKeyName(5, "plus_B.png");
            this.imageList1.Images.SetKeyName(6, "close_R.png");
            this.imageList1.Images.SetKeyName(7, "Record_512.png");
            this.imageList1.Images.SetKeyName(8, "Stop_512.png");
            // 
            // btnCaptureStart
            // 
            this.btnCaptureStart.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnCaptureStart.ImageIndex = 7;
            this.btnCaptureStart.ImageList = this.imageList1;
            this.btnCaptureStart.Location = new Point(709, 7);
            this.btnCaptureStart.Name = "btnCaptureStart";
            this.btnCaptureStart.Size = new Size(37, 29);
            this.btnCaptureStart.TabIndex = 8;
            this.btnCaptureStart.UseVisualStyleBackColor = true;
            this.btnCaptureStart.Click += new EventHandler(this.btnCaptureStart_Click);
            // 
            // btnCloseTab
            // 
            this.btnCloseTab.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnCloseTab.ImageIndex = 6;
            this.btnCloseTab.ImageList = this.imageList1;
            this.btnCloseTab.Location = new Point(623, 7);
            this.btnCloseTab.Name = "btnCloseTab";
            this.btnCloseTab.Size = new Size(37, 29);
            this.btnCloseTab.TabIndex = 5;
            this.btnCloseTab.UseVisualStyleBackColor = true;
            this.btnCloseTab.Click += new EventHandler(this.btnCloseTab_Click);
            // 
            // btnNewTab
            // 
            this.btnNewTab.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnNewTab.ImageIndex = 5;
            this.btnNewTab.ImageList = this.imageList1;
            this.btnNewTab.Location = new Point(580, 7);
            this.btnNewTab.Name = "btnNewTab";
            this.btnNewTab.Size = new Size(37, 29);
            this.btnNewTab.TabIndex = 4;
            this.btnNewTab.UseVisualStyleBackColor = true;
            this.btnNewTab.Click += new EventHandler(this.btnNewTab_Click);
            // 
            // btnSnapshot
            // 
            this.btnSnapshot.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnSnapshot.ImageIndex = 3;
            this.btnSnapshot.ImageList = this.imageList1;
            this.btnSnapshot.Location = new Point(666, 7);
            this.btnSnapshot.Name = "btnSnapshot";
            this.btnSnapshot.Size = new Size(37, 29);
            this.btnSnapshot.TabIndex = 7;
            this.btnSnapshot.UseVisualStyleBackColor = true;
            this.btnSnapshot.Click += new EventHandler(this.btnSnapshot_Click);
            // 
            // btnGo
            // 
            this.btnGo.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnGo.ImageIndex = 4;
            this.btnGo.ImageList = this.imageList1;
            this.btnGo.Location = new Point(537, 7);
            this.btnGo.Name = "btnGo";
            this.btnGo.Size = new Size(37, 29);
            this.btnGo.TabIndex = 6;
            this.btnGo.UseVisualStyleBackColor = true;
            this.btnGo.Click += new EventHandler(this.btnGo_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.ImageIndex = 2;
            this.btnRefresh.ImageList = this.imageList1;
            this.btnRefresh.Location = new Point(89, 7);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new Size(37, 29);
            this.btnRefresh.TabIndex = 2;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new EventHandler(this.btnRefresh_Click);
            // 
            // txtURL
            // 
            this.txtURL.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtURL.Location = new Point(132, 7);
            this.txtURL.Name = "txtURL";
            this.txtURL.Size = new Size(399, 29);
            this.txtURL.TabIndex = 3;
            // 
            // btnForward
            // 
            this.btnForward.ImageIndex = 1;
            this.btnForward.ImageList = this.imageList1;
            this.btnForward.Location = new Point(46, 7);
            this.btnForward.Name = "btnForward";
            this.btnForward.Size = new Size(37, 29);
            this.btnForward.TabIndex = 1;
            this.btnForward.UseVisualStyleBackColor = true;
            this.btnForward.Click += new EventHandler(this.btnForward_Click);
            // 
            // btnBack
            // 
            this.btnBack.ImageIndex = 0;
            this.btnBack.ImageList = this.imageList1;
            this.btnBack.Location = new Point(3, 7);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new Size(37, 29);
            this.btnBack.TabIndex = 0;
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new EventHandler(this.btnBack_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.tabControl1);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new Point(3, 53);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(794, 394);
            this.panel2.TabIndex = 1;
            // 
            // tabControl1
            // 
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Location = new Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(794, 394);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.DrawItem += new DrawItemEventHandler(this.tabControl1_DrawItem);
            this.tabControl1.SelectedIndexChanged += new EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // FormBrowserChrome_DontDelete
            // 
            this.AutoScaleDimensions = new SizeF(9F, 21F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "FormBrowserChrome";
            this.Text = "ForBrowser";
            this.FormClosing += new FormClosingEventHandler(this.FormBrowserChrome_FormClosing);
            this.Shown += new EventHandler(this.FormBrowserChrome_Shown);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panelControls.ResumeLayout(false);
            this.panelControls.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
