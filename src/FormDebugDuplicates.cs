/*
 * Debug window that lists every duplicate group the wizard found, one row per item, showing the
 * properties used for comparison side by side. Loading waits for the first Activated event: Load
 * sets a flag, and Activated clears it and calls LoadDuplicates. LoadDuplicates picks the property
 * set, then passes each group's original and duplicates to lvItems_Add. lvItems_Add reads the item
 * through the RDO session, creates the columns for the profile's item type while adding the first
 * row, then appends the row. Column widths and form size are read from the current user's registry
 * when the columns are created, and written back when the form closes.
 */
namespace DuplicateRemover
{
    #region using
    using System;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Redemption;
    #endregion


    internal partial class FormDebugDuplicates : Form
    {
        private const string dbgMODULENAME = "FormDebugDuplicates";
        /// <summary>
        /// Value names under this key start with a prefix made from the item type and, for a
        /// non-default propset, the propset number, so each column layout keeps its own widths.
        /// </summary>
        const string STR_REG_KEY = @"Software\VB and VBA Program Settings\DuplicateRemover\frmDebugDuplicates";

        /// <summary>
        /// Set by LoadDuplicates before any row is added. lvItems_Add uses it to choose the mail
        /// columns, and both registry methods use it in the value-name prefix.
        /// </summary>
        private EPropsetDR      m_nPropset;
        /// <summary>
        /// True from Load until the first Activated event, so the list is filled once, after the
        /// form is shown, and not on later reactivations.
        /// </summary>
        private bool            m_bFirstActivate;    // load()->Activate()

        //--------------------------------------------------------------------------
        //                      METHODS
        #region methods
        // - - - - - - - - - - - - - - -
        public FormDebugDuplicates()
        {   InitializeComponent();
        }

        //---------------------------
        private void FormDebugDuplicates_Load(object sender, EventArgs e)
        {
            m_bFirstActivate = true;
        }

        //---------------------------
        private void FormDebugDuplicates_Resize(object sender, EventArgs e)
        {
            // Only the size changes; the list keeps its location, and the right and bottom margins
            // match the left and top. With a 582x333 client area and the list at 10,10, it becomes
            // 562x313.
            lvItems.SetBounds(0, 0,
              ClientSize.Width - 2 * lvItems.Left, ClientSize.Height  - 2 * lvItems.Top,
              BoundsSpecified.Size);
        }

        //---------------------------
        private void FormDebugDuplicates_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Saves the widths while the columns still exist. The prefix is rebuilt from the same
            // m_nPropset, so it matches the one used when loading.
            lvItems_SaveColumnWidths();
        }

