/*
 * Provides autocompleting combo boxes: typed keys are matched against the item list, and the
 * completed tail is left selected so further typing overwrites it. The base box also hands Ctrl+Z
 * and Ctrl+Y to undo and redo handlers. It detects a drop-down commit that did not change the text
 * by posting itself a private message, which is handled after the TextChanged notification from
 * that commit. The phone variant stores each entry with its digits and matches by text first, then
 * by digits alone. The extended variant is owner-drawn, shows item text while matching on a
 * derived key, and posts itself a zero key-down to put text and selection back in step after mouse
 * or list actions.
 */
namespace DuplicateRemover {
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Marshal = System.Runtime.InteropServices.Marshal;

/// <summary>
/// Carries a flag that handlers set to report that they consumed an undo or redo request; both
/// raisers create it with false.
/// </summary>
class BoolEventArgs : EventArgs {
	public BoolEventArgs(bool bHandled) {
		m_bHandled = bHandled;
	}

	private bool m_bHandled;

    public bool Handled {
        get { return m_bHandled; }
        set { m_bHandled = value; }
    }
}
delegate void BoolEventHandler(object sender, BoolEventArgs e);

class ACComboBox : ComboBox {

    /// <summary>
    /// Raised when a drop-down selection is committed but no OnTextChanged ran before the posted
    /// message was handled, e.g. when the user picks the item already shown.
    /// </summary>
    public event EventHandler TextUnchangedCommitted;

    /// <summary>
    /// Private message posted to self from OnSelectionChangeCommitted; WndProc consumes it instead
    /// of passing it to the base.
    /// </summary>
    private const int WM_AfterSelectionChangeCommitted	= 0x464; // = WM_USER+100

    /// <summary>
    /// True from a commit made while the list was dropped until the posted message is handled;
    /// exposed through DropDownSelChangeCommitted.
    /// </summary>
    private bool m_bDropDownSelChangeCommitted;
    /// <summary>
    /// Cleared on each commit and set by OnTextChanged, so when the message arrives it tells
    /// whether the commit changed Text.
    /// </summary>
    private bool m_bOnTextChangedFired;

    public ACComboBox()
        : base()
    {
    }

    protected override bool
    ProcessDialogKey(Keys key) {
        // Ctrl+Z and Ctrl+Y are offered to the UndoEvent and RedoEvent subscribers first; the
        // default dialog-key handling runs only if no subscriber reports Handled.
        if (key == (Keys.Z | Keys.Control)) {
            if (OnUndoEvent())
                return true;
        } else if (key == (Keys.Y | Keys.Control)) {
            if (OnRedoEvent())
                return true;
        }
        return base.ProcessDialogKey(key);
    }

    public event BoolEventHandler UndoEvent;
    /// <summary>
    /// Returns false with no subscribers. Otherwise all handlers share one args object, so the
    /// result is the Handled flag as left after every handler has run.
    /// </summary>
    protected virtual bool OnUndoEvent() {
        if (UndoEvent == null)
            return false;
        BoolEventArgs eUndo = new BoolEventArgs(false);
        UndoEvent(this, eUndo);
        return eUndo.Handled;
    }
    public event BoolEventHandler RedoEvent;
    /// <summary>
    /// Same contract as OnUndoEvent, for Ctrl+Y.
    /// </summary>
    protected virtual bool OnRedoEvent() {
        if (RedoEvent == null)
            return false;
        BoolEventArgs eRedo = new BoolEventArgs(false);
        RedoEvent(this, eRedo);
        return eRedo.Handled;
    }

    protected override void
    OnKeyPress(KeyPressEventArgs e)
    {
        // Skip filtering of data when a non-character key is pressed.
        // Values are: Back, Return and Escape.
        if (Char.IsControl(e.KeyChar))
            return;
        // Example: with Text "Smith", the caret at 3 and key 'l', the candidate is "Smil". An
        // exact item is preferred over the first item starting with it; with no match the key is
        // left unhandled, so the control inserts it normally.
        string Item = Text.Substring(0, this.SelectionStart) + e.KeyChar;
        int idx = FindStringExact(Item);
        if (idx == -1)
            idx = this.FindString(Item);
        if (idx == -1)
            return;
        // Setting SelectedIndex rewrites Text with the full item, so caret and selection must be
        // set after it; Handled keeps the typed char from being inserted on top.
        this.DroppedDown = true;
        this.SelectedIndex = idx;
        this.SelectionStart = Item.Length;
        this.SelectionLength = this.Text.Length - this.SelectionStart;
        e.Handled = true;
        base.OnKeyPress(e);
    }

