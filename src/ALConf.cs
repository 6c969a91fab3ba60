/*
 * Stores settings as key=value lines in a text file and moves them to and from WinForms controls.
 * Only controls whose Name ends with "_" take part. ConfWrite(Control, int) walks a control and
 * all its descendants and builds the text in the shared static sToWrite. It then saves that text
 * through ConfWrite(string), which first keeps a timestamped copy of the old file. ConfReadSet
 * walks the same hierarchy and looks up each name with ConfRead, while PropWrite and PropRead
 * update or read a single key in any file the caller names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Policy;
using ForBrowser;


internal class ALConf
{
    /// <summary>
    /// A relative path, so it resolves against the process's current directory.
    /// </summary>
    public static string fileName =  ForBrowser.GlobalVar.Glb_AssemblyName +   "Config.txt";
    private static readonly bool bBackup = true;
    /// <summary>
    /// Each call first copies the existing file to a name with a per-second timestamp; of two calls
    /// within the same second the later backup replaces the earlier one.
    /// </summary>
    public static void ConfWrite(string sConf)
    {
        // Backup old conf.txt file
        if (bBackup)
            if (File.Exists(fileName))
                File.Copy(fileName, fileName.Replace(".txt", DateTime.Now.ToString("_yyyy-MM-dd_HH-mm-ss") 
                    + ".txt"), true);

        File.WriteAllText(fileName, sConf);
    }
    /// <summary>
    /// Scans every line and keeps the last one starting with "key=", so a later duplicate overrides
    /// an earlier one; returns an empty string when the file or key is missing. The match is
    /// case-sensitive and needs "=" right after the key, so a line "name_ =x" with a space is not
    /// found.
    /// </summary>
    public static string ConfRead(string sKey)
    {
        string sVal = string.Empty;

        if (File.Exists(fileName))
        {
            string[] f = File.ReadAllLines(fileName);
            for (int t = 0; t < f.Length; t++)
            {
                if (f[t].StartsWith(sKey + "="))
                {
                    // Only the "key=" prefix is removed, so a value may itself contain "key=".
                    sVal = f[t].Substring(sKey.Length + 1);
                }
            }
        }

        return sVal;

    }

    /// <summary>
    /// Shared between calls: the text built by ConfWrite(Control, int) before it is saved, cleared
    /// only when iLevel is 0.
    /// </summary>
    private static string sToWrite = string.Empty;

    /// <summary>
    /// With iLevel 0 the buffer is cleared, filled and saved; any other iLevel appends to it
    /// without clearing or saving. Example: a TextBox name_ holding "abc" and a ComboBox city_
    /// showing item 2 "Rome" add "name_=abc", "city_=Rome" and "city_.SelectedIndex=2", in
    /// breadth-first order.
    /// </summary>
    public static void ConfWrite(System.Windows.Forms.Control ctrl, int iLevel)
    {
        // Only write at the end recursion.
        if (iLevel == 0) sToWrite = string.Empty;

        // GetControlHierarchy yields ctrl itself too, so a root whose name ends with "_" is saved
        // as well.
        foreach (System.Windows.Forms.Control c in GetControlHierarchy(ctrl))
        {
            if (c.Name.EndsWith("_"))
            {
                if (c is System.Windows.Forms.TextBox)
                {
                    System.Windows.Forms.TextBox ctl = ((System.Windows.Forms.TextBox)c);
                    sToWrite += ctl.Name + "=" + ctl.Text + "\r\n";
                }
                if (c is System.Windows.Forms.CheckBox)
                {
                    System.Windows.Forms.CheckBox ctl = ((System.Windows.Forms.CheckBox)c);
                    sToWrite += ctl.Name + "=" + ctl.Checked.ToString() + "\r\n";
                }
                if (c is System.Windows.Forms.ComboBox)
                {
                    System.Windows.Forms.ComboBox ctl = ((System.Windows.Forms.ComboBox)c);
                    sToWrite += ctl.Name + "=" + ctl.Text + "\r\n";
                    sToWrite += ctl.Name + ".SelectedIndex" + "=" + ctl.SelectedIndex.ToString() + "\r\n";
                }

                if (c is System.Windows.Forms.ListBox)
                {
                    System.Windows.Forms.ListBox ctl = ((System.Windows.Forms.ListBox)c);
                    string sVal = string.Empty;
                    // Each item is followed by ";;", so items "a" and "b" give "a;;b;;". Item text
                    // containing ";;" or a line break does not come back as the same item.
                    for (int i = 0; i < ctl.Items.Count; i++)
                        sVal += ctl.Items[i].ToString() + ";;";
                    sToWrite += ctl.Name + "=" + sVal + "\r\n";
                }
            }
        }

        if (iLevel == 0)
        {
            ConfWrite(sToWrite);
        }

    }

    /// <summary>
    /// Breadth-first walk: the root, then its children, then their children, each level in Controls
    /// order. It yields lazily, so the tree is read while the caller iterates.
    /// </summary>
    private static IEnumerable<System.Windows.Forms.Control> GetControlHierarchy(System.Windows.Forms.Control root)
    {
        Queue<System.Windows.Forms.Control> queue = new Queue<System.Windows.Forms.Control>();

        queue.Enqueue(root);

        do
        {
            System.Windows.Forms.Control control = queue.Dequeue();

            yield return control;

            foreach (System.Windows.Forms.Control child in control.Controls.OfType<System.Windows.Forms.Control>())
                queue.Enqueue(child);
        } while (queue.Count > 0);
    }



    /// <summary>
    /// Sets each "_" control from the value stored under its name, so the controls must already
    /// exist. A key missing from the file gives an empty value: a TextBox is cleared, a CheckBox
    /// unchecked, a ComboBox left as it is and a ListBox emptied.
    /// </summary>
    public static void ConfReadSet(System.Windows.Forms.Control ctrl)
    {
        foreach (System.Windows.Forms.Control c in GetControlHierarchy(ctrl))
        {
            if (c.Name.EndsWith("_"))
            { 
                string sVal = ConfRead(c.Name);
                if (c is System.Windows.Forms.TextBox)
                {
                    c.Text = ConfRead(c.Name);
                }

                // A stored value other than True or False, in any letter case, makes
                // Convert.ToBoolean throw.
                if (c is System.Windows.Forms.CheckBox)
                {
                    ((System.Windows.Forms.CheckBox)c).Checked = (
                        !string.IsNullOrEmpty(sVal) && Convert.ToBoolean(sVal));
                }

                if (c is System.Windows.Forms.ComboBox)
                {
                    if (!string.IsNullOrEmpty(sVal))
                    {
                        ((System.Windows.Forms.ComboBox)c).Text = sVal;
                        string sIndex = ConfRead(c.Name + ".SelectedIndex");
                        // With items in the list, an empty or non-numeric stored index makes
                        // Convert.ToInt32 throw. A stored -1 (typed text not in the list) keeps the
                        // text set above.
                        if (((System.Windows.Forms.ComboBox)c).Items.Count > 0)
                        {
                            int iIndex = Convert.ToInt32(sIndex);
                            // Example: a stored index of 5 with only 3 items leaves SelectedIndex
                            // alone and keeps the text.
                            if (iIndex >= 0 && ((System.Windows.Forms.ComboBox)c).Items.Count > iIndex)
                                ((System.Windows.Forms.ComboBox)c).SelectedIndex = iIndex;
                        }
                    }
                }

                if (c is System.Windows.Forms.ListBox)
                {
                    string sValue = ConfRead(c.Name);
                    // The stored items replace the list, so calling this twice keeps it as saved.
                    ((System.Windows.Forms.ListBox)c).Items.Clear();
                    // Empty pieces, including the one after the trailing ";;", are dropped, so
                    // empty items saved from the list are not restored.
                    string[] items = sValue.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < items.Length; i++)
                        ((System.Windows.Forms.ListBox)c).Items.Add(items[i]);
                }
            }
        }
    }

    /// <summary>
    /// Rewrites the file line by line. Every line whose key equals Name becomes Name=Val, other
    /// lines are kept as they are, and empty lines stay empty; if no line matched, Name=Val is
    /// appended. Example: "a=1" and "b=2" with Name "b" and Val "3" give "a=1\r\nb=3\r\n". No
    /// backup is made.
    /// </summary>
    public static void PropWrite(string Filename, string Name, string Val)
    {
        string sToWrite = string.Empty;

        if (File.Exists(Filename))
        {
            string[] f = File.ReadAllLines(Filename);
            bool bVal = false;
            for (int t = 0; t < f.Length; t++)
            {
                if (!string.IsNullOrEmpty(f[t]))
                {
                    // Splitting on "=" with empty entries removed means a line starting with "="
                    // takes its value part as the key.
                    string[] fVal = f[t].Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                    if (fVal[0].Equals(Name))
                    {
                        sToWrite += Name + "=" + Val;
                        bVal = true;
                    }
                    else
                        sToWrite += f[t];
                }
                sToWrite += "\r\n";
            }
            if (!bVal)
                sToWrite += Name + "=" + Val + "\r\n";
        }
        else
        {
            sToWrite = Name + "=" + Val + "\r\n";
        }

        File.WriteAllText(Filename, sToWrite);

    }

    /// <summary>
    /// Keys are compared exactly and case-sensitively; the result is empty when the file, the key
    /// or its value is missing.
    /// </summary>
    public static string PropRead(string Filename, string Name)
    {
        string sVal = string.Empty;

        if (File.Exists(Filename))
        {
            string[] f = File.ReadAllLines(Filename);
            for (int t = 0; t < f.Length; t++)
            {
                if (!string.IsNullOrEmpty(f[t]))
                {
                    string[] fVal = f[t].Split(new string[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (fVal[0].Equals(Name))
                    {
                        // Returns all the text after the first "=", and the first match wins,
                        // unlike ConfRead where the last match wins.
                        sVal = fVal.Length > 1 ? fVal[1] : string.Empty;
                        break;
                    }
                }
            }
        }

        return sVal;
    }

}
