/*
 * WinForms helpers for detaching and reattaching tab pages and for an owner-drawn font picker that
 * shows each name in its own font with theme-dependent text color. There are also a color picker
 * tied to a button and text box, and reflection checks for null or default values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ForBrowser.Utils
{
    internal static class UtilControl
    {
        public static void TabControlHideTabPages(TabControl tc)
        {
            // The pages are copied to a list first, because removing from the live TabPages
            // collection while enumerating it would throw. Pages are removed, not disposed, so a
            // caller holding them can add them back with TabControlShowTabPages.
            foreach (TabPage tb in tc.TabPages.Cast<TabPage>().ToList())
            {
                tc.TabPages.Remove(tb);
            }
        }

        public static void TabControlShowTabPages(TabControl tc, List<TabPage> tabs)
        {
            foreach (TabPage tb in tabs)
            {
                tc.TabPages.Add(tb);
            }
        }

        public static ComboBox ComboBoxFont(ComboBox ComboBoxFonts)
        {
            ComboBoxFonts.DrawMode = DrawMode.OwnerDrawFixed;
            // Each call adds another DrawItem handler, so call this once per combo box.
            ComboBoxFonts.DrawItem += ComboBoxFonts_DrawItem;
            // Sorted and once each, as Windows lists the families; Mono gives them unsorted and
            // repeated, with a symbol font first that the watermark would take by default.
            ComboBoxFonts.DataSource = FontFamily.Families.Select((FontFamily f) => f.Name).Distinct().OrderBy(s => s).ToList();

            return ComboBoxFonts;
        }

        private static void ComboBoxFonts_DrawItem(object sender, DrawItemEventArgs e)
        {
            // DrawItem can fire with index -1 when there is no item to draw.
            if (e.Index < 0) return;
            ComboBox comboBoxFonts = (ComboBox)sender;
            Object itemObj = comboBoxFonts.Items[e.Index];
            // Created per draw call and disposed after it.
            using (Font font = new Font(itemObj.ToString(), comboBoxFonts.Font.SizeInPoints))
            {
                e.DrawBackground();
                // Prop_s_Theme must already be set by GlobalVar.ReadConfig when the list draws.
                if(GlobalVar.Prop_s_Theme.Equals("Dark"))
                    e.Graphics.DrawString(font.Name, font, Brushes.White, e.Bounds.X, e.Bounds.Y);
                else
                    e.Graphics.DrawString(font.Name, font, Brushes.Black, e.Bounds.X, e.Bounds.Y);
            }
        }

        public static void ColorDialog(Button btn, TextBox txt)
        {
            using (ColorDialog dlgColor = new ColorDialog())
            {
                if (dlgColor.ShowDialog() == DialogResult.OK)
                {
                    txt.Text = System.Drawing.ColorTranslator.ToHtml(dlgColor.Color);
                    btn.BackColor = dlgColor.Color;
                }
            }
        }

        /// <summary>
        /// True for null and for a value type equal to its default, such as 0, false or
        /// DateTime.MinValue. Any non-null reference, an empty string included, gives false.
        /// </summary>
        public static bool IsNullOrEmpty(object value)
        {
            if (value == null)
            {
                return true;
            }
            var type = value.GetType();
            return type.IsValueType && Equals(value, Activator.CreateInstance(type));
        }

        public static bool IsAnyNullOrEmpty(object obj)
        {
            if (obj == null)
            {
                return true;
            }
            // Runs IsNullOrEmpty on every public property; for example, a clsCapture whose MailSSL
            // is false counts as having an empty value.
            return obj.GetType().GetProperties().Any(x => ForBrowser.Utils.UtilControl.IsNullOrEmpty(x.GetValue(obj)));
        }
    } //UtilControl
}
