/*
 * A WinForms ListView that shows a list of JunkContact records and lets the user mark each one for
 * deletion with the row checkbox. Unless the control was built read-only, the user can also edit
 * first name, last name, phone, email and company in place. The constructor fixes the column
 * layout, and Init loads the rows, sizes the columns and hooks the events. A hidden combo box or
 * text box is moved over the clicked cell as the editor, and StartEdit and EndEdit drive its life
 * cycle. Edits can autofill other cells of the row from a contact database through an autosuggest
 * filter tied to the current contact, and each committed edit goes into a bounded undo history as
 * an old/new pair. Column widths follow per-column ratios and limits, enforced through header
 * notifications in WndProc, and ApplyChanges writes the grid back into the JunkContact objects.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using System.Resources;
using DuplicateRemover.Properties;
using Redemption;


namespace DuplicateRemover
{
    class CtlEditJunks : ListView
    {
        #region Native API

        /// <summary>
        /// Mirrors the Win32 NMHDR header that begins every WM_NOTIFY payload. Field order and
        /// sizes must match the native layout, because HandleNotify reads it straight from lParam.
        /// </summary>
        public struct NMHDR
        {
            public IntPtr hwndFrom;
            public IntPtr idFrom;
            public Int32 code;
        }

        /// <summary>
        /// Native NMHEADER as sent by the list's header control. iItem is the column index and
        /// pHDITEM points to an HDITEM owned by the sender, which HandleNotify may rewrite in
        /// place.
        /// </summary>
        private struct NMHEADER
        {
            public NMHDR nhdr;
            public Int32 iItem;
            public Int32 iButton;
            public IntPtr pHDITEM;
        }

        /// <summary>
        /// Native HDITEM layout. It is used to read and clamp tracked widths (cxy) and to read and
        /// write the format bits (fmt) that show sort arrows; mask tells which fields are valid.
        /// </summary>
        private struct HDITEM
        {
            public Int32 mask;
            public Int32 cxy;
            public IntPtr pszText;
            public IntPtr hbm;
            public Int32 cchTextMax;
            public Int32 fmt;
            public IntPtr lParam;
            public Int32 iImage;
            public Int32 iOrder;
            public Int32 type;
            public IntPtr pvFilter;
        }

        /// <summary>
        /// Generic SendMessage, used here to fetch the header control's window handle with
        /// LVM_GETHEADER.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Same SendMessage entry point but with lParam marshaled by reference as an HDITEM, so
        /// HDM_GETITEM can fill the struct and HDM_SETITEM can read it back.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        static extern IntPtr SendMessageITEM(IntPtr Handle, Int32 msg, IntPtr wParam, ref HDITEM lParam);

        /// <summary>
        /// Called from HeaderControl_BringToFront to change the header's z-order.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// Header item format flags from the Win32 header API. SortJunks uses HDI_FORMAT with
        /// HDF_SORTUP and HDF_SORTDOWN to put the arrow on the sorted column.
        /// </summary>
        const Int32 HDI_FORMAT = 0x0004;
        const Int32 HDF_LEFT = 0x0000;
        const Int32 HDF_STRING = 0x4000;
        const Int32 HDF_SORTUP = 0x0400;
        const Int32 HDF_SORTDOWN = 0x0200;

        /// <summary>
        /// LVM_GETHEADER returns the header window of the list view; HDM_GETITEM and HDM_SETITEM
        /// read and write one header item.
        /// </summary>
        const Int32 LVM_GETHEADER = 0x101F;
        const Int32 HDM_GETITEM = 0x120B;
        const Int32 HDM_SETITEM = 0x120C;

        const Int32 LVM_GETTOOLTIPS = 0x1000 + 78;

        /// <summary>
        /// Combined, these SetWindowPos flags keep position, size, activation and painting
        /// unchanged, so only the z-order moves.
        /// </summary>
        const uint SWP_NOSIZE = 0x0001;
        const uint SWP_NOMOVE = 0x0002;
        const uint SWP_NOREDRAW = 0x0008;
        const uint SWP_NOACTIVATE = 0x0010;

        #endregion

        /// <summary>
        /// Row comparer installed as ListViewItemSorter. It compares the sort column first and then
        /// breaks ties with the other columns in a fixed order. Once a sort column is set, two rows
        /// compare equal only when their checkbox state and every cell text match.
        /// </summary>
        private class JunkComparer : IComparer
        {
            /// <summary>
            /// -1 means no sort column yet, and Compare then returns 0 for every pair. SortJunks
            /// sets a column before the first Sort.
            /// </summary>
            public int nSortingCol = -1;
            /// <summary>
            /// The direction applies to every comparison, tie-breakers included: Descending simply
            /// negates the result.
            /// </summary>
            public SortOrder nSortingOrder = System.Windows.Forms.SortOrder.Ascending;
            /// <summary>
            /// Column whose order comes from the row checkbox rather than from cell text; Init sets
            /// it to the delete column.
            /// </summary>
            public int nCheckBoxCol;

            public int Compare(object x, object y)
            {
                ListViewItem lviX = (ListViewItem)x;
                ListViewItem lviY = (ListViewItem)y;
                // The loop bound is taken from x alone. y needs at least as many subitems, which
                // Init ensures by giving every row one subitem per column.
                int nSubitems = lviX.SubItems.Count;

                if (nSortingCol == -1)
                    return 0;

                for (int k = -1; k < nSubitems; k++)
                {
                    // Visiting order: k=-1 picks the sort column, k=0..n-2 map to columns 1..n-1,
                    // and the last k maps to column 0. Example with 7 subitems and sort column 3:
                    // the order is 3,1,2,4,5,6,0, with the second visit of 3 skipped by the check
                    // below.
                    int i = k == -1 ? nSortingCol : (k < nSubitems - 1) ? k + 1 : 0;

                    if (i == nSortingCol && k != -1)
                        continue;

                    int n;
                    // Checkbox comparison: in ascending order an unchecked row sorts before a
                    // checked one, because a checked x gives 1.
                    if (i == nCheckBoxCol)
                    {
                        if (lviX.Checked == lviY.Checked)
                            n = 0;
                        else
                            n = lviX.Checked ? 1 : -1;
                    }
                    else
                    {
                        String sx = lviX.SubItems[i].Text;
                        String sy = lviY.SubItems[i].Text;

                        // In ascending order, empty text sorts after any non-empty text, so blank
                        // cells gather at the bottom. Two non-empty texts are compared
                        // case-insensitively with the current culture.
                        if (sx.Length == 0 && sy.Length > 0)
                            n = 1;
                        else if (sx.Length > 0 && sy.Length == 0)
                            n = -1;
                        else
                            n = String.Compare(sx, sy, true);
                    }

                    // The first column that differs decides; for Descending its result is negated.
                    if (n != 0)
                        return nSortingOrder == System.Windows.Forms.SortOrder.Descending ? -n : n;

                }

                // Every visited column matched.
                return 0;
            }
        }

        /// <summary>
        /// Sizing rules for one column, kept in m_ColumnsProps at the same index as the column in
        /// Columns. AutoFitColumns, m_ColumnProps_CalcMaxWidth and HandleNotify all read them.
        /// </summary>
        private class TColumnProps
        {
            public int MinWidth;			// Fixed minimal column width
            public int MaxWidth = -1;		// Upper bound of column width, -1 - fixed width
            public double Ratio;            // =ColumnWidth/SummaryWidth (not a complete SummaryWidth, but client width)
            public int DefWidth = -1;
            public bool Resizable = true;	// = false if "lvi.ColumnMinWith[i] == lvi.ColumnMaxWidth[i]" and set this in special case only
            public bool ResizableByUser = true; // = false if "Resizable" is false and set this in special case only
        }

        /// <summary>
        /// Values already entered in other cells of the contact being edited. They narrow the
        /// autosuggest lists and serve as search keys for autofill. sEntryID binds the filter to
        /// one contact, and StartEdit resets the filter when a different contact is edited.
        /// </summary>
        private class TAutosuggestFilter
        {
            public String sEntryID;

            public String sFirstName;
            public String sLastName;
            public String sEmail;
            public String sCompany;
            public String sPhone;

            /// <summary>
            /// Filter value of the column under edit. It is parked here while that column is
            /// removed from the filter, and EndEdit puts it back on cancel or when the editor
            /// stayed clean.
            /// </summary>
            public String sPredValue;

            public TAutosuggestFilter()
            {
                Reset();
            }

            public void Reset()
            {
                sEntryID = null;
                sFirstName = null;
                sLastName = null;
                sEmail = null;
                sCompany = null;
                sPhone = null;
                sPredValue = null;
            }

            /// <summary>
            /// Checks only the five field values; sEntryID and sPredValue don't count. So a filter
            /// bound to a contact with no entered values is empty, and StartEdit then offers
            /// unfiltered suggestions.
            /// </summary>
            public bool IsEmpty()
            {
                return
                    String.IsNullOrEmpty(sFirstName) &&
                    String.IsNullOrEmpty(sLastName) &&
                    String.IsNullOrEmpty(sEmail) &&
                    String.IsNullOrEmpty(sCompany) &&
                    String.IsNullOrEmpty(sPhone);
            }

            /// <summary>
            /// Field-by-field copy. Strings are immutable, so a stored copy can't be changed by
            /// later edits to m_filter.
            /// </summary>
            public TAutosuggestFilter Clone()
            {
                return new TAutosuggestFilter
                {
                    sEntryID = this.sEntryID,
                    sFirstName = this.sFirstName,
                    sLastName = this.sLastName,
                    sEmail = this.sEmail,
                    sCompany = this.sCompany,
                    sPhone = this.sPhone,
                    sPredValue = this.sPredValue,
                };
            }
        }

        /// <summary>
        /// Snapshot of one row's editable values and its checkbox. It is read through lvi_GetText,
        /// so input-hint cells appear as "".
        /// </summary>
        private class TItemProps
        {
            public bool bChecked;
            public String sFirstName;
            public String sLastName;
            public String sEmail;
            public String sCompany;
            public String sPhone;

            public TItemProps Clone()
            {
                return new TItemProps
                {
                    bChecked = this.bChecked,
                    sFirstName = this.sFirstName,
                    sLastName = this.sLastName,
                    sEmail = this.sEmail,
                    sCompany = this.sCompany,
                    sPhone = this.sPhone
                };
            }
        }

        /// <summary>
        /// One side of an undo step: the contact ids, the row values and the autosuggest filter at
        /// that moment. Restore uses the ids to find the row again after resorting.
        /// </summary>
        private class THistoryItem
        {
            public String EntryID;
            public String StoreID;
            public TItemProps props;
            public TAutosuggestFilter filter;
        }

        /// <summary>
        /// Bounded undo/redo stack. Each step takes two consecutive list entries, the state before
        /// and the state after. m_index points to the last applied step and is -1 when nothing can
        /// be undone.
        /// </summary>
        private class THistory
        {
            /// <summary>
            /// Maximum number of steps kept; older steps drop off the front.
            /// </summary>
            const int MAX_ITEMS = 10;

            // We have ItemsOld and ItemsNew
            // ItemOld = Items[2 * index]
            // ItemNew = Items[2 * index + 1]
            private List<THistoryItem> m_lst2 = new List<THistoryItem>();
            /// <summary>
            /// Index of the last applied step, counted in steps, not list entries.
            /// </summary>
            private int m_index = -1;

            #region Count, ItemOld, ItemNew, RemoveAt

            private int Count
            {
                get
                {
                    return m_lst2.Count / 2;
                }
            }

            private THistoryItem ItemOld(int index)
            {
                return m_lst2[index * 2];
            }

            private THistoryItem ItemNew(int index)
            {
                return m_lst2[index * 2 + 1];
            }

            /// <summary>
            /// Removes both entries of a step. The second RemoveAt uses the same position because
            /// the first call shifted the "new" entry down into it.
            /// </summary>
            private void RemoveAt(int index)
            {
                m_lst2.RemoveAt(index * 2);
                m_lst2.RemoveAt(index * 2);
            }

            #endregion

            /// <summary>
            /// Public entry point. It clones the props and filters so the stored step is unaffected
            /// when the caller goes on changing m_filter or the row.
            /// </summary>
            public void Add(String EntryID, String StoreID, TItemProps propsOld, TAutosuggestFilter filterOld, TItemProps propsNew, TAutosuggestFilter filterNew)
            {
                THistoryItem itemOld = new THistoryItem();
                THistoryItem itemNew = new THistoryItem();

                itemOld.EntryID = EntryID;
                itemOld.StoreID = StoreID;
                itemOld.props = propsOld.Clone();
                itemOld.filter = filterOld.Clone();

                itemNew.EntryID = EntryID;
                itemNew.StoreID = StoreID;
                itemNew.props = propsNew.Clone();
                itemNew.filter = filterNew.Clone();

                Add(itemOld, itemNew);
            }

            private void Add(THistoryItem itemOld, THistoryItem itemNew)
            {
                // A new step first discards every step that was undone and not redone, so redo is
                // no longer possible after a fresh edit.
                while (Count > m_index + 1)
                    RemoveAt(m_index + 1);

                m_lst2.Add(itemOld);
                m_lst2.Add(itemNew);
                m_index = Count - 1;

                // Example: with 10 steps and m_index 9, adding gives 11 steps and m_index 10. The
                // oldest step is then removed and m_index becomes 9 again.
                while (Count > MAX_ITEMS)
                {
                    RemoveAt(0);
                    m_index--;
                }
            }

            public bool CanUndo()
            {
                return m_index >= 0;
            }

            /// <summary>
            /// Returns the "before" state of the current step and moves back one. It returns null
            /// when nothing can be undone, and Restore logs that case.
            /// </summary>
            public THistoryItem Undo()
            {
                THistoryItem res = null;
                if (CanUndo())
                {
                    res = ItemOld(m_index);
                    m_index--;
                }
                return res;
            }

            /// <summary>
            /// True while a step after m_index exists, that is after an Undo with no Add since.
            /// </summary>
            public bool CanRedo()
            {
                int nextIndex = m_index + 1;

                return (nextIndex < Count) && (nextIndex >= 0);
            }

            /// <summary>
            /// Moves forward first, then returns the "after" state of the step it reached.
            /// </summary>
            public THistoryItem Redo()
            {
                THistoryItem res = null;
                if (CanRedo())
                {
                    m_index++;
                    res = ItemNew(m_index);
                }
                return res;
            }
        }

        /// <summary>
        /// Raised by OnUndoRedoUpdated only when CanUndo or CanRedo changes value, so listeners can
        /// enable or disable their own undo and redo commands.
        /// </summary>
        public event EventHandler UndoRedoUpdated;

        #region Variables

        private const String dbgMODULENAME = "FormEditJunks";
        /// <summary>
        /// Lowest width a resizable column may take, whether by drag or by AutoFitColumns.
        /// </summary>
        private const int SIZABLE_COL_MIN_WIDTH = 32;     // Minimal width of the columns where user can change the width

        /// <summary>
        /// Column indexes fixed in the constructor. A column absent in the current mode holds -1,
        /// so a test such as nCol == iColFirst is false for every real column.
        /// </summary>
        private readonly int iColDelete;
        private readonly int iColFirst;
        private readonly int iColLast;
        private readonly int iColPhone;
        private readonly int iColEmail;
        private readonly int iColCompany;
        private readonly int iColOther;
        private readonly int iColExclamation;

        /// <summary>
        /// Row height in pixels as set through RowHeight; -1 until Init.
        /// </summary>
        private int m_nRowHeight = -1;
        /// <summary>
        /// Together with m_lviEdited and m_ctlEditor this describes the active edit; IsEditing
        /// requires all three to be set.
        /// </summary>
        private int m_nEditedCol = -1;

        /// <summary>
        /// The list passed to Init. Each row's Tag refers to one of its elements, and ApplyChanges
        /// writes back into them.
        /// </summary>
        private List<JunkContact> m_lstJunks;
        /// <summary>
        /// Created in Init from the control font; bold marks modified cells and italic marks input
        /// hints.
        /// </summary>
        private Font m_fntBold;
        private Font m_fntItalic;
        private JunkComparer m_cmp;
        private ImageList m_lstColumnImages;
        private CLangControl m_lang;
        private List<TColumnProps> m_ColumnsProps;
        /// <summary>
        /// Set while AutoFitColumns assigns widths, so lv_ColumnWidthChanged does not recompute
        /// ratios from widths the code itself chose.
        /// </summary>
        private bool m_bLockColumnWidthChanged;
        /// <summary>
        /// Set during Init, OnResize and programmatic width changes; while it is set, HandleNotify
        /// ignores the header notifications those changes raise.
        /// </summary>
        private bool m_bNotifyLocked;
        private ListViewItem m_lviEdited;
        /// <summary>
        /// Row values taken when the current edit began. Cancel restores them, EndEdit stores them
        /// as the "before" side of a history step, and ApplyEditedValue builds autofill results on
        /// top of them.
        /// </summary>
        private TItemProps m_SavedProps;
        /// <summary>
        /// Localized text stored in the exclamation cell of rows that differ from their original
        /// values; an empty cell means not dirty.
        /// </summary>
        private String m_sExclamationTT;
        /// <summary>
        /// The single row that shows grey italic input hints in its empty editable cells. After
        /// each sort it is the top row.
        /// </summary>
        private ListViewItem m_lviItalic;

        /// <summary>
        /// Controls when editing fills the rest of the row. OnChange autofills on each text change,
        /// and OnLeaveCell only when the edit ends. OnChangeCommitted autofills when a drop-down
        /// choice is committed, while typed text alone just updates the cell.
        /// </summary>
        public enum EAutoFillRowMode
        {
            OnChange,
            OnLeaveCell,
            OnChangeCommitted,      // It's default mode
            Default = OnChangeCommitted
        }
        private EAutoFillRowMode m_nAutoFillRowMode = EAutoFillRowMode.OnChangeCommitted;

        /// <summary>
        /// Column keys, used as column names. Init looks up the header captions by them, and the
        /// options store keeps widths under them.
        /// </summary>
        const string keyColDelete = "colDelete";
        const string keyColFirst = "colFirstName";
        const string keyColLast = "colLastName";
        const string keyColPhone = "colPhone";
        const string keyColEmail = "colEmail";
        const string keyColCompany = "colCompany";
        const string keyColOther = "colOtherFields";
        const string keyColExclamation = "colExclamation";

        #endregion

        #region Init

        /// <summary>
        /// Builds the column set from the static _bReadOnly_ value read at this moment. Read-only
        /// mode has two columns: delete, plus one showing all other fields. Editable mode has
        /// seven: delete, first, last, phone, email, company and exclamation. Every Columns.Add is
        /// paired with an m_ColumnsProps entry so both lists stay index-aligned.
        /// </summary>
        public CtlEditJunks()
        {
            m_bReadOnly = _bReadOnly_;

            // Create columns
            m_lstColumnImages = new ImageList();
            m_ColumnsProps = new List<TColumnProps>();

            // Columns is empty at this point, so the delete column is index 0.
            iColDelete = Columns.Count;

            m_ColumnsProps.Add(new TColumnProps());
            Columns.Add(keyColDelete, "");

            if (m_bReadOnly)
            {
                iColFirst = -1;
                iColLast = -1;
                iColPhone = -1;
                iColEmail = -1;
                iColCompany = -1;
                iColExclamation = -1;
                iColOther = Columns.Count;

                m_ColumnsProps.Add(new TColumnProps());
                Columns.Add(keyColOther, "");
            }
            else
            {
                iColFirst = Columns.Count;

                m_ColumnsProps.Add(new TColumnProps());
                Columns.Add(keyColFirst, "");

                iColLast = Columns.Count;

                m_ColumnsProps.Add(new TColumnProps());
                Columns.Add(keyColLast, "");

                iColPhone = Columns.Count;

                m_ColumnsProps.Add(new TColumnProps());
                Columns.Add(keyColPhone, "");

                iColEmail = Columns.Count;

                m_ColumnsProps.Add(new TColumnProps());
                Columns.Add(keyColEmail, "");

                iColCompany = Columns.Count;

                m_ColumnsProps.Add(new TColumnProps());
                Columns.Add(keyColCompany, "");

                iColExclamation = Columns.Count;

                m_ColumnsProps.Add(new TColumnProps());
                Columns.Add(keyColExclamation, "");

                iColOther = -1;
            }

            // m_filter must exist before any StartEdit.
            m_filter = new TAutosuggestFilter();
        }

        /// <summary>
        /// Must be called once after construction and before use; it loads the rows, sizes the
        /// columns and attaches the event handlers. m_bNotifyLocked stays true until the end, so
        /// header notifications raised by the setup are ignored.
        /// </summary>
        public void Init(List<JunkContact> lstJunks, CLangControl lang, EAutoFillRowMode nAutoFillRowMode)
        {
            m_nAutoFillRowMode = nAutoFillRowMode;

            m_bNotifyLocked = true;

            m_lang = lang;

            m_lstJunks = lstJunks;


            // Init fonts
            m_fntBold = new Font(Font, FontStyle.Bold);
            m_fntItalic = new Font(Font, FontStyle.Italic);

            // Init comparer
            m_cmp = new JunkComparer();
            // The delete column sorts by checkbox state.
            m_cmp.nCheckBoxCol = iColDelete;

            // Init tooltips
            m_sExclamationTT = lang["ttExclamation"];

            // Init history
            m_history = new THistory();
            // Both flags start false, so the first change to either one raises UndoRedoUpdated.
            m_bPrevCanUndo = false;
            m_bPrevCanRedo = false;

            // Init the control
            View = System.Windows.Forms.View.Details;

            FullRowSelect = true;
            MultiSelect = false;
            AllowColumnReorder = false;

            CheckBoxes = true;
            GridLines = true;

            ListViewItemSorter = m_cmp;
            HideSelection = false;

            ShowItemToolTips = true;

            // A throwaway combo box with the list's font gives the editor height. One extra pixel
            // makes every row tall enough to hold the editor.
            ComboBox cbo = new ComboBox();

            cbo.Font = Font;
            RowHeight = cbo.Height + 1;

            // Editors exist only in editable mode. An "All" combo box comes back null when its
            // source has fewer than 10 entries, and StartEdit then queries the database on each
            // edit.
            if (!m_bReadOnly)
            {
                m_cboEditorCustom = AddNewComboBox("m_cboEditorCustom", null);
                m_cboEditorCustomPhone = (ACComboBoxPhone)AddNewComboBox("m_cboEditorCustomPhone", null, EACComboBox.Phone);
                m_cboEditorAllFirsts = AddNewComboBox("m_cboEditorAllFirsts", Wizard.fp.Bases.db.FirstNames());
                m_cboEditorAllLasts = AddNewComboBox("m_cboEditorAllLasts", Wizard.fp.Bases.db.LastNames());
                m_cboEditorAllEmails = AddNewComboBox("m_cboEditorAllEmails", Wizard.fp.Bases.db.Emails());
                m_cboEditorAllCompanies = AddNewComboBox("m_cboEditorAllCompanies", Wizard.fp.Bases.db.Companies());
                m_cboEditorAllPhones = (ACComboBoxPhone)AddNewComboBox("m_cboEditorAllPhones", Wizard.fp.Bases.db.Phones(), EACComboBox.Phone);

                // Plain text editor used when a suggestion source is empty. Through TextBoxEx it
                // routes Ctrl+Z and Ctrl+Y to the list's history.
                m_txtEditorNoAC = new TextBoxEx();
                m_txtEditorNoAC.Name = "m_txtEditorNoAC";
                m_txtEditorNoAC.Visible = false;
                Controls.Add(m_txtEditorNoAC);
            }

            // Have to initialize Columns and ClientWidth to work with m_ColumnsProps below
            int n = Columns.Count;

            // Captions come from the language table by column name, and each column then gets its
            // limits. The fixed exclamation column is exactly one row height wide, matching its
            // icon.
            for (int i = 0; i < n; i++ )
            {
                Columns[i].Text = lang[Columns[i].Name];

                if (i == iColExclamation)
                {
                    Columns[i].Width = RowHeight;
                    m_ColumnsProps[i].MinWidth = RowHeight;
                    m_ColumnsProps[i].MaxWidth = RowHeight;
                    m_ColumnsProps[i].DefWidth = RowHeight;
                    m_ColumnsProps[i].Resizable = false;
                    m_ColumnsProps[i].ResizableByUser = false;
                }
                else
                {
                    ColumnHeader ch = null;

                    // In editable mode the last column is the exclamation column, handled above.
                    // So this temporary column is only added in read-only mode, for the
                    // other-fields column.
                    if (i == n - 1)
                    {
                        // We need fake column in the end of the columns collection because the last one is never
                        //  can be larger (without horizontal scroll bar). It's not really important because this
                        //  column size is proportional - it locks the rest of space in a last column
                        m_ColumnsProps.Add(new TColumnProps());
                        ch = Columns.Add("");
                    }

                    // Default limits for a resizable column. DefWidth below is the width used when
                    // no saved width exists.
                    m_ColumnsProps[i].MinWidth = SIZABLE_COL_MIN_WIDTH;
                    m_ColumnsProps[i].DefWidth = Columns[i].Width;

                    // The delete column is fitted to its header text and then locked to that
                    // width.
                    if (i == iColDelete)
                    {
                        Columns[i].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
                        m_ColumnsProps[i].DefWidth = Columns[i].Width;
                        m_ColumnsProps[i].MinWidth = m_ColumnsProps[i].DefWidth;
                        m_ColumnsProps[i].MaxWidth = m_ColumnsProps[i].DefWidth;
                        m_ColumnsProps[i].Resizable = false;
                        m_ColumnsProps[i].ResizableByUser = false;
                    }
                    else if (i == iColFirst)
                        m_ColumnsProps[i].DefWidth = 125;
                    else if (i == iColLast)
                        m_ColumnsProps[i].DefWidth = 125;
                    else if (i == iColPhone)
                        m_ColumnsProps[i].DefWidth = 125;
                    else if (i == iColEmail)
                        m_ColumnsProps[i].DefWidth = 165;
                    else if (i == iColCompany)
                        m_ColumnsProps[i].DefWidth = 125;
                    else if (i == iColOther)
                        m_ColumnsProps[i].DefWidth = 665;
                    else
                        Globals.Log.Assert(false, dbgMODULENAME + ".Init", "449");

                    // Removes the temporary column and its props entry so Columns and
                    // m_ColumnsProps line up again.
                    if (ch != null)
                    {
                        // Remove fake column
                        Columns.Remove(ch);
                        m_ColumnsProps.RemoveAt(m_ColumnsProps.Count - 1);
                    }
                }
            }

            // Prohibit to resize the last column by user
            if (!m_bReadOnly)
                for (int i = n - 1; i >= 0; i--)
                    if (m_ColumnsProps[i].Resizable)
                    {
                        // The last resizable column can't be dragged by the user, since dragging
                        // it would leave no resizable column after it to take up the difference.
                        // In editable mode this is the company column, because the exclamation
                        // column after it is fixed.
                        m_ColumnsProps[i].ResizableByUser = false;
                        break;
                    }

            // Needs the final delete column width, so it runs after the width setup above.
            InitializeStateImageList();

            for (int i = 0; i < m_lstJunks.Count; i++)
            {
                JunkContact junk = m_lstJunks[i];

                // The key is the index in m_lstJunks; image index -1 means no small image is
                // shown.
                ListViewItem lvi = Items.Add(i.ToString(), "", -1);

                lvi.Tag = junk;
                // Per-cell fonts and colors set by lvsi_SetCellType only take effect with this
                // turned off.
                lvi.UseItemStyleForSubItems = false;

                // Goes through lvi_SetChecked, so the ItemCheck logic treats this as a
                // programmatic change.
                lvi_SetChecked(lvi, junk.Marked4Delete);

                // Items.Add already created subitem 0, so adding n-1 more gives exactly one
                // subitem per column.
                for (int k = 1; k < n; k++)
                    lvi.SubItems.Add("");

                if (m_bReadOnly)
                    lvi.SubItems[iColOther].Text = junk.Fields();
                else
                {
                    lvi.SubItems[iColFirst].Text = junk.FirstName;
                    lvi.SubItems[iColLast].Text = junk.LastName;
                    lvi.SubItems[iColPhone].Text = junk.Phone;
                    lvi.SubItems[iColEmail].Text = junk.Email;
                    lvi.SubItems[iColCompany].Text = junk.Company;

                    // Marks cells that differ from the contact's original values and fills the
                    // exclamation cell.
                    lvi_UpdateDirty(lvi);
                }
            }

            // The initial order is ascending by column 1: the first-name column, or in read-only
            // mode the other-fields column.
            SortJunks(1);

            // Applies saved widths once the rows exist and fits them to the client width.
            LoadColumnsWidths();

            // Handlers are attached only now, so none of them runs during the setup above.
            ColumnClick += lv_ColumnClick;
            MouseUp += lv_MouseUp;
            ColumnWidthChanged += lv_ColumnWidthChanged;
            ItemCheck += lv_ItemCheck;
            DrawColumnHeader += lv_DrawColumnHeader;
            DrawSubItem += lv_DrawSubItem;
            ItemSelectionChanged += lv_ItemSelectionChanged;

            m_bNotifyLocked = false;

            // Owner drawing is needed only to paint the exclamation icon, which exists only in
            // editable mode.
            OwnerDraw = !m_bReadOnly;
        }

        /// <summary>
        /// Compares against the last reported values. CanUndo and CanRedo also depend on the
        /// editor's dirty flag, so this is called after edits, text changes and history moves.
        /// </summary>
        protected void OnUndoRedoUpdated()
        {
            if (m_bPrevCanUndo != CanUndo() || m_bPrevCanRedo != CanRedo())
            {
                m_bPrevCanUndo = CanUndo();
                m_bPrevCanRedo = CanRedo();

                if (UndoRedoUpdated != null)
                    UndoRedoUpdated(this, new EventArgs());
            }
        }
        #endregion

        //
        // Undo / Redo and THistory
        //
        #region THistory
        private THistory m_history;
        public static bool _bReadOnly_; // @@ debug only
        private bool m_bPrevCanUndo;
        private bool m_bPrevCanRedo;

        /// <summary>
        /// An unsaved change in the editor counts as undoable even when the history is empty; Undo
        /// commits it into the history first.
        /// </summary>
        public bool CanUndo()
        {
            return m_history.CanUndo() || (IsEditing() && m_ctlEditor_Dirty);
        }

        /// <summary>
        /// While editing, a clean editor is cancelled and a dirty one is committed, which adds a
        /// history step. Then the latest step is undone, so the first Ctrl+Z after typing reverts
        /// that typing.
        /// </summary>
        public void Undo()
        {
            // In editing mode value under edit is dirty but not added to history yet
            if (CanUndo())
            {
                if (IsEditing())
                {
                    // Get back non-saved changes
                    if (!m_ctlEditor_Dirty)
                        // Cancel editing (if editor is not changed, than current item is not in history yet)
                        EndEdit(true, true);
                    else
                        // Save editing before returning back the changes
                        EndEdit(false, true);
                }

                // Go back in history
                Restore(m_history.Undo());
            }

            OnUndoRedoUpdated();
        }

        /// <summary>
        /// Redo is refused while the editor holds uncommitted text, because committing it would
        /// call THistory.Add, which drops every redo entry.
        /// </summary>
        public bool CanRedo()
        {
            return m_history.CanRedo() && (!IsEditing() || !m_ctlEditor_Dirty);
        }

        public void Redo()
        {
            if (CanRedo())
            {
                // The editor is clean here, so cancelling leaves the row as it is.
                if (IsEditing())
                    EndEdit(true, true);

                Restore(m_history.Redo());
            }

            OnUndoRedoUpdated();
        }

        /// <summary>
        /// Applies one side of a history step. It finds the row by contact ids, since positions
        /// change with sorting, restores the autosuggest filter, writes the row values and
        /// checkbox, and selects and scrolls to the row. A null item or a missing row is logged and
        /// ignored.
        /// </summary>
        private void Restore(THistoryItem item)
        {
            // restore editor, checkbox and autosuggest filter
            if (item == null)
            {
                Globals.Log.Error(dbgMODULENAME + ".Restore", "item == null");
                return;
            }

            ListViewItem lvi = FindLVI(item.EntryID, item.StoreID);
            if (lvi == null)
            {
                Globals.Log.Error(dbgMODULENAME + ".Restore", "lvi == null");
                return;
            }

            m_filter = item.filter.Clone();
            lvi_SetProps(lvi, item.props);

            lvi.Selected = true;
            lvi.EnsureVisible();
        }

        /// <summary>
        /// Linear search comparing EntryID and StoreID of each row's JunkContact; returns null when
        /// no row matches.
        /// </summary>
        private ListViewItem FindLVI(String EntryID, String StoreID)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                ListViewItem lvi = Items[i];
                JunkContact junk = (JunkContact)lvi.Tag;
                if (EntryID == junk.EntryID && StoreID == junk.StoreID)
                    return lvi;
            }
            return null;
        }
        #endregion

        public EAutoFillRowMode AutoFillRowMode
        {
            get
            {
                return m_nAutoFillRowMode;
            }
            set
            {
                m_nAutoFillRowMode = value;
            }
        }

        #region Autofill & Autosuggest
        /// <summary>
        /// For every row with at least one non-empty value, asks the database to complete the
        /// contact. Only fields reported as found are written back. Returns true if any row
        /// received a found field, and false at once in read-only mode. These changes go neither
        /// into the undo history nor into m_filter.
        /// </summary>
        public bool AutoFill()
        {
            bool bChanges = false;

            if (m_bReadOnly)
                return false;

            for (int i = 0; i < Items.Count; i++)
            {
                ListViewItem lvi = Items[i];

                // Hint cells read as "", so a hint never counts as a value.
                String sFirstName = lvi_GetText(lvi, iColFirst);
                String sLastName = lvi_GetText(lvi, iColLast);
                String sEmail = lvi_GetText(lvi, iColEmail);
                String sCompany = lvi_GetText(lvi, iColCompany);
                String sPhone = lvi_GetText(lvi, iColPhone);

                if (sFirstName.Length > 0 ||
                    sLastName.Length > 0 ||
                    sEmail.Length > 0 ||
                    sCompany.Length > 0 ||
                    sPhone.Length > 0)
                { // не полностью пустое то может надо
                    bool bFoundFirst;
                    bool bFoundLast;
                    bool bFoundEmail;
                    bool bFoundCompany;
                    bool bFoundPhone;

                    // Find receives the row's values by reference and reports, per field, whether
                    // it supplied a value.
                    int nFound = Wizard.fp.Bases.db.Find(
                        ref sFirstName,
                        ref sLastName,
                        ref sEmail,
                        ref sCompany,
                        ref sPhone,
                        out bFoundFirst,
                        out bFoundLast,
                        out bFoundEmail,
                        out bFoundCompany,
                        out bFoundPhone);

                    if (nFound > 0)
                    { // надо обработать
                        if (bFoundFirst)
                            lvi_SetText(lvi, iColFirst, sFirstName);
                        if (bFoundLast)
                            lvi_SetText(lvi, iColLast, sLastName);
                        if (bFoundEmail)
                            lvi_SetText(lvi, iColEmail, sEmail);
                        if (bFoundCompany)
                            lvi_SetText(lvi, iColCompany, sCompany);
                        if (bFoundPhone)
                            lvi_SetText(lvi, iColPhone, sPhone);

                        // Dirty marks are refreshed only for rows where some field was reported
                        // found.
                        if (bFoundFirst ||
                            bFoundLast ||
                            bFoundEmail ||
                            bFoundCompany ||
                            bFoundPhone)
                        {
                            lvi_UpdateDirty(lvi);
                            bChanges = true;
                        }
                    }
                }
            }

            return bChanges;
        }

        #region Autosuggest
        /// <summary>
        /// TextBox that reports Ctrl+Z and Ctrl+Y to its owner through UndoEvent and RedoEvent, so
        /// the list's history can take over these keys from the text box's own undo.
        /// </summary>
        private class TextBoxEx : TextBox
        {
            public event BoolEventHandler UndoEvent;
            public event BoolEventHandler RedoEvent;

            #region Constructor
            public TextBoxEx()
            {
            }
            #endregion

            /// <summary>
            /// A key is swallowed only when a handler set Handled; otherwise it continues into
            /// normal text box processing.
            /// </summary>
            protected override bool ProcessDialogKey(Keys key)
            {
                if (key == (Keys.Control | Keys.Z))
                {
                    if (OnUndoEvent())
                        return true;
                }
                else if (key == (Keys.Control | Keys.Y))
                {
                    if (OnRedoEvent())
                        return true;
                }

                return base.ProcessDialogKey(key);
            }

            /// <summary>
            /// With no subscriber this returns false, so the key is processed normally.
            /// </summary>
            protected virtual bool OnUndoEvent()
            {
                if (UndoEvent == null)
                    return false;

                BoolEventArgs e = new BoolEventArgs(false);

                UndoEvent(this, e);

                return e.Handled;
            }

            protected virtual bool OnRedoEvent()
            {
                if (RedoEvent == null)
                    return false;

                BoolEventArgs e = new BoolEventArgs(false);

                RedoEvent(this, e);

                return e.Handled;
            }
        }

        /// <summary>
        /// Selects either ACComboBox or its phone variant ACComboBoxPhone.
        /// </summary>
        enum EACComboBox { Default, Phone }
        private ACComboBox AddNewComboBox(string sName, AutoCompleteStringCollection colAC)
        {
            return AddNewComboBox(sName, colAC, EACComboBox.Default);
        }

        /// <summary>
        /// Creates a hidden editor combo box as a child of the list. A non-null source with fewer
        /// than 10 entries yields null instead, so callers must handle a null result. A null source
        /// gives an empty combo box, to be filled later with SetItems.
        /// </summary>
        private ACComboBox AddNewComboBox(string sName, AutoCompleteStringCollection colAC, EACComboBox nType)
        {
            if ((colAC != null) && (colAC.Count < 10))
                return null;

            ACComboBox cbo;
            
            if (nType == EACComboBox.Default)
                cbo = new ACComboBox();
            else if (nType == EACComboBox.Phone)
                cbo = new ACComboBoxPhone();
            else
            { Globals.Log.Assert(false, dbgMODULENAME + ".AddNewComboBox", "847"); return null; };

            cbo.Name = sName;
            cbo.DropDownStyle = ComboBoxStyle.DropDown;
            cbo.FormattingEnabled = true;
            cbo.Font = Font;
            cbo.Visible = false;
            cbo.MaxDropDownItems = 6;

            // On Vista and later, this creates an effect nicer than the default
            if (Environment.OSVersion.Version.Major >= 6)
                cbo.IntegralHeight = false;

            // As a child of the list, the combo box can take a subitem's bounds directly, since
            // both are in the list's client coordinates.
            Controls.Add(cbo);

            if (colAC != null)
                cbo.SetItems(colAC);

            return cbo;
        }

        /// <summary>
        /// Refilled by StartEdit whenever a filtered or freshly loaded source is needed; the phone
        /// variant serves the phone column. Both are built with a null source, so they are never
        /// skipped for being small.
        /// </summary>
        private ACComboBox m_cboEditorCustom;           // -- Custom autocomplete source
        private ACComboBoxPhone m_cboEditorCustomPhone; // -- Custom autocomplete source for phone

        /// <summary>
        /// Prebuilt combo boxes holding all values of one field. Each is null when the database had
        /// fewer than 10 values, and StartEdit then loads the list itself.
        /// </summary>
        private ACComboBox m_cboEditorAllFirsts;    // -- Autocomplete source made from all first names of the base
        private ACComboBox m_cboEditorAllLasts;
        private ACComboBox m_cboEditorAllEmails;
        private ACComboBoxPhone m_cboEditorAllPhones;
        private ACComboBox m_cboEditorAllCompanies;

        private TextBoxEx m_txtEditorNoAC;          // used when autosuggest is impossible because of small size of source = count of distinct items, used increase performance

        /// <summary>
        /// Editor currently placed over the cell: one of the combo boxes above or m_txtEditorNoAC,
        /// and null when not editing.
        /// </summary>
        private Control m_ctlEditor; // m_txtEditor or m_cboEditor (currently shown editing type)
        /// <summary>
        /// Set by ctlEditor_TextChanged. It decides whether EndEdit writes the text back and
        /// records a history step.
        /// </summary>
        private bool m_ctlEditor_Dirty; // true = "editor is changed but this change  was not saved to row yet" (used to get back text)
        /// <summary>
        /// Set when ApplyEditedValue changed cells other than the edited one. EndEdit then resets
        /// the whole filter and records a history step.
        /// </summary>
        private bool m_ctlEditor_Autofilled;
        /// <summary>
        /// Autosuggest filter for the contact being edited; it carries over between edits of the
        /// same contact.
        /// </summary>
        private TAutosuggestFilter m_filter;
        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Sum of all column widths, fixed columns included.
        /// </summary>
        private int ColumnsWidth
        {
            get
            {
                int res = 0;
                for (int i = 0; i < Columns.Count; i++)
                    res += Columns[i].Width;
                return res;
            }
        }

        /// <summary>
        /// Sum of the widths of columns whose Resizable flag is set; it is the denominator of every
        /// ratio.
        /// </summary>
        private int UnfixedColumnsWidth
        {
            get
            {
                int res = 0;
                for (int i = 0; i < Columns.Count; i++)
                {
                    if (m_ColumnsProps[i].Resizable)
                        res += Columns[i].Width;
                }
                return res;
            }
        }

        /// <summary>
        /// Stores each resizable column's share of the resizable width. Example: widths 125, 125,
        /// 125, 165 and 125 sum to 665, so the email column gets 165/665, about 0.248.
        /// AutoFitColumns later scales these shares to the client width.
        /// </summary>
        private void m_ColumnProps_CalcRatio()
        {
            int nWidth = UnfixedColumnsWidth;

            for (int i = 0; i < m_ColumnsProps.Count; i++)
            {
                // Fixed columns get 0, so subtracting their ratio anywhere changes nothing.
                if (!m_ColumnsProps[i].Resizable)
                    m_ColumnsProps[i].Ratio = 0; // anyway it's not used
                else
                    m_ColumnsProps[i].Ratio = (double)Columns[i].Width / (double)nWidth;
            }
        }

        /// <summary>
        /// Gives each resizable column from iMinCol on the widest size it can reach if every later
        /// column shrinks to its MinWidth. n starts as the free space, adds the column's own width,
        /// then drops its MinWidth before moving left. Example: client 320, columns A 100 and B
        /// 200, both with MinWidth 32. B gets 20+200=220; n becomes 188, and A gets 288, so A at
        /// 288 plus B at 32 fill 320 exactly. Does nothing in read-only mode.
        /// </summary>
        private void m_ColumnProps_CalcMaxWidth(int nClientWidth, int iMinCol)
        {
            if (m_bReadOnly)
                return;
            int n = nClientWidth - ColumnsWidth;
            for (int i = m_ColumnsProps.Count - 1; i >= iMinCol; i--)
            {
                int nMinWidth = m_ColumnsProps[i].MinWidth;

                n += Columns[i].Width;

                if (m_ColumnsProps[i].Resizable)
                {
                    m_ColumnsProps[i].MaxWidth = n;
                    // The result never drops below MinWidth, even when the columns already
                    // overflow the client area.
                    if (m_ColumnsProps[i].MaxWidth < m_ColumnsProps[i].MinWidth)
                        m_ColumnsProps[i].MaxWidth = m_ColumnsProps[i].MinWidth;
                }

                // A fixed column has MinWidth equal to its width, so it adds and removes the same
                // amount.
                n -= nMinWidth;
            }
        }

        /// <summary>
        /// Resizable columns get the saved width, or DefWidth when none is saved, raised to at
        /// least MinWidth; fixed columns get MinWidth. Ratios are then taken from these widths and
        /// the columns are fitted to the client width. Errors are logged.
        /// </summary>
        private void LoadColumnsWidths()
        {
            try
            {
                // Here we have only minimal column width.
                //  Max column width and throttle checking left to WndProc

                for (int i = 0; i < Columns.Count; i++)
                {
                    if (!m_ColumnsProps[i].Resizable)
                        Columns[i].Width = m_ColumnsProps[i].MinWidth;
                    else
                    {
                        int nWidth = Globals.Options.FormEditJunks_GetColWidth(Columns[i].Name, m_ColumnsProps[i].DefWidth);
                        if (nWidth < m_ColumnsProps[i].MinWidth) nWidth = m_ColumnsProps[i].MinWidth;
                        Columns[i].Width = nWidth;
                    }
                }

                m_ColumnProps_CalcRatio();
                AutoFitColumns(0);
            }
            catch (Exception ex)
            {
                Globals.Log.Error(dbgMODULENAME + ".LoadColumnsWidths", ex);
            }
        }

        /// <summary>
        /// Stores only resizable columns, keyed by column name; errors are logged.
        /// </summary>
        public void SaveColumnsWidths()
        {
            try
            {
                for (int i = 0; i < Columns.Count; i++)
                {
                    if (m_ColumnsProps[i].Resizable)
                        Globals.Options.FormEditJunks_SetColWidth(Columns[i].Name, Columns[i].Width);
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error(dbgMODULENAME + ".SaveColumnsWidths", ex);
            }
        }

        #region Resize
        /// <summary>
        /// Fits the columns to the current client width.
        /// </summary>
        public bool AutoFitColumns(int iFirstCol)
        {
            return AutoFitColumns(iFirstCol, ClientRectangle.Width);
        }

        /// <summary>
        /// Refits the resizable columns at index iFirstCol and beyond to nClientWidth in proportion
        /// to their ratios. Columns to the left and fixed columns keep their widths. Returns false
        /// when there is nothing to resize or on error, and true when the widths already add up to
        /// nClientWidth; otherwise returns whether any column stayed unlocked.
        /// </summary>
        public bool AutoFitColumns(int iFirstCol, int nClientWidth)
        {
            try
            {
                // 1. Remove Ratio from calcualation for fixed size columns
                // 2. Isolate columns with left positions (less then iFirstCol) - remove from width counting at all (because they cannot change their sizes)
                // 3. Lock too small columns - by iteration wile no columns locked now

                int count = Columns.Count;
                int nTotalWidth = 0;
                int nFixedWidth = 0;
                int nResizable = 0;
                bool[] bFixed = new bool[count];
                int[] dw = new int[count];
                // Sum of the ratios of the columns still being fitted. Columns left of iFirstCol
                // are subtracted below, so a column's Ratio divided by this gives its share of the
                // remaining space.
                double ratio = 1f;
                int wOld, wNew;
                int i;

                for (i = 0; i < count; i++)
                {
                    wOld = Columns[i].Width;
                    nTotalWidth += wOld;

                    dw[i] = wOld;
                    bFixed[i] = !m_ColumnsProps[i].Resizable;

                    if (!bFixed[i] && (i < iFirstCol))
                    { // don't touch columns with lower index
                        bFixed[i] = true;
                        ratio -= m_ColumnsProps[i].Ratio; // isolate because ratio used to calculate free space left
                    }

                    if (bFixed[i])
                        nFixedWidth += wOld;
                    else
                        nResizable++;
                }

                // No column left to change.
                if (nResizable == 0)
                    return false;

                // The widths already fit; returns without recomputing MaxWidth.
                if (nClientWidth == nTotalWidth)
                    return true;

                bool bNoTooSmallCols;
                int width;
                int widthLeft;
                int j;
                int wColNew;
                // Each pass hands out the width left after fixed columns, by ratio. A column that
                // would fall below MinWidth is locked at MinWidth, moved into the fixed total and
                // out of ratio, and the pass restarts. Example: fixed 60, client 150, two columns
                // with ratios 0.75 and 0.25 and MinWidth 32. Width 90 gives 68, then 23 is capped
                // at the 22 left, which is below 32, so that column locks at 32. The next pass has
                // width 58 and gives the first column 58, for a total of 150.
                do
                { // Calculate columns widths to fit ClientRectangle with respect to Ratio (or fixed size) and MinWidth per column
                    width = nClientWidth - nFixedWidth;
                    widthLeft = width;
                    bNoTooSmallCols = true;
                    for (j = 0; j < count; j++)
                    {
                        if (!bFixed[j])
                        {
                            wOld = dw[j];
                            // Rounded up. The cap below keeps the running total within the
                            // available width.
                            wColNew = (int)Math.Ceiling(m_ColumnsProps[j].Ratio * width / ratio);

                            if (wColNew > widthLeft)
                                wColNew = widthLeft;
                            
                            if (wColNew >= m_ColumnsProps[j].MinWidth)
                                dw[j] = wColNew;
                            else
                            { // too small - lock it (isolate) and repeat the loop
                                bFixed[j] = true;
                                dw[j] = m_ColumnsProps[j].MinWidth;
                                nFixedWidth += dw[j];
                                nResizable--;
                                // Ends the loop when every column got locked; otherwise the
                                // restarted pass runs.
                                bNoTooSmallCols = nResizable <= 0;
                                ratio -= m_ColumnsProps[j].Ratio; // remove locked column from ratio
                                break;
                            }

                            widthLeft -= wColNew;
                        }
                    }
                }
                while (!bNoTooSmallCols);

                // Width changes are batched into one repaint.
                BeginUpdate();

                // Keeps lv_ColumnWidthChanged from recomputing ratios from these fitted widths.
                m_bLockColumnWidthChanged = true;
                for (i = 0; i < count; i++)
                {
                    if (dw[i] != Columns[i].Width)
                        Columns[i].Width = dw[i];
                }
                m_bLockColumnWidthChanged = false;

                EndUpdate();

                // Drag limits follow the new widths.
                m_ColumnProps_CalcMaxWidth(nClientWidth, iFirstCol);

                return nResizable > 0;
            }
            catch (Exception ex)
            {
                Globals.Log.Error(dbgMODULENAME + ".AutoFitColumns", ex);
                return false;
            }
        }

        public void OnResize()
        {
            OnResize(0);
        }

        /// <summary>
        /// nNewWidth is the full control width. The border and scroll bar part (Width minus client
        /// width) is subtracted to get the width the columns should fill; zero or less means use
        /// the current client rectangle. Header notifications are locked meanwhile, and the editor
        /// follows its cell afterwards.
        /// </summary>
        public void OnResize(int nNewWidth)
        {
            m_bNotifyLocked = true;

            if (nNewWidth <= 0)
                AutoFitColumns(0);
            else
                AutoFitColumns(0, nNewWidth - (Width - ClientRectangle.Width));

            UpdateEditorBounds();

            m_bNotifyLocked = false;
        }
        #endregion //Resize

        #region Data
        public bool HasAnyChanges()
        {
            return HasCheckedChanges() || HasEditedChanges();
        }

        /// <summary>
        /// True when any row's checkbox differs from its contact's Marked4Delete.
        /// </summary>
        public bool HasCheckedChanges()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                ListViewItem lvi = Items[i];
                JunkContact junk = ((JunkContact)lvi.Tag);

                if (lvi_GetChecked(lvi) != junk.Marked4Delete)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Compares cells with the contact's current field values, not the original ones used for
        /// dirty marks. Hint cells read as "". Always false in read-only mode.
        /// </summary>
        public bool HasEditedChanges()
        {
            if (m_bReadOnly)
                return false;

            for (int i = 0; i < Items.Count; i++)
            {
                ListViewItem lvi = Items[i];
                JunkContact junk = ((JunkContact)lvi.Tag);

                if (junk.FirstName != lvi_GetText(lvi, iColFirst) ||
                    junk.LastName != lvi_GetText(lvi, iColLast) ||
                    junk.Phone != lvi_GetText(lvi, iColPhone) ||
                    junk.Email != lvi_GetText(lvi, iColEmail) ||
                    junk.Company != lvi_GetText(lvi, iColCompany))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Ends an active edit first so its text counts. It then writes every checkbox into
        /// Marked4Delete and Marked4DeleteSaved, plus the five cell values when bApplyEditedChanges
        /// is set and the control is editable. Returns the same list that was passed to Init, now
        /// updated.
        /// </summary>
        public List<JunkContact> ApplyChanges(bool bApplyEditedChanges = true)
        {
            // If we're currently in editmode, end it and commit changes
            if (IsEditing())
                EndEdit();

            for (int i = 0; i < Items.Count; i++)
            {
                ListViewItem lvi = Items[i];
                JunkContact junk = ((JunkContact)lvi.Tag);

                junk.Marked4Delete = lvi_GetChecked(lvi);
                junk.Marked4DeleteSaved = junk.Marked4Delete;

                if (bApplyEditedChanges && !m_bReadOnly)
                {
                    junk.FirstName = lvi_GetText(lvi, iColFirst);
                    junk.LastName = lvi_GetText(lvi, iColLast);
                    junk.Phone = lvi_GetText(lvi, iColPhone);
                    junk.Email = lvi_GetText(lvi, iColEmail);
                    junk.Company = lvi_GetText(lvi, iColCompany);
                }
            }

            return m_lstJunks;
        }
        #endregion

        #region Handlers
        /// <summary>
        /// Fixed when the control is constructed; see the constructor.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return m_bReadOnly;
            }
        }
        private bool m_bReadOnly;


        /// <summary>
        /// Before a check takes effect on a row whose cells differ from the original values, asks
        /// for confirmation when the option is on; answering No keeps the row unchecked. Changes
        /// made through lvi_SetChecked skip the prompt. Errors are logged and the check goes ahead.
        /// </summary>
        void lv_ItemCheck(Object sender, ItemCheckEventArgs e)
        {
            if (!m_bIgnoreItemCheckEvent &&
                e.NewValue == CheckState.Checked &&
                Globals.Options.ShowDeleteJunkWarning)
            {
                // check "Please delete only contacts to be deleted"
                try
                {
                    ListViewItem lvi = Items[e.Index];

                    if (lvi_IsDirty(lvi) && CForms.ShowDeleteJunkWarning(true) == System.Windows.Forms.DialogResult.No)
                        e.NewValue = CheckState.Unchecked;
                }
                catch (Exception ex)
                {
                    Globals.Log.Error(dbgMODULENAME + ".lv_ItemCheck", ex);
                }
            }
        }

        void lv_ColumnWidthChanged(Object sender, ColumnWidthChangedEventArgs e)
        {
            // Programmatic widths set inside AutoFitColumns are skipped by this lock, so only
            // other width changes reset the ratios.
            if (!m_bLockColumnWidthChanged)
            {
                // Proceed resize only manually, not in programming code
                Globals.Log.Info("ColumnWidthChanged", "ColumnWidth[" + e.ColumnIndex.ToString() + "].Width = " + Columns[e.ColumnIndex].Width.ToString());
                m_ColumnProps_CalcRatio();
            }
        }

        /// <summary>
        /// Mouse handling in editable mode: a click on the checkbox image is left to the list, and
        /// a click on empty space ends the edit and clears focus. A click on an editable cell
        /// starts editing it, and a click on any other cell ends the edit.
        /// </summary>
        void lv_MouseUp(Object sender, MouseEventArgs e)
        {
            if (!m_bReadOnly)
            {
                ListViewHitTestInfo hti = HitTest(e.X, e.Y);

                if (hti.Location == ListViewHitTestLocations.StateImage) 
                    return;

                if ((hti.Item == null) || (hti.SubItem == null))
                {
                    if (IsEditing())
                        EndEdit();

                    FocusedItem = null;

                    return;
                }

                // Finds the column by reference. If no subitem matches, nCol ends at the subitem
                // count, which is not an editable column.
                int nCol;
                for (nCol = 0; nCol < hti.Item.SubItems.Count; nCol++)
                    if (hti.Item.SubItems[nCol] == hti.SubItem)
                        break;

                if (!IsEditableCol(nCol))
                {
                    if (IsEditing())
                        EndEdit();
                }
                else
                {
                    // Scrolls the row into view first, so the cell bounds used for the editor are
                    // on screen.
                    EnsureVisible(hti.Item.Index);
                    StartEdit(hti.Item, nCol);
                }
            }
        }

        /// <summary>
        /// Clicking the sorted column again reverses direction. The edited row may move, so it is
        /// brought back into view and the editor follows it.
        /// </summary>
        void lv_ColumnClick(Object sender, ColumnClickEventArgs e)
        {
            SortJunks(e.Column);

            // Recalculate editor bounds
            if (IsEditing())
            {
                m_lviEdited.EnsureVisible(); // it may be invisible now because of resorting
                UpdateEditorBounds();
            }
        }
        void lv_ItemSelectionChanged(Object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if (m_bReadOnly)
                return;
        }

        /// <summary>
        /// Header notification filter called from WndProc for WM_NOTIFY. It returns true when it
        /// answered the message itself (m.Result set), and WndProc then skips base processing.
        /// Nothing is handled while m_bNotifyLocked is set.
        /// </summary>
        protected bool HandleNotify(ref Message m)
        {
            bool bProcessed = false;
            NMHEADER nmhdr = (NMHEADER)m.GetLParam(typeof(NMHEADER));

            if (m_bNotifyLocked)
                return false;

            switch (nmhdr.nhdr.code)
            {
                // Result 1 blocks the header's double-click auto-size, so column widths stay under
                // these rules.
                case -325: // HDN_DIVIDERDBLCLICKW
                case -305: // HDN_DIVIDERDBLCLICKA
                    m.Result = new IntPtr(1);
                    bProcessed = true;
                    break;

                // While the user drags, the width in the notification's HDITEM is clamped to
                // MinWidth..MaxWidth. A column the user may not resize is pinned to MinWidth.
                case -328: // HDN_TRACKW
                case -308: // HDN_TRACKA
                    {
                        if (nmhdr.iItem >= 0 && nmhdr.iItem < Columns.Count)
                        {
                            HDITEM hditem = (HDITEM)Marshal.PtrToStructure(nmhdr.pHDITEM, typeof(HDITEM));
                            TColumnProps p = m_ColumnsProps[nmhdr.iItem];

                            if (!p.ResizableByUser)
                            { // don't move it by user, but let programmatic resize
                                hditem.cxy = p.MinWidth;
                            }
                            else
                            {
                                if (hditem.cxy < p.MinWidth)
                                    hditem.cxy = p.MinWidth;
                                else if (p.MaxWidth != -1 && hditem.cxy > p.MaxWidth)
                                    hditem.cxy = p.MaxWidth;
                            }

                            // Writing the struct back into the sender's memory makes the header
                            // use the clamped width.
                            Marshal.StructureToPtr(hditem, nmhdr.pHDITEM, false);
                        }
                        break;
                    }

                // Sent before a header item changes. An in-range width change goes ahead and the
                // columns to its right are refitted. An out-of-range change is refused with Result
                // 1; if the limit differs from the current width, the column is set to that limit
                // instead, later columns are refitted and ratios recomputed.
                case -320: // HDN_ITEMCHANGINGW
                case -300: // HDN_ITEMCHANGINGA
                    {
                        nmhdr = (NMHEADER)m.GetLParam(typeof(NMHEADER));

                        if (nmhdr.iItem >= 0 && nmhdr.iItem < Columns.Count)
                        {
                            HDITEM hditem = (HDITEM)Marshal.PtrToStructure(nmhdr.pHDITEM, typeof(HDITEM));

                            TColumnProps p = m_ColumnsProps[nmhdr.iItem];

                            // 0x1 is the width bit (HDI_WIDTH) of the mask; other kinds of change
                            // pass through untouched.
                            if ((hditem.mask & 0x1) == 0x1)
                            { // width modified
                                bool bOutOfRange = false;
                                int nNewWidth = -1;

                                if (!p.ResizableByUser)
                                    bOutOfRange = true;
                                else if (hditem.cxy < p.MinWidth)
                                {
                                    if (p.MinWidth != Columns[nmhdr.iItem].Width)
                                        nNewWidth = p.MinWidth;
                                    bOutOfRange = true;
                                }
                                else if (p.MaxWidth != -1 && hditem.cxy > p.MaxWidth)
                                {
                                    if (p.MaxWidth != Columns[nmhdr.iItem].Width)
                                        nNewWidth = p.MaxWidth;
                                    bOutOfRange = true;
                                }

                                if (!bOutOfRange)
                                {
                                    if (!m_bReadOnly)
                                    {
                                        m_bNotifyLocked = true;
                                        AutoFitColumns(nmhdr.iItem + 1);     // Adjust other column widths
                                        UpdateEditorBounds();
                                        m_bNotifyLocked = false;
                                    }
                                }
                                else
                                {
                                    if (!m_bReadOnly && nNewWidth != -1)
                                    {
                                        // The lock keeps the width assignment below from
                                        // re-entering this handler.
                                        m_bNotifyLocked = true;
                                        Columns[nmhdr.iItem].Width = nNewWidth;
                                        AutoFitColumns(nmhdr.iItem + 1);
                                        m_ColumnProps_CalcRatio();     // Save ratio
                                        UpdateEditorBounds();
                                        m_bNotifyLocked = false;
                                    }

                                    m.Result = new IntPtr(1);
                                    bProcessed = true;
                                }
                            }
                        }

                        break;
                    }
            }

            return bProcessed;
        }

        /// <summary>
        /// Intercepts focus, header notifications and scrolling; all other messages go straight to
        /// the ListView.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // While editing, focus arriving at the list is handed to the editor and the
                // message is not passed on.
                case 0x0007: // WM_SETFOCUS
                    // Keep the focus in the editor while editing
                    if (IsEditing())
                    {
                        m_ctlEditor.Select();
                        return;
                    }
                    base.WndProc(ref m);
                    return;

                case 0x004E: // WM_NOTIFY
                    if (HandleNotify(ref m))
                        return;
                    base.WndProc(ref m);
                    return;

                // Scrolling moves the edited cell, so the editor is repositioned once base
                // handling is done.
                case 0x0114: // WM_HSCROLL
                case 0x0115: // WM_VSCROLL
                case 0x020A: // WM_MOUSEWHEEL
                case 0x020E: // WM_MOUSEHWHEEL
                    base.WndProc(ref m);
                    UpdateEditorBounds();
                    return;

                default:
                    base.WndProc(ref m);
                    return;
            }
        }
        #endregion

        #region Additional columns (decoration)
        /// <summary>
        /// Headers keep the standard look even with OwnerDraw on.
        /// </summary>
        void lv_DrawColumnHeader(Object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        /// <summary>
        /// Only the exclamation column is custom drawn. A non-empty cell shows the icon centered,
        /// and its text (the tooltip string) is not painted. Empty cells stay blank.
        /// </summary>
        void lv_DrawSubItem(Object sender, DrawListViewSubItemEventArgs e)
        {
            if (e.ColumnIndex == iColExclamation)
            {
                if (!String.IsNullOrEmpty(e.SubItem.Text))
                {
                    var image = Properties.Resources.exclamation_icon;
                    // Centering: for a 22-pixel cell and a 16-pixel image the left offset is
                    // (22-16)/2 = 3.
                    Point p = new Point(e.Bounds.Left + (e.Bounds.Width - image.Width) / 2, e.Bounds.Top + (e.Bounds.Height - image.Height) / 2);
                    e.Graphics.DrawImage(image, p);
                }
            }
            else
                e.DrawDefault = true;
        }
        #endregion

        #region Row height

        /// <summary>
        /// Row height is set indirectly. A small image list whose images are m_nRowHeight high is
        /// assigned as SmallImageList, and the list sizes its rows to fit those images.
        /// </summary>
        private int RowHeight
        {
            get { return m_nRowHeight; }
            set
            { // User control height cannot be changed at runtime - this is a hack to imitate it
                m_nRowHeight = value;
                ImageList lst = new ImageList();
                // Don't touch width even if it's < 16
                lst.ImageSize = new Size(1, m_nRowHeight);
                // The image only makes the list non-empty; rows are added with image index -1, so
                // it is not drawn.
                lst.Images.Add(Properties.Resources.ICO_Appointment_2010_48x48);
                SmallImageList = lst;
            }
        }

        #endregion
        #region SubItems and Items

        /// <summary>
        /// Set around programmatic checkbox changes so lv_ItemCheck skips the deletion warning.
        /// </summary>
        private bool m_bIgnoreItemCheckEvent;
        private bool lvi_GetChecked(ListViewItem lvi)
        {
            return lvi.Checked;
        }

        private void lvi_SetChecked(ListViewItem lvi, bool bChecked)
        {
            m_bIgnoreItemCheckEvent = true;
            lvi.Checked = bChecked;
            m_bIgnoreItemCheckEvent = false;
        }

        // See if ListViewItem is row with dirty text fields
        private bool lvi_IsDirty(ListViewItem lvi)
        {
            // Compares with the contact's original values, not the current ones used by
            // HasEditedChanges; hint cells read as "". In read-only mode no row is dirty.
            bool bDirty = false;
            if (!m_bReadOnly)
            {
                JunkContact j = (JunkContact)lvi.Tag;

                bDirty =
                    j.FirstNameOriginal != lvi_GetText(lvi, iColFirst) ||
                    j.LastNameOriginal != lvi_GetText(lvi, iColLast) ||
                    j.PhoneOriginal != lvi_GetText(lvi, iColPhone) ||
                    j.EmailOriginal != lvi_GetText(lvi, iColEmail) ||
                    j.CompanyOriginal != lvi_GetText(lvi, iColCompany);
            }

            return bDirty;
        }

        private void lvi_UpdateDirty(ListViewItem lvi)
        {
            bool bDirty;
            lvi_UpdateDirty(lvi, out bDirty);
        }

        /// <summary>
        /// Restyles each editable cell as modified or normal against its original value and sets
        /// the exclamation cell text. bDirty reports whether any cell differs.
        /// </summary>
        private void lvi_UpdateDirty(ListViewItem lvi, out bool bDirty)
        {
            bDirty = false;

            if (m_bReadOnly)
                return;

            JunkContact j = (JunkContact)lvi.Tag;

            // The non-short-circuit | ensures every cell is restyled, not just those up to the
            // first dirty one.
            bDirty = bDirty | lvsi_ShowDirty(lvi.SubItems[iColFirst], j.FirstNameOriginal);
            bDirty = bDirty | lvsi_ShowDirty(lvi.SubItems[iColLast], j.LastNameOriginal);
            bDirty = bDirty | lvsi_ShowDirty(lvi.SubItems[iColPhone], j.PhoneOriginal);
            bDirty = bDirty | lvsi_ShowDirty(lvi.SubItems[iColEmail], j.EmailOriginal);
            bDirty = bDirty | lvsi_ShowDirty(lvi.SubItems[iColCompany], j.CompanyOriginal);
            String sONimage = bDirty ? m_sExclamationTT : "";

            // Assigns only on change, to avoid needless redraws.
            if (lvi.SubItems[iColExclamation].Text != sONimage)
                lvi.SubItems[iColExclamation].Text = sONimage;
        }

        /// <summary>
        /// Restyles one cell and returns whether it differs from sTextOriginal. A hint cell really
        /// holds "", so it is dirty exactly when the original is non-empty, and its hint style is
        /// left in place.
        /// </summary>
        private bool lvsi_ShowDirty(ListViewItem.ListViewSubItem lvsi, String sTextOriginal)
        {
            if (lvsi_GetCellType(lvsi) == ECellType.Virtual)
                return sTextOriginal.Length != 0; // empty cell is not dirty
            if (lvsi.Text != sTextOriginal)
            {
                lvsi_SetCellType(lvsi, ECellType.Modified);
                return true;
            }
            else
            {
                lvsi_SetCellType(lvsi, ECellType.Normal);
                return false;
            }
        }

        /// <summary>
        /// Hint cells return "", so placeholder text never reaches comparisons, history or the
        /// contact.
        /// </summary>
        private string lvi_GetText(ListViewItem lvi, int iCol)
        {
            ListViewItem.ListViewSubItem lvsi = lvi.SubItems[iCol];

            if (lvsi_GetCellType(lvsi) == ECellType.Virtual)
                return "";

            return lvsi.Text;
        }

        /// <summary>
        /// Writes a cell value. Rows other than the hint row store the text as given. On the hint
        /// row a non-empty value replaces any hint, and an empty value in an editable column brings
        /// that column's hint back.
        /// </summary>
        private void lvi_SetText(ListViewItem lvi, int iCol, String sText)
        {
            ListViewItem.ListViewSubItem lvsi = lvi.SubItems[iCol];

            if (m_lviItalic == null || m_lviItalic.Index != lvi.Index)
            {
                lvsi.Text = sText;
                return;
            }

            if (!String.IsNullOrEmpty(sText))
            {
                if (lvsi_GetCellType(lvsi) == ECellType.Virtual)
                    lvsi_SetCellType(lvsi, ECellType.Normal);

                lvsi.Text = sText;
                return;
            }

            if (iCol == iColFirst)
            {
                lvsi.Text = m_lang["lblEnterFirstName"];
                lvsi_SetCellType(lvsi, ECellType.Virtual);
                return;
            }

            if (iCol == iColLast)
            {
                lvsi.Text = m_lang["lblEnterLastName"];
                lvsi_SetCellType(lvsi, ECellType.Virtual);
                return;
            }

            if (iCol == iColPhone)
            {
                lvsi.Text = m_lang["lblEnterPhone"];
                lvsi_SetCellType(lvsi, ECellType.Virtual);
                return;
            }

            if (iCol == iColEmail)
            {
                lvsi.Text = m_lang["lblEnterEmail"];
                lvsi_SetCellType(lvsi, ECellType.Virtual);
                return;
            }

            if (iCol == iColCompany)
            {
                lvsi.Text = m_lang["lblEnterCompany"];
                lvsi_SetCellType(lvsi, ECellType.Virtual);
                return;
            }

            // Only the delete and exclamation columns are expected to get here.
            Globals.Log.Assert(iCol == iColDelete || iCol == iColExclamation, dbgMODULENAME, "1152");
            lvsi.Text = sText;
        }

        private TItemProps lvi_GetProps(ListViewItem lvi)
        {
            return new TItemProps {
                sFirstName = lvi_GetText(lvi, iColFirst),
                sLastName = lvi_GetText(lvi, iColLast),
                sEmail = lvi_GetText(lvi, iColEmail),
                sCompany = lvi_GetText(lvi, iColCompany),
                sPhone = lvi_GetText(lvi, iColPhone),
                bChecked = lvi_GetChecked(lvi)
            };
        }

        private void lvi_SetProps(ListViewItem lvi, TItemProps props)
        {
            lvi_SetProps(lvi, props, true);
        }

        /// <summary>
        /// Restores all five cells and, when bSetChecked is true, the checkbox. Then it refreshes
        /// the dirty marks, which depend on the new texts.
        /// </summary>
        private void lvi_SetProps(ListViewItem lvi, TItemProps props, bool bSetChecked)
        {
            lvi_SetText(lvi, iColFirst, props.sFirstName);
            lvi_SetText(lvi, iColLast, props.sLastName);
            lvi_SetText(lvi, iColEmail, props.sEmail);
            lvi_SetText(lvi, iColCompany, props.sCompany);
            lvi_SetText(lvi, iColPhone, props.sPhone);

            if (bSetChecked)
                lvi_SetChecked(lvi, props.bChecked);


            lvi_UpdateDirty(lvi);
        }


        /// <summary>
        /// Cell state is stored in the subitem's Tag: "m" is modified (bold), "v" is virtual, an
        /// italic grey input hint, and an empty string or null is normal.
        /// </summary>
        enum ECellType { Normal, Modified, Virtual };
        private ECellType lvsi_GetCellType(ListViewItem.ListViewSubItem lvsi)
        {
            String s = (String)lvsi.Tag;

            if (lvsi.Tag == null)
                return ECellType.Normal;

            if (s == "m")
                return ECellType.Modified;

            if (s == "v")
                return ECellType.Virtual;
            
            return ECellType.Normal;
        }

        /// <summary>
        /// Tag, font and color are changed only when the state actually changes.
        /// </summary>
        private void lvsi_SetCellType(ListViewItem.ListViewSubItem lvsi, ECellType nType)
        {
            switch (nType)
            {
                case ECellType.Modified:
                    if (lvsi_GetCellType(lvsi) != ECellType.Modified)
                    {
                        lvsi.Tag = "m";
                        lvsi.Font = m_fntBold;
                        lvsi.ForeColor = ForeColor;
                    }
                    break;
                case ECellType.Virtual:
                    if (lvsi_GetCellType(lvsi) != ECellType.Virtual)
                    {
                        lvsi.Tag = "v";
                        lvsi.Font = m_fntItalic;
                        lvsi.ForeColor = Color.FromKnownColor(KnownColor.GrayText);
                    }
                    break;
                case ECellType.Normal:
                    if (lvsi_GetCellType(lvsi) != ECellType.Normal)
                    {
                        lvsi.Tag = "";
                        lvsi.Font = Font;
                        lvsi.ForeColor = ForeColor;
                    }
                    break;
                default:
                    Globals.Log.Assert(false, dbgMODULENAME, "1083");
                    break;
            }
        }

        private void ClearItalicItem()
        {
            if (m_bReadOnly)
                return;

            SetItalicItem(null);
        }

        /// <summary>
        /// Puts the hints on the current top row; does nothing for an empty list.
        /// </summary>
        private void UpdateItalicItem()
        {
            if (m_bReadOnly)
                return;

            if (Items.Count == 0)
                return;

            SetItalicItem(Items[0]);
        }

        // Shows input hints in the empty cells of the given row and removes them from the previous one
        private void SetItalicItem(ListViewItem lviNewItalic)
        {
            ListViewItem.ListViewSubItem lvsi = null;

            if (m_bReadOnly)
                return;

            // The old hint row first gets its hint cells emptied and set back to normal, unless it
            // is the same row being requested.
            if (m_lviItalic != null)
            {
                if (lviNewItalic != null && lviNewItalic.Index == m_lviItalic.Index)
                    return;

                for (int i = 0; i < m_lviItalic.SubItems.Count; i++)
                {
                    lvsi = m_lviItalic.SubItems[i];
                    if (lvsi_GetCellType(lvsi) == ECellType.Virtual)
                    {
                        lvsi.Text = "";
                        lvsi_SetCellType(lvsi, ECellType.Normal);
                    }
                }

                m_lviItalic = null;
            }

            if (Items.Count == 0)
                return;

            m_lviItalic = lviNewItalic;
            if (m_lviItalic == null)
                return;

            // Hints go only into cells that are empty at this point.
            int[] cols = { iColFirst, iColLast, iColPhone, iColEmail, iColCompany };
            String[] hints = { "lblEnterFirstName", "lblEnterLastName", "lblEnterPhone", "lblEnterEmail", "lblEnterCompany" };

            for (int i = 0; i < cols.Length; i++)
            {
                lvsi = m_lviItalic.SubItems[cols[i]];
                if (lvsi.Text.Length == 0)
                {
                    lvsi.Text = m_lang[hints[i]];
                    lvsi_SetCellType(lvsi, ECellType.Virtual);
                }
            }
        }
        #endregion

        #region Per cell machine

        /// <summary>
        /// Column walkers used for Tab navigation; each returns -1 when there is no such column. In
        /// editable mode, columns 1 to 5 are editable.
        /// </summary>
        private int FirstEditableCol()
        {
            return NextEditableCol(-1);
        }

        private int LastEditableCol()
        {
            return PrevEditableCol(Columns.Count);
        }

        private int PrevEditableCol(int nCol)
        {
            for (int i = nCol - 1; i >= 0; i--)
                if (IsEditableCol(i))

                    return i;
            return -1;
        }

        private int NextEditableCol(int nCol)
        {
            for (int i = nCol + 1; i < Columns.Count; i++)
                if (IsEditableCol(i))
                    return i;
            return -1;
        }

        private bool IsEditableCol(int nCol)
        {
            if (m_bReadOnly)
                return false;

            return nCol == iColFirst ||
                   nCol == iColLast ||
                   nCol == iColEmail ||
                   nCol == iColCompany ||
                   nCol == iColPhone;
        }



        /// <summary>
        /// Lists the non-empty filter fields one per line, for diagnostics.
        /// </summary>
        public String dbgFilter()
        {
            String s = "";

            if (!String.IsNullOrEmpty(m_filter.sFirstName))
                s += (s.Length > 0 ? "\n" : "") + "FirstName = " + m_filter.sFirstName;

            if (!String.IsNullOrEmpty(m_filter.sLastName))
                s += (s.Length > 0 ? "\n" : "") + "LastName = " + m_filter.sLastName;

            if (!String.IsNullOrEmpty(m_filter.sEmail))
                s += (s.Length > 0 ? "\n" : "") + "Email = " + m_filter.sEmail;

            if (!String.IsNullOrEmpty(m_filter.sCompany))
                s += (s.Length > 0 ? "\n" : "") + "Company = " + m_filter.sCompany;

            if (!String.IsNullOrEmpty(m_filter.sPhone))
                s += (s.Length > 0 ? "\n" : "") + "Phone = " + m_filter.sPhone;

            return s;
        }
        #endregion


        /// <summary>
        /// Handles the Dialog's Tab keys
        /// </summary>
        /// <param name="key">The key code to check for</param>
        /// <returns>True if the editor handled a key</returns>
        protected override bool ProcessDialogKey(Keys key)
        {
            // Keyboard handling for editable mode. Ctrl+Z and Ctrl+Y go to the list's Undo and
            // Redo and are always consumed. Without an edit, F2 starts editing the focused row's
            // first-name cell. During an edit, Escape cancels, Enter and Tab move to the next
            // editable cell (wrapping to the next row), and Shift+Tab moves back. Exceptions are
            // logged and fall back to base processing.
            if (m_bReadOnly)
                return base.ProcessDialogKey(key);

            try
            {
                if (key == (Keys.Control | Keys.Z))
                {
                    Undo();
                    return true;
                }
                else if (key == (Keys.Control | Keys.Y))
                {
                    Redo();
                    return true;
                }

                if (!IsEditing())
                {
                    if (key == Keys.F2 && FocusedItem != null)
                        StartEdit(FocusedItem, iColFirst);

                    return base.ProcessDialogKey(key);
                }

                if (key == Keys.Escape)
                {
                    CancelEdit();
                    return true;
                }

                // Shift|LButton|Back has the value of Shift+Tab, because Keys.Tab (9) equals
                // LButton (1) | Back (8). A pending drop-down choice is applied with autofill
                // before the editor moves.
                if (key == Keys.Tab || key == (Keys.Shift | Keys.LButton | Keys.Back))
                {
                    ACComboBox cbo = m_ctlEditor is ACComboBox ? (ACComboBox)m_ctlEditor : null;
                    if (AutoFillRowMode == EAutoFillRowMode.OnChangeCommitted && cbo != null && cbo.DroppedDown && m_ctlEditor_Dirty) 
                        ApplyEditedValue(true);
                }

                if (key == Keys.Return || key == Keys.Tab)
                {
                    // List is visible and datasource is not empty - Select the item for editing
                    int nCol = NextEditableCol(m_nEditedCol);
                    if (nCol != -1)
                    {
                        EnsureVisible(m_lviEdited.Index);
                        StartEdit(m_lviEdited, nCol);
                    }
                    else
                    {
                        // From the last editable column, moves to the first editable column of the
                        // next row. On the last row the key is consumed and nothing moves.
                        nCol = FirstEditableCol();
                        int nIndex = m_lviEdited.Index + 1;
                        if (nIndex < Items.Count)
                        {
                            EnsureVisible(nIndex);
                            StartEdit(Items[nIndex], nCol);
                        }
                    }

                    return true;
                }

                if (key == (Keys.Shift | Keys.LButton | Keys.Back))
                {
                    int nCol = PrevEditableCol(m_nEditedCol);
                    if (nCol != -1)
                    {
                        EnsureVisible(m_lviEdited.Index);
                        StartEdit(m_lviEdited, nCol);
                    }
                    else
                    {
                        // The reverse for Shift+Tab: from the first editable column to the last
                        // editable column of the previous row.
                        nCol = LastEditableCol();
                        int nIndex = m_lviEdited.Index - 1;
                        if (nIndex >= 0)
                        {
                            EnsureVisible(nIndex);
                            StartEdit(Items[nIndex], nCol);
                        }
                    }
                    return true;
                }

                // Other keys while editing are not processed here.
                return false;
            }
            catch (Exception ex)
            {
                Globals.Log.Error(dbgMODULENAME + ".ProcessDialogKey", ex);
            }

            return base.ProcessDialogKey(key);
        }

        #region Data
        /// <summary>
        /// Raises the header window to the top of the z-order among the list's child windows,
        /// leaving position, size, activation and painting untouched. Where the header and an
        /// editor over a partly hidden row overlap, the header stays on top.
        /// </summary>
        private void HeaderControl_BringToFront()
        {
            IntPtr ptrHwndIA = IntPtr.Zero;
            SetWindowPos(
                SendMessage(Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero),
                ptrHwndIA,
                0,
                0,
                0,
                0,
                SWP_NOACTIVATE | SWP_NOREDRAW | SWP_NOMOVE | SWP_NOSIZE);
        }
        #endregion

        #region Sorting
        /// <summary>
        /// Sort the items in the list view by a column.
        /// </summary>
        /// <param name="iColumn">The index of the column to sort on.</param>
        private void SortJunks(int iColumn)
        {
            try
            {
                // Kept so the arrow can be cleared from the previous column.
                int nPrevSortingCol = m_cmp.nSortingCol;

                // The same column flips direction; a new column starts ascending.
                if (m_cmp.nSortingCol == iColumn)
                    m_cmp.nSortingOrder = m_cmp.nSortingOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
                else
                {
                    m_cmp.nSortingCol = iColumn;
                    m_cmp.nSortingOrder = SortOrder.Ascending;
                }

                // Hints are removed before sorting, because the comparer reads raw cell text. They
                // are put back on whichever row comes first afterwards.
                ClearItalicItem();
                Sort();
                UpdateItalicItem();

                // Win7 specific feature - correct header icons
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    // On OS major version 6 and later the header shows sort arrows through
                    // HDF_SORTUP and HDF_SORTDOWN.
                    int iNewSortedColumn = m_cmp.nSortingCol;
                    int iPrevSortedColumn = nPrevSortingCol;
                    IntPtr hWndHeader = SendMessage(Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
                    IntPtr wNewSortedColumn = new IntPtr(iNewSortedColumn);
                    IntPtr wPrevSortedColumn = new IntPtr(iPrevSortedColumn);

                    HDITEM item;

                    if (iPrevSortedColumn != -1 && iPrevSortedColumn != iNewSortedColumn)
                    { // remove icon over whole previously column
                        item = new HDITEM();
                        item.mask = HDI_FORMAT;
                        SendMessageITEM(hWndHeader, HDM_GETITEM, wPrevSortedColumn, ref item);

                        item.fmt = item.fmt & ~(HDF_SORTDOWN | HDF_SORTUP);

                        SendMessageITEM(hWndHeader, HDM_SETITEM, wPrevSortedColumn, ref item);
                    }

                    // Correct direction
                    item = new HDITEM();
                    // Reads the current format first, so only the sort bits change.
                    item.mask = HDI_FORMAT;
                    SendMessageITEM(hWndHeader, HDM_GETITEM, wNewSortedColumn, ref item);

                    if (m_cmp.nSortingOrder == System.Windows.Forms.SortOrder.Ascending)
                    {
                        item.fmt = item.fmt & ~HDF_SORTDOWN;
                        item.fmt = item.fmt | HDF_SORTUP;
                    }
                    else
                    {
                        item.fmt = item.fmt & ~HDF_SORTUP;
                        item.fmt = item.fmt | HDF_SORTDOWN;
                    }

                    SendMessageITEM(hWndHeader, HDM_SETITEM, wNewSortedColumn, ref item);
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error(dbgMODULENAME + ".SortJunks", ex);
            }
        }
        #endregion

        #region Stateimagelist
        /// <summary>
        /// Supply the listview a 32-bit depth imagelist for checkboxes, in the proper size
        /// </summary>
        private void InitializeStateImageList()
        {
            // Replaces the checkbox images with 32-bit images drawn at row height, each glyph
            // centered in its bitmap. The size comes from RowHeight and the first column's width
            // minus 8, with at least 16 pixels each way.
            if (this.DesignMode)
                return;

            // The numbers are here for aesthetic reasons        
            int itemheight = this.RowHeight;
            int itemwidth = this.Columns[0].Width - 8;
            if (itemheight < 16)
                itemheight = 16;
            if (itemwidth < 16)
                itemwidth = 16;


            // Index 0 is drawn unchecked and index 1 checked, the order the ListView uses for
            // checkbox state images.
            StateImageList = new ImageList();
            this.StateImageList.ImageSize = new Size(itemwidth, itemheight);
            this.StateImageList.ColorDepth = ColorDepth.Depth32Bit;

            // This array contains the native GlyphSizes for .NET base checkbox glyphs.
            Size glyphsize = new Size(13, 13); // Default

            // we want to do this for both checkboxstates
            for (int count = 0; count < 2; count++)
            {
                // Establish checkboxstate
                System.Windows.Forms.VisualStyles.CheckBoxState checkboxstate = (count == 0 ? System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal : System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal);
                // Establish imagename
                string imagename = (count == 0 ? "unchecked" : "checked");

                // On to some graphics things...
                // We create a new bitmap in the right size
                Bitmap bitmap = new Bitmap(StateImageList.ImageSize.Width, StateImageList.ImageSize.Height);
                // Create graphical canvas
                Graphics gfx = Graphics.FromImage(bitmap);

                // The glyph size is measured once, on the first bitmap, and reused for the second.
                if (count == 0) // this is wireframe only needed once..
                {
                    // Determine the actual size of our checkbox glyph
                    glyphsize = System.Windows.Forms.CheckBoxRenderer.GetGlyphSize(gfx, System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal);
                }

                // Fill transparent color, so our checkbox's background becomes transparent
                gfx.Clear(StateImageList.TransparentColor);
                // Determine location of our glyph, so we can draw it in the center of our tiny graphical canvas
                Point p = new Point((bitmap.Width - glyphsize.Width) / 2, (bitmap.Height - glyphsize.Height) / 2);
                // Draw the glyph
                System.Windows.Forms.CheckBoxRenderer.DrawCheckBox(gfx, p, checkboxstate);
                // Add image
                StateImageList.Images.Add(imagename, bitmap);
            }
        }
        #endregion

        #region Edit cell handling

        public bool IsEditing()
        {
            return (m_ctlEditor != null) && (m_lviEdited != null) && (m_nEditedCol != -1);
        }

        /// <summary>
        /// Commits the edit and hides the editor.
        /// </summary>
        public void EndEdit()
        {
            EndEdit(false, true);
        }

        private void CancelEdit()
        {
            EndEdit(true, true);
        }

        /// <summary>
        /// Ends the active edit. With bCancel, the row and the filter return to their state at edit
        /// start. Otherwise the text is committed, the filter updated and a history step recorded
        /// when anything changed. With bHideEditor false the old editor stays visible for StartEdit
        /// to hide. Errors are logged.
        /// </summary>
        private void EndEdit(bool bCancel, bool bHideEditor)
        {
            try
            {
                if (!IsEditing())
                    return;

                String sNewText;

                if (bCancel)
                { // Just ignore any changes
                    // Restores all five cells and the checkbox from the snapshot, which also
                    // reverses any autofill done during the edit.
                    lvi_SetProps(m_lviEdited, m_SavedProps);

                    // StartEdit parked this column's filter value in sPredValue; here it goes
                    // back.
                    if (m_nEditedCol == iColFirst)
                        m_filter.sFirstName = m_filter.sPredValue;
                    else if (m_nEditedCol == iColLast)
                        m_filter.sLastName = m_filter.sPredValue;
                    else if (m_nEditedCol == iColEmail)
                        m_filter.sEmail = m_filter.sPredValue;
                    else if (m_nEditedCol == iColCompany)
                        m_filter.sCompany = m_filter.sPredValue;
                    else if (m_nEditedCol == iColPhone)
                        m_filter.sPhone = m_filter.sPredValue;
                    else
                        Globals.Log.Assert(false, dbgMODULENAME + ".EndEdit", "1475");

                    m_filter.sPredValue = null;
                }
                else
                { // Apply changing -> store to history
                    // Taken before the filter changes, for the "before" side of the history step.
                    TAutosuggestFilter filterOld = m_filter.Clone();
                    
                    sNewText = m_ctlEditor.Text;
                    if (sNewText == null)
                        sNewText = "";

                    // Apply editor value if not
                    if (m_ctlEditor_Dirty)
                        if (AutoFillRowMode == EAutoFillRowMode.OnLeaveCell)
                            ApplyEditedValue(true);
                        else if (AutoFillRowMode == EAutoFillRowMode.OnChange || AutoFillRowMode == EAutoFillRowMode.OnChangeCommitted)
                        {
                            // In these modes ApplyEditedValue already ran while typing, so only
                            // the final text is written.
                            lvi_SetText(m_lviEdited, m_nEditedCol, sNewText); // simplified form of ApplyEditedValue() to apply new text to current cell only
                            lvi_UpdateDirty(m_lviEdited);
                        }
                        else Globals.Log.Assert(false, dbgMODULENAME + ".EndEdit", "1500");

                    // Update autosuggest filter
                    if (m_ctlEditor_Autofilled)
                        // Drop the filter to able to show Empty Set again
                        m_filter.Reset();
                    else
                    {
                        String sFilterText;

                        // With a clean editor the parked value returns. Otherwise the new text
                        // becomes this column's filter value, or null when it is empty.
                        if (!m_ctlEditor_Dirty)
                        { // Get back old filter
                            sFilterText = m_filter.sPredValue;
                        }
                        else
                        {
                            sFilterText = sNewText;
                            if (sFilterText != null && sFilterText.Length == 0)
                                sFilterText = null;
                        }

                        if (m_nEditedCol == iColFirst)
                            m_filter.sFirstName = sFilterText;
                        else if (m_nEditedCol == iColLast)
                            m_filter.sLastName = sFilterText;
                        else if (m_nEditedCol == iColEmail)
                            m_filter.sEmail = sFilterText;
                        else if (m_nEditedCol == iColCompany)
                            m_filter.sCompany = sFilterText;
                        else if (m_nEditedCol == iColPhone)
                            m_filter.sPhone = sFilterText;
                        else
                            Globals.Log.Assert(false, dbgMODULENAME + ".EndEdit", "1529");

                        m_filter.sPredValue = null;
                    }

                    // Save to history
                    if (m_ctlEditor_Dirty || m_ctlEditor_Autofilled)
                    {
                        // The step pairs the snapshot and old filter with the current row and
                        // filter. The contact ids let Restore find the row after sorting.
                        JunkContact j = (JunkContact)m_lviEdited.Tag;
                        m_history.Add(
                            j.EntryID, 
                            j.StoreID,
                            m_SavedProps, filterOld,
                            lvi_GetProps(m_lviEdited), m_filter);

                        OnUndoRedoUpdated();
                    }
                }

                // Unlink events
                ACComboBox cbo = m_ctlEditor as ACComboBox;
                // Handlers are removed, so later changes in an idle editor no longer reach this
                // row.
                TextBoxEx txt = m_ctlEditor as TextBoxEx;
                if (cbo != null)
                {
                    cbo.TextChanged -= ctlEditor_TextChanged;
                    cbo.TextUnchangedCommitted -= cboEditor_TextUnchangedCommitted;
                    cbo.UndoEvent -= ctlEditor_UndoEvent;
                    cbo.RedoEvent -= ctlEditor_RedoEvent;

                    // Save selected value & drop dropdown
                    if (cbo.DroppedDown)
                        cbo.DroppedDown = false;
                }
                else if (txt != null)
                {
                    txt.TextChanged -= ctlEditor_TextChanged;
                    txt.UndoEvent -= ctlEditor_UndoEvent;
                    txt.RedoEvent -= ctlEditor_RedoEvent;
                }
                else
                    Globals.Log.Assert(false, dbgMODULENAME + ".EndEdit", "1156");

                // Cancel edited column
                m_lviEdited = null;
                // State is cleared before Select, so WndProc's focus handler no longer sees an
                // edit and lets the list keep focus.
                m_nEditedCol = -1;

                m_SavedProps = null;

                if (bHideEditor)
                {
                    // Hide editor and give back focus to the parent
                    m_ctlEditor.Visible = false;
                    Select();
                }

                m_ctlEditor = null;

                m_ctlEditor_Dirty = false;
                m_ctlEditor_Autofilled = false;

                OnUndoRedoUpdated();
            }
            catch (Exception ex)
            {
                Globals.Log.Error(dbgMODULENAME + ".EndEdit", ex);
            }
        }

        /// <summary>
        /// Starts editing cell nSubItem of oItem. The same cell only repositions the editor, and a
        /// different active edit is committed first. The editor is a filtered suggestion list when
        /// other fields of this contact are in the filter. Otherwise it is a prebuilt all-values
        /// combo box, a freshly filled one, or the plain text box when there are no suggestions.
        /// Returns whether an editor is shown; on error the edit is cancelled.
        /// </summary>
        private bool StartEdit(ListViewItem oItem, int nSubItem)
        {
            Control ctlPrevEditor = null;
            JunkContact junk = null;

            AutoCompleteStringCollection xSource = null;

            if (m_bReadOnly)
                return false;

            try
            {
                // Terminate previous edit
                if (IsEditing())
                {
                    // If the same cell, just update the bounds
                    if (oItem == m_lviEdited && nSubItem == m_nEditedCol)
                    {
                        UpdateEditorBounds();
                        return true;
                    }

                    // The old editor stays visible until the new one is shown; it is hidden at the
                    // end if a different control is used.
                    ctlPrevEditor = m_ctlEditor;
                    EndEdit(false, false);
                }

                m_ctlEditor_Dirty = false;
                m_ctlEditor_Autofilled = false;


                // Fill autosuggest filter and get according source
                junk = (JunkContact)oItem.Tag;

                // Filter values belong to a single contact.
                if (junk.EntryID != m_filter.sEntryID)
                { // Drop the filter if editing another contact
                    m_filter.Reset();
                    m_filter.sEntryID = junk.EntryID;
                }

                if (nSubItem == iColFirst)
                {
                    // The column's own value leaves the filter, so it doesn't narrow its own
                    // suggestions; sPredValue keeps it for EndEdit.
                    m_filter.sPredValue = m_filter.sFirstName;
                    m_filter.sFirstName = null;

                    // Other fields in the filter give suggestions matching them. With none set,
                    // all first names are offered, from the prebuilt combo box when one exists.
                    if (!m_filter.IsEmpty())
                        xSource = Wizard.fp.Bases.db.FirstNames(m_filter.sLastName, m_filter.sEmail, m_filter.sCompany, m_filter.sPhone);
                    else if (m_cboEditorAllFirsts == null)
                        xSource = Wizard.fp.Bases.db.FirstNames();
                    else
                        m_ctlEditor = m_cboEditorAllFirsts;
                }
                else if (nSubItem == iColLast)
                {
                    m_filter.sPredValue = m_filter.sLastName;
                    m_filter.sLastName = null;

                    if (!m_filter.IsEmpty())
                        xSource = Wizard.fp.Bases.db.LastNames(m_filter.sFirstName, m_filter.sEmail, m_filter.sCompany, m_filter.sPhone);
                    else if (m_cboEditorAllLasts == null)
                        xSource = Wizard.fp.Bases.db.LastNames();
                    else
                        m_ctlEditor = m_cboEditorAllLasts;
                }
                else if (nSubItem == iColEmail)
                {
                    m_filter.sPredValue = m_filter.sEmail;
                    m_filter.sEmail = null;

                    if (!m_filter.IsEmpty())
                        xSource = Wizard.fp.Bases.db.Emails(m_filter.sFirstName, m_filter.sLastName, m_filter.sCompany, m_filter.sPhone);
                    else if (m_cboEditorAllEmails == null)
                        xSource = Wizard.fp.Bases.db.Emails();
                    else
                        m_ctlEditor = m_cboEditorAllEmails;
                }
                else if (nSubItem == iColCompany)
                {
                    m_filter.sPredValue = m_filter.sCompany;
                    m_filter.sCompany = null;

                    if (!m_filter.IsEmpty())
                        xSource = Wizard.fp.Bases.db.Companies(m_filter.sFirstName, m_filter.sLastName, m_filter.sEmail, m_filter.sPhone);
                    else if (m_cboEditorAllCompanies == null)
                        xSource = Wizard.fp.Bases.db.Companies();
                    else
                        m_ctlEditor = m_cboEditorAllCompanies;
                }
                else if (nSubItem == iColPhone)
                {
                    m_filter.sPredValue = m_filter.sPhone;
                    m_filter.sPhone = null;

                    if (!m_filter.IsEmpty())
                        xSource = Wizard.fp.Bases.db.Phones(m_filter.sFirstName, m_filter.sLastName, m_filter.sEmail, m_filter.sCompany);
                    else if (m_cboEditorAllPhones == null)
                        xSource = Wizard.fp.Bases.db.Phones();
                    else
                        m_ctlEditor = m_cboEditorAllPhones;
                }
                else
                {
                    // Not an editable column: the previous edit has already ended, so its editor
                    // is hidden.
                    if (ctlPrevEditor != null)
                        ctlPrevEditor.Visible = false;
                    return false;
                }


                // Store row state
                m_lviEdited = oItem;
                m_nEditedCol = nSubItem;
                // Snapshot used by cancel, by the history step and as the base for autofill.
                m_SavedProps = lvi_GetProps(m_lviEdited);

                HeaderControl_BringToFront();

                // Fill comboItem if no existing control is applicable and hook cellEditor events
                if (m_ctlEditor == null)
                {
                    // No apllicable ctl found
                    if (xSource.Count == 0)
                        m_ctlEditor = m_txtEditorNoAC;
                    else
                    {
                        // The custom combo boxes were built with a null source, so they exist in
                        // editable mode whatever the database size.
                        ACComboBox cboEditorCre = nSubItem == iColPhone ? m_cboEditorCustomPhone : m_cboEditorCustom;

                        // Fill cbo with new data
                        Globals.Log.TimingStart();
                        cboEditorCre.SetItems(xSource);
                        m_ctlEditor = cboEditorCre; // current cbo will be displayed
                        Globals.Log.TimingEnd(dbgMODULENAME + ".StartEdit", "Filling cboEditor with " + xSource.Count.ToString() + " items");                        
                    }
                }

                if (m_ctlEditor != null)
                {
                    // Replace the hidden control to the selected cell and show it
                    m_lviEdited.EnsureVisible();

                    UpdateEditorBounds();

                    // The text is set before the handlers are attached, so loading the cell value
                    // doesn't mark the editor dirty. Hint cells load as "".
                    m_ctlEditor.Text = lvi_GetText(m_lviEdited, m_nEditedCol);

                    if (m_ctlEditor is ACComboBox)
                    {
                        ACComboBox cbo = (ACComboBox)m_ctlEditor;
                        cbo.SelectAll();
                        cbo.TextChanged += ctlEditor_TextChanged;
                        cbo.TextUnchangedCommitted += cboEditor_TextUnchangedCommitted;
                        cbo.UndoEvent += ctlEditor_UndoEvent;
                        cbo.RedoEvent += ctlEditor_RedoEvent;
                    }
                    else if (m_ctlEditor is TextBoxEx)
                    {
                        TextBoxEx txt = (TextBoxEx)m_ctlEditor;
                        txt.SelectAll();
                        txt.TextChanged += ctlEditor_TextChanged;
                        txt.UndoEvent += ctlEditor_UndoEvent;
                        txt.RedoEvent += ctlEditor_RedoEvent;
                    }
                    else
                        Globals.Log.Assert(false, dbgMODULENAME + ".StartEdit", "1313");

                    if (!m_ctlEditor.Visible)
                        m_ctlEditor.Visible = true;

                    m_ctlEditor.Select();
                }

                // Hide control of previously selected cell
                if (ctlPrevEditor != null && ctlPrevEditor != m_ctlEditor)
                {
                    ctlPrevEditor.Visible = false;
                }

                // Сurrently selected row don't changed in EditCellAutoSuggest but if user
                //  has executed cell editing without row selection before he couldn't see
                //  which row he's now editing - it's very faulty
                if (!m_lviEdited.Selected)
                {
                    m_lviEdited.Selected = true;
                    m_lviEdited.Focused = true;
                }

                return m_ctlEditor != null;
            }
            catch (Exception ex)
            {
                Globals.Log.Error(dbgMODULENAME + ".StartEdit", ex);
                EndEdit(true, true);
                return false;
            }
        }

        /// <summary>
        /// Places the editor over the edited cell, one pixel right of the cell bounds. Does nothing
        /// when no edit is active.
        /// </summary>
        private void UpdateEditorBounds()
        {
            if (IsEditing())
            {
                ListViewItem.ListViewSubItem lvsi = m_lviEdited.SubItems[m_nEditedCol];
                Rectangle rect = lvsi.Bounds;
                rect.Offset(1, 0);
                if (m_ctlEditor.Bounds != rect)
                    m_ctlEditor.Bounds = rect;
            }
        }

        /// <summary>
        /// Any text change marks the editor dirty. OnChange applies the text with autofill at once.
        /// OnChangeCommitted applies it too, with autofill only when a combo box reports
        /// DropDownSelChangeCommitted, so never for the plain text box. OnLeaveCell waits for
        /// EndEdit.
        /// </summary>
        private void ctlEditor_TextChanged(Object sender, EventArgs ea)
        {
            bool bAutoFillRow = false;
            ACComboBox cbo = m_ctlEditor as ACComboBox;

            m_ctlEditor_Dirty = true;
            
            // Depending on mode update the current row
            switch (AutoFillRowMode)
            {
                case EAutoFillRowMode.OnChange: 
                    bAutoFillRow = true;
                    ApplyEditedValue(bAutoFillRow);
                    break;
                case EAutoFillRowMode.OnChangeCommitted:
                    bAutoFillRow = cbo != null && cbo.DropDownSelChangeCommitted;
                    ApplyEditedValue(bAutoFillRow);
                    break;

                case EAutoFillRowMode.OnLeaveCell:
                    break;

                default: Globals.Log.Assert(false, dbgMODULENAME + ".ctlEditor_TextChanged", "1778"); break;
            }

            OnUndoRedoUpdated();
        }

        /// <summary>
        /// In OnChangeCommitted mode, applies the value with autofill when this event comes while
        /// the editor is already dirty.
        /// </summary>
        private void cboEditor_TextUnchangedCommitted(Object sender, EventArgs ea)
        {
            // User is commiting some item selection without changing it. Apply row changes
            if (AutoFillRowMode == EAutoFillRowMode.OnChangeCommitted && m_ctlEditor_Dirty) 
                ApplyEditedValue(true);
        }

        /// <summary>
        /// Setting Handled stops the editor from running its own undo for the key.
        /// </summary>
        private void ctlEditor_UndoEvent(Object sender, BoolEventArgs e)
        {
            Undo();
            e.Handled = true;
        }

        private void ctlEditor_RedoEvent(Object sender, BoolEventArgs e)
        {
            Redo();
            e.Handled = true;
        }

        /// <summary>
        /// Writes the editor text into the row. For the plain text box only the edited cell
        /// changes. For a combo box with bAutoFillRow, the text and the filter values of the other
        /// columns are searched in the database, and empty cells may be filled from the result. A
        /// row that becomes dirty is unchecked for deletion. Errors are logged.
        /// </summary>
        private void ApplyEditedValue(bool bAutoFillRow)
        {
            // Save value to the row (first name, last name and may be autofill other fields if m_cboEditor.Text is found in the base)
            if (m_ctlEditor is TextBoxEx)
            {
                try
                {
                    bool bDirty;
                    String sNewText = m_ctlEditor.Text;
                    String sOldText = lvi_GetText(m_lviEdited, m_nEditedCol);

                    if (sOldText != sNewText)
                    {
                        lvi_SetText(m_lviEdited, m_nEditedCol, sNewText);
                        lvi_UpdateDirty(m_lviEdited, out bDirty);
                        // A row whose values now differ from the originals loses its delete mark.
                        if (bDirty && lvi_GetChecked(m_lviEdited))
                            lvi_SetChecked(m_lviEdited, false);
                    }
                }
                catch (Exception ex)
                {
                    Globals.Log.Error(dbgMODULENAME + ".ApplyEditedValue.TextBoxEx", ex);
                }
            }
            else if (m_ctlEditor is ACComboBox)
            {
                try
                {
                    String sText = m_ctlEditor.Text;
                    bool bChanged = false;
                    int n = 0;

                    // Without autofill only the edited cell changes, so m_ctlEditor_Autofilled
                    // stays false.
                    if (!bAutoFillRow)
                    {
                        // Not need to modify filter because of Autofilled remains false here
                        if (lvi_GetText(m_lviEdited, m_nEditedCol) != sText)
                        {
                            lvi_SetText(m_lviEdited, m_nEditedCol, sText);
                            bChanged = true;
                        }
                    }
                    else
                    {
                        // Search keys: the edited text for the edited column and the filter values
                        // for the others.
                        String sFirstName = m_nEditedCol == iColFirst ? sText : m_filter.sFirstName;
                        String sLastName = m_nEditedCol == iColLast ? sText : m_filter.sLastName;
                        String sEmail = m_nEditedCol == iColEmail ? sText : m_filter.sEmail;
                        String sCompany = m_nEditedCol == iColCompany ? sText : m_filter.sCompany;
                        String sPhone = m_nEditedCol == iColPhone ? sText : m_filter.sPhone;

                        bool bFirst = !String.IsNullOrEmpty(sFirstName);
                        bool bLast = !String.IsNullOrEmpty(sLastName);
                        bool bEmail = !String.IsNullOrEmpty(sEmail);
                        bool bCompany = !String.IsNullOrEmpty(sCompany);
                        bool bPhone = !String.IsNullOrEmpty(sPhone);

                        bool bFoundFirst = false;
                        bool bFoundLast = false;
                        bool bFoundEmail = false;
                        bool bFoundCompany = false;
                        bool bFoundPhone = false;

                        int nFound;
                        TItemProps props;

                        // No search when the text is empty or when every key is empty.
                        if (sText.Length == 0)
                            nFound = 0;
                        else if (!bFirst && !bLast && !bEmail && !bCompany && !bPhone)
                            nFound = 0;
                        else
                            nFound = Wizard.fp.Bases.db.Find(ref sFirstName, ref sLastName, ref sEmail, ref sCompany, ref sPhone, out bFoundFirst,
                                out bFoundLast, out bFoundEmail, out bFoundCompany, out bFoundPhone);

                        // Starts from the row as it was when the edit began, so values autofilled
                        // earlier in this edit are dropped if the new text no longer finds them.
                        props = m_SavedProps.Clone();

                        if (nFound >= 1)
                        {
                            // Only columns with no filter value that were empty at edit start are
                            // filled: with the found value, or with "" to clear an earlier fill.
                            // Example: editing first name with an empty filter and an empty row,
                            // if Find returns a last name and an email, both cells are filled and
                            // n ends at 2.
                            if (!bFirst && m_SavedProps.sFirstName.Length == 0)
                                props.sFirstName = bFoundFirst ? sFirstName : "";
                            if (!bLast && m_SavedProps.sLastName.Length == 0)
                                props.sLastName = bFoundLast ? sLastName : "";
                            if (!bEmail && m_SavedProps.sEmail.Length == 0)
                                props.sEmail = bFoundEmail ? sEmail : "";
                            if (!bCompany && m_SavedProps.sCompany.Length == 0)
                                props.sCompany = bFoundCompany ? sCompany : "";
                            if (!bPhone && m_SavedProps.sPhone.Length == 0)
                                props.sPhone = bFoundPhone ? sPhone : "";
                        }

                        // The edited column always shows the typed text, whatever Find returned.
                        if (m_nEditedCol == iColFirst)
                            props.sFirstName = sText;
                        if (m_nEditedCol == iColLast)
                            props.sLastName = sText;
                        if (m_nEditedCol == iColEmail)
                            props.sEmail = sText;
                        if (m_nEditedCol == iColCompany)
                            props.sCompany = sText;
                        if (m_nEditedCol == iColPhone)
                            props.sPhone = sText;

                        // apply new values
                        if (lvi_GetText(m_lviEdited, iColFirst) != props.sFirstName)
                        {
                            lvi_SetText(m_lviEdited, iColFirst, props.sFirstName);
                            bChanged = true;
                            // n counts changed cells other than the edited one.
                            if (m_nEditedCol != iColFirst)
                                n++;
                        }
                        if (lvi_GetText(m_lviEdited, iColLast) != props.sLastName)
                        {
                            lvi_SetText(m_lviEdited, iColLast, props.sLastName);
                            bChanged = true;
                            if (m_nEditedCol != iColLast)
                                n++;
                        }
                        if (lvi_GetText(m_lviEdited, iColEmail) != props.sEmail)
                        {
                            lvi_SetText(m_lviEdited, iColEmail, props.sEmail);
                            bChanged = true;
                            if (m_nEditedCol != iColEmail)
                                n++;
                        }
                        if (lvi_GetText(m_lviEdited, iColCompany) != props.sCompany)
                        {
                            lvi_SetText(m_lviEdited, iColCompany, props.sCompany);
                            bChanged = true;
                            if (m_nEditedCol != iColCompany)
                                n++;
                        }
                        if (lvi_GetText(m_lviEdited, iColPhone) != props.sPhone)
                        {
                            lvi_SetText(m_lviEdited, iColPhone, props.sPhone);
                            bChanged = true;
                            if (m_nEditedCol != iColPhone)
                                n++;
                        }
                    }

                    if (bChanged)
                    {
                        bool bDirty;
                        lvi_UpdateDirty(m_lviEdited, out bDirty);
                        if (bDirty && lvi_GetChecked(m_lviEdited))
                            lvi_SetChecked(m_lviEdited, false);
                    }

                    // Autofilled edits make EndEdit reset the filter and record a history step.
                    if (n > 0)
                        m_ctlEditor_Autofilled = true;
                }
                catch (Exception ex)
                {
                    Globals.Log.Error(dbgMODULENAME + ".ApplyEditedValue.ACComboBox", ex);
                }
            }
            else
                Globals.Log.Assert(false, dbgMODULENAME + ".ApplyEditedValue", "1841");
        }
        #endregion

        #region unused
        /// <summary>
        /// First selected row, or null when nothing is selected; setting null clears the selection.
        /// </summary>
        private ListViewItem SelectedItem
        {
            get
            {
                return (SelectedItems == null ) || (SelectedItems.Count == 0) ? null : SelectedItems[0];
            }
            set
            {
                if (value != null)
                    value.Selected = true;
                else
                    if (SelectedItems != null)
                        SelectedItems.Clear();
            }
        }
        #endregion

        #region Display Contact

        /// <summary>
        /// Opens the row's contact through the Redemption session, modally, with this control as
        /// parent. The store id comes from the wizard's current folder. MAPI_E_USER_CANCEL in the
        /// exception text counts as a normal close, and other errors are logged. The COM object is
        /// released after both try blocks.
        /// </summary>
        private void DisplayContact(ListView lvi)
        {
            RDOContactItem rdoItem = null;
            try
            {
                JunkContact junk = (JunkContact)lvi.Tag;

                // Try to display item for editing
                bool bDisplayed = false;

                rdoItem = (RDOContactItem)Wizard.fp.RdoSession.GetMessageFromID(junk.EntryID, Wizard.fp.oFolder.StoreID);

                try
                {
                    rdoItem.Display(true, Handle);
                    bDisplayed = true;
                }
                catch (Exception ex)
                {
                    String s = ex.ToString();
                    if (s == null)
                        s = "";
                    if (s.IndexOf("MAPI_E_USER_CANCEL") != -1)
                        // The item have been closed by the user
                        bDisplayed = true;
                    else
                        Globals.Log.Error(dbgMODULENAME + ".DisplayContact.Display", ex);
                }
            }
            catch (Exception ex)
            {
                Globals.Log.Error(dbgMODULENAME + ".DisplayContact", ex);
            }

           Globals.ReleaseCOM(rdoItem, true);
        }
        #endregion


        #endregion
    }
}