    /// <summary>
    /// Lets the phone subclass raise ComboBox's KeyPress without running this class's matching
    /// again.
    /// </summary>
    protected void ComboBox_OnKeyPress(KeyPressEventArgs e) {
        base.OnKeyPress(e);
    }

    public virtual int
    Add(string item)
    {
        return Items.Add(item);
    }

    /// <summary>
    /// A null collection just clears the list. Items go through the virtual Add so that subclasses
    /// can wrap them.
    /// </summary>
    public virtual void SetItems(AutoCompleteStringCollection colItems) {
        Items.Clear();
        if (colItems != null) {
            for (int i = 0; i < colItems.Count; i++)
            Add(colItems[i]);
        }
    }

    // This is called before the new selected value is placed in "Text"
    // and before the "TextChanged" event on the combo
    protected override void OnSelectionChangeCommitted(EventArgs e)
    {
        // Records whether the commit came from the open list before the base raises the event, so
        // handlers can already read DropDownSelChangeCommitted.
        m_bDropDownSelChangeCommitted = this.DroppedDown;
        m_bOnTextChangedFired = false;
        base.OnSelectionChangeCommitted(e);
        // Make sure we get the WM_AfterSelectionChangeCommitted message:
        WinApi.PostMessage(Handle, WM_AfterSelectionChangeCommitted, IntPtr.Zero, IntPtr.Zero);
    }

    protected override void OnTextChanged(EventArgs e)
    {
        Globals.Log.Info("ACComboBox.OnTextChanged", Text);
        m_bOnTextChangedFired = true;
        base.OnTextChanged(e);
    }

    public bool DropDownSelChangeCommitted { get { return m_bDropDownSelChangeCommitted; } }

    /// <summary>
    /// Runs from WndProc when the posted message arrives. The drop-down flag is reset first, and
    /// TextUnchangedCommitted fires only if no OnTextChanged ran since the commit.
    /// </summary>
    protected virtual void OnAfterSelectionChangeCommitted() {
        m_bDropDownSelChangeCommitted = false;
        if (!m_bOnTextChangedFired) {
            OnTextUnchangedCommitted();
        }
    }

    protected virtual void OnTextUnchangedCommitted() {
        if (TextUnchangedCommitted != null) {
            TextUnchangedCommitted(this, new EventArgs());
        }
    }

    protected override void WndProc(ref Message m) {
        if (m.Msg == WM_AfterSelectionChangeCommitted) {
            OnAfterSelectionChangeCommitted();
            m.Result = IntPtr.Zero; // for SendMessage
        } else {
            base.WndProc(ref m);
        }
    }
}

/// <summary>
/// Items are TPhone entries holding the shown text and its digits. Bulk-set lists are sorted by
/// digits, and typing matches either by text or by digits.
/// </summary>
class ACComboBoxPhone : ACComboBox {
    private const string dbgMODULENAME = "ACComboBoxPhone";

    /// <summary>
    /// Keeps only the characters for which Char.IsDigit is true, e.g. "(12) 3-4" gives "1234";
    /// input with no digits gives an empty string.
    /// </summary>
    private static string GetPhoneDigits(string sPhone) {
        char[] ac = new char[sPhone.Length + 1];
        int len = 0;
        // Copy numbers only into ac
        for (int i = 0; i < sPhone.Length; i++) {
            char c = sPhone[i];
            if (Char.IsDigit(c)) {
                ac[len] = c;
                len++;
            }
        }
        if (len != 0) {
            return new string(ac, 0, len);
        } else {
            return string.Empty;
        }
    }

