/*
 * Opening the window first fills the user box and then awaits a status read. Each of the three
 * action buttons disables all three, awaits one UtilLic call and then goes through AfterRequest.
 * AfterRequest writes and logs the message, reads the status again, runs the main window's tick
 * handler and enables the buttons again. The text shown always comes from UtilLic's static fields,
 * read after ReadLicStatus has been awaited.
 */
using System;
using System.Windows.Forms;
using ForBrowser.Utils;

namespace ForBrowser
{
    /// <summary>
    /// The licence window, opened from the main window's License button. It shows the licence
    /// status, the machine serial and the licence fields, and passes login, activation request
    /// and activation key to the licence service through UtilLic. Every answer comes from the
    /// service: the window sets no licence field itself.
    /// </summary>
    public class FormLicense : FormBase
    {
        private Label lblStatus;
        private Label lblSerial;
        private TextBox txtSerial;
        private TextBox txtInfo;
        private Label lblUser;
        private TextBox txtUser;
        private Label lblPassword;
        private TextBox txtPassword;
        private Button btnLogin;
        private Button btnRequestActivation;
        private Label lblKey;
        private TextBox txtKey;
        private Button btnActivateKey;
        private Label lblMessage;
        private Button btnClose;

        public FormLicense()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handler returns to the message loop at its first await, so the form is shown while
        /// the status is still being read. The user box is filled before that await.
        /// </summary>
        private async void FormLicense_Load(object sender, EventArgs e)
        {
            SetForm(this);
            txtUser.Text = UtilLic.pWebUsr;
            await ShowLicense();
        }

        /// <summary>
        /// Reads the status again and shows it with the serial and the licence fields.
        /// </summary>
        private async System.Threading.Tasks.Task ShowLicense()
        {
            // The status is awaited before the fields below are read, so they show UtilLic's
            // values as this read left them.
            string sStatus = await UtilLic.ReadLicStatus();
            // CRLF pairs become spaces so the status fits the two-line label, e.g. "A\r\nB" shows
            // as "A B"; a lone \n is kept.
            lblStatus.Text = sStatus.Replace("\r\n", " ");
            txtSerial.Text = UtilLic.pSerial;
            // Fields are joined as UtilLic holds them, and string concatenation turns a null field
            // into empty text after its caption.
            txtInfo.Text =
                "User: " + UtilLic.pWebUsr + "\r\n" +
                "Valid credential: " + UtilLic.pWebValidCredential + "\r\n" +
                "User ID: " + UtilLic.pWebUserId + "\r\n" +
                "License ID: " + UtilLic.pWebLicId + "\r\n" +
                "License user ID: " + UtilLic.pWebLicIDTLicenseUser + "\r\n" +
                "License type: " + UtilLic.pWebLicLicenseTypeDescr + "\r\n" +
                "Active: " + UtilLic.pWebLicActive + "\r\n" +
                "Expire: " + UtilLic.pWebLicExpire + "\r\n" +
                "Server time: " + UtilLic.pWebLicServerTime + "\r\n" +
                "Key: " + UtilLic.pWebLicKey + "\r\n" +
                "Web: " + UtilLic.pWebLicFlagWeb + ", Email: " + UtilLic.pWebLicFlagEmail + ", Ftp: " + UtilLic.pWebLicFlagFtp;
        }

        /// <summary>
        /// After a request: the window and the main window show the licence as it is now.
        /// </summary>
        private async System.Threading.Tasks.Task AfterRequest(string sMessage)
        {
            // The message is set before the status reread is awaited, so the user sees it at once.
            lblMessage.Text = sMessage;
            OLog.Log(LogTarget.File, "INFO: License: " + sMessage, false);
            await ShowLicense();

            // When a FormMain is open, its tick handler is called directly so it shows the new
            // licence state now rather than at its next tick.
            FormMain frmM = (FormMain)UtilForm.IsFormOpen("FormMain");
            if (frmM != null)
                frmM.timer1_Tick(this, null);

            // Buttons come back only here, after the reread, so a second request cannot be started
            // while one is pending.
            EnableButtons(true);
        }

        /// <summary>
        /// Only the three request buttons are toggled; Close and the text boxes stay usable during
        /// a request.
        /// </summary>
        private void EnableButtons(bool bEnable)
        {
            btnLogin.Enabled = bEnable;
            btnRequestActivation.Enabled = bEnable;
            btnActivateKey.Enabled = bEnable;
        }

        private async void btnLogin_Click(object sender, EventArgs e)
        {
            // Only emptiness is tested here, so a password made only of spaces passes; the key
            // check below trims first.
            if (string.IsNullOrEmpty(txtUser.Text) || string.IsNullOrEmpty(txtPassword.Text))
            {
                lblMessage.Text = "Enter user and password.";
                return;
            }

            EnableButtons(false);
            lblMessage.Text = "Checking the credentials, please wait...";
            bool bOk = await UtilLic.CheckLoginCredential(txtUser.Text, txtPassword.Text);
            // bOk only chooses the message; the fields shown afterwards come from the reread in
            // AfterRequest.
            await AfterRequest(bOk ? "Credential Ok" : "Login refused: the license service did not accept the credentials or could not be reached.");
        }

