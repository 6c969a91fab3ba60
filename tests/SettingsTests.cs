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
        [Fact]
        public void SaveWritesTheConfigThatLoadAndReadConfigReadBack() => TestEnv.OnUi(() =>
        {
            TestEnv.NewWorkDir();
            using (FormSettings frm = new FormSettings())
            {
                frm.Show();
                Application.DoEvents();
                TestEnv.Field<ComboBox>(frm, "cboTheme_").SelectedItem = "Dark";
                TestEnv.Field<TextBox>(frm, "txtGen_Url_").Text = "http://127.0.0.1/start";
                TestEnv.Call(frm, "btnSave_Click", frm, EventArgs.Empty);

                string sConf = File.ReadAllText(GlobalVar.Glb_AssemblyName + "Config.txt");
                Assert.Contains("cboTheme_=Dark\r\n", sConf);
                Assert.Contains("txtGen_Url_=http://127.0.0.1/start\r\n", sConf);
                Assert.Equal("http://127.0.0.1/start", GlobalVar.Prop_Gen_Url);
                Assert.Equal(1, GlobalVar.Prop_i_Theme);
                Assert.Equal(ColorTranslator.FromHtml("#212121"), frm.BackColor);
                // A second save keeps the lists as they were.
                int iSizes = TestEnv.Field<ComboBox>(frm, "cboWtm_FontSize_").Items.Count;
                TestEnv.Call(frm, "btnSave_Click", frm, EventArgs.Empty);
                Assert.Equal(iSizes, TestEnv.Field<ComboBox>(frm, "cboWtm_FontSize_").Items.Count);

                TestEnv.Call(frm, "button2_Click", frm, EventArgs.Empty);
                TestEnv.Field<TextBox>(frm, "txtGen_Url_").Text = string.Empty;
                TestEnv.Call(frm, "btnLoad_Click", frm, EventArgs.Empty);
                Assert.Equal("http://127.0.0.1/start", TestEnv.Field<TextBox>(frm, "txtGen_Url_").Text);
                frm.Close();
            }
        });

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