    /// <summary>
    /// ToString returns the text as entered, which is what the list shows and what ends up in Text
    /// when an item is selected.
    /// </summary>
    private class TPhone {
        public string sPhone;
        public string sPhoneDigits;

        public TPhone(string sPhone, string sPhoneDigits) {
            this.sPhone = sPhone;
            this.sPhoneDigits = sPhoneDigits;
        }

        public override string ToString() {
            return sPhone;
        }
    }

    /// <summary>
    /// Digits are computed once here, so FindPhone compares stored digits instead of reparsing
    /// every item on each key.
    /// </summary>
    public override int Add(string sPhone) {
        return Items.Add(new TPhone(sPhone, GetPhoneDigits(sPhone)));
    }

    public override void SetItems(AutoCompleteStringCollection colItems) {
        Items.Clear();
        if (colItems != null && colItems.Count > 0) {
            List<string> lst = new List<string>(colItems.Count);
            for (int i = 0; i < colItems.Count; i++) lst.Add(colItems[i]);
            // Sorting before adding places numbers with equal digits next to each other.
            lst.Sort(SetItems_ComparePhones);
            for (int i = 0; i < lst.Count; i++) {
                Add(lst[i]);
            }
        }
    }

    /// <summary>
    /// Orders by digit strings, then case-insensitively by full text; when neither side has digits,
    /// only the text is compared. Example: "12-3" against "(12) 4" compares "123" with "124", so
    /// the first sorts earlier.
    /// </summary>
    int SetItems_ComparePhones(string sPhone1, string sPhone2) {
        int n;
        string sPhoneDigits1 = GetPhoneDigits(sPhone1);
        string sPhoneDigits2 = GetPhoneDigits(sPhone2);
        if (sPhoneDigits1.Length == 0 && sPhoneDigits2.Length == 0) {
            n = string.Compare(sPhone1, sPhone2, true);
        } else {
            n = string.Compare(sPhoneDigits1, sPhoneDigits2);
            if (n == 0) {
                n = string.Compare(sPhone1, sPhone2, true);
            }
        }
        return n;
    }

    // Find the phone that starts with the given text, and which is the representative
    // if there are a few phones with the same digits
    int FindPhone(string sPhone, out bool bFoundByText, out bool bExact) {
        // Two prefix tests run per item: a case-insensitive prefix of the shown text, and a prefix
        // of the digits. The result priority is exact text, first text prefix, first exact digits,
        // then first digit prefix; bFoundByText tells the caller whether the typed characters line
        // up with the item text.
        string sPhoneDigits = GetPhoneDigits(sPhone);
        int iExactText=-1, iPrefixText=-1, iExactDigits=-1, iPrefixDigits=-1;
        bFoundByText = false;

        bExact = false;

        // Empty input matches nothing; both out flags are already false.
        if (sPhone.Length == 0) {
            return -1;
        }

        for (int i = 0; i < Items.Count; i++) {
            // The cast holds because Add wraps every entry in a TPhone.
            TPhone phone = (TPhone)Items[i];

            // By-text
            if (sPhone.Length > 0 && phone.sPhone.StartsWith(sPhone, StringComparison.OrdinalIgnoreCase)) {
                // An exact text match ends the scan at once, so later items are not checked for
                // digit matches.
                if (phone.sPhone.Length == sPhone.Length) {
                    if (iExactText != -1) break;
                    iExactText = i;
                    break; // no need to search longer
                } else {
                    if (iPrefixText == -1) iPrefixText = i;
                }
            }

            // By digits
            if (sPhoneDigits.Length > 0 && phone.sPhoneDigits.StartsWith(sPhoneDigits)) {
                // Example: typing "555-1" against "555 12 34" fails by text at '-' against ' ',
                // but its digits "5551" are a prefix of "5551234", so it is a digit prefix match.
                if (phone.sPhoneDigits.Length == sPhoneDigits.Length) {
                    if (iExactDigits == -1) iExactDigits = i;
                } else {
                    if (iPrefixDigits == -1) iPrefixDigits = i;
                }
            }
        }
        if (iExactText != -1) {
            bFoundByText = true;
            bExact = true;
            return iExactText;
        }
        if (iPrefixText != -1) {
            bFoundByText = true;
            bExact = false;
            return iPrefixText;
        }
        if (iExactDigits != -1) {
            bFoundByText = false;
            bExact = true;
            return iExactDigits;
        }
        if (iPrefixDigits != -1) {
            bFoundByText = false;
            bExact = false;
            return iPrefixDigits;
        }
        return -1;
    }

