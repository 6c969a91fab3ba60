/*
 * Opens, finds and closes forms by name through Application.OpenForms, matching Form.Name exactly.
 * A new form is created by reflection from "ForBrowser." plus the same name. A form's Name must
 * therefore equal its class name in that namespace for both lookup and creation to work.
 */
using System;
using System.Windows.Forms;

namespace ForBrowser.Utils
{
    internal static class UtilForm
    {
        /// <summary>
        /// Shows the form modally and disposes it after it closes; if a form with that name is
        /// already open, nothing happens.
        /// </summary>
        public static void OpenFormDialog(string sFrmName)
        {
            bool frmOpen = false;
            foreach (Form frm in Application.OpenForms)
            {
                if (sFrmName.Equals(frm.Name))
                {
                    frmOpen = true;
                    break;
                }
            }

            if (!frmOpen)
            {
                Form fNew = Activator.CreateInstance(Type.GetType("ForBrowser." + sFrmName)) as Form;
                fNew.StartPosition = FormStartPosition.CenterScreen;
                fNew.ShowDialog();
                fNew.Dispose();
            }
        }

        /// <summary>
        /// Gives focus to an already open form; otherwise creates it and shows it without blocking.
        /// </summary>
        public static void OpenForm(string sFrmName)
        {
            bool frmOpen = false;
            foreach (Form frm in Application.OpenForms)
            {
                if (sFrmName.Equals(frm.Name))
                {
                    frm.Focus();
                    frmOpen = true;
                    break;
                }
            }

            if (!frmOpen)
            {
                Form fNew = Activator.CreateInstance(Type.GetType("ForBrowser." + sFrmName)) as Form;
                fNew.StartPosition = FormStartPosition.CenterScreen;
                fNew.Show();
            }
        }

        /// <summary>
        /// Places a new form at X,Y and leaves it hidden when Visible is false; an already open
        /// form is left as it is.
        /// </summary>
        public static void OpenForm(string sFrmName, int X, int Y, bool Visible)
        {
            bool frmOpen = false;
            foreach (Form frm in Application.OpenForms)
            {
                if (sFrmName.Equals(frm.Name))
                {
                    frmOpen = true;
                    break;
                }
            }

            if (!frmOpen)
            {
                Form fNew = Activator.CreateInstance(Type.GetType("ForBrowser." + sFrmName)) as Form;
                fNew.StartPosition = FormStartPosition.Manual;
                fNew.Location = new System.Drawing.Point(X, Y);
                fNew.Show();
                // The pending events run first: under Mono a hide sent before the window manager has
                // mapped the window does nothing, and the window stays on screen.
                Application.DoEvents();
                fNew.Visible = Visible;
            }
        }

        /// <summary>
        /// Returns the first open form with this name, or null.
        /// </summary>
        public static Form IsFormOpen(string sFrmName)
        {
            foreach (Form frm in Application.OpenForms)
            {
                if (frm.Name.Equals(sFrmName)) return frm;
            }
            return null;
        }

        public static void CloseForm(string sFrmName)
        {
            CloseForm(new string[] { sFrmName });
        }

        /// <summary>
        /// Only the first open form with each name is closed. Breaking right after Close also stops
        /// the enumeration of OpenForms, which closing can change.
        /// </summary>
        public static void CloseForm(string[] sFrmName)
        {
            for (int i = 0; i < sFrmName.Length; i++)
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Name.Equals(sFrmName[i]))
                    {
                        form.Close();
                        break;
                    }
                }
            }
        }
    }
}
