using System.Drawing;
using System.Windows.Forms;

namespace ForBrowser
{
    /// <summary>
    /// A topmost message box without buttons, shown while the program works. While it is open the
    /// main window and the browsers refuse to close.
    /// </summary>
    public class FormSplash : Form
    {
        private Label lblMessage;

        public FormSplash()
        {
            InitializeComponent();
        }

        public void SetMessage(string sMessage)
        {
            lblMessage.Text = sMessage;
            // Painted at once: the callers keep the UI thread busy right after.
            lblMessage.Refresh();
        }

        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // FormSplash
            // 
            this.ClientSize = new System.Drawing.Size(420, 120);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.ControlBox = false;
            this.Name = "FormSplash";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ForBrowser";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