    protected override void OnKeyPress(KeyPressEventArgs e) {
        // Skip filtering of data when a non-character key is pressed.
        // Values are: Back, Return and Escape.

        if (Char.IsControl(e.KeyChar))
            return;

        // The same prefix-plus-key candidate as the base class, matched through FindPhone instead
        // of FindString.
        string sEnteredText = Text.Substring(0, this.SelectionStart) + e.KeyChar;
        bool bFoundByText, bExact;
        int idx = FindPhone(sEnteredText, out bFoundByText, out bExact);
        if (idx == -1)
            return;
        this.DroppedDown = true;
        this.SelectedIndex = idx;
        // Text now holds the chosen item. For a digit-only match the selection starts after the
        // typed digits as located in that text, not at the typed length.
        string sTextAuto = this.Text;
        if (bFoundByText) {
            this.SelectionStart = sEnteredText.Length; // selection2end
        } else {
            this.SelectionStart = FirstUnequalAfterLastDigit(sEnteredText, sTextAuto);
        }
        this.SelectionLength = this.Text.Length - this.SelectionStart;
        e.Handled = true;
        ComboBox_OnKeyPress(e);
    }

    // Returns position in sTextAuto of first not equal character AFTER last digit in the sTextEnterd
    // But at least pos next after the last char in sTextEntered
    static int FirstUnequalAfterLastDigit(string sTextEntered, string sTextAuto) {
        // Example: entered "555-1", auto "555 12 34". The last entered digit is at 4, and the
        // fourth digit of auto is also at 4. The next step runs past the entered text, so 5 is
        // returned and "555 1" stays unselected.
        int leftDigitCount = 0;
        int entdelim = 0;
        int autodelim = 0;

        for (int i = 0; i < sTextEntered.Length; i++) {
            char ch = sTextEntered[i];
            if (Char.IsDigit(ch)) {
                entdelim = i;
                leftDigitCount++;
            }
        }
        // With no digit in the entered text there is nothing to align, so it is reported through
        // Globals.Log.Assert and 0 is returned.
        if (leftDigitCount == 0) {
            Globals.Log.Assert(false, "ACComboBoxPhone.FirstUnequalAfterLastDigit", "523");
            return 0;
        }
        for (int i = 0; i < sTextAuto.Length; i++) {
            char ch = sTextAuto[i];
            if (Char.IsDigit(ch)) {
                autodelim = i;
                leftDigitCount--;
                if (leftDigitCount == 0) break;
            }
        }
        // An auto text with fewer digits than the entered text also falls back to 0.
        if (leftDigitCount != 0) {
            Globals.Log.Assert(false, "ACComboBoxPhone.FirstUnequalAfterLastDigit", "542");
            return 0;
        }
        // Non-digit characters the user typed after the last digit are matched case-insensitively
        // against the item, so a typed separator equal to the item's stays outside the selection.
        do {
            // Take a pair of unequal chars e|a at entdelim+1|autodelim+1. Either or both must exist:
            entdelim++;
            autodelim++;
            if (autodelim >= sTextAuto.Length) return sTextAuto.Length;
            if (entdelim >= sTextEntered.Length) return autodelim;
            // Continue unless a&e are different:
        } while (Char.ToLower(sTextEntered[entdelim]) == Char.ToLower(sTextAuto[autodelim]));
        return autodelim;
    }
}

/// <summary>
/// Owner-drawn because each item's ToString yields its key, which FindString and FindStringExact
/// compare, while the list must show the item text.
/// </summary>
class ACComboBoxEx : ComboBox {
    private const string dbgMODULENAME = "ACComboBoxEx";