        //---------------------------
        private void FormDebugDuplicates_Activated(object sender, EventArgs e)
        {
            if (m_bFirstActivate)
            {   m_bFirstActivate = false;
                this.LoadDuplicates();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, so cancelling also saves the column widths.
            Close();
        }
        #endregion methods

        #region local methods
        // - - - - - - - - - - - - - - -
        private void LoadDuplicates()
        {
            CFoundGroups    oGroups = Wizard.fp.oFoundGroups;
            CFoundGroup     oGroup;

            // Propset
            if (Wizard.fp.oProfileSearch == null)
            {   Globals.Log.Assert(false, dbgMODULENAME, "77");
                // Without a search profile the assert is logged and Default is used, so the mail
                // columns still have a layout.
                m_nPropset = EPropsetDR.Default;
            }
            else
            {   EPropsSelected nSelected = Wizard.fp.oProfileSearch.Selected;
                // Only a chosen propset is supported; a custom selection of properties is logged
                // and falls back to Default.
                if (nSelected == EPropsSelected.Propset)
                {   m_nPropset = Wizard.fp.oProfileSearch.Propset.Value;
                }
                else
                {   Globals.Log.Error(dbgMODULENAME, 0, "CASE \"Wizard.fp.oProfileSearch.SelectedProps\" is not supported");
                    m_nPropset = EPropsetDR.Default;
                }
            }

            // With no rows left, the first lvItems_Add call sees Items.Count == 0 and creates the
            // columns.
            lvItems.Items.Clear();

            for (int j1 = 0; j1 < oGroups.Count; j1++)
            {
                oGroup = oGroups[j1];

                // Add Group.Original
                lvItems_Add(oGroup.Original.EntryID, oGroup.Original.StoreID, (j1 + 1).ToString());
                for (int j2 = 0; j2 < oGroup.Duplicates.Count; j2++)
                {
                  // Tags number groups from 1. The first group's original gets "1" and its
                  // duplicates "1.1", "1.2" and so on, so the rows of a group share a leading
                  // number.
                  lvItems_Add(oGroup.Duplicates[j2].EntryID, oGroup.Duplicates[j2].StoreID, (j1 + 1).ToString() + "." + (j2 + 1).ToString());
                }
            }
        } // LoadDuplicates()

        // - - - - - - - - - - - - - - -
        private void lvItems_Add(string sEntryID, string sStoreID, string sTag)
        {
            RDOMail oMail = null;
            string s1;
            try
            {
                oMail = Wizard.fp.RdoSession.GetMessageFromID(sEntryID, sStoreID);
                oMail.InternetCodepage = 0;
                // The branch depends on the profile's item type, not on the item's own class, and
                // the item is cast to that type. If the cast or any property read throws, the
                // catch shows the exception text in a message box and the loop moves on to the
                // next item.
                switch (Wizard.fp.oProfile.ItemType)
                {
                    // --------------------------------------------
                    case rdoItemType.olAppointmentItem:
                        // Columns are created only while the list is empty, which means while
                        // adding the first row. The saved widths are applied right after, so the
                        // registry names match the columns just created.
                        if (lvItems.Items.Count == 0)
                        {
                            lvItems.Columns.Add("TAG", "");
                            lvItems.Columns.Add("Appointment.SubjectDR", "Subject*");
                            lvItems.Columns.Add("Appointment.IsRecurring", "Recurring");
                            lvItems.Columns.Add("Appointment.StartDR", "Start*");
                            lvItems.Columns.Add("Appointment.AllDayEventLike", "AllDayLike(/AllDay)");
                            lvItems.Columns.Add("Appointment.Duration", "Ex:Duration");
                            lvItems_LoadColumnWidths();
                        }
                        RDOAppointmentItem oApp = (RDOAppointmentItem)oMail;

                        // The row key comes from EntryStore2Key and the row text is the tag; the
                        // sub-items follow in the same order as the columns.
                        ListViewItem oItem = lvItems.Items.Add(EntryStore2Key(sEntryID, sStoreID), sTag, -1);
                        oItem.SubItems.Add(oApp.Subject);
                        oItem.SubItems.Add(oApp.IsRecurring ? "yes" : "no");
                        oItem.SubItems.Add(Date2Str(oApp.Start));
                        // A non-all-day item counts as all-day-like only if Duration is positive
                        // and a whole multiple of 1440 minutes. 2880 gives "yes/no" and 90 gives
                        // "no"; a real all-day event always shows "yes/yes".
                        if (!oApp.AllDayEvent)
                        {   if (oApp.Duration % 1440 != 0 || oApp.Duration <= 0)
                                oItem.SubItems.Add("no");
                            else
                                oItem.SubItems.Add("yes" + (oApp.AllDayEvent ? "/yes" : "/no"));
                        }
                        else
                            oItem.SubItems.Add("yes" + (oApp.AllDayEvent ? "/yes" : "/no"));
                        oItem.SubItems.Add(oApp.Duration.ToString());
                        break;

                    // --------------------------------------------
                    case rdoItemType.olContactItem:
                        if (lvItems.Items.Count == 0)
                        {
                            lvItems.Columns.Add("TAG", "");
                            lvItems.Columns.Add("Contact.FirstName", "FirstName");
                            lvItems.Columns.Add("Contact.LastName", "LastName");
                            lvItems.Columns.Add("Contact.CompanyName", "Gr2:CompanyName");
                            lvItems.Columns.Add("Contact.Email1Address", "Gr3:AnyEmail[1]");
                            lvItems.Columns.Add("Contact.Email2Address", "Gr3:AnyEmail[2]");
                            lvItems.Columns.Add("Contact.Email3Address", "Gr3:AnyEmail[3]");
                            lvItems.Columns.Add("Contact.AnyPhone[Personals]", "Gr4:AnyPhone[Personals]");
                            lvItems.Columns.Add("Contact.AnyPhone[Bisinesses]", "Gr4:AnyPhone[Bisiness]");
                            lvItems.Columns.Add("Contact.AnyPhone[Universals]", "Gr4:AnyPhone[Universals]");
                            lvItems.Columns.Add("Contact.FileAs", "GR5:FileAs");
                            lvItems.Columns.Add("Contact.BusinessAddress", "Ex:AnyAddress[Business]");
                            lvItems.Columns.Add("Contact.HomeAddress", "Ex:AnyAddress[Home]");
                            lvItems.Columns.Add("Contact.OtherAddress", "Ex:AnyAddress[Other]");
                            lvItems.Columns.Add("Contact.Birthday", "Ex:Birthday*");
                            lvItems_LoadColumnWidths();
                        }
                        RDOContactItem oContact = (RDOContactItem)oMail;

                        ListViewItem oContactRow = lvItems.Items.Add(EntryStore2Key(sEntryID, sStoreID), sTag, -1);
                        oContactRow.SubItems.Add(oContact.FirstName);
                        oContactRow.SubItems.Add(oContact.LastName);
                        oContactRow.SubItems.Add(oContact.CompanyName);
                        oContactRow.SubItems.Add(oContact.Email1Address);
                        oContactRow.SubItems.Add(oContact.Email2Address);
                        oContactRow.SubItems.Add(oContact.Email3Address);
                        // Each phone group is joined with " | " whether or not the numbers are
                        // blank; a null number concatenates as empty, so empty slots remain
                        // between the separators.
                        s1 = oContact.CallbackTelephoneNumber;
                        s1 += " | " + oContact.HomeTelephoneNumber;
                        s1 += " | " + oContact.Home2TelephoneNumber;
                        s1 += " | " + oContact.HomeFaxNumber;
                        s1 += " | " + oContact.MobileTelephoneNumber;
                        s1 += " | " + oContact.PagerNumber;
                        s1 += " | " + oContact.RadioTelephoneNumber;
                        oContactRow.SubItems.Add(s1);
                        //---------
                        s1 = oContact.BusinessTelephoneNumber;
                        s1 += " | " + oContact.Business2TelephoneNumber;
                        s1 += " | " + oContact.BusinessFaxNumber;
                        s1 += " | " + oContact.CompanyMainTelephoneNumber;
                        s1 += " | " + oContact.TelexNumber;
                        oContactRow.SubItems.Add(s1);
                        //---------
                        s1 = oContact.AssistantTelephoneNumber;
                        s1 += " | " + oContact.CallbackTelephoneNumber;
                        s1 += " | " + oContact.ISDNNumber;
                        s1 += " | " + oContact.PrimaryTelephoneNumber;
                        s1 += " | " + oContact.OtherTelephoneNumber;
                        s1 += " | " + oContact.OtherFaxNumber;
                        s1 += " | " + oContact.TTYTDDTelephoneNumber;
                        oContactRow.SubItems.Add(s1);
                        //------
                        oContactRow.SubItems.Add(oContact.FileAs);
                        //-
                        s1 = oContact.BusinessAddressCity;
                        s1 += " | " + oContact.BusinessAddressCountry;
                        s1 += " | " + oContact.BusinessAddressPostalCode;
                        s1 += " | " + oContact.BusinessAddressPostOfficeBox;
                        s1 += " | " + oContact.BusinessAddressState;
                        s1 += " | " + oContact.BusinessAddressStreet;
                        oContactRow.SubItems.Add(s1);
                        //-
                        s1 = oContact.HomeAddressCity;
                        s1 += " | " + oContact.HomeAddressCountry;
                        s1 += " | " + oContact.HomeAddressPostalCode;
                        s1 += " | " + oContact.HomeAddressPostOfficeBox;
                        s1 += " | " + oContact.HomeAddressState;
                        s1 += " | " + oContact.HomeAddressStreet;
                        oContactRow.SubItems.Add(s1);
                        //-
                        s1 = oContact.OtherAddressCity;
                        s1 += " | " + oContact.OtherAddressCountry;
                        s1 += " | " + oContact.OtherAddressPostalCode;
                        s1 += " | " + oContact.OtherAddressPostOfficeBox;
                        s1 += " | " + oContact.OtherAddressState;
                        s1 += " | " + oContact.OtherAddressStreet;
                        oContactRow.SubItems.Add(s1);
                        //-
                        oContactRow.SubItems.Add(Date2Str(oContact.Birthday));
                        break;

                    // --------------------------------------------
                    case rdoItemType.olJournalItem:
                        if (lvItems.Items.Count == 0)
                        {
                            lvItems.Columns.Add("TAG", "");
                            lvItems.Columns.Add("Journal.Subject", "Subject");
                            lvItems.Columns.Add("Journal.Type", "Type");
                            lvItems.Columns.Add("Journal.Start", "Start");
                            lvItems.Columns.Add("Journal.Duration", "Ex:Duration");
                            lvItems_LoadColumnWidths();
                        }
                        RDOJournalItem oJournal = (RDOJournalItem)oMail;

                        ListViewItem oJournalRow = lvItems.Items.Add(EntryStore2Key(sEntryID, sStoreID), sTag, -1);
                        oJournalRow.SubItems.Add(oJournal.Subject);
                        oJournalRow.SubItems.Add(oJournal.Type.ToString());
                        oJournalRow.SubItems.Add(Date2Str(oJournal.Start));
                        oJournalRow.SubItems.Add(oJournal.Duration.ToString());
                        break;

                    // --------------------------------------------
                    case rdoItemType.olMailItem:
                        if (lvItems.Items.Count == 0)
                        {
                            lvItems.Columns.Add("TAG", "");
                            // With the Default propset the second column holds senders; any other
                            // propset is asserted to be Mails_Out and shows recipients instead.
                            if (m_nPropset == EPropsetDR.Default)
                            {
                                lvItems.Columns.Add("Mail.Subject", "Subject");
                                lvItems.Columns.Add("Mail.Senders", "Senders");
                                lvItems.Columns.Add("Mail.SentOn", "SentTime");
                            }
                            else
                            {
                                Globals.Log.Assert(m_nPropset == EPropsetDR.Mails_Out, dbgMODULENAME, "323");
                                lvItems.Columns.Add("Mail.Subject", "Subject");
                                lvItems.Columns.Add("Mail.Recipients", "Recipients");
                                lvItems.Columns.Add("Mail.SentOn", "SentTime");
                            }
                            lvItems_LoadColumnWidths();
                        }

                        ListViewItem oMailRow = lvItems.Items.Add(EntryStore2Key(sEntryID, sStoreID), sTag, -1);
                        oMailRow.SubItems.Add(oMail.Subject);
                        if (m_nPropset == EPropsetDR.Default)
                        {
                            // Joins the on-behalf-of name and address and the sender name and
                            // address with "|", without spaces.
                            s1 = String.Concat(
                              oMail.SentOnBehalfOfName, "|",
                              oMail.SentOnBehalfOfEmailAddress, "|",
                              oMail.SenderName, "|",
                              oMail.SenderEmailAddress);
                        }
                        else
                        {
                            RDORecipients oRdRecips = oMail.Recipients;
                            string s2;
                            s1 = "";
                            // The loop indexes recipients from 1 through Count. Each one appears
                            // as {Name|Address|Type|}, entries are separated by " | ", and each
                            // recipient goes to Globals.ReleaseCOM once read.
                            for (int j = 1; j <= oRdRecips.Count; j++)
                            {
                                RDORecipient oRdRecip = oRdRecips[j];
                                s2 = "{" + oRdRecip.Name + "|" + oRdRecip.Address + "|" + oRdRecip.Type.ToString() + "|}";
                                s1 += (s1.Length > 0 ? " | " : "") + s2;
                                Globals.ReleaseCOM(oRdRecip);
                            }
                            Globals.ReleaseCOM(oRdRecips);
                        }
                        oMailRow.SubItems.Add(s1);
                        oMailRow.SubItems.Add(Date2Str(oMail.SentOn));
                        break;

                    // --------------------------------------------
                    case rdoItemType.olNoteItem:
                        if (lvItems.Items.Count == 0)
                        {
                            lvItems.Columns.Add("TAG", "");
                            lvItems.Columns.Add("Note.Subject", "Subject");
                            lvItems_LoadColumnWidths();
                        }
                        RDONoteItem oNote = (RDONoteItem)oMail;
                        ListViewItem oNoteRow = lvItems.Items.Add(EntryStore2Key(sEntryID, sStoreID), sTag, -1);
                        oNoteRow.SubItems.Add(oNote.Subject);
                        break;

                    // --------------------------------------------
                    case rdoItemType.olTaskItem:
                        if (lvItems.Items.Count == 0)
                        {
                            lvItems.Columns.Add("TAG", "");
                            lvItems.Columns.Add("Task.Subject", "Subject");
                            lvItems.Columns.Add("Task.StartDate", "StartDate");
                            lvItems.Columns.Add("Task.DueDate", "DueDate");
                            lvItems_LoadColumnWidths();
                        }
                        RDOTaskItem oTask = (RDOTaskItem)oMail;
                        ListViewItem oTaskRow = lvItems.Items.Add(EntryStore2Key(sEntryID, sStoreID), sTag, -1);
                        oTaskRow.SubItems.Add(oTask.Subject);
                        oTaskRow.SubItems.Add(Date2Str(oTask.StartDate));
                        oTaskRow.SubItems.Add(Date2Str(oTask.DueDate));
                        break;

                    default:
                        // Any other profile item type throws here, and the catch below turns it
                        // into a message box.
                        throw new Exception("Unknown itemtype=" + Wizard.fp.oProfile.ItemType.ToString());
                }   // switch()
            }
            catch (System.Exception ex)
            {   System.Windows.Forms.MessageBox.Show(ex.ToString(), "Error");
            }
            // Reached on success and after the catch, since the catch does not rethrow.
            Globals.ReleaseCOM(oMail);
        }   // lvItems_Add()


        // - - - - - - - - - - - - - - -
        private string EntryStore2Key(string EntryID, string StoreID)
        {
            // Only the entry ID becomes the row key; StoreID is accepted but not used.
            return EntryID;
        }   // EntryStore2Key()

        // - - - - - - - - - - - - - - -
        private void lvItems_LoadColumnWidths()
        {
            string s1;
            string s2;
            int i3;
            try
            {
                RegistryKey oRegKey = Registry.CurrentUser.OpenSubKey(STR_REG_KEY);
                // With no key yet, for example before the form has ever been closed, the default
                // widths and form size stay.
                if (oRegKey == null)
                    return;
                // -------
                s1 = ((int)Wizard.fp.oProfile.ItemType).ToString();
                // Builds the same prefix as lvItems_SaveColumnWidths. If the item type casts to 2
                // with the Default propset, the FirstName column is read from
                // "2.Contact.FirstName".
                if (m_nPropset != EPropsetDR.Default)
                    s1 += "." + ((int)m_nPropset).ToString();
                s1 += ".";
                // -------
                for (int j = 0; j < lvItems.Columns.Count; j++)
                {   s2 = (string)oRegKey.GetValue(s1 + lvItems.Columns[j].Name, "");
                    if (s2 != null && s2.Length > 0)
                    {
                        // The stored value is the width times 15, so "1800" gives 120. Integer
                        // division drops any remainder, and an empty or non-numeric value leaves
                        // the column as it is.
                        if (int.TryParse(s2, out i3))
                            lvItems.Columns[j].Width = i3 / 15;
                    }
                }
                // If a name is missing, the current width or height is the default. A stored value
                // that is not an int makes the cast throw, and the catch logs it.
                this.Width  = (int)oRegKey.GetValue(s1 + @"!FormWidth", this.Width);
                this.Height = (int)oRegKey.GetValue(s1 + @"!FormHeight", this.Height);
            }
            catch (System.Exception ex)
            {   Globals.Log.Error(dbgMODULENAME + ".lvItems_LoadColumnWidths", ex);
            }
        }   // lvItems_LoadColumnWidths()

        // - - - - - - - - - - - - - - -
        private void lvItems_SaveColumnWidths()
        {
            string s;
            try
            {
                // CreateSubKey opens the key, or creates it on the first save.
                RegistryKey oRegKey = Registry.CurrentUser.CreateSubKey(STR_REG_KEY);
                // -------
                s = ((int)Wizard.fp.oProfile.ItemType).ToString();
                // Must stay identical to the prefix in lvItems_LoadColumnWidths, or saved widths
                // are no longer found.
                if (m_nPropset != EPropsetDR.Default)
                    s += "." + ((int)m_nPropset).ToString();
                s += ".";
                //
                for (int j = 0; j < lvItems.Columns.Count; j++)
                    oRegKey.SetValue(s + lvItems.Columns[j].Name, (lvItems.Columns[j].Width * 15).ToString());
                // -------
                oRegKey.SetValue(s + @"!FormWidth", this.Width);
                oRegKey.SetValue(s + @"!FormHeight", this.Height);
            }
            catch (System.Exception ex)
            {
                // Errors are only logged, so the form still closes.
                Globals.Log.Error(dbgMODULENAME + ".lvItems_SaveColumnWidths", ex);
            }
        }   // lvItems_SaveColumnWidths()


        // - - - - - - - - - - - - - - -
        private string Date2Str(DateTime dt)
        {
            // Uses the current culture's default date and time format, with no special case for
            // DateTime.MinValue.
            return dt.ToString();
        }
        #endregion local methods

    }   // FormDebugDuplicates
}
