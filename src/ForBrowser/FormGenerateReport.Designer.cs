namespace ForBrowser
{
    partial class FormGenerateReport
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormGenerateReport));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnOpenCaseFolder = new System.Windows.Forms.Button();
            this.lblNum = new System.Windows.Forms.Label();
            this.lblSelected = new System.Windows.Forms.Label();
            this.btnNone = new System.Windows.Forms.Button();
            this.btnAllCases = new System.Windows.Forms.Button();
            this.btnSelectCase = new System.Windows.Forms.Button();
            this.CkLstCaptures = new System.Windows.Forms.CheckedListBox();
            this.lblCaptureList = new System.Windows.Forms.Label();
            this.lblDescription = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnCksNone = new System.Windows.Forms.Button();
            this.btnCksAll = new System.Windows.Forms.Button();
            this.ckScreenshot = new System.Windows.Forms.CheckBox();
            this.ckSHA256 = new System.Windows.Forms.CheckBox();
            this.ckMedia = new System.Windows.Forms.CheckBox();
            this.btnCreateReport = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.btnOpenCaseFolder);
            this.panel1.Controls.Add(this.lblNum);
            this.panel1.Controls.Add(this.lblSelected);
            this.panel1.Controls.Add(this.btnNone);
            this.panel1.Controls.Add(this.btnAllCases);
            this.panel1.Controls.Add(this.btnSelectCase);
            this.panel1.Controls.Add(this.CkLstCaptures);
            this.panel1.Controls.Add(this.lblCaptureList);
            this.panel1.Controls.Add(this.lblDescription);
            this.panel1.Name = "panel1";
            // 
            // btnOpenCaseFolder
            // 
            resources.ApplyResources(this.btnOpenCaseFolder, "btnOpenCaseFolder");
            this.btnOpenCaseFolder.Name = "btnOpenCaseFolder";
            this.btnOpenCaseFolder.UseVisualStyleBackColor = true;
            this.btnOpenCaseFolder.Click += new System.EventHandler(this.btnOpenCaseFolder_Click);
            // 
            // lblNum
            // 
            resources.ApplyResources(this.lblNum, "lblNum");
            this.lblNum.Name = "lblNum";
            // 
            // lblSelected
            // 
            resources.ApplyResources(this.lblSelected, "lblSelected");
            this.lblSelected.Name = "lblSelected";
            // 
            // btnNone
            // 
            resources.ApplyResources(this.btnNone, "btnNone");
            this.btnNone.Name = "btnNone";
            this.btnNone.UseVisualStyleBackColor = true;
            this.btnNone.Click += new System.EventHandler(this.btnNone_Click);
            // 
            // btnAllCases
            // 
            resources.ApplyResources(this.btnAllCases, "btnAllCases");
            this.btnAllCases.Name = "btnAllCases";
            this.btnAllCases.UseVisualStyleBackColor = true;
            this.btnAllCases.Click += new System.EventHandler(this.btnAllCases_Click);
            // 
            // btnSelectCase
            // 
            resources.ApplyResources(this.btnSelectCase, "btnSelectCase");
            this.btnSelectCase.Name = "btnSelectCase";
            this.btnSelectCase.UseVisualStyleBackColor = true;
            this.btnSelectCase.Click += new System.EventHandler(this.btnSelectCase_Click);
            // 
            // CkLstCaptures
            // 
            resources.ApplyResources(this.CkLstCaptures, "CkLstCaptures");
            this.CkLstCaptures.CheckOnClick = true;
            this.CkLstCaptures.FormattingEnabled = true;
            this.CkLstCaptures.Name = "CkLstCaptures";
            this.CkLstCaptures.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.CkLstCaptures_ItemCheck);
            // 
            // lblCaptureList
            // 
            resources.ApplyResources(this.lblCaptureList, "lblCaptureList");
            this.lblCaptureList.Name = "lblCaptureList";
            // 
            // lblDescription
            // 
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.Name = "lblDescription";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.btnCksNone);
            this.panel2.Controls.Add(this.btnCksAll);
            this.panel2.Controls.Add(this.ckScreenshot);
            this.panel2.Controls.Add(this.ckSHA256);
            this.panel2.Controls.Add(this.ckMedia);
            this.panel2.Controls.Add(this.btnCreateReport);
            this.panel2.Name = "panel2";
            // 
            // btnCksNone
            // 
            resources.ApplyResources(this.btnCksNone, "btnCksNone");
            this.btnCksNone.Name = "btnCksNone";
            this.btnCksNone.UseVisualStyleBackColor = true;
            this.btnCksNone.Click += new System.EventHandler(this.btnCksNone_Click);
            // 
            // btnCksAll
            // 
            resources.ApplyResources(this.btnCksAll, "btnCksAll");
            this.btnCksAll.Name = "btnCksAll";
            this.btnCksAll.UseVisualStyleBackColor = true;
            this.btnCksAll.Click += new System.EventHandler(this.btnCksAll_Click);
            // 
            // ckScreenshot
            // 
            resources.ApplyResources(this.ckScreenshot, "ckScreenshot");
            this.ckScreenshot.Checked = true;
            this.ckScreenshot.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckScreenshot.Name = "ckScreenshot";
            this.ckScreenshot.UseVisualStyleBackColor = true;
            // 
            // ckSHA256
            // 
            resources.ApplyResources(this.ckSHA256, "ckSHA256");
            this.ckSHA256.Checked = true;
            this.ckSHA256.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckSHA256.Name = "ckSHA256";
            this.ckSHA256.UseVisualStyleBackColor = true;
            // 
            // ckMedia
            // 
            resources.ApplyResources(this.ckMedia, "ckMedia");
            this.ckMedia.Checked = true;
            this.ckMedia.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckMedia.Name = "ckMedia";
            this.ckMedia.UseVisualStyleBackColor = true;
            // 
            // btnCreateReport
            // 
            resources.ApplyResources(this.btnCreateReport, "btnCreateReport");
            this.btnCreateReport.Name = "btnCreateReport";
            this.btnCreateReport.UseVisualStyleBackColor = true;
            this.btnCreateReport.Click += new System.EventHandler(this.btnCreateReport_Click);
            // 
            // FormGenerateReport
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "FormGenerateReport";
            this.Shown += new System.EventHandler(this.FormGenerateReport_Shown);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Label lblCaptureList;
        private System.Windows.Forms.CheckedListBox CkLstCaptures;
        private System.Windows.Forms.Button btnCreateReport;
        private System.Windows.Forms.Button btnSelectCase;
        private System.Windows.Forms.Button btnNone;
        private System.Windows.Forms.Button btnAllCases;
        private System.Windows.Forms.CheckBox ckScreenshot;
        private System.Windows.Forms.CheckBox ckSHA256;
        private System.Windows.Forms.CheckBox ckMedia;
        private System.Windows.Forms.Button btnCksNone;
        private System.Windows.Forms.Button btnCksAll;
        private System.Windows.Forms.Label lblNum;
        private System.Windows.Forms.Label lblSelected;
        private System.Windows.Forms.Button btnOpenCaseFolder;
    }
}