    /// <summary>
    /// Chooses how Text2Key derives the matching key: lowercased text, or digits only.
    /// </summary>
    public enum EText2KeyMode {
        ToLower = 0,
        OnlyDigits = 1,
    }

    private class TItem {
        public string text;
        public string key;

        public TItem(string sText, string sKey) {
            text = sText;
            key = sKey;
        }

        public override string ToString() {
            return key.ToString();
        }
    }
    private EText2KeyMode m_nMode;
    /// <summary>
    /// Set by OnKeyPress while it changes DroppedDown itself, so OnDropDown's text rewrite and
    /// posted key-down do not run in the middle of a completion.
    /// </summary>
    private bool m_bLockOnDropDown;
    /// <summary>
    /// Set around SelectedIndex changes made in code, so OnSelectedIndexChanged neither posts a
    /// key-down nor raises its event then.
    /// </summary>
    private bool m_bLockOnSelectedIndex;
    /// <summary>
    /// True only while the base handles a left button press.
    /// </summary>
    private bool m_bInLButtonDownHandler;

    public ACComboBoxEx()
        : base()
    {
        m_nMode = EText2KeyMode.ToLower;
        this.DrawMode = DrawMode.OwnerDrawFixed;
    }

    /// <summary>
    /// Call before adding items: keys are computed in Add with the current mode and are not
    /// recomputed when the mode changes.
    /// </summary>
    public void Init(EText2KeyMode nMode) {
        m_nMode = nMode;
    }

    public virtual int Add(string sText) {
        return Add(sText, Text2Key(sText));
    }

    public virtual int Add(string sText, string sKey) {
        return this.Items.Add(new TItem(sText, sKey));
    }

    /// <summary>
    /// Example for OnlyDigits: "(12) 3-4" gives "1234", while "  Main " with no digits falls back
    /// to "main".
    /// </summary>
    protected virtual string Text2Key(string sText) {
        if (m_nMode == EText2KeyMode.ToLower) {
            return sText.ToLower();
        } else if (m_nMode == EText2KeyMode.OnlyDigits) {
            char[] ac = new char[sText.Length + 1];
            int len = 0;
            // Copy numbers only into ac
            for (int i = 0; i < sText.Length; i++) {
                char c = sText[i];
                if (Char.IsDigit(c)) {
                    ac[len] = c;
                    len++;
                }
            }
            if (len == 0) {
                return sText.Trim().ToLower();
            }
            return new string(ac, 0, len);
        } else {
            Globals.Log.Assert(false, dbgMODULENAME, "193");
            return sText;
        }
    }

    /// <summary>
    /// Builds the text shown after a completion. In digit mode the typed digits are paired in order
    /// with the item's digits; the typed text is kept up to the last pair, and the rest of the item
    /// text follows from there. Example: find "12-3", found "(12) 345": the last pair is the '3' at
    /// 3 and 5, the typed text ends there, and the result is "12-3" + "45" = "12-345".
    /// </summary>
    private string BuildText(string sFind, string sFound) {
        if (m_nMode == EText2KeyMode.ToLower) {
            return sFound;
        } else if (m_nMode == EText2KeyMode.OnlyDigits) {
            int foundpos = GetNextPos_FindDigit(sFound, 0);
            int findpos = GetNextPos_FindDigit(sFind, 0);

            if (foundpos == -1) {
                return sFound;
            }
            if (findpos == -1) {
                Globals.Log.Assert(false, dbgMODULENAME, "188");
                return sFound;
            }

            while (true) {
                int foundpos_n = GetNextPos_FindDigit(sFound, foundpos + 1);
                int findpos_n = GetNextPos_FindDigit(sFind, findpos + 1);
                if (foundpos_n == -1 || findpos_n <= 0) break;
                foundpos = foundpos_n;
                findpos = findpos_n;
            }

            // foundpos and findpos point to the last digit
            foundpos++;
            findpos++;
            // foundpos points to the first non-digit after the last digit
            // same with findpos
            for (; foundpos < sFound.Length && findpos < sFind.Length; foundpos++, findpos++) {
                if (Char.ToLower(sFound[foundpos]) != Char.ToLower(sFind[findpos])) {
                    break;
                }
            }
            // When the item text is used up, the typed text already covers it and is returned
            // unchanged.
            if (foundpos >= sFound.Length) {
                return sFind;
            } else {
                return sFind.Substring(0, findpos) + sFound.Substring(foundpos);
            }
        } else {
            Globals.Log.Assert(false, dbgMODULENAME, "193");
            return sFound;
        }
    }

