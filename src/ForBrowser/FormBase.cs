/*
 * Base form that gives a window its icon, colors a whole control tree from one theme index, and
 * saves or restores a form's size and position in a settings file. Theming works top-down: SetForm
 * colors a control's children and then calls itself on each child. Stored bounds use keys built
 * from the form's lowercased name. On each activation, an open form found under the name
 * FormSplash is brought to the front.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ForBrowser.Utils;
using System.Resources;
using ForBrowser.Enum;
using System.IO;



namespace ForBrowser
{
    public partial class FormBase : Form
    {
        /// <summary>
        /// The path is relative, so File.Exists and the Icon constructor resolve it against the
        /// process's current directory; if the file is absent, the designer icon stays.
        /// </summary>
        string sLogoPath = @"img\logo.ico";

        /// <summary>
        /// Position i in this array matches position i in each of the three color arrays below, and
        /// SetForm uses that position as its index.
        /// </summary>
        public static string[] sSettThemes = new string[] { "Default", "Dark", "Light" };

        Color[] sett_FormBackground = new Color[] { System.Drawing.SystemColors.Control, System.Drawing.ColorTranslator.FromHtml("#212121"), System.Drawing.ColorTranslator.FromHtml("#fafafa") };
        Color[] sett_TextColor = new Color[] { System.Drawing.SystemColors.ControlText, System.Drawing.ColorTranslator.FromHtml("#ffffff"), System.Drawing.ColorTranslator.FromHtml("#000000") };
        Color[] sett_ButtonBackColor = new Color[] { System.Drawing.SystemColors.ControlText, System.Drawing.ColorTranslator.FromHtml("#262626"), System.Drawing.ColorTranslator.FromHtml("#e6e6e6") };

        public FormBase()
        {
            InitializeComponent();
        }

        private void FormBase_Load(object sender, EventArgs e)
        {
             //Logo della Form.
            if (System.IO.File.Exists(sLogoPath))
                Icon = new System.Drawing.Icon(sLogoPath);
        }

        public void SetForm(System.Windows.Forms.Control ctrl)
        {
            // A negative theme index leaves every control as designed. With index 1, for example,
            // each control takes sett_FormBackground[1] and sett_TextColor[1], and buttons then
            // take sett_ButtonBackColor[1].
            if (GlobalVar.Prop_i_Theme > -1)
            {
                // Cambia il BackColor
                if (ctrl is Form)
                {
                    ctrl.BackColor = sett_FormBackground[GlobalVar.Prop_i_Theme];
                    ctrl.ForeColor = sett_TextColor[GlobalVar.Prop_i_Theme];
                }

                // Each child is colored before the recursive call at the end of the loop, so
                // nested containers and their contents are themed too; the Form branch above
                // applies only to forms.
                foreach (Control control in ctrl.Controls)
                {
                    control.BackColor = sett_FormBackground[GlobalVar.Prop_i_Theme];
                    control.ForeColor = sett_TextColor[GlobalVar.Prop_i_Theme];

                    if (control is Button)
                    {
                        ((Button)control).FlatStyle = FlatStyle.Flat;
                        ((Button)control).FlatAppearance.BorderSize = 0;
                        ((Button)control).FlatAppearance.BorderColor = Color.FromArgb(0, 0, 0, 0);
                        control.BackColor = sett_ButtonBackColor[GlobalVar.Prop_i_Theme];
                        // Theme 0 undoes the flat look set just above by restoring the standard
                        // style, an empty back color and visual-style drawing.
                        if (GlobalVar.Prop_i_Theme == 0)
                        {
                            ((Button)control).FlatStyle = FlatStyle.Standard;
                            ((Button)control).FlatAppearance.BorderSize = 1;
                            control.BackColor = default(Color);
                            ((Button)control).UseVisualStyleBackColor = true;
                        }
                    }
                    if (control is DataGridView)
                    {

                        // Grid cells paint from DefaultCellStyle rather than from the control's
                        // BackColor, so the cell colors are set separately.
                        DataGridView dataGridView = (DataGridView)control;
                        dataGridView.DefaultCellStyle.BackColor = sett_FormBackground[GlobalVar.Prop_i_Theme];
                        dataGridView.DefaultCellStyle.ForeColor = sett_TextColor[GlobalVar.Prop_i_Theme];
                    }

                    SetForm(control);
                }
            }
        }

        public void FormSettingsSave(Form form)
        {
            // A minimized window's bounds are not written, so the last stored ones stay. A form
            // named FormMain writes the keys formmain.Width, formmain.Height, formmain.X and
            // formmain.Y.
            if (form.WindowState != FormWindowState.Minimized)
            {
                ALConf.PropWrite(GlobalVar.Glb_FormSettingsFile, form.Name.ToLower() + ".Width", form.Width.ToString());
                ALConf.PropWrite(GlobalVar.Glb_FormSettingsFile, form.Name.ToLower() + ".Height", form.Height.ToString());
                ALConf.PropWrite(GlobalVar.Glb_FormSettingsFile, form.Name.ToLower() + ".X", form.Location.X.ToString());
                ALConf.PropWrite(GlobalVar.Glb_FormSettingsFile, form.Name.ToLower() + ".Y", form.Location.Y.ToString());
            }
        }

        public void FormSettingsLoad(Form form)
        {
            try
            {
                string value = ALConf.PropRead(GlobalVar.Glb_FormSettingsFile, form.Name.ToLower() + ".Width");
                // Only the Width key decides whether stored bounds exist. If Height, X or Y is
                // then missing or not a number, int.Parse throws after Width has already been
                // applied, and the catch logs the message to file.
                if (!string.IsNullOrEmpty(value))
                {
                    form.Width = int.Parse(value);
                    form.Height = int.Parse(ALConf.PropRead(GlobalVar.Glb_FormSettingsFile, form.Name.ToLower() + ".Height"));
                    form.Location = new Point(int.Parse(ALConf.PropRead(GlobalVar.Glb_FormSettingsFile, form.Name.ToLower() + ".X")), int.Parse(ALConf.PropRead(GlobalVar.Glb_FormSettingsFile, form.Name.ToLower() + ".Y")));
                }
            }
            catch (Exception e)
            {
                OLog.Log(LogTarget.File, "ERROR: " + e.Message, true);
            }
        }

        private void FormBase_Activated(object sender, EventArgs e)
        {
            FormSplash formSplash = (FormSplash)UtilForm.IsFormOpen("FormSplash");
            if (formSplash != null)
            {
                formSplash.BringToFront();
            }
        }
    }
}
