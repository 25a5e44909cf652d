/*
 * Makes a combo box that autocompletes as the user types. Each printable key is matched against
 * the items, and when focus leaves with the list open, the list is closed and the text is either
 * resolved to an exact item or kept as typed.
 */
namespace DuplicateRemover {
using System;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Marshal = System.Runtime.InteropServices.Marshal;

class ACComboBox0 : ComboBox
{
    public ACComboBox0()
        : base()
    {
    }

    protected override void
    OnKeyPress(KeyPressEventArgs e)
    {
        // Skip filtering of data when a non-character key is pressed.
        // Values are: Back, Return and Escape.
        if (Char.IsControl(e.KeyChar))
            return;
        // The candidate is the text before the caret plus the new key, so any selected tail left
        // by an earlier completion is dropped.
        string Item = Text.Substring(0, this.SelectionStart) + e.KeyChar;
        int idx = FindStringExact(Item);
        if (idx == -1)
            idx = this.FindString(Item);
        if (idx == -1)
            return;
        this.DroppedDown = true;
        this.SelectedIndex = idx;
        // Everything after the typed prefix stays selected, so the next key overwrites the
        // completed tail.
        this.SelectionStart = Item.Length;
        this.SelectionLength = this.Text.Length - this.SelectionStart;
        e.Handled = true;
        base.OnKeyPress(e);
    }
    
    protected override void
    OnLeave(EventArgs e)
    {
        if (this.Items.Count > 0 && this.DroppedDown)
        {
            // Get the original Text.
            string Item = this.Text;
            int itemIndex = FindStringExact(Item, -1);
            this.DroppedDown = false;

            // String match was successful
            if (itemIndex >= 0)
                this.SelectedIndex = itemIndex;
            // Restore Text to original value.
            else
                this.Text = Item;
        }
        base.OnLeave(e);
    }

    public virtual int
    Add(string item)
    {
        return Items.Add(item);
    }
}

}
