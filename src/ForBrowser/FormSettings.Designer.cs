namespace ForBrowser
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using Utils;

    public class FormSettings : FormBase
    {
        private TabPage tpCurrent;

        private Panel panel1;

        private Panel panel2;

        private Panel panel3;

        private Button button2;

        private Button button1;

        private TabControl tabControl1;

        private TabPage tabPage1;

        private TabPage tabPage2;

        private Button btnSave;

        private Button btnLoad;

        private ComboBox cboTheme_;

        private Label lblTheme;

        private ImageList imageList1;

        private Button button3;

        private TabPage tabPage3;

        private CheckBox ckWtm_Show_;

        private TextBox txtWtm_NtpServer_;

        private Label lblFil_NTPServer;

        private TextBox txtWtm_NtpPort_;

        private Label lblFil_NTPPort;

        private ComboBox cboWtm_Font_;

        private Label lblFil_Font;

        private Label lblFil_FontSize;

        private ComboBox cboWtm_FontSize_;

        private Button btnWtm_Color;

        private TextBox txtWtm_Color_;

        private TextBox txtWtm_Format_;

        private Label lblFil_Format;

        private TextBox txtGen_Url_;

        private Label lblGen_StartUrl;

        private ComboBox cboGen_Interface_;

        private Label lblGen_CaptInterface;

        private ComboBox cboGen_Lang_;

        private Label lblGen_Language;

        private Label lblGen_OnCapture;

        private Panel panel4;

        /// <summary>
        /// When set, the form only writes the default configuration and closes.
        /// </summary>
        public bool bGenerateDefault = false;

        private System.Collections.Generic.List<TabPage> tabs = new System.Collections.Generic.List<TabPage>();

        private CheckBox ckGen_MnimizeAll_;

        private CheckBox ckGen_HideDesktop_;

        private CheckBox ckGen_HideTaskbar_;

        private CheckBox ckGen_DelAvi_;

        private CheckBox ckGen_AviToMov_;

        private ComboBox cboGen_VideoCodec_;

        private Label lblGen_VideoCodec;

        private ComboBox cboGen_AtCaptureEnd_;

        private Label lblGen_AtCaptureEnd;

        private CheckBox ckGen_MergeVideoAudio_;

        private CheckBox ckWtm_ApplyOnScreenshot_;

        private CheckBox ckGen_CaptureStream_;

        private Button btnGenScreenshotPath;

        private TextBox txtGen_ScreenshotPath_;

        private Label label1;

        private CheckBox ckSha256_;

        private CheckBox ckPageSourceTimeCapture_;

        private ComboBox cboGen_PageSourceEvery_;

        private Label label2;

        private TextBox txtGen_MergeManualDelay_;

        private Label label3;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormSettings" /> class.
        /// </summary>
        public FormSettings()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The form settings_ shown.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void FormSettings_Shown(object sender, EventArgs e)
        {
            this.SetForm(this);
            this.cboTheme_.Items.Clear();
            for (int i = 0; i < sSettThemes.Length; i++)
            {
                this.cboTheme_.Items.Add(sSettThemes[i]);
            }

            // The lists are filled before the configuration is written or read, so a saved item
            // can be selected.
            this.cboWtm_Font_ = UtilControl.ComboBoxFont(this.cboWtm_Font_);
            // Sizes from 1: a font of size 0 can't be made.
            for (int i = this.cboWtm_FontSize_.Items.Count + 1; i < 31; i++)
            {
                this.cboWtm_FontSize_.Items.Add(i);
            }

            this.cboGen_Interface_.Items.Clear();
            string[] inters = FormPacketSniffer.GetInterfacesList();
            for (int i = 0; i < inters.Length; i++)
            {
                this.cboGen_Interface_.Items.Add(inters[i]);
            }

            SharpAvi.Codecs.CodecInfo[] infos = SharpAvi.Codecs.Mpeg4VcmVideoEncoder.GetAvailableCodecs();

            this.cboGen_VideoCodec_.Items.Clear();
            this.cboGen_VideoCodec_.Items.Add("MotionJpeg");
            for (int i = 0; i < infos.Length; i++)
            {
                this.cboGen_VideoCodec_.Items.Add(infos[i].Name);
            }

            if (GlobalVar.Prop_Gen_VideoCodec.Equals("x264vfw - H.264/MPEG-4 AVC codec"))
            {   // Fix the MPEG-4 AVC support for mp4 file.
                this.ckGen_AviToMov_.Enabled = false;
            }

            if (this.cboGen_PageSourceEvery_.Items.Count == 0)
            {
            this.cboGen_PageSourceEvery_.Items.Add("0.5");
            this.cboGen_PageSourceEvery_.Items.Add("1");
            this.cboGen_PageSourceEvery_.Items.Add("2");
            this.cboGen_PageSourceEvery_.Items.Add("5");
            this.cboGen_PageSourceEvery_.Items.Add("10");
            this.cboGen_PageSourceEvery_.Items.Add("20");
            this.cboGen_PageSourceEvery_.Items.Add("30");
            this.cboGen_PageSourceEvery_.Items.Add("45");
            this.cboGen_PageSourceEvery_.Items.Add("60");
            }

            if (this.bGenerateDefault)
            {   // This is a point which will generate the default configuration file.
                ALConf.fileName = GlobalVar.Glb_AssemblyName + "Config_Def.txt";
                ALConf.ConfWrite(this, 0);

                ALConf.fileName = GlobalVar.Glb_AssemblyName + "Config.txt";
                if (!File.Exists(ALConf.fileName))
                {   // Generate a new config file in case it doesn't exist
                    ALConf.ConfWrite(this, 0);
                }

                // If updated, automatically merge
                this.MergeConfig();

                // Have to read the newly configuration.
                GlobalVar.ReadConfig();

                this.Close();
            }
            else
            {
                // Normal case for reading the configuration.
                ALConf.ConfReadSet(this);
            }

            if (this.tabs.Count.Equals(0))
            {   // Do not move this outside of this context.
                for (int i = 0; i < this.tabControl1.TabPages.Count; i++)
                {
                    this.tabs.Add(this.tabControl1.TabPages[i]);
                }
            }

            if (this.tpCurrent == null)
            {
                button1_Click(this, new EventArgs());
            }
            else
            {
                this.tabControl1.TabPages.Add(this.tpCurrent);
            }

            this.SetColors(this.btnWtm_Color, this.txtWtm_Color_);
        }

        /// <summary>
        /// The button 1_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void button1_Click(object sender, EventArgs e)
        {
            UtilControl.TabControlHideTabPages(this.tabControl1);
            this.tabControl1.TabPages.Add(this.tabPage1);
        }


        private void button2_Click(object sender, EventArgs e)
        {
            UtilControl.TabControlHideTabPages(this.tabControl1);
            this.tabControl1.TabPages.Add(this.tabPage2);
        }

        /// <summary>
        /// The button 3_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void button3_Click(object sender, EventArgs e)
        {
            UtilControl.TabControlHideTabPages(this.tabControl1);
            this.tabControl1.TabPages.Add(this.tabPage3);
        }

        /// <summary>
        /// The btn save_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnSave_Click(object sender, EventArgs e)
        {
            this.tpCurrent = this.tabControl1.TabPages[0];
            UtilControl.TabControlShowTabPages(this.tabControl1, this.tabs);
            ALConf.ConfWrite(this, 0);
            GlobalVar.ReadConfig();

            this.SetForm(this);
            UtilControl.TabControlHideTabPages(this.tabControl1);

            // Re enter the Shown form for refreshing everything
            FormSettings_Shown(sender, e);

            // get if watermark is open then apply all effect
            FormWatermark frm = (FormWatermark)UtilForm.IsFormOpen("FormWatermark");
            if (frm != null)
            {
                frm.label1.ForeColor = ColorTranslator.FromHtml(GlobalVar.Prop_Wtm_Color);
                if (string.IsNullOrEmpty(GlobalVar.Prop_Wtm_Font))
                {
                    frm.label1.Font = new System.Drawing.Font("Segoe UI", 40f, FontStyle.Regular, GraphicsUnit.Pixel);
                }
                else
                {
                    frm.label1.Font = new System.Drawing.Font(GlobalVar.Prop_Wtm_Font, float.Parse(GlobalVar.Prop_Wtm_FontSize), FontStyle.Regular, GraphicsUnit.Pixel);
                }
            }
        }

        /// <summary>
        /// The btn load_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnLoad_Click(object sender, EventArgs e)
        {
            ALConf.ConfReadSet(this);
        }

        /// <summary>
        /// The set imgs.
        /// </summary>
        private void SetImgs()
        {
            int count = this.imageList1.Images.Count / 2;
            foreach (var item in this.panel1.Controls)
            {
                if (((Button)item).ImageList != null)
                {
                    if (GlobalVar.Prop_s_Theme == "Dark")
                    {
                        ((Button)item).ImageIndex += count;
                    }
                    else if (((Button)item).ImageIndex >= count)
                    {
                        ((Button)item).ImageIndex -= count;
                    }
                }
            }
        }

        /// <summary>
        /// The btn fil_ color_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnFil_Color_Click(object sender, EventArgs e)
        {
            UtilControl.ColorDialog((Button)sender, this.txtWtm_Color_);
        }

        /// <summary>
        /// The set colors.
        /// </summary>
        /// <param name="btn">
        /// The btn.
        /// </param>
        /// <param name="txt">
        /// The txt.
        /// </param>
        private void SetColors(Button btn, TextBox txt)
        {
            if (!string.IsNullOrEmpty(txt.Text))
            {
                // A colour code typed in part does not convert yet; the button keeps its colour.
                try
                {
                    btn.BackColor = ColorTranslator.FromHtml(txt.Text);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The txt fil_ color__ text changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void txtFil_Color__TextChanged(object sender, EventArgs e)
        {
            this.SetColors(this.btnWtm_Color, (TextBox)sender);
        }

        /// <summary>
        /// The cbo theme__ selected index changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void cboTheme__SelectedIndexChanged(object sender, EventArgs e)
        {
            GlobalVar.Prop_i_Theme = this.cboTheme_.SelectedIndex;
            GlobalVar.Prop_s_Theme = this.cboTheme_.Text;
            this.SetForm(this);
        }

        /// <summary>
        /// The cbo gen_ video codec__ selected index changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void cboGen_VideoCodec__SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ckGen_AviToMov_.Enabled = true;

            if (this.cboGen_VideoCodec_.SelectedItem != null)
            {
                if (this.cboGen_VideoCodec_.SelectedItem.ToString().Equals("x264vfw - H.264/MPEG-4 AVC codec"))
                {   // Fix the MPEG-4 AVC support for mp4 file.
                    this.ckGen_AviToMov_.Checked = true;
                    this.ckGen_AviToMov_.Enabled = false;
                }
            }
        }

        private void MergeConfig()
        {
            System.IO.File.Copy(GlobalVar.Glb_AssemblyName + "Config.txt", GlobalVar.Glb_AssemblyName + "Config-" + DateTime.Now.ToString(GlobalWeb.sFormatDateTimeStr) + ".txt");

            string[] confDefLines = System.IO.File.ReadAllLines(GlobalVar.Glb_AssemblyName + "Config_Def.txt");
            string[] confLines = System.IO.File.ReadAllLines(GlobalVar.Glb_AssemblyName + "Config.txt");

            for (int i = 0; i < confDefLines.Length; i++)
            {
                string item = confDefLines[i];
                if (!string.IsNullOrEmpty(item))
                {
                    string[] q = item.Split(new string[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
                    string key = q[0];
                    string val = string.Empty;
                    if (q.Length.Equals(2))
                    {
                        val = q[1];
                    }

                    bool bFlagIfContains = false;
                    for (int j = 0; j < confLines.Length; j++)
                    {
                        string compr = confLines[j];
                        string[] comprStr = compr.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                        if (comprStr.Length.Equals(0))
                        {   // Skip empty lines
                            continue;
                        }

                        string comprKey = comprStr[0];
                        if (key.Equals(comprKey))
                        {
                            bFlagIfContains = true;
                            break;
                        }
                    }

                    if (!bFlagIfContains)
                    {   // If not contains all key, add it as a new one.
                        System.IO.File.AppendAllText(GlobalVar.Glb_AssemblyName + "Config.txt", key + "=" + val + "\r\n");
                    }
                }
            }
        }

        private void btnGenScreenshotPath_Click(object sender, EventArgs e)
        {
            using (OpenFolderDialog dlg = new OpenFolderDialog())
            {
                if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    this.txtGen_ScreenshotPath_.Text = dlg.Folder;
                }
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// true if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSettings));
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnSave = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.btnLoad = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.button3 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.panel3 = new System.Windows.Forms.Panel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.cboTheme_ = new System.Windows.Forms.ComboBox();
            this.lblTheme = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.cboGen_PageSourceEvery_ = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ckSha256_ = new System.Windows.Forms.CheckBox();
            this.ckPageSourceTimeCapture_ = new System.Windows.Forms.CheckBox();
            this.btnGenScreenshotPath = new System.Windows.Forms.Button();
            this.txtGen_ScreenshotPath_ = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ckGen_CaptureStream_ = new System.Windows.Forms.CheckBox();
            this.ckGen_MergeVideoAudio_ = new System.Windows.Forms.CheckBox();
            this.cboGen_AtCaptureEnd_ = new System.Windows.Forms.ComboBox();
            this.lblGen_AtCaptureEnd = new System.Windows.Forms.Label();
            this.cboGen_VideoCodec_ = new System.Windows.Forms.ComboBox();
            this.lblGen_VideoCodec = new System.Windows.Forms.Label();
            this.ckGen_DelAvi_ = new System.Windows.Forms.CheckBox();
            this.ckGen_AviToMov_ = new System.Windows.Forms.CheckBox();
            this.lblGen_OnCapture = new System.Windows.Forms.Label();
            this.cboGen_Lang_ = new System.Windows.Forms.ComboBox();
            this.lblGen_Language = new System.Windows.Forms.Label();
            this.cboGen_Interface_ = new System.Windows.Forms.ComboBox();
            this.lblGen_CaptInterface = new System.Windows.Forms.Label();
            this.txtGen_Url_ = new System.Windows.Forms.TextBox();
            this.lblGen_StartUrl = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.ckGen_HideDesktop_ = new System.Windows.Forms.CheckBox();
            this.ckGen_HideTaskbar_ = new System.Windows.Forms.CheckBox();
            this.ckGen_MnimizeAll_ = new System.Windows.Forms.CheckBox();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.ckWtm_ApplyOnScreenshot_ = new System.Windows.Forms.CheckBox();
            this.txtWtm_Format_ = new System.Windows.Forms.TextBox();
            this.lblFil_Format = new System.Windows.Forms.Label();
            this.txtWtm_Color_ = new System.Windows.Forms.TextBox();
            this.btnWtm_Color = new System.Windows.Forms.Button();
            this.cboWtm_FontSize_ = new System.Windows.Forms.ComboBox();
            this.lblFil_FontSize = new System.Windows.Forms.Label();
            this.cboWtm_Font_ = new System.Windows.Forms.ComboBox();
            this.lblFil_Font = new System.Windows.Forms.Label();
            this.txtWtm_NtpPort_ = new System.Windows.Forms.TextBox();
            this.lblFil_NTPPort = new System.Windows.Forms.Label();
            this.txtWtm_NtpServer_ = new System.Windows.Forms.TextBox();
            this.lblFil_NTPServer = new System.Windows.Forms.Label();
            this.ckWtm_Show_ = new System.Windows.Forms.CheckBox();
            this.txtGen_MergeManualDelay_ = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.Controls.Add(this.btnSave);
            this.panel1.Controls.Add(this.btnLoad);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";

            // 
            // btnSave
            // 
            resources.ApplyResources(this.btnSave, "btnSave");
            this.btnSave.ImageList = this.imageList1;
            this.btnSave.Name = "btnSave";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Folder_open_alt_font_awesome_512_B.png");
            this.imageList1.Images.SetKeyName(1, "save-icon-32x32-27_512_B.png");
            // 
            // btnLoad
            // 
            resources.ApplyResources(this.btnLoad, "btnLoad");
            this.btnLoad.ImageList = this.imageList1;
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.UseVisualStyleBackColor = true;
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.SystemColors.Control;
            this.panel2.Controls.Add(this.button3);
            this.panel2.Controls.Add(this.button2);
            this.panel2.Controls.Add(this.button1);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // button3
            // 
            resources.ApplyResources(this.button3, "button3");
            this.button3.Name = "button3";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.tabControl1);
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.cboTheme_);
            this.tabPage1.Controls.Add(this.lblTheme);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // cboTheme_
            // 
            this.cboTheme_.FormattingEnabled = true;
            resources.ApplyResources(this.cboTheme_, "cboTheme_");
            this.cboTheme_.Name = "cboTheme_";
            this.cboTheme_.SelectedIndexChanged += new System.EventHandler(this.cboTheme__SelectedIndexChanged);
            // 
            // lblTheme
            // 
            resources.ApplyResources(this.lblTheme, "lblTheme");
            this.lblTheme.Name = "lblTheme";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.txtGen_MergeManualDelay_);
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.cboGen_PageSourceEvery_);
            this.tabPage2.Controls.Add(this.label2);
            this.tabPage2.Controls.Add(this.ckSha256_);
            this.tabPage2.Controls.Add(this.ckPageSourceTimeCapture_);
            this.tabPage2.Controls.Add(this.btnGenScreenshotPath);
            this.tabPage2.Controls.Add(this.txtGen_ScreenshotPath_);
            this.tabPage2.Controls.Add(this.label1);
            this.tabPage2.Controls.Add(this.ckGen_CaptureStream_);
            this.tabPage2.Controls.Add(this.ckGen_MergeVideoAudio_);
            this.tabPage2.Controls.Add(this.cboGen_AtCaptureEnd_);
            this.tabPage2.Controls.Add(this.lblGen_AtCaptureEnd);
            this.tabPage2.Controls.Add(this.cboGen_VideoCodec_);
            this.tabPage2.Controls.Add(this.lblGen_VideoCodec);
            this.tabPage2.Controls.Add(this.ckGen_DelAvi_);
            this.tabPage2.Controls.Add(this.ckGen_AviToMov_);
            this.tabPage2.Controls.Add(this.lblGen_OnCapture);
            this.tabPage2.Controls.Add(this.cboGen_Lang_);
            this.tabPage2.Controls.Add(this.lblGen_Language);
            this.tabPage2.Controls.Add(this.cboGen_Interface_);
            this.tabPage2.Controls.Add(this.lblGen_CaptInterface);
            this.tabPage2.Controls.Add(this.txtGen_Url_);
            this.tabPage2.Controls.Add(this.lblGen_StartUrl);
            this.tabPage2.Controls.Add(this.panel4);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // cboGen_PageSourceEvery_
            // 
            this.cboGen_PageSourceEvery_.FormattingEnabled = true;
            resources.ApplyResources(this.cboGen_PageSourceEvery_, "cboGen_PageSourceEvery_");
            this.cboGen_PageSourceEvery_.Name = "cboGen_PageSourceEvery_";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // ckSha256_
            // 
            resources.ApplyResources(this.ckSha256_, "ckSha256_");
            this.ckSha256_.Name = "ckSha256_";
            this.ckSha256_.UseVisualStyleBackColor = true;
            // 
            // ckPageSourceTimeCapture_
            // 
            resources.ApplyResources(this.ckPageSourceTimeCapture_, "ckPageSourceTimeCapture_");
            this.ckPageSourceTimeCapture_.BackColor = System.Drawing.Color.Aqua;
            this.ckPageSourceTimeCapture_.Name = "ckPageSourceTimeCapture_";
            this.ckPageSourceTimeCapture_.UseVisualStyleBackColor = false;
            // 
            // btnGenScreenshotPath
            // 
            resources.ApplyResources(this.btnGenScreenshotPath, "btnGenScreenshotPath");
            this.btnGenScreenshotPath.Name = "btnGenScreenshotPath";
            this.btnGenScreenshotPath.UseVisualStyleBackColor = true;
            this.btnGenScreenshotPath.Click += new System.EventHandler(this.btnGenScreenshotPath_Click);
            // 
            // txtGen_ScreenshotPath_
            // 
            resources.ApplyResources(this.txtGen_ScreenshotPath_, "txtGen_ScreenshotPath_");
            this.txtGen_ScreenshotPath_.Name = "txtGen_ScreenshotPath_";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ckGen_CaptureStream_
            // 
            resources.ApplyResources(this.ckGen_CaptureStream_, "ckGen_CaptureStream_");
            this.ckGen_CaptureStream_.Checked = true;
            this.ckGen_CaptureStream_.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckGen_CaptureStream_.Name = "ckGen_CaptureStream_";
            this.ckGen_CaptureStream_.UseVisualStyleBackColor = true;
            // 
            // ckGen_MergeVideoAudio_
            // 
            resources.ApplyResources(this.ckGen_MergeVideoAudio_, "ckGen_MergeVideoAudio_");
            this.ckGen_MergeVideoAudio_.Name = "ckGen_MergeVideoAudio_";
            this.ckGen_MergeVideoAudio_.UseVisualStyleBackColor = true;
            // 
            // cboGen_AtCaptureEnd_
            // 
            this.cboGen_AtCaptureEnd_.FormattingEnabled = true;
            this.cboGen_AtCaptureEnd_.Items.AddRange(new object[] {
            resources.GetString("cboGen_AtCaptureEnd_.Items"),
            resources.GetString("cboGen_AtCaptureEnd_.Items1"),
            resources.GetString("cboGen_AtCaptureEnd_.Items2")});
            resources.ApplyResources(this.cboGen_AtCaptureEnd_, "cboGen_AtCaptureEnd_");
            this.cboGen_AtCaptureEnd_.Name = "cboGen_AtCaptureEnd_";
            // 
            // lblGen_AtCaptureEnd
            // 
            resources.ApplyResources(this.lblGen_AtCaptureEnd, "lblGen_AtCaptureEnd");
            this.lblGen_AtCaptureEnd.Name = "lblGen_AtCaptureEnd";
            // 
            // cboGen_VideoCodec_
            // 
            this.cboGen_VideoCodec_.FormattingEnabled = true;
            this.cboGen_VideoCodec_.Items.AddRange(new object[] {
            resources.GetString("cboGen_VideoCodec_.Items"),
            resources.GetString("cboGen_VideoCodec_.Items1")});
            resources.ApplyResources(this.cboGen_VideoCodec_, "cboGen_VideoCodec_");
            this.cboGen_VideoCodec_.Name = "cboGen_VideoCodec_";
            this.cboGen_VideoCodec_.SelectedIndexChanged += new System.EventHandler(this.cboGen_VideoCodec__SelectedIndexChanged);
            // 
            // lblGen_VideoCodec
            // 
            resources.ApplyResources(this.lblGen_VideoCodec, "lblGen_VideoCodec");
            this.lblGen_VideoCodec.Name = "lblGen_VideoCodec";
            // 
            // ckGen_DelAvi_
            // 
            resources.ApplyResources(this.ckGen_DelAvi_, "ckGen_DelAvi_");
            this.ckGen_DelAvi_.Checked = true;
            this.ckGen_DelAvi_.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckGen_DelAvi_.Name = "ckGen_DelAvi_";
            this.ckGen_DelAvi_.UseVisualStyleBackColor = true;
            // 
            // ckGen_AviToMov_
            // 
            resources.ApplyResources(this.ckGen_AviToMov_, "ckGen_AviToMov_");
            this.ckGen_AviToMov_.Checked = true;
            this.ckGen_AviToMov_.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckGen_AviToMov_.Name = "ckGen_AviToMov_";
            this.ckGen_AviToMov_.UseVisualStyleBackColor = true;
            // 
            // lblGen_OnCapture
            // 
            resources.ApplyResources(this.lblGen_OnCapture, "lblGen_OnCapture");
            this.lblGen_OnCapture.Name = "lblGen_OnCapture";
            // 
            // cboGen_Lang_
            // 
            this.cboGen_Lang_.FormattingEnabled = true;
            this.cboGen_Lang_.Items.AddRange(new object[] {
            resources.GetString("cboGen_Lang_.Items"),
            resources.GetString("cboGen_Lang_.Items1")});
            resources.ApplyResources(this.cboGen_Lang_, "cboGen_Lang_");
            this.cboGen_Lang_.Name = "cboGen_Lang_";
            // 
            // lblGen_Language
            // 
            resources.ApplyResources(this.lblGen_Language, "lblGen_Language");
            this.lblGen_Language.Name = "lblGen_Language";
            // 
            // cboGen_Interface_
            // 
            this.cboGen_Interface_.FormattingEnabled = true;
            resources.ApplyResources(this.cboGen_Interface_, "cboGen_Interface_");
            this.cboGen_Interface_.Name = "cboGen_Interface_";
            // 
            // lblGen_CaptInterface
            // 
            resources.ApplyResources(this.lblGen_CaptInterface, "lblGen_CaptInterface");
            this.lblGen_CaptInterface.Name = "lblGen_CaptInterface";
            // 
            // txtGen_Url_
            // 
            resources.ApplyResources(this.txtGen_Url_, "txtGen_Url_");
            this.txtGen_Url_.Name = "txtGen_Url_";
            // 
            // lblGen_StartUrl
            // 
            resources.ApplyResources(this.lblGen_StartUrl, "lblGen_StartUrl");
            this.lblGen_StartUrl.Name = "lblGen_StartUrl";
            // 
            // panel4
            // 
            this.panel4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel4.Controls.Add(this.ckGen_HideDesktop_);
            this.panel4.Controls.Add(this.ckGen_HideTaskbar_);
            this.panel4.Controls.Add(this.ckGen_MnimizeAll_);
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            // 
            // ckGen_HideDesktop_
            // 
            resources.ApplyResources(this.ckGen_HideDesktop_, "ckGen_HideDesktop_");
            this.ckGen_HideDesktop_.Name = "ckGen_HideDesktop_";
            this.ckGen_HideDesktop_.UseVisualStyleBackColor = true;
            // 
            // ckGen_HideTaskbar_
            // 
            resources.ApplyResources(this.ckGen_HideTaskbar_, "ckGen_HideTaskbar_");
            this.ckGen_HideTaskbar_.Name = "ckGen_HideTaskbar_";
            this.ckGen_HideTaskbar_.UseVisualStyleBackColor = true;
            // 
            // ckGen_MnimizeAll_
            // 
            resources.ApplyResources(this.ckGen_MnimizeAll_, "ckGen_MnimizeAll_");
            this.ckGen_MnimizeAll_.Name = "ckGen_MnimizeAll_";
            this.ckGen_MnimizeAll_.UseVisualStyleBackColor = true;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.ckWtm_ApplyOnScreenshot_);
            this.tabPage3.Controls.Add(this.txtWtm_Format_);
            this.tabPage3.Controls.Add(this.lblFil_Format);
            this.tabPage3.Controls.Add(this.txtWtm_Color_);
            this.tabPage3.Controls.Add(this.btnWtm_Color);
            this.tabPage3.Controls.Add(this.cboWtm_FontSize_);
            this.tabPage3.Controls.Add(this.lblFil_FontSize);
            this.tabPage3.Controls.Add(this.cboWtm_Font_);
            this.tabPage3.Controls.Add(this.lblFil_Font);
            this.tabPage3.Controls.Add(this.txtWtm_NtpPort_);
            this.tabPage3.Controls.Add(this.lblFil_NTPPort);
            this.tabPage3.Controls.Add(this.txtWtm_NtpServer_);
            this.tabPage3.Controls.Add(this.lblFil_NTPServer);
            this.tabPage3.Controls.Add(this.ckWtm_Show_);
            resources.ApplyResources(this.tabPage3, "tabPage3");
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // ckWtm_ApplyOnScreenshot_
            // 
            resources.ApplyResources(this.ckWtm_ApplyOnScreenshot_, "ckWtm_ApplyOnScreenshot_");
            this.ckWtm_ApplyOnScreenshot_.Checked = true;
            this.ckWtm_ApplyOnScreenshot_.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckWtm_ApplyOnScreenshot_.Name = "ckWtm_ApplyOnScreenshot_";
            this.ckWtm_ApplyOnScreenshot_.UseVisualStyleBackColor = true;
            // 
            // txtWtm_Format_
            // 
            resources.ApplyResources(this.txtWtm_Format_, "txtWtm_Format_");
            this.txtWtm_Format_.Name = "txtWtm_Format_";
            // 
            // lblFil_Format
            // 
            resources.ApplyResources(this.lblFil_Format, "lblFil_Format");
            this.lblFil_Format.Name = "lblFil_Format";
            // 
            // txtWtm_Color_
            // 
            resources.ApplyResources(this.txtWtm_Color_, "txtWtm_Color_");
            this.txtWtm_Color_.Name = "txtWtm_Color_";
            this.txtWtm_Color_.TextChanged += new System.EventHandler(this.txtFil_Color__TextChanged);
            // 
            // btnWtm_Color
            // 
            resources.ApplyResources(this.btnWtm_Color, "btnWtm_Color");
            this.btnWtm_Color.Name = "btnWtm_Color";
            this.btnWtm_Color.UseVisualStyleBackColor = true;
            this.btnWtm_Color.Click += new System.EventHandler(this.btnFil_Color_Click);
            // 
            // cboWtm_FontSize_
            // 
            this.cboWtm_FontSize_.FormattingEnabled = true;
            resources.ApplyResources(this.cboWtm_FontSize_, "cboWtm_FontSize_");
            this.cboWtm_FontSize_.Name = "cboWtm_FontSize_";
            // 
            // lblFil_FontSize
            // 
            resources.ApplyResources(this.lblFil_FontSize, "lblFil_FontSize");
            this.lblFil_FontSize.Name = "lblFil_FontSize";
            // 
            // cboWtm_Font_
            // 
            this.cboWtm_Font_.FormattingEnabled = true;
            resources.ApplyResources(this.cboWtm_Font_, "cboWtm_Font_");
            this.cboWtm_Font_.Name = "cboWtm_Font_";
            // 
            // lblFil_Font
            // 
            resources.ApplyResources(this.lblFil_Font, "lblFil_Font");
            this.lblFil_Font.Name = "lblFil_Font";
            // 
            // txtWtm_NtpPort_
            // 
            resources.ApplyResources(this.txtWtm_NtpPort_, "txtWtm_NtpPort_");
            this.txtWtm_NtpPort_.Name = "txtWtm_NtpPort_";
            // 
            // lblFil_NTPPort
            // 
            resources.ApplyResources(this.lblFil_NTPPort, "lblFil_NTPPort");
            this.lblFil_NTPPort.Name = "lblFil_NTPPort";
            // 
            // txtWtm_NtpServer_
            // 
            resources.ApplyResources(this.txtWtm_NtpServer_, "txtWtm_NtpServer_");
            this.txtWtm_NtpServer_.Name = "txtWtm_NtpServer_";
            // 
            // lblFil_NTPServer
            // 
            resources.ApplyResources(this.lblFil_NTPServer, "lblFil_NTPServer");
            this.lblFil_NTPServer.Name = "lblFil_NTPServer";
            // 
            // ckWtm_Show_
            // 
            resources.ApplyResources(this.ckWtm_Show_, "ckWtm_Show_");
            this.ckWtm_Show_.Checked = true;
            this.ckWtm_Show_.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckWtm_Show_.Name = "ckWtm_Show_";
            this.ckWtm_Show_.UseVisualStyleBackColor = true;
            // 
            // txtGen_MergeManualDelay_
            // 
            resources.ApplyResources(this.txtGen_MergeManualDelay_, "txtGen_MergeManualDelay_");
            this.txtGen_MergeManualDelay_.Name = "txtGen_MergeManualDelay_";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // FormSettings
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "FormSettings";
            this.Shown += new System.EventHandler(this.FormSettings_Shown);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
