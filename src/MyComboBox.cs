/*
 * Return or Escape without Alt closes an open dropdown and is then passed to the form's dialog-key
 * handling instead of staying in the box.
 */
using System.Windows.Forms;

public class MyComboBox : ComboBox
{
    protected override bool IsInputKey(Keys keyData)
    {
        switch (keyData & (Keys.KeyCode | Keys.Alt))
        {
            case Keys.Return:
            case Keys.Escape:
                if (DroppedDown)
                {
                    DroppedDown = false;
                    return false;
                }
                break;
        }
        return base.IsInputKey(keyData);
    }
}
