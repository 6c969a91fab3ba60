namespace ForBrowser
{
    partial class FormBrowserWebView2Base
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBrowserWebView2Base));
            tabControl1 = new System.Windows.Forms.TabControl();
            panel2.SuspendLayout();
            SuspendLayout();
            // 
            // btnCloseTab
            // 
            btnCloseTab.Click += btnCloseTab_Click;
            // 
            // btnNewTab
            // 
            btnNewTab.Click += btnNewTab_Click;
            // 
            // btnSnapshot
            // 
            btnSnapshot.Click += btnSnapshot_Click;
            // 
            // btnGo
            // 
            btnGo.Click += btnGo_Click;
            // 
            // btnRefresh
            // 
            btnRefresh.Click += btnRefresh_Click;
            // 
            // btnForward
            // 
            btnForward.Click += btnForward_Click;
            // 
            // btnBack
            // 
            btnBack.Click += btnBack_Click;
            // 
            // panel2
            // 
            panel2.Controls.Add(tabControl1);
            // 
            // btnCaptureStop
            // 
            btnCaptureStop.Click += btnCaptureStop_Click;
            // 
            // tabControl1
            // 
            tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            tabControl1.Location = new System.Drawing.Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(800, 414);
            tabControl1.TabIndex = 0;
            // 
            // FormBrowserWebView2Base
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(9F, 21F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(800, 450);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "FormBrowserWebView2Base";
            Text = "ForBrowser - Edge";
            Shown += FormWebView2Base_Shown;
            panel2.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
    }
}
