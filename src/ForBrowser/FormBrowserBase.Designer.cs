namespace ForBrowser
{
    partial class FormBrowserBase
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBrowserBase));
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnScriptStop = new System.Windows.Forms.Button();
            this.btnScript = new System.Windows.Forms.Button();
            this.lblCaptureTime = new System.Windows.Forms.Label();
            this.lblTor = new System.Windows.Forms.Label();
            this.btnTorNewIdentity = new System.Windows.Forms.Button();
            this.btnTorActivate = new System.Windows.Forms.Button();
            this.btnCaptureStop = new System.Windows.Forms.Button();
            this.btnCaptureStart = new System.Windows.Forms.Button();
            this.btnCloseTab = new System.Windows.Forms.Button();
            this.btnNewTab = new System.Windows.Forms.Button();
            this.btnSnapshot = new System.Windows.Forms.Button();
            this.btnGo = new System.Windows.Forms.Button();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.txtURL = new System.Windows.Forms.TextBox();
            this.btnForward = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList2.Images.SetKeyName(0, "ArrowLeft.png");
            this.imageList2.Images.SetKeyName(1, "ArrowRight.png");
            this.imageList2.Images.SetKeyName(2, "Refresh_B.png");
            this.imageList2.Images.SetKeyName(3, "camera_B.png");
            this.imageList2.Images.SetKeyName(4, "internet_B.png");
            this.imageList2.Images.SetKeyName(5, "plus_B.png");
            this.imageList2.Images.SetKeyName(6, "close_R.png");
            this.imageList2.Images.SetKeyName(7, "Record_512.png");
            this.imageList2.Images.SetKeyName(8, "Stop_512.png");
            this.imageList2.Images.SetKeyName(9, "Tor_icon.png");
            this.imageList2.Images.SetKeyName(10, "new-user_B.png");
            this.imageList2.Images.SetKeyName(11, "script_B.png");
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnScriptStop);
            this.panel1.Controls.Add(this.btnScript);
            this.panel1.Controls.Add(this.lblCaptureTime);
            this.panel1.Controls.Add(this.lblTor);
            this.panel1.Controls.Add(this.btnTorNewIdentity);
            this.panel1.Controls.Add(this.btnTorActivate);
            this.panel1.Controls.Add(this.btnCaptureStop);
            this.panel1.Controls.Add(this.btnCaptureStart);
            this.panel1.Controls.Add(this.btnCloseTab);
            this.panel1.Controls.Add(this.btnNewTab);
            this.panel1.Controls.Add(this.btnSnapshot);
            this.panel1.Controls.Add(this.btnGo);
            this.panel1.Controls.Add(this.btnRefresh);
            this.panel1.Controls.Add(this.txtURL);
            this.panel1.Controls.Add(this.btnForward);
            this.panel1.Controls.Add(this.btnBack);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // btnScriptStop
            // 
            resources.ApplyResources(this.btnScriptStop, "btnScriptStop");
            this.btnScriptStop.ImageList = this.imageList2;
            this.btnScriptStop.Name = "btnScriptStop";
            this.btnScriptStop.UseVisualStyleBackColor = true;
            // 
            // btnScript
            // 
            resources.ApplyResources(this.btnScript, "btnScript");
            this.btnScript.ImageList = this.imageList2;
            this.btnScript.Name = "btnScript";
            this.btnScript.UseVisualStyleBackColor = true;
            // 
            // lblCaptureTime
            // 
            resources.ApplyResources(this.lblCaptureTime, "lblCaptureTime");
            this.lblCaptureTime.Name = "lblCaptureTime";
            // 
            // lblTor
            // 
            resources.ApplyResources(this.lblTor, "lblTor");
            this.lblTor.Name = "lblTor";
            // 
            // btnTorNewIdentity
            // 
            resources.ApplyResources(this.btnTorNewIdentity, "btnTorNewIdentity");
            this.btnTorNewIdentity.ImageList = this.imageList2;
            this.btnTorNewIdentity.Name = "btnTorNewIdentity";
            this.btnTorNewIdentity.UseVisualStyleBackColor = true;
            this.btnTorNewIdentity.Click += new System.EventHandler(this.btnTorNewIdentity_Click);
            // 
            // btnTorActivate
            // 
            resources.ApplyResources(this.btnTorActivate, "btnTorActivate");
            this.btnTorActivate.ImageList = this.imageList2;
            this.btnTorActivate.Name = "btnTorActivate";
            this.btnTorActivate.UseVisualStyleBackColor = true;
            this.btnTorActivate.Click += new System.EventHandler(this.btnTorActivate_Click);
            // 
            // btnCaptureStop
            // 
            resources.ApplyResources(this.btnCaptureStop, "btnCaptureStop");
            this.btnCaptureStop.ImageList = this.imageList2;
            this.btnCaptureStop.Name = "btnCaptureStop";
            this.btnCaptureStop.UseVisualStyleBackColor = true;
            this.btnCaptureStop.Click += new System.EventHandler(this.btnCaptureStop_Click);
            // 
            // btnCaptureStart
            // 
            resources.ApplyResources(this.btnCaptureStart, "btnCaptureStart");
            this.btnCaptureStart.ImageList = this.imageList2;
            this.btnCaptureStart.Name = "btnCaptureStart";
            this.btnCaptureStart.UseVisualStyleBackColor = true;
            this.btnCaptureStart.Click += new System.EventHandler(this.btnCaptureStart_Click);
            // 
            // btnCloseTab
            // 
            resources.ApplyResources(this.btnCloseTab, "btnCloseTab");
            this.btnCloseTab.ImageList = this.imageList2;
            this.btnCloseTab.Name = "btnCloseTab";
            this.btnCloseTab.UseVisualStyleBackColor = true;
            // 
            // btnNewTab
            // 
            resources.ApplyResources(this.btnNewTab, "btnNewTab");
            this.btnNewTab.ImageList = this.imageList2;
            this.btnNewTab.Name = "btnNewTab";
            this.btnNewTab.UseVisualStyleBackColor = true;
            // 
            // btnSnapshot
            // 
            resources.ApplyResources(this.btnSnapshot, "btnSnapshot");
            this.btnSnapshot.ImageList = this.imageList2;
            this.btnSnapshot.Name = "btnSnapshot";
            this.btnSnapshot.UseVisualStyleBackColor = true;
            // 
            // btnGo
            // 
            resources.ApplyResources(this.btnGo, "btnGo");
            this.btnGo.ImageList = this.imageList2;
            this.btnGo.Name = "btnGo";
            this.btnGo.UseVisualStyleBackColor = true;
            // 
            // btnRefresh
            // 
            resources.ApplyResources(this.btnRefresh, "btnRefresh");
            this.btnRefresh.ImageList = this.imageList2;
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.UseVisualStyleBackColor = true;
            // 
            // txtURL
            // 
            resources.ApplyResources(this.txtURL, "txtURL");
            this.txtURL.Name = "txtURL";
            // 
            // btnForward
            // 
            resources.ApplyResources(this.btnForward, "btnForward");
            this.btnForward.ImageList = this.imageList2;
            this.btnForward.Name = "btnForward";
            this.btnForward.UseVisualStyleBackColor = true;
            // 
            // btnBack
            // 
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.ImageList = this.imageList2;
            this.btnBack.Name = "btnBack";
            this.btnBack.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // FormBrowserBase
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "FormBrowserBase";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormBrowserBase_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormBrowserBase_FormClosed);
            this.Load += new System.EventHandler(this.FormBrowserBase_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ImageList imageList2;
        private System.Windows.Forms.Panel panel1;
        public System.Windows.Forms.Button btnCloseTab;
        public System.Windows.Forms.Button btnNewTab;
        public System.Windows.Forms.Button btnSnapshot;
        public System.Windows.Forms.Button btnGo;
        public System.Windows.Forms.Button btnRefresh;
        public System.Windows.Forms.TextBox txtURL;
        public System.Windows.Forms.Button btnForward;
        public System.Windows.Forms.Button btnBack;
        public System.Windows.Forms.Panel panel2;
        public System.Windows.Forms.Button btnCaptureStop;
        public System.Windows.Forms.Button btnTorNewIdentity;
        public System.Windows.Forms.Button btnTorActivate;
        private System.Windows.Forms.Label lblTor;
        public System.Windows.Forms.Button btnScript;
        private System.Windows.Forms.Label lblCaptureTime;
        private System.Windows.Forms.Timer timer1;
        public System.Windows.Forms.Button btnCaptureStart;
        public System.Windows.Forms.Button btnScriptStop;
    }
}
