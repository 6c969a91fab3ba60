using System;
using System.Windows.Forms;

namespace ForBrowser
{
    /// <summary>
    /// Topmost overlay with the web date (network time). Opened hidden at start-up and shown while
    /// browsing.
    /// </summary>
    public class FormWatermark : FormBase
    {
        public Label label1;
        public DateTime dtWebDate { get; set; }

        public FormWatermark()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Name = "label1";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.ClientSize = new System.Drawing.Size(420, 60);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormWatermark";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
