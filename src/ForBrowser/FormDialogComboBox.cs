/*
 * Shows a fixed-size modal dialog where the user picks one of the given strings or types another.
 * The second constructor fills the title, message and list before the dialog is shown. OK copies
 * the trimmed combo text to sRet. Cancel or Escape closes the dialog through the button's
 * DialogResult and leaves sRet untouched.
 */
using System;
using System.Windows.Forms;
using ForBrowser.Utils;

namespace ForBrowser
{
    /// <summary>
    /// A modal choice from a list that also takes typed text. sRet holds the choice after OK;
    /// it stays null when the dialog is cancelled.
    /// </summary>
    public class FormDialogComboBox : FormBase
    {
        public string sRet = null;
        private Label lblMessage;
        private ComboBox cboValue;
        private Button btnOk;
        private Button btnCancel;

        public FormDialogComboBox()
        {
            InitializeComponent();
        }

        public FormDialogComboBox(string sTitle, string sMessage, string[] sItems) : this()
        {
            this.Text = sTitle;
            lblMessage.Text = sMessage;
            cboValue.Items.AddRange(sItems);
            // Preselects the first item so that OK without a choice returns it; an empty list
            // leaves the box blank.
            if (sItems.Length > 0) cboValue.SelectedIndex = 0;
        }

        /// <summary>
        /// A dialog opened while the splash shows belongs to the splash, as a dialog belongs to the
        /// active window on Windows: it stays in front of it and keeps the focus when FormBase
        /// brings the splash to the front.
        /// </summary>
        private void FormDialogComboBox_Load(object sender, EventArgs e)
        {
            Form fs = UtilForm.IsFormOpen("FormSplash");
            if (fs != null) this.Owner = fs;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Text rather than SelectedItem, so typed text counts too; "  a " gives "a".
            sRet = cboValue.Text.Trim();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.cboValue = new System.Windows.Forms.ComboBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(12, 9);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(376, 40);
            // 
            // cboValue
            // 
            this.cboValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.cboValue.Location = new System.Drawing.Point(12, 52);
            this.cboValue.Name = "cboValue";
            this.cboValue.Size = new System.Drawing.Size(376, 21);
            this.cboValue.TabIndex = 0;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(232, 86);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 30);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(313, 86);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 30);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            // 
            // FormDialogComboBox
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(400, 123);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.cboValue);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDialogComboBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.FormDialogComboBox_Load);
            this.ResumeLayout(false);
        }
    }
}