    /// <summary>
    /// Returns the index of the first digit at or after nFrom, or -1.
    /// </summary>
    private int GetNextPos_FindDigit(string sText, int nFrom) {
        for (int i = nFrom; i < sText.Length; i++) {
            char c = sText[i];
            if (Char.IsDigit(c)) {
                return i;
            }
        }
        return -1;
    }

    protected override void
    OnKeyPress(KeyPressEventArgs e)
    {
        Globals.Log.Info("OnKeyPress", e.KeyChar.ToString());
        // Skip filtering of data when a non-character key is pressed.
        // Values are: Back, Return and Escape.
        if (Char.IsControl(e.KeyChar))
            return;

        string sEnteredText = Text.Substring(0, this.SelectionStart) + e.KeyChar;
        // Items are matched by key, so the typed text is converted the same way Add converted the
        // items.
        string sEnteredKey = Text2Key(sEnteredText);
        int idx = FindStringExact(sEnteredKey);
        if (idx == -1)
            idx = this.FindString(sEnteredKey);
        if (idx == -1)
            return;
        TItem item = (TItem)Items[idx];

        m_bLockOnDropDown = true;
        DroppedDown = true;
        m_bLockOnDropDown = false;
        m_bLockOnSelectedIndex = true;
        this.SelectedIndex = idx;
        m_bLockOnSelectedIndex = false;

        Cursor currCursor = this.Cursor;
        // Setting SelectedIndex put the item's key into Text, so the shown text is rebuilt from
        // the typed text and the item text; the cursor is saved and restored around the change.
        this.Text = BuildText(sEnteredText, item.text);
        this.Cursor = currCursor;

        // The selection starts after the typed characters, leaving the completed tail selected.
        this.SelectionStart = sEnteredText.Length; // selection2end
        this.SelectionLength = this.Text.Length - this.SelectionStart;

        e.Handled = true;
        base.OnKeyPress(e);
    }

    protected override void
    OnLeave(EventArgs e)
    {
        Globals.Log.Info("OnLeave", "");
        if (this.Items.Count > 0 && this.DroppedDown) {
            // What the user entered
            string itemEntered = this.Text;
            // Text is read before the list closes and written back afterwards, so the entered text
            // stays shown when the list is closed.
            DroppedDown = false;
            this.Text = itemEntered;
        }
        base.OnLeave(e);
    }

    protected override void OnDropDown(EventArgs e) {
        if (m_bLockOnDropDown)
            return;
        Globals.Log.Info("OnDropDown", "->" + Text);

        // Under the following conditions, if we simply replace the text in OnDropDown handler,
        // the user will always have to click twice on the arrow button for the dropdown-list to be shown:
        // * The control DropDownStyle is ComboBoxStyle.DropDownList
        // * The control contains <= 1 item, or >= 200 items or items of different heights (to enable MeasureItem)
        // * The user selects or types an item in the combo-box
        // * The control loses focus
        // * The user clicks the down arrow button to show the drop-down list.

        if (m_bInLButtonDownHandler) {
            // Text is turned into its key form, and a zero key-down is posted, which WndProc
            // handles later by putting the item text back.
            Text = Text2Key(Text);
            WinApi.PostMessage(Handle, WinApi.WM_KEYDOWN, new IntPtr(0), IntPtr.Zero);
        } else {
            Text = Text2Key(Text);
            WinApi.PostMessage(Handle, WinApi.WM_KEYDOWN, new IntPtr(0), IntPtr.Zero);
        }
    }

    /// <summary>
    /// Only logs; the base is not called, so the DropDownClosed event is not raised.
    /// </summary>
    protected override void OnDropDownClosed(EventArgs e) {
        Globals.Log.Info("OnDropDownClosed", "->" + Text);
    }

