/*
 * Keeps the duplicate-search profile templates in two lookups: one per item type, and one per
 * default folder, with or without its subfolders. Reset2Default fills both with built-in profiles.
 * CreateFolderProfile picks a template for a folder, trying the default-folder lookup before the
 * item-type lookup, and returns a copy bound to that folder. Saving runs ToXmlFile → ToXmlDocument
 * → ToXmlElement. Loading runs FromXmlFile → FromXmlDocument → FromXmlElement →
 * FromXmlElement_ParseTemplate; each step clears both lookups first and the chain ends with
 * IsValid. Every public step logs its exception and returns false or null instead of throwing.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Redemption;

using System.Xml;

namespace DuplicateRemover
{
    // This class holds collection of CProfiles
    //  - mapped each one to one itemtype(for Inboxes/Calendars/etc) And one to one DefaultFolder(for Sentmail/Draft-mail)
    // Have default profiles
    // Have Load/Save string from/to xml
    //
    class CProfileTemplates
    {
        /// <summary>
        /// Pairs a default folder with its subfolder flag and turns the pair into the string key
        /// used by CDefaultFolder2Template. The key is Wizard.ERdoDefaultFolder2Str(folder), with
        /// "*" appended when subfolders are included, so one folder can have two distinct keys.
        /// </summary>
        class CDefFolder
        {
            public rdoDefaultFolders DefFolder;
            public bool IncludeSubFolders;

            public string Key { get { return GetKey(DefFolder, IncludeSubFolders); } }

            public CDefFolder(rdoDefaultFolders DefFolder, bool IncludeSubFolders)
            {
                this.DefFolder = DefFolder;
                this.IncludeSubFolders = IncludeSubFolders;
            }
            /// <summary>
            /// Reverses GetKey: a trailing "*" sets IncludeSubFolders and is stripped before the
            /// name is mapped back. It throws if the remaining text is not a known default folder,
            /// so it only accepts keys that GetKey produced.
            /// </summary>
            public static CDefFolder ParseKey(string key)
            {
                bool bIncludeSubFolders = key.EndsWith("*");
                string skey = (!bIncludeSubFolders ? key : key.Substring(0, key.Length - 1));
                rdoDefaultFolders? oEDeafaultFolder = Wizard.Str2ERdoDefaultFolder(skey);
                if (!oEDeafaultFolder.HasValue)
                    throw new Exception("Invalid CDefFolder.Key = " + key);
                return new CDefFolder(oEDeafaultFolder.Value, bIncludeSubFolders);
            }
            public override string ToString()
            {
                return Key;
            }

            public static string GetKey(rdoDefaultFolders eDefFolder, bool bIncludeSubFolders)
            {
                return Wizard.ERdoDefaultFolder2Str(eDefFolder) + (bIncludeSubFolders ? "*" : "");
            }
        }
        /// <summary>
        /// Maps default-folder keys to profiles. Because "X" and "X*" are separate keys, one folder
        /// can hold two entries. Add uses Dictionary.Add, so adding a key that is already present
        /// throws, which is why callers check Contains first.
        /// </summary>
        class CDefaultFolder2Template
        {
            Dictionary<string, CProfile> m_map = new Dictionary<string, CProfile>();

            public void Clear() { m_map.Clear(); }

            public void Add(CProfile profile, rdoDefaultFolders eDefFolder, bool bIncludeSubFolders)
            {
                CDefFolder oDefFolder = new CDefFolder(eDefFolder, bIncludeSubFolders);
                m_map.Add(oDefFolder.Key, profile);
            }
            /// <summary>
            /// True if the folder is registered in either form, with or without "*".
            /// </summary>
            public bool Contains(rdoDefaultFolders eDefFolder)
            {
                return m_map.ContainsKey(CDefFolder.GetKey(eDefFolder, false)) || m_map.ContainsKey(CDefFolder.GetKey(eDefFolder, true));
            }
            /// <summary>
            /// Removes both forms of the folder's key, so the folder is gone entirely afterwards.
            /// </summary>
            public void Remove(rdoDefaultFolders eDefFolder)
            {
                string sKeyNoSubFolders = CDefFolder.GetKey(eDefFolder, false);
                string sKeyInclSubFolders = CDefFolder.GetKey(eDefFolder, true);
                if (m_map.ContainsKey(sKeyNoSubFolders))
                    m_map.Remove(sKeyNoSubFolders);
                if (m_map.ContainsKey(sKeyInclSubFolders))
                    m_map.Remove(sKeyInclSubFolders);
            }
            /// <summary>
            /// A request made for a subfolder (bDefSubFolder true) only matches a "*" entry. A
            /// request for the folder itself tries the exact key first and then falls back to the
            /// "*" entry. Example: with only "SentMail*" registered, both the Sent Mail folder and
            /// its subfolders resolve to it; with only the plain Outbox key registered, Outbox
            /// subfolders do not match.
            /// </summary>
            public bool TryGetValue(rdoDefaultFolders eDefFolder, bool bDefSubFolder, out CProfile profile)
            {
                bool bRes = false;
                if (bDefSubFolder)
                {
                    bRes = m_map.TryGetValue(CDefFolder.GetKey(eDefFolder, true), out profile);
                }
                else
                {
                    bRes = m_map.TryGetValue(CDefFolder.GetKey(eDefFolder, false), out profile);
                    if (!bRes) // also try find with def '*' (because wizard allow '*' anytime)
                        bRes = m_map.TryGetValue(CDefFolder.GetKey(eDefFolder, true), out profile);
                }
                return bRes;
            }
            /// <summary>
            /// Inverts the map for XML output: each profile is listed once with every folder key
            /// that points at it. When one profile instance is registered for several folders, it
            /// becomes a single template with several DefaultFolder elements. Each key is parsed
            /// back with ParseKey, which throws on a malformed key.
            /// </summary>
            public Dictionary<CProfile, List<CDefFolder>> GetProfiles()
            {
                Dictionary<CProfile, List<CDefFolder>> map = new Dictionary<CProfile, List<CDefFolder>>();
                foreach(KeyValuePair<string, CProfile> entry in m_map)
                {
                    CProfile profile = entry.Value;
                    CDefFolder defFolder = CDefFolder.ParseKey(entry.Key);

                    List<CDefFolder> defFolders = null;
                    if (!map.TryGetValue(profile, out defFolders))
                    {
                        defFolders = new List<CDefFolder>();
                        map.Add(profile, defFolders);
                    }
                    defFolders.Add(defFolder);
                }
                return map;
            }
        }
        const string MODULENAME = "CProfileTemplates";
        const string XML_TEMPLATES = "ProfileTemplates";
        const string XML_TEMPLATE = "ProfileTemplate";
        const string XML_TEMPLATE_NAME = "Name";
        const string XML_ITEM_TYPE = "ItemType";
        const string XML_DEFAULT_FOLDER = "DefaultFolder";
        const string XML_INCLUDE_SUBFOLDERS = "IncludeSubFolders";

        /// <summary>
        /// Item-type templates. IsValid requires six types: appointment, contact, journal, mail,
        /// note and task.
        /// </summary>
        Dictionary<rdoItemType, CProfile> m_mapItemType2Template;
        /// <summary>
        /// Default-folder templates, which take priority over item-type templates in
        /// CreateFolderProfile.
        /// </summary>
        CDefaultFolder2Template m_DefaulFolder2Template;
        
        /// <summary>
        /// Both lookups must exist before Reset2Default fills them, so a new instance always starts
        /// with the built-in defaults.
        /// </summary>
        public CProfileTemplates()
        {
            m_mapItemType2Template = new Dictionary<rdoItemType, CProfile>();
            m_DefaulFolder2Template = new CDefaultFolder2Template();
            Reset2Default();
        }

        /// <summary>
        /// Checks the six item types in a fixed order and returns the reason for the first one that
        /// is missing or null. It then requires Sent Mail and Drafts in the default-folder lookup
        /// in either form. Outbox is not required, even though the defaults register it.
        /// </summary>
        public bool IsValid(out string sReason)
        {
            CProfile oProfile = null;
            sReason = null;
            if (!m_mapItemType2Template.TryGetValue(rdoItemType.olAppointmentItem, out oProfile) || oProfile == null)
            {
                sReason = "No/Bad profile for Appointments";
                return false;
            }
            if (!m_mapItemType2Template.TryGetValue(rdoItemType.olContactItem, out oProfile) || oProfile == null)
            {
                sReason = "No/Bad profile for Contacts";
                return false;
            }
            if (!m_mapItemType2Template.TryGetValue(rdoItemType.olJournalItem, out oProfile) || oProfile == null)
            {
                sReason = "No/Bad profile for Journals";
                return false;
            }
            if (!m_mapItemType2Template.TryGetValue(rdoItemType.olMailItem, out oProfile) || oProfile == null)
            {
                sReason = "No/Bad profile for Mails";
                return false;
            }
            if (!m_mapItemType2Template.TryGetValue(rdoItemType.olNoteItem, out oProfile) || oProfile == null)
            {
                sReason = "No/Bad profile for Notes";
                return false;
            }
            if (!m_mapItemType2Template.TryGetValue(rdoItemType.olTaskItem, out oProfile) || oProfile == null)
            {
                sReason = "No/Bad profile for Tasks";
                return false;
            }
            if (!m_DefaulFolder2Template.Contains(rdoDefaultFolders.olFolderSentMail))
            {
                sReason = "No/Bad profile for OutMails(SentMails)";
                return false;
            }
            if (!m_DefaulFolder2Template.Contains(rdoDefaultFolders.olFolderDrafts))
            {
                sReason = "No/Bad profile for OutMails(DraftMails)";
                return false;
            }
 
            return true;
        }
        /// <summary>
        /// Leaves both lookups empty, so IsValid fails until they are refilled.
        /// </summary>
        public void Clear()
        {
            m_mapItemType2Template.Clear();
            m_DefaulFolder2Template.Clear();
        }
        /// <summary>
        /// Rebuilds the built-in defaults and replaces the item-type map. The default-folder map is
        /// cleared here too, so it need not be empty beforehand.
        /// Without that, Add would throw on the repeated keys.
        /// </summary>
        public void Reset2Default()
        {
            rdoItemType eType;
            CProfile oProfile = null;

            // Both lookups are emptied before rebuilding.
            m_mapItemType2Template.Clear();
            m_DefaulFolder2Template.Clear();
            m_mapItemType2Template.Add(rdoItemType.olAppointmentItem, new CProfile());
            m_mapItemType2Template.Add(rdoItemType.olContactItem, new CProfile());
            m_mapItemType2Template.Add(rdoItemType.olJournalItem, new CProfile());
            m_mapItemType2Template.Add(rdoItemType.olMailItem, new CProfile());
            m_mapItemType2Template.Add(rdoItemType.olNoteItem, new CProfile());
            m_mapItemType2Template.Add(rdoItemType.olTaskItem, new CProfile());
            // Every item-type template gets the same baseline: a name derived from the type, no
            // folder and no day range, Similar comparison, type-specific exceptions, and default
            // searches. Only the contact template turns on SearchDL, and only the appointment
            // template gets a special original definition.
            foreach (KeyValuePair<rdoItemType, CProfile> entry in m_mapItemType2Template)
            {
                eType = entry.Key;
                oProfile = entry.Value;
                oProfile.Name = String.Format("Default profile for {0}s", Props.ItemType2Key(eType));
                oProfile.ItemType = eType;
                oProfile.Folder.Clear();
                oProfile.OriginalDefinition = eType == rdoItemType.olAppointmentItem ? EProfileOriginalDefinition.OD_DUPLICATE_APPOINTMENT : EProfileOriginalDefinition.None;
                oProfile.DayRange = null;
                oProfile.CompareAlgorithm = ECompareAlgorithm.Similar;
                oProfile.Exceptions = PropsDR.GetExceptions(eType);
                oProfile.SearchDL = oProfile.ItemType == rdoItemType.olContactItem;
                oProfile.Searches_Reset2Default();
                // Appointments get two searches, one for non-all-day-like items and one for
                // all-day-like items. The code writes to Searches[0] before adding a second
                // CProfileSearch, so Searches_Reset2Default must leave at least one search behind
                // for index 0 to exist.
                if (eType == rdoItemType.olAppointmentItem)
                {
                    oProfile.Searches[0].ItemsFilter = EItemsFilter.Appointments_NonAlldaylike;
                    oProfile.Searches[0].Selected = EPropsSelected.Propset;
                    oProfile.Searches[0].Propset = EPropsetDR.Appointments_NonAlldaylike;
                    oProfile.Searches.Add(new CProfileSearch());
                    oProfile.Searches[1].ItemsFilter = EItemsFilter.Appointments_Alldaylike;
                    oProfile.Searches[1].Selected = EPropsSelected.Propset;
                    oProfile.Searches[1].Propset = EPropsetDR.Appointments_Alldaylike;
                }
            }

            // Builds the outgoing-mail template as a copy of the mail template. Resetting its
            // searches and using the Mails_Out propset keeps the edits from reaching the shared
            // mail template.
            oProfile = new CProfile();
            oProfile.CopyFrom(m_mapItemType2Template[rdoItemType.olMailItem]);
            oProfile.Name = String.Format("Default profile for Out {0}s", Props.ItemType2Key(oProfile.ItemType));
            oProfile.Searches_Reset2Default();
            oProfile.Searches[0].Selected = EPropsSelected.Propset;
            oProfile.Searches[0].Propset = EPropsetDR.Mails_Out;

            // One profile instance is registered for three folders. Sent Mail and Drafts include
            // their subfolders ("*" keys); Outbox covers only the folder itself. Because the
            // instance is shared, ToXmlElement writes them as one template with three
            // DefaultFolder elements.
            m_DefaulFolder2Template.Add(oProfile, rdoDefaultFolders.olFolderSentMail, true);
            m_DefaulFolder2Template.Add(oProfile, rdoDefaultFolders.olFolderDrafts, true);
            
            m_DefaulFolder2Template.Add(oProfile, rdoDefaultFolders.olFolderOutbox, false);
        }
        
        // To be used when editing for, or running outlook compare
        //
        // Create Profile for specific folder, based on predefined profile templates
        //   1.  First check if is pre-defined folder (like SentMail/DraftMail): m_DefaulFolder2Template
        //   2.  if not, check by ItemType
        //
        // Copy Profile into new structure & SetFolder() - resolve settings from folder
        // Return the copy
        //
        public CProfile CreateFolderProfile(RDOFolder folder)
        {
            CProfile oProfile = null; // ref
            CProfile oRet = null; // cloned

            try
            {
                // Unsupported folders return null without consulting either lookup.
                if (!Globals.SupportedFolder(folder))
                    return null;

                rdoItemType eType = Globals.GetDefaultItemType(folder);
                rdoDefaultFolders? oDefFolder;
                rdoDefaultFolders? oDefSubFolder;
                // IsFolderDefaultEx reports either the default folder itself (oDefFolder) or the
                // default folder it sits beneath (oDefSubFolder).
                if (Globals.IsFolderDefaultEx(folder, out oDefFolder, out oDefSubFolder))
                {
                    // Uses oDefFolder when it has a value and otherwise oDefSubFolder. The
                    // subfolder flag is true whenever oDefSubFolder has a value. Example: a folder
                    // beneath Sent Mail resolves through the "*" entry to the outgoing-mail
                    // template. A folder beneath Outbox finds nothing and falls through to the
                    // item-type template.
                    m_DefaulFolder2Template.TryGetValue(oDefFolder.HasValue ? oDefFolder.Value : oDefSubFolder.Value, oDefSubFolder.HasValue, out oProfile);
                    // null if not find
                }
                // No specific profile for folder  ( SentMail/DrafMail) => Then use default
                if (oProfile == null)
                {
                    // The indexer throws KeyNotFoundException if the type is missing, for example
                    // after a failed load. The catch below turns that into a logged null.
                    oProfile = m_mapItemType2Template[eType]; // <= all types surely will be found here
                }
                // clone profile => Assign to folder => and return
                oRet = new CProfile();
                oRet.CopyFrom(oProfile);
                oRet.Folder.Set(folder);
                return oRet;
            }
            catch (Exception e)
            {
                Globals.Log.Error(MODULENAME + ".CreateFolderProfile", e);
                return null;
            }
        }

        /// <summary>
        /// Returns false if the document could not be built or written, and logs the error.
        /// bResolveSelected2CustomProps only adds the ResolveEnum2CustomProps flag for each
        /// profile's XML.
        /// </summary>
        public bool ToXmlFile(string sFilename, bool bResolveSelected2CustomProps = false)
        {
            XmlTextWriter identedoutput = null;
            try
            {
                XmlDocument oDocument = ToXmlDocument(bResolveSelected2CustomProps);
                if (oDocument == null)
                    return false;

                // Creates a missing target directory. Otherwise it deletes any existing file at
                // that path before the writer opens it. A bare file name has an empty directory
                // part, so it takes the delete branch.
                string path = Path.GetDirectoryName(sFilename);
                if (!String.IsNullOrEmpty(path) && !Directory.Exists(path))
                    Directory.CreateDirectory(path);
                else if (File.Exists(sFilename))
                    File.Delete(sFilename);

                // The output is UTF-8 and indented. The writer is closed in finally whether
                // writing succeeds or fails.
                identedoutput = new XmlTextWriter(sFilename, System.Text.Encoding.UTF8);
                identedoutput.Formatting = Formatting.Indented;

                oDocument.WriteContentTo(identedoutput);
                identedoutput.Flush();

                return true;
            }
            catch (Exception e)
            {
                Globals.Log.Error(MODULENAME + ".ToXmlFile", e);
                return false;
            }
            finally
            {
                if (identedoutput != null)
                    identedoutput.Close();
            }
        }
        /// <summary>
        /// Builds a standalone document: an XML 1.0 UTF-8 declaration followed by the templates
        /// root. Returns null if ToXmlElement failed or something threw.
        /// </summary>
        public XmlDocument ToXmlDocument(bool bResolveSelected2CustomProps = false)
        {
            XmlDocument oDocument = null;
            XmlElement oXmlTemplates = null;
            try
            {
                oDocument = new XmlDocument();
                oDocument.AppendChild(oDocument.CreateXmlDeclaration("1.0", "UTF-8", null));
                oXmlTemplates = ToXmlElement(oDocument, bResolveSelected2CustomProps);
                if (oXmlTemplates == null)
                    return null;
                oDocument.AppendChild(oXmlTemplates);
                return oDocument;
            }
            catch (Exception e)
            {
                Globals.Log.Error(MODULENAME + ".ToXmlDocument", e);
                return null;
            }
        }
        /// <summary>
        /// Layout: a ProfileTemplates root with one ProfileTemplate per template. Each template has
        /// a Name attribute, an ItemType element, zero or more DefaultFolder elements, then the
        /// profile's own element. Item-type templates carry no DefaultFolder element, and that
        /// absence is what FromXmlElement uses to file a template under its item type.
        /// </summary>
        public XmlElement ToXmlElement(XmlDocument xml, bool bResolveSelected2CustomProps = false)
        {
            // Every profile element is written with comments and comment descriptions.
            // Custom-property resolution is added only on request.
            EProfileXmlFlags eFlags = EProfileXmlFlags.ProfileElement | EProfileXmlFlags.AppendComments | EProfileXmlFlags.IncludeCommentDesc | (bResolveSelected2CustomProps ? EProfileXmlFlags.ResolveEnum2CustomProps : 0);
            
            XmlElement oXmlTemplates = null;

            try
            {
                oXmlTemplates = xml.CreateElement(XML_TEMPLATES);

                foreach (KeyValuePair<rdoItemType, CProfile> entry in m_mapItemType2Template)
                {
                    CProfile oProfile = entry.Value;
                    XmlElement oXmlTemplate = null;
                    XmlElement oXmlItemType = null;
                    XmlAttribute oXmlTemplateName = null;
                    XmlElement oXmlProfile = null;

                    oXmlTemplate = xml.CreateElement(XML_TEMPLATE);
                    oXmlTemplateName = xml.CreateAttribute(XML_TEMPLATE_NAME);
                    // The name goes on the template attribute because the parser loads the profile
                    // element with NoName and then takes the name from this attribute.
                    oXmlTemplateName.Value = oProfile.Name;
                    oXmlTemplate.Attributes.Append(oXmlTemplateName); // <= Name
                    oXmlItemType = xml.CreateElement(XML_ITEM_TYPE);
                    oXmlItemType.InnerText = Props.ItemType2Key(oProfile.ItemType);
                    oXmlTemplate.AppendChild(oXmlItemType); // <= ItemType
                    oXmlProfile = oProfile.ToXmlElement(xml, eFlags);
                    oXmlTemplate.AppendChild(oXmlProfile); // <= Profile
                    oXmlTemplates.AppendChild(oXmlTemplate);
                }
                // Process  DefaultFolder2Template with same xxxProfile (like SentMail & DrafMail)
                //  in theory We might have 2 defaultfolders, that point to same profile,which is not in m_mapItemType2Template (Not to large possiblity - when user select.. but may happen)
                //  but then we need one template element where we define 2 xxxElements (ItemType element and / or more DefaultFolder elements)
                //
                Dictionary<CProfile, List<CDefFolder>> profile2defFolders = m_DefaulFolder2Template.GetProfiles();
                // Default-folder templates come second, one per profile, as grouped by
                // GetProfiles.
                foreach(KeyValuePair<CProfile, List<CDefFolder>> entry in profile2defFolders)
                {
                    CProfile oProfile = entry.Key;
                    List<CDefFolder> defFolders = entry.Value;

                    XmlElement oXmlTemplate = null;
                    XmlElement oXmlItemType = null;
                    XmlAttribute oXmlTemplateName = null;
                    XmlElement oXmlProfile = null;

                    oXmlTemplate = xml.CreateElement(XML_TEMPLATE);
                    oXmlTemplateName = xml.CreateAttribute(XML_TEMPLATE_NAME);
                    oXmlTemplateName.Value = oProfile.Name;
                    oXmlTemplate.Attributes.Append(oXmlTemplateName); // <= Name
                    oXmlItemType = xml.CreateElement(XML_ITEM_TYPE);
                    oXmlItemType.InnerText = Props.ItemType2Key(oProfile.ItemType);
                    oXmlTemplate.AppendChild(oXmlItemType); // <= ItemType

                    foreach(CDefFolder defFolder in defFolders)
                    {
                        XmlElement oXmlDefaultFolder = xml.CreateElement(XML_DEFAULT_FOLDER);
                        XmlAttribute oXmlIncludeSubFolders = xml.CreateAttribute(XML_INCLUDE_SUBFOLDERS);
                        // IncludeSubFolders is written as an attribute and the folder name as
                        // element text. FromXmlElement_ParseTemplate reads both back the same way.
                        oXmlIncludeSubFolders.Value = CProfile.Bool2Str(defFolder.IncludeSubFolders);
                        oXmlDefaultFolder.Attributes.Append(oXmlIncludeSubFolders);
                        oXmlDefaultFolder.InnerText = Wizard.ERdoDefaultFolder2Str(defFolder.DefFolder);
                        oXmlTemplate.AppendChild(oXmlDefaultFolder); // <= DefaultFolder
                    }

                    oXmlProfile = oProfile.ToXmlElement(xml, eFlags);
                    oXmlTemplate.AppendChild(oXmlProfile); // <= Profile
                    oXmlTemplates.AppendChild(oXmlTemplate);
                }
                return oXmlTemplates;
            }
            catch (Exception e)
            {
                Globals.Log.Error(MODULENAME + ".ToXmlElement", e);
                return null;
            }
        }

        /// <summary>
        /// Loads and parses a file. On any failure it returns false with the lookups cleared or
        /// only partly filled, and nothing here restores the defaults.
        /// </summary>
        public bool FromXmlFile(string sFilename)
        {
            Clear();
            try
            {
                XmlDocument oDocument = new XmlDocument();
                // With no resolver, external resources such as DTDs or entities referenced by the
                // file are not fetched during Load.
                oDocument.XmlResolver = null;
                oDocument.Load(sFilename);
                return FromXmlDocument(oDocument);
            }
            catch (Exception e)
            {
                Globals.Log.Error(MODULENAME + ".FromXmlFile", e);
                return false;
            }
        }
        /// <summary>
        /// The root element must be named exactly ProfileTemplates; the comparison is
        /// case-sensitive.
        /// </summary>
        public bool FromXmlDocument(XmlDocument xml)
        {
            Clear();
            try
            {
                XmlElement oXmlTemplates = xml.DocumentElement;
                if (String.Compare(oXmlTemplates.Name, XML_TEMPLATES) != 0)
                    throw new Exception("RootElement is not ProfileTemplates");
                return FromXmlElement(oXmlTemplates);
            }
            catch (Exception e)
            {
                Globals.Log.Error(MODULENAME + ".FromXmlDocument", e);
                return false;
            }
        }

        /// <summary>
        /// Returns false when there are no ProfileTemplate children. A template that fails to parse
        /// is logged inside FromXmlElement_ParseTemplate and skipped, and the remaining templates
        /// still load.
        /// </summary>
        public bool FromXmlElement(XmlElement xmlTemplates)
        {
            Clear();
            try
            {
                List<XmlElement> lstXmlTemplates = null;
                lstXmlTemplates = Globals.XmlElement_GetChildElements(xmlTemplates, XML_TEMPLATE, true);
                if (lstXmlTemplates == null || lstXmlTemplates.Count == 0)
                    return false;

                for (int i = 0; i < lstXmlTemplates.Count; i++)
                {
                    CProfile profile = null;
                    List<CDefFolder> defFolders = null;
                    if (FromXmlElement_ParseTemplate(lstXmlTemplates[i], out profile, out defFolders))
                    {
                        // A template with no DefaultFolder elements goes to the item-type lookup.
                        // If the type is already present, the first template read wins and later
                        // ones are only warned about.
                        if (defFolders == null || defFolders.Count == 0)
                        {
                            if (m_mapItemType2Template.ContainsKey(profile.ItemType))
                                Globals.Log.WarningFormat(MODULENAME + ".FromXmlElement", "Skipping duplicate profile for ItemType({0})", Props.ItemType2Key(profile.ItemType));
                            else
                                m_mapItemType2Template.Add(profile.ItemType, profile);
                        }
                        else
                        {
                            // Each folder is registered on its own. A folder already present in
                            // either form keeps its first template, even if this template lists
                            // other folders that are still added.
                            for (int idxDefFolder = 0; idxDefFolder < defFolders.Count; idxDefFolder++)
                            {
                                CDefFolder defFolder = defFolders[idxDefFolder];
                                if (m_DefaulFolder2Template.Contains(defFolder.DefFolder))
                                    Globals.Log.WarningFormat(MODULENAME + ".FromXmlElement", "Skipping duplicate profile for DefaultFolder({0})", Wizard.ERdoDefaultFolder2Str(defFolder.DefFolder));
                                else
                                    m_DefaulFolder2Template.Add(profile, defFolder.DefFolder, defFolder.IncludeSubFolders);
                            }
                        }
                    }
                }
                // The loaded set must pass the same checks as IsValid. Otherwise the reason is
                // thrown, logged, and the method returns false, leaving whatever was already added
                // in place.
                string sReason = null;
                if (!IsValid(out sReason))
                    throw new Exception(sReason);
                return true;
            }
            catch (Exception e)
            {
                Globals.Log.Error(MODULENAME + ".FromXmlElement", e);
                return false;
            }
        }
        /// <summary>
        /// Parses one template element into a profile and its optional folder list. Returns false,
        /// after logging, on any missing or bad part. A missing Name attribute gives an empty name.
        /// </summary>
        bool FromXmlElement_ParseTemplate(XmlElement xmlTemplate, out CProfile profile, out List<CDefFolder> lstDefFolders)
        {
            profile = null;
            lstDefFolders = null;

            try
            {
                XmlAttribute oAttrTemplateName = xmlTemplate.GetAttributeNode(XML_TEMPLATE_NAME);
                string sTemplateName = oAttrTemplateName == null ? String.Empty : oAttrTemplateName.InnerText;

                // Child elements are grouped by name. Only the first ItemType and the first
                // Profile element are used; every DefaultFolder element is used.
                Dictionary<string, List<XmlElement>> mapElems = Globals.XmlElement_GetChildElements(xmlTemplate, true);
                XmlElement xmlItemType = null;
                List<XmlElement> lstXmlDefaultFolders = null;
                XmlElement xmlProfile = null;
                if (mapElems != null)
                {
                    List<XmlElement> lstXmlNodes = null;
                    if (mapElems.TryGetValue(XML_ITEM_TYPE, out lstXmlNodes))
                        xmlItemType = lstXmlNodes[0];
                    if (mapElems.TryGetValue(XML_DEFAULT_FOLDER, out lstXmlNodes))
                        lstXmlDefaultFolders = lstXmlNodes;
                    if (mapElems.TryGetValue("Profile", out lstXmlNodes))
                        xmlProfile = lstXmlNodes[0];
                }
                if (xmlItemType == null)
                    throw new Exception(String.Format("Template[\"{0}\"]  - has no itemtype", sTemplateName));
                string sItemType = xmlItemType.InnerText;
                rdoItemType? oItemType = Props.Key2ItemType(sItemType);
                if (!oItemType.HasValue)
                    throw new Exception(String.Format("Template[\"{0}\"]  - has bad itemtype({1})", sTemplateName, sItemType));
                rdoItemType eItemType = oItemType.Value;

                if (lstXmlDefaultFolders != null && lstXmlDefaultFolders.Count > 0)
                {
                    lstDefFolders = new List<CDefFolder>();
                    for (int i = 0; i < lstXmlDefaultFolders.Count; i++)
                    {
                        XmlElement xmlDefaultFolder = lstXmlDefaultFolders[i];

                        // A missing IncludeSubFolders attribute reads as an empty string. When
                        // Str2Bool gives no value, the attribute counts as false.
                        XmlAttribute oAttrIncludeSubFolders = xmlDefaultFolder.GetAttributeNode(XML_INCLUDE_SUBFOLDERS);
                        string sIncludeSubFolders = oAttrIncludeSubFolders == null ? String.Empty : oAttrIncludeSubFolders.InnerText;
                        bool? oIncludeSubFolders = CProfile.Str2Bool(sIncludeSubFolders);
                        bool bIncludeSubFolders = oIncludeSubFolders.HasValue && oIncludeSubFolders.Value;

                        string sDefFolder = xmlDefaultFolder.InnerText;
                        rdoDefaultFolders? oEDefFolder = Wizard.Str2ERdoDefaultFolder(sDefFolder);

                        // A non-blank IncludeSubFolders value that Str2Bool cannot parse makes the
                        // whole template fail, as does an unknown folder name.
                        if (!oIncludeSubFolders.HasValue && !String.IsNullOrWhiteSpace(sIncludeSubFolders))
                            throw new Exception(String.Format("Template[\"{0}\"].DefaultFolder[{1}].IncludeSubFolder  - bad value({2})", sTemplateName, i, sIncludeSubFolders));
                        if (!oEDefFolder.HasValue)
                            throw new Exception(String.Format("Template[\"{0}\"].DefaultFolder[{1}].DefFolder  - bad value({2})", sTemplateName, i, sDefFolder));

                        lstDefFolders.Add(new CDefFolder(oEDefFolder.Value, bIncludeSubFolders));
                    }
                }
                if (xmlProfile == null)
                    throw new Exception(String.Format("Template[\"{0}\"] - has no profile", sTemplateName));
                profile = new CProfile();
                // Name, item type and folder are excluded from the profile element. The item type
                // comes from the ItemType element, and the name is set from the attribute just
                // below, so the profile element cannot override either.
                if (!profile.FromXmlElement(xmlProfile, eItemType, EProfileXmlFlags.NoName | EProfileXmlFlags.NoItemType | EProfileXmlFlags.NoFolder))
                    throw new Exception(String.Format("Template[\"{0}\"] - has bad profile", sTemplateName));
                profile.Name = sTemplateName;
                return true;
            }
            catch (Exception e)
            {
                Globals.Log.Error(MODULENAME + ".FromXmlElement_ParseTemplate", e);
                return false;
            }
        }
    }
}
