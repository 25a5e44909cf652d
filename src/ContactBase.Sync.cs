/*
 * Keeps a folder's cached TItem map, keyed by EntryID, and the search dictionaries in step with a
 * contact folder or a mail folder read through Redemption. Both sync methods run the same pass.
 * They clear every cached item's Syncronized flag, walk the folder's items from index 1, and mark
 * each item they keep or rebuild; RemoveUnsyncronizedItems then drops whatever stayed unmarked.
 * Contacts are matched by EntryID and LastModificationTime, mail senders by SenderKey, so many
 * mails from one sender give one item. A cancel from the progress form returns before the removal
 * step and leaves dtSyncLMT and nSyncCount unchanged.
 */
using System;
using System.Collections.Generic;
using Redemption;

namespace DuplicateRemover
{
  partial class ContactBase
  {
    //------------------------------------------------------------------------
    // Reads the contacts of a contact folder into of.mapItems and the indexes. An item whose
    // EntryID and LastModificationTime are already cached is kept as it is; a changed one is read
    // again; cached items no longer in the folder are removed. Distribution lists are skipped.
    //------------------------------------------------------------------------
    private void SyncContactFolder(TFolder of, RDOFolder oFolder)
    {
      RDOItems oItems = null;
      RDOContactItem oContact = null;
      try
      {
        // Every cached item starts unmarked; whatever the loop leaves unmarked is removed by
        // RemoveUnsyncronizedItems after it.
        foreach (KeyValuePair<string, TItem> kvp in of.mapItems)
          kvp.Value.Syncronized = false;

        oItems = oFolder.Items;
        int cItems = oItems.Count;
        // RDOItems is indexed from 1, so the loop runs from 1 to Count inclusive; Count is read
        // once, before the loop.
        for (int i = 1; i <= cItems; i++)
        {
          if (m_frmProgress != null)
          {
            m_frmProgress.OnProgress();
            // A cancel returns before the removal step, so unvisited items stay cached and the
            // folder is not counted as synced.
            if (m_frmProgress.IsCancelled()) return;
          }

          oContact = oItems[i] as RDOContactItem;
          if (oContact == null) continue;
          try
          {
            string sMessageClass = oContact.MessageClass;
            // Keeps "IPM.Contact" and its subclasses, e.g. "IPM.Contact.Custom", compared without
            // case; "IPM.DistList" does not match.
            if (sMessageClass == null || !sMessageClass.StartsWith("IPM.Contact", StringComparison.OrdinalIgnoreCase))
              continue;

            string sEntryID = oContact.EntryID;
            DateTime dtLMT = oContact.LastModificationTime;
            TItem oiOld = null;
            // Same EntryID and same LastModificationTime means the contact is unchanged, so the
            // cached item and its dictionary entries are kept.
            if (of.mapItems.TryGetValue(sEntryID, out oiOld) && oiOld.LMT == dtLMT)
            {
              oiOld.Syncronized = true;
              continue;
            }

            TItem oi = new TItem();
            oi.EntryID = sEntryID;
            oi.LMT = dtLMT;
            oi.Syncronized = true;
            oi.FromMail = false;
            oi.InDictionary = false;
            oi.FirstName = SafeTrim(oContact.FirstName);
            oi.LastName = SafeTrim(oContact.LastName);
            oi.Email1 = Contact_ReadEmail(oContact.Email1Address, oContact.Email1AddressType, oContact.Email1EntryID);
            oi.Email2 = Contact_ReadEmail(oContact.Email2Address, oContact.Email2AddressType, oContact.Email2EntryID);
            oi.Email3 = Contact_ReadEmail(oContact.Email3Address, oContact.Email3AddressType, oContact.Email3EntryID);
            oi.Company = SafeTrim(oContact.CompanyName);
            oi.arPhones = Contact_ReadPhones(oContact);

            // A changed contact's old entries leave the dictionaries first, so its old names and
            // addresses no longer match anything.
            if (oiOld != null)
            {
              RemoveFromDictionaries(oiOld);
              of.mapItems.Remove(sEntryID);
            }
            of.mapItems.Add(sEntryID, oi);
            // An empty item is still stored, so it counts as synced and is not read again while
            // unchanged, but it is never indexed.
            if (!oi.IsEmpty())
              AddToDictionaries(oi);
          }
          finally
          {
            // The finally block also runs on continue, so each contact's COM object is released
            // whichever way the iteration ends.
            Globals.ReleaseCOM(oContact, true);
            oContact = null;
          }
        }

        RemoveUnsyncronizedItems(of);
        of.dtSyncLMT = DateTime.Now;
        of.nSyncCount++;
      }
      catch (Exception e)
      {
        Globals.Log.Error(dbgMODULENAME + ".SyncContactFolder", e);
      }
      finally
      {
        Globals.ReleaseCOM(oContact, true);
        Globals.ReleaseCOM(oItems, true);
      }
    }

