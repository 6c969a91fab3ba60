namespace ForBrowser
{
    partial class FormRecorder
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormRecorder));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.ckVideo = new System.Windows.Forms.CheckBox();
            this.ckAudio = new System.Windows.Forms.CheckBox();
            this.btnRec = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.ckAllScreen = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Record_512.png");
            this.imageList1.Images.SetKeyName(1, "Stop_512.png");
            // 
            // timer1
            // 
            this.timer1.Interval = 950;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // ckVideo
            // 
            this.ckVideo.AutoSize = true;
            this.ckVideo.Checked = true;
            this.ckVideo.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckVideo.Location = new System.Drawing.Point(12, 15);
            this.ckVideo.Name = "ckVideo";
            this.ckVideo.Size = new System.Drawing.Size(69, 25);
            this.ckVideo.TabIndex = 4;
            this.ckVideo.Text = "Video";
            this.ckVideo.UseVisualStyleBackColor = true;
            // 
            // ckAudio
            // 
            this.ckAudio.AutoSize = true;
            this.ckAudio.Checked = true;
            this.ckAudio.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckAudio.Location = new System.Drawing.Point(149, 15);
            this.ckAudio.Name = "ckAudio";
            this.ckAudio.Size = new System.Drawing.Size(70, 25);
            this.ckAudio.TabIndex = 5;
            this.ckAudio.Text = "Audio";
            this.ckAudio.UseVisualStyleBackColor = true;
            // 
            // btnRec
            // 
            this.btnRec.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRec.ImageIndex = 0;
            this.btnRec.ImageList = this.imageList1;
            this.btnRec.Location = new System.Drawing.Point(12, 68);
            this.btnRec.Name = "btnRec";
            this.btnRec.Size = new System.Drawing.Size(131, 47);
            this.btnRec.TabIndex = 7;
            this.btnRec.Text = "Record";
            this.btnRec.UseVisualStyleBackColor = true;
            this.btnRec.Click += new System.EventHandler(this.btnRec_Click);
            // 
            // btnStop
            // 
            this.btnStop.Enabled = false;
            this.btnStop.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnStop.ImageIndex = 1;
            this.btnStop.ImageList = this.imageList1;
            this.btnStop.Location = new System.Drawing.Point(149, 68);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(132, 47);
            this.btnStop.TabIndex = 8;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(12, 131);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(19, 21);
            this.lblStatus.TabIndex = 6;
            this.lblStatus.Text = "...";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ckAllScreen
            // 
            this.ckAllScreen.AutoSize = true;
            this.ckAllScreen.Checked = true;
            this.ckAllScreen.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckAllScreen.Location = new System.Drawing.Point(266, 15);
            this.ckAllScreen.Name = "ckAllScreen";
            this.ckAllScreen.Size = new System.Drawing.Size(103, 25);
            this.ckAllScreen.TabIndex = 9;
            this.ckAllScreen.Text = "All screens";
            this.ckAllScreen.UseVisualStyleBackColor = true;
            // 
            // FormRecorder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 21F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 161);
            this.Controls.Add(this.ckAllScreen);
            this.Controls.Add(this.ckVideo);
            this.Controls.Add(this.ckAudio);
            this.Controls.Add(this.btnRec);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.lblStatus);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(6);
            this.Name = "FormRecorder";
            this.Text = "Recorder";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormRecorder_FormClosing);
            this.Shown += new System.EventHandler(this.FormRecorder_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.CheckBox ckVideo;
        private System.Windows.Forms.CheckBox ckAudio;
        private System.Windows.Forms.Button btnRec;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.CheckBox ckAllScreen;
    }
}
