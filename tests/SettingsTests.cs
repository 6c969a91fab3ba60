/*
 * Tests FormSettings' config round trip: first-start defaults, Save writing Config.txt and
 * updating GlobalVar and an open FormWatermark, Load restoring from the file, and the tab buttons
 * each showing a single tab. Forms are shown and pumped with Application.DoEvents so their load
 * handlers run before controls are read. Private controls and handlers are reached by name through
 * TestEnv.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ForBrowser.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The first start's defaults (as FormMain makes them), a Save with nothing changed while
        /// the watermark is open, then values changed on two tabs: the file, GlobalVar, a reopened
        /// form and the next watermark all show what was saved.
        /// </summary>
        [Fact]
        public void SaveWritesTheConfigThatLoadAndReadConfigReadBack() => TestEnv.OnUi(() =>
        {
            TestEnv.NewWorkDir();
            // The watermark stays open during Save, so its label font change can be seen live.
            FormWatermark frmWm = new FormWatermark();
            frmWm.Show();
            // bGenerateDefault makes the form write the defaults when shown, as on first start.
            // Config_Def.txt and Config.txt come out identical.
            using (FormSettings frmDef = new FormSettings { bGenerateDefault = true })
            {
                frmDef.Show();
                Application.DoEvents();
            }
            string sDef = File.ReadAllText(GlobalVar.Glb_AssemblyName + "Config_Def.txt");
            Assert.Equal(sDef, File.ReadAllText(GlobalVar.Glb_AssemblyName + "Config.txt"));
            // Config entries are name=value lines ending in CRLF.
            Assert.Contains("txtWtm_NtpServer_=pool.ntp.org\r\n", sDef);
            Assert.Contains("txtWtm_Color_=#FF0000\r\n", sDef);
            Assert.Contains("cboWtm_FontSize_=40\r\n", sDef);
            Func<FormSettings, string, ComboBox> cbo = (f, sName) => TestEnv.Field<ComboBox>(f, sName);
            using (FormSettings frm = new FormSettings())
            {
                frm.Show();
                Application.DoEvents();
                Assert.Equal("pool.ntp.org", TestEnv.Field<TextBox>(frm, "txtWtm_NtpServer_").Text);
                Assert.Equal("40", cbo(frm, "cboWtm_FontSize_").Text);
                string sFont = cbo(frm, "cboWtm_Font_").Text;
                TestEnv.Call(frm, "btnSave_Click", frm, EventArgs.Empty);
                // A Save with nothing changed still applies the stored font and 40 px size to the
                // open watermark.
                Assert.Equal(new Font(sFont, 40f, FontStyle.Regular, GraphicsUnit.Pixel), frmWm.label1.Font);

                // A colour code typed in part leaves the button as it was, and the next Save follows
                // within the same second.
                TextBox txtColor = TestEnv.Field<TextBox>(frm, "txtWtm_Color_");
                // "#" alone is no colour, so the button keeps its colour; "#00FF00" then turns it
                // green.
                txtColor.Text = "#";
                txtColor.Text = "#00FF00";
                Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), TestEnv.Field<Button>(frm, "btnWtm_Color").BackColor.ToArgb());
                txtColor.Text = "#FF0000";
                cbo(frm, "cboTheme_").SelectedItem = "Dark";
                TestEnv.Field<TextBox>(frm, "txtGen_Url_").Text = "http://127.0.0.1/start";
                // The last entry of a list is used, whatever this machine offers.
                cbo(frm, "cboGen_Interface_").SelectedIndex = cbo(frm, "cboGen_Interface_").Items.Count - 1;
                cbo(frm, "cboGen_PageSourceEvery_").SelectedItem = "5";
                cbo(frm, "cboGen_AtCaptureEnd_").SelectedIndex = 2;
                cbo(frm, "cboWtm_Font_").SelectedIndex = cbo(frm, "cboWtm_Font_").Items.Count - 1;
                // Set as the number 12; the form and the file later show the text "12".
                cbo(frm, "cboWtm_FontSize_").SelectedItem = 12;
                TestEnv.Call(frm, "btnSave_Click", frm, EventArgs.Empty);

                string sConf = File.ReadAllText(GlobalVar.Glb_AssemblyName + "Config.txt");
                Assert.Contains("cboTheme_=Dark\r\n", sConf);
                Assert.Contains("txtGen_Url_=http://127.0.0.1/start\r\n", sConf);
                Assert.Equal("http://127.0.0.1/start", GlobalVar.Prop_Gen_Url);
                // AtCaptureEnd is stored as its index in text, so index 2 gives "2". Dark gives
                // Prop_i_Theme 1 and a #212121 background at once.
                Assert.Equal("2", GlobalVar.Prop_Gen_AtCaptureEnd);
                Assert.Equal(1, GlobalVar.Prop_i_Theme);
                Assert.Equal(ColorTranslator.FromHtml("#212121"), frm.BackColor);
                // A second save keeps the lists as they were.
                int iSizes = cbo(frm, "cboWtm_FontSize_").Items.Count;
                TestEnv.Call(frm, "btnSave_Click", frm, EventArgs.Empty);
                Assert.Equal(iSizes, cbo(frm, "cboWtm_FontSize_").Items.Count);

                // button2 shows tabPage2 (see the test below). The URL is then cleared, and Load
                // reads the saved value back from the file.
                TestEnv.Call(frm, "button2_Click", frm, EventArgs.Empty);
                TestEnv.Field<TextBox>(frm, "txtGen_Url_").Text = string.Empty;
                TestEnv.Call(frm, "btnLoad_Click", frm, EventArgs.Empty);
                Assert.Equal("http://127.0.0.1/start", TestEnv.Field<TextBox>(frm, "txtGen_Url_").Text);
                frm.Close();
            }
            using (FormSettings frm = new FormSettings())
            {
                frm.Show();
                Application.DoEvents();
                // A freshly opened form shows, for each list, exactly what ConfRead returns from
                // the file.
                foreach (string sName in new[] { "cboTheme_", "cboGen_Interface_", "cboGen_VideoCodec_", "cboGen_PageSourceEvery_", "cboGen_AtCaptureEnd_", "cboWtm_Font_", "cboWtm_FontSize_" })
                    Assert.Equal(ALConf.ConfRead(sName), cbo(frm, sName).Text);
                Assert.Equal("5", cbo(frm, "cboGen_PageSourceEvery_").Text);
                Assert.Equal("12", cbo(frm, "cboWtm_FontSize_").Text);
                frm.Close();
            }
            frmWm.Close();
            using (FormWatermark frmNext = new FormWatermark())
            {
                frmNext.Show();
                // A new watermark picks up the saved font at 12 px.
                Assert.Equal(new Font(GlobalVar.Prop_Wtm_Font, 12f, FontStyle.Regular, GraphicsUnit.Pixel), frmNext.label1.Font);
                frmNext.Close();
            }
        });

        /// <summary>
        /// Each buttonN leaves only tabPageN in tabControl1. The order 2, 3, 1 checks that a page
        /// removed earlier comes back.
        /// </summary>
        [Fact]
        public void EachTabButtonShowsItsOwnTab() => TestEnv.OnUi(() =>
        {
            TestEnv.NewWorkDir();
            using (FormSettings frm = new FormSettings())
            {
                frm.Show();
                Application.DoEvents();
                TabControl tc = TestEnv.Field<TabControl>(frm, "tabControl1");
                foreach (string sTab in new[] { "2", "3", "1" })
                {
                    TestEnv.Call(frm, "button" + sTab + "_Click", frm, EventArgs.Empty);
                    Assert.Single(tc.TabPages.Cast<TabPage>());
                    Assert.Same(TestEnv.Field<TabPage>(frm, "tabPage" + sTab), tc.TabPages[0]);
                }
                frm.Close();
            }
        });
    }
}