    //------------------------------------------------------------------------
    // Reads the senders of a mail folder (the Inbox): one item per sender address, with the
    // sender's display name split into two names (indexed both ways, see AddToDictionaries).
    // nMaxMails limits the mails read (in folder order); 0 reads all.
    //------------------------------------------------------------------------
    private void SyncMailFolder(TFolder of, RDOFolder oFolder, int nMaxMails)
    {
      RDOItems oItems = null;
      RDOMail oMail = null;
      try
      {
        Dictionary<string, TItem> mapSender2Item = new Dictionary<string, TItem>(StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<string, TItem> kvp in of.mapItems)
        {
          kvp.Value.Syncronized = false;
          mapSender2Item[SenderKey(kvp.Value)] = kvp.Value;
        }

        oItems = oFolder.Items;
        int cItems = oItems.Count;
        // With 500 mails and nMaxMails 100, only items 1 to 100 are read.
        if (nMaxMails > 0 && nMaxMails < cItems)
          cItems = nMaxMails;
        for (int i = 1; i <= cItems; i++)
        {
          if (m_frmProgress != null)
          {
            m_frmProgress.OnProgress();
            if (m_frmProgress.IsCancelled()) return;
          }

          oMail = oItems[i] as RDOMail;
          if (oMail == null) continue;
          try
          {
            TItem oi = new TItem();
            oi.EntryID = oMail.EntryID;
            oi.LMT = oMail.LastModificationTime;
            oi.Syncronized = true;
            oi.FromMail = true;
            oi.InDictionary = false;
            string sName = SafeTrim(oMail.SenderName);
            string sAddress = SafeTrim(oMail.SenderEmailAddress);
            // An address without '@' is dropped, and a name that only repeats the address is
            // cleared, so neither is indexed as a real name.
            if (sAddress.IndexOf('@') < 0)
              sAddress = "";
            if (string.Compare(sName, sAddress, true) == 0)
              sName = "";
            // Splits at the first space: "Robert Miller Jr" gives FirstName "Robert" and LastName
            // "Miller Jr".
            int iSpace = sName.IndexOf(' ');
            oi.FirstName = iSpace < 0 ? sName : sName.Substring(0, iSpace);
            oi.LastName = iSpace < 0 ? "" : sName.Substring(iSpace + 1).Trim();
            oi.Email1 = sAddress;
            oi.Email2 = "";
            oi.Email3 = "";
            oi.Company = "";
            oi.arPhones = null;
            if (oi.IsEmpty()) continue;

            // the first mail of a sender stands for it
            TItem oiOld = null;
            if (mapSender2Item.TryGetValue(SenderKey(oi), out oiOld))
            {
              // A sender already marked in this pass keeps the item from its first mail; later
              // mails from it are ignored.
              if (oiOld.Syncronized) continue;
              if (oiOld.CompareTo(oi) == 0)
              {
                oiOld.Syncronized = true;
                continue;
              }
              RemoveFromDictionaries(oiOld);
              of.mapItems.Remove(oiOld.EntryID);
            }
            // Dictionary.Add throws on a duplicate key, so a mail whose EntryID is already in the
            // map is skipped.
            if (of.mapItems.ContainsKey(oi.EntryID)) continue;
            of.mapItems.Add(oi.EntryID, oi);
            mapSender2Item[SenderKey(oi)] = oi;
            AddToDictionaries(oi);
          }
          finally
          {
            Globals.ReleaseCOM(oMail, true);
            oMail = null;
          }
        }

        RemoveUnsyncronizedItems(of);
        of.dtSyncLMT = DateTime.Now;
        of.nSyncCount++;
      }
      catch (Exception e)
      {
        Globals.Log.Error(dbgMODULENAME + ".SyncMailFolder", e);
      }
      finally
      {
        Globals.ReleaseCOM(oMail, true);
        Globals.ReleaseCOM(oItems, true);
      }
    }

    //------------------------------------------------------------------------
    private void RemoveUnsyncronizedItems(TFolder of)
    {
      List<string> lstRemove = new List<string>();
      foreach (KeyValuePair<string, TItem> kvp in of.mapItems)
      {
        if (!kvp.Value.Syncronized)
          lstRemove.Add(kvp.Key);
      }
      // Keys are gathered first because removing from a Dictionary while enumerating it throws.
      foreach (string sEntryID in lstRemove)
      {
        RemoveFromDictionaries(of.mapItems[sEntryID]);
        of.mapItems.Remove(sEntryID);
      }
    }

    //------------------------------------------------------------------------
    // An Exchange (EX) address is replaced by its SMTP address when it has one.
    private string Contact_ReadEmail(string sAddress, string sAddressType, string sEntryID)
    {
      // The address type is compared without case, so "ex" matches too; when no SMTP address is
      // found, the original address is kept.
      if (string.Compare(sAddressType, "EX", true) == 0)
      {
        string sSMTP = GetSMTPAddress(sEntryID);
        if (!string.IsNullOrEmpty(sSMTP))
          sAddress = sSMTP;
      }
      return SafeTrim(sAddress);
    }

    //------------------------------------------------------------------------
    private static string SenderKey(TItem oi)
    {
      // Without an address, e.g. names "Robert" and "Miller", the key is "Robert Miller";
      // mapSender2Item compares keys without case.
      return oi.Email1.Length > 0 ? oi.Email1 : oi.FirstName + " " + oi.LastName;
    }

    private static string SafeTrim(string s)
    {
      return s == null ? "" : s.Trim();
    }
  }
}