    protected override void OnSelectedIndexChanged(EventArgs e) {
        if (m_bLockOnSelectedIndex)
            return;
        Globals.Log.Info("OnSelectedIndexChanged", "->" + SelectedIndex);

        // The posted zero key-down makes WndProc show the selected item's text once the change has
        // been processed.
        WinApi.PostMessage(Handle, WinApi.WM_KEYDOWN, new IntPtr(0), IntPtr.Zero);
        base.OnSelectedIndexChanged(e);
    }

    protected override void OnDrawItem(DrawItemEventArgs e) {
        e.DrawBackground();
        // Index -1 comes with painting when no item is involved; only the background is drawn
        // then.
        if (e.Index != -1) {
            TItem item = (TItem)Items[e.Index];
            // NoPrefix keeps an '&' in item text literal instead of making it a mnemonic.
            TextRenderer.DrawText(e.Graphics, item.text, e.Font, e.Bounds.Location, e.ForeColor, e.BackColor, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
        }
    }

    protected override void OnTextUpdate(EventArgs e) {
        // Only logs; the base is not called, so TextUpdate is not raised.
        Globals.Log.Info("OnTextUpdate", "->" + Text);
    }

    protected override void OnTextChanged(EventArgs e) {
        Globals.Log.Info("OnTextChanged", "->" + Text);
        base.OnTextChanged(e);
    }
    protected override void OnSelectedItemChanged(EventArgs e) {
        Globals.Log.Info("OnSelectedItemChanged", "->" + Text);
    }

    protected override void WndProc(ref System.Windows.Forms.Message m) {
        const int WM_LBUTTONDOWN = 0x0201;
        const int WM_LBUTTONUP = 0x0202;
        const int WM_KEYDOWN = 0x0100;

        if (m.Msg == WM_LBUTTONDOWN) {
            // The flag is set only while the base handles the click, which is when OnDropDown can
            // see it.
            m_bInLButtonDownHandler = true;
            base.WndProc(ref m);
            m_bInLButtonDownHandler = false;
            return;
        } else if (m.Msg == WM_LBUTTONUP) {
            Globals.Log.Info("WM_LBUTTONUP", "");
            // The list was selected in the combo-box by mouse. Do the same action that's done by keyboard.
            WinApi.PostMessage(Handle, WM_KEYDOWN, new IntPtr(0), IntPtr.Zero);
        } else if (m.Msg == WM_KEYDOWN && m.LParam == IntPtr.Zero && m.WParam == IntPtr.Zero) {
            // The list was selected in the combo-box by keyboard. Make sure the dropdown list is hidden.
            int iSel = this.SelectedIndex;
            // A key-down with zero wParam and lParam is treated as the signal this class posts to
            // itself, not as a real key.
            Globals.Log.Info("WM_KEYDOWN", "Index=" + iSel);
            // With an item selected, Text is replaced by that item's shown text and all of it is
            // selected.
            if (iSel > 0) {
                Globals.Log.Info("WndProc", "RestoreText for " + iSel);
                Text = ((TItem)Items[this.SelectedIndex]).text;
                SelectAll();
            } else if (this.Items.Count > 0) {
                // Otherwise the typed text is resolved by key, exact match before prefix; the lock
                // keeps OnSelectedIndexChanged from posting yet another key-down.
                string itemEntered = this.Text;
                if (itemEntered.Length > 0) {
                    Globals.Log.Info("WndProc", "RestoreIndex for " + itemEntered);
                    string sEnteredKey = Text2Key(itemEntered);
                    iSel = FindStringExact(sEnteredKey);
                    if (iSel == -1)
                        iSel = this.FindString(sEnteredKey);
                    if (iSel != -1) {
                        m_bLockOnSelectedIndex = true;
                        this.SelectedIndex = iSel;
                        m_bLockOnSelectedIndex = false;
                        Text = ((TItem)Items[iSel]).text;
                        SelectAll();
                    }
                }
            }
        }

        // Every message goes on to the base here, the self-posted key-down included; only left
        // button down returns early after its own base call.
        base.WndProc(ref m);
    }
}

}
