using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ForBrowser
{
    /// <summary>
    /// Topmost overlay with the web date: the network time from the NTP server in the settings,
    /// kept running by the local clock. It is read again each time the window is shown. When the
    /// server does not answer, the web date keeps GetNetworkTime's default value.
    /// </summary>
    public class FormWatermark : FormBase
    {
        public Label label1;
        private Timer timer1;

        private readonly object oLock = new object();
        private DateTime dtNetwork = default(DateTime);
        private Stopwatch swNetwork = new Stopwatch();
        private int iRead = 0;

        public FormWatermark()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The network time now: the last NTP answer plus the time elapsed since it came.
        /// </summary>
        public DateTime dtWebDate
        {
            get
            {
                lock (oLock)
                {
                    if (dtNetwork == default(DateTime)) return dtNetwork;
                    return dtNetwork + swNetwork.Elapsed;
                }
            }
        }

        private void FormWatermark_Load(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(GlobalVar.Prop_Wtm_Color))
                label1.ForeColor = ColorTranslator.FromHtml(GlobalVar.Prop_Wtm_Color);
            if (string.IsNullOrEmpty(GlobalVar.Prop_Wtm_Font) || string.IsNullOrEmpty(GlobalVar.Prop_Wtm_FontSize))
                label1.Font = new Font("Segoe UI", 40f, FontStyle.Regular, GraphicsUnit.Pixel);
            else
                label1.Font = new Font(GlobalVar.Prop_Wtm_Font, float.Parse(GlobalVar.Prop_Wtm_FontSize), FontStyle.Regular, GraphicsUnit.Pixel);

            timer1.Enabled = true;
        }

        private void FormWatermark_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                // Shown again, the window has lost its keep-above state under Mono, which sets it only when
                // TopMost changes: set it again once the window is mapped.
                BeginInvoke((Action)(() => { this.TopMost = false; this.TopMost = true; }));
                ReadNetworkTime();
            }
        }

        private async void ReadNetworkTime()
        {
            string sServer = GlobalVar.Prop_Wtm_NtpServer;
            int iPort = string.IsNullOrEmpty(GlobalVar.Prop_Wtm_NtpPort) ? 123 : int.Parse(GlobalVar.Prop_Wtm_NtpPort);
            int iThisRead = ++iRead;

            DateTime dtNet = await Task.Run(() => UtilWeb.GetNetworkTime(sServer, iPort));
            // Only the last read counts: an earlier one may answer later.
            if (iThisRead != iRead || this.IsDisposed) return;
            lock (oLock)
            {
                dtNetwork = dtNet;
                swNetwork.Restart();
            }
            OLog.Log(LogTarget.File, "INFO: Watermark web date from " + sServer + ":" + iPort + " = " + dtNet.ToString(), false);
            ShowWebDate();
        }

        private void ShowWebDate()
        {
            string sFormat = string.IsNullOrEmpty(GlobalVar.Prop_Wtm_Format) ? GlobalVar.Glb_DateTimeFormat : GlobalVar.Prop_Wtm_Format;
            label1.Text = dtWebDate.ToString(sFormat);
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            ShowWebDate();
        }

        private void FormWatermark_FormClosed(object sender, FormClosedEventArgs e)
        {
            timer1.Dispose();
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Name = "label1";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // FormWatermark
            // 
            this.ClientSize = new System.Drawing.Size(460, 60);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormWatermark";
            this.ShowInTaskbar = false;
            this.Text = "Watermark";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.FormWatermark_Load);
            this.VisibleChanged += new System.EventHandler(this.FormWatermark_VisibleChanged);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormWatermark_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