        private async void btnRequestActivation_Click(object sender, EventArgs e)
        {
            EnableButtons(false);
            lblMessage.Text = "Requesting the activation, please wait...";
            // The outcome is read from UtilLic.Active after the call, not from a return value. No
            // input is checked before sending.
            await UtilLic.RequestActivation();
            await AfterRequest(UtilLic.Active ? "License is Active" : "Activation refused: the license service did not activate this machine or could not be reached.");
        }

        private async void btnActivateKey_Click(object sender, EventArgs e)
        {
            // Trimming makes a key of only spaces count as empty, and the trimmed text is what
            // gets sent.
            if (string.IsNullOrEmpty(txtKey.Text.Trim()))
            {
                lblMessage.Text = "Enter the activation key.";
                return;
            }

            EnableButtons(false);
            lblMessage.Text = "Activating with the key, please wait...";
            await UtilLic.RequestActivationByKey(txtKey.Text.Trim());
            await AfterRequest(UtilLic.Active ? "License is Active" : "Key refused: the license service did not accept the key or could not be reached.");
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Fixed dialog with a 620 by 582 client area. Serial and info are read-only and the
        /// password is masked with '*'. The Load handler is wired last.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblSerial = new System.Windows.Forms.Label();
            this.txtSerial = new System.Windows.Forms.TextBox();
            this.txtInfo = new System.Windows.Forms.TextBox();
            this.lblUser = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnLogin = new System.Windows.Forms.Button();
            this.btnRequestActivation = new System.Windows.Forms.Button();
            this.lblKey = new System.Windows.Forms.Label();
            this.txtKey = new System.Windows.Forms.TextBox();
            this.btnActivateKey = new System.Windows.Forms.Button();
            this.lblMessage = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(12, 12);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(596, 48);
            // 
            // lblSerial
            // 
            this.lblSerial.AutoSize = true;
            this.lblSerial.Location = new System.Drawing.Point(12, 69);
            this.lblSerial.Name = "lblSerial";
            this.lblSerial.Text = "Serial:";
            // 
            // txtSerial
            // 
            this.txtSerial.Location = new System.Drawing.Point(140, 66);
            this.txtSerial.Name = "txtSerial";
            this.txtSerial.ReadOnly = true;
            this.txtSerial.Size = new System.Drawing.Size(468, 29);
            // 
            // txtInfo
            // 
            this.txtInfo.Location = new System.Drawing.Point(12, 104);
            this.txtInfo.Multiline = true;
            this.txtInfo.Name = "txtInfo";
            this.txtInfo.ReadOnly = true;
            this.txtInfo.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtInfo.Size = new System.Drawing.Size(596, 210);
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.Location = new System.Drawing.Point(12, 327);
            this.lblUser.Name = "lblUser";
            this.lblUser.Text = "User:";
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(140, 324);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(300, 29);
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(12, 362);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Text = "Password:";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(140, 359);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(300, 29);
            // 
            // btnLogin
            // 
            this.btnLogin.Location = new System.Drawing.Point(450, 357);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(158, 33);
            this.btnLogin.Text = "Login";
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // btnRequestActivation
            // 
            this.btnRequestActivation.Location = new System.Drawing.Point(140, 397);
            this.btnRequestActivation.Name = "btnRequestActivation";
            this.btnRequestActivation.Size = new System.Drawing.Size(300, 33);
            this.btnRequestActivation.Text = "Request activation";
            this.btnRequestActivation.Click += new System.EventHandler(this.btnRequestActivation_Click);
            // 
            // lblKey
            // 
            this.lblKey.AutoSize = true;
            this.lblKey.Location = new System.Drawing.Point(12, 444);
            this.lblKey.Name = "lblKey";
            this.lblKey.Text = "Key:";
            // 
            // txtKey
            // 
            this.txtKey.Location = new System.Drawing.Point(140, 441);
            this.txtKey.Name = "txtKey";
            this.txtKey.Size = new System.Drawing.Size(300, 29);
            // 
            // btnActivateKey
            // 
            this.btnActivateKey.Location = new System.Drawing.Point(450, 439);
            this.btnActivateKey.Name = "btnActivateKey";
            this.btnActivateKey.Size = new System.Drawing.Size(158, 33);
            this.btnActivateKey.Text = "Activate";
            this.btnActivateKey.Click += new System.EventHandler(this.btnActivateKey_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(12, 482);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(596, 48);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(450, 537);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(158, 33);
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // FormLicense
            // 
            this.ClientSize = new System.Drawing.Size(620, 582);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblSerial);
            this.Controls.Add(this.txtSerial);
            this.Controls.Add(this.txtInfo);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.btnRequestActivation);
            this.Controls.Add(this.lblKey);
            this.Controls.Add(this.txtKey);
            this.Controls.Add(this.btnActivateKey);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLicense";
            this.Text = "License";
            this.Load += new System.EventHandler(this.FormLicense_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
