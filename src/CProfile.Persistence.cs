/*
 * Converts a CProfile to and from an XML tree and supplies the text conversions for each enum and
 * field value the profile stores. ToXmlDocument wraps ToXmlElement in a document that starts with
 * an XML declaration. ToXmlElement writes the name, item type, folder, searches and the optional
 * settings as child elements. FromXmlElement clears the profile, reads the same names back and
 * throws at the first bad or missing required part; its catch turns that throw into a logged
 * false. EProfileXmlFlags let both directions skip the name, item type or folder, and each Xxx2Str
 * helper has a Str2Xxx partner that returns null for text it cannot map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Redemption;
using Winner.CommonUtils.Win32;

namespace DuplicateRemover
{
    partial class CProfile
    {
        /// <summary>
        /// Passed as the source tag to the log and assert calls in the helper functions below.
        /// </summary>
        private const string MODULENAME = "CProfile";
        /// <summary>
        /// Name of the element that ToXmlElement creates; FromXmlElement does not check the name of
        /// the element it is given.
        /// </summary>
        public const string XML_PROFILE = "Profile";

        /// <summary>
        /// These names are shared by writer and reader, so renaming one changes the file format:
        /// profiles already written would fail to load or would lose that setting.
        /// </summary>
        private const string STR_NAME = "Name";
        private const string STR_ITEM_TYPE = "ItemType";
        private const string STR_FOLDERS = "Folders";
        private const string STR_SESSION_NAME = "ProfileName";
        private const string STR_FOLDER = "Folder";
        private const string STR_ENTRYID = "EntryID";
        private const string STR_STOREID = "StoreID";
        private const string STR_PATH = "Path";
        private const string STR_DEFAULTID = "DefaultID";
        private const string STR_SEARCHES = "Searches";
        private const string STR_SEARCH = "Search";
        private const string STR_FILTER = "Filter";
        private const string STR_SELECTED = "Selected";
        /// <summary>
        /// Its length plus one equals the length of the "Propset:" prefix that Str2EPropsSelected
        /// strips.
        /// </summary>
        private const string STR_PROPSET = "Propset";
        /// <summary>
        /// Used both as the name of the custom-properties element and as the Selected text for
        /// EPropsSelected.Custom.
        /// </summary>
        private const string STR_CUSTOM_PROPS = "CustomSelection";
        /// <summary>
        /// This and the next constant appear only as Selected text values, not as element names.
        /// </summary>
        private const string STR_DEFAULT_DK_PROPS = "DefaultDKProps";
        private const string STR_ALL_DK_PROPS = "AllDKProps";
        private const string STR_PROP_KEY = "PropKey";
        private const string STR_PROP_GROUP = "PropGroup";
        private const string STR_DAY_RANGE = "DayRange";
        private const string STR_OD = "OriginalDefinition";
        private const string STR_OD_VALUE = "Value";
        /// <summary>
        /// Also the text that EOD2Str and Str2EOD use for EProfileOriginalDefinition.FieldValue.
        /// </summary>
        private const string STR_OD_FV = "FieldValue";
        /// <summary>
        /// Same text as STR_PROP_KEY, used inside the FieldValue element of the original
        /// definition.
        /// </summary>
        private const string STR_OD_FV_PROP_KEY = "PropKey";
        private const string STR_OD_FV_PROP_VALUE = "PropValue";
        private const string STR_SEARCH_DL = "SearchDL";
        private const string STR_COMPARE_ALGORITHM = "CompareAlgorithm";
        private const string STR_EXCEPTIONS = "Exceptions";
        private const string STR_EXCEPTION = "Exception";

        /// <summary>
        /// Builds a standalone document whose only element is the profile; returns null, after
        /// logging, if ToXmlElement fails or anything throws.
        /// </summary>
        public XmlDocument ToXmlDocument(EProfileXmlFlags eFlags = 0)
        {
            try
            {
                XmlDocument xml = new XmlDocument();

                // The declaration is appended first so that it comes before the root element.
                xml.AppendChild(xml.CreateXmlDeclaration("1.0", "UTF-8", null));
                XmlElement xmlProfile = ToXmlElement(xml, eFlags);
                // ToXmlElement reports its own failure as null; appending null would throw, so the
                // null is passed on instead.
                if (xmlProfile == null) return null;
                xml.AppendChild(xmlProfile);

                return xml;
            }
            catch (Exception ex)
            {
                Globals.Log.Error("CProfile.ToXmlDocument", ex);
                return null;
            }
        }

        /// <summary>
        /// Creates the profile element in the given document but does not attach it; the caller
        /// appends it. FromXmlElement finds children through a name-keyed dictionary, so the order
        /// written here does not matter for loading. Any exception is logged and gives null.
        /// </summary>
        public XmlElement ToXmlElement(XmlDocument xml, EProfileXmlFlags eFlags = 0)
        {
            try
            {
                XmlElement xmlProfile = null;
                XmlAttribute xmlProfileAttribName = null;

                XmlElement xmlFolders = null;
                XmlElement xmlFolder  = null;

                XmlElement xmlSearches = null;

                XmlElement xmlOD = null;

                XmlElement xmlEx = null;

                // t is a scratch variable, reused for each simple child element.
                XmlElement t = null;


                xmlProfile = xml.CreateElement(XML_PROFILE);

                // With eFlags 0 no skip bit is set, so every section is written.
                if ((eFlags & EProfileXmlFlags.NoName) != EProfileXmlFlags.NoName)
                {
                    xmlProfileAttribName = xml.CreateAttribute(STR_NAME);
                    xmlProfileAttribName.Value = this.Name;
                    xmlProfile.Attributes.Append(xmlProfileAttribName);
                }

                if ((eFlags & EProfileXmlFlags.NoItemType) != EProfileXmlFlags.NoItemType)
                {
                    t = xml.CreateElement(STR_ITEM_TYPE);
                    // ItemType2Key gives the text that Props.Key2ItemType parses back. The reader
                    // also puts this same key, plus a dot, in front of every stored property key.
                    t.InnerText = Props.ItemType2Key(this.ItemType);
                    xmlProfile.AppendChild(t);
                }

                // Folders holds one ProfileName and exactly one Folder; the reader throws if it
                // finds a second Folder.
                if ((eFlags & EProfileXmlFlags.NoFolder) != EProfileXmlFlags.NoFolder)
                {
                    //<Folders>
                    xmlFolders = xml.CreateElement(STR_FOLDERS);
                    //<Folders>
                    //    <ProfileName>
                    t = xml.CreateElement(STR_SESSION_NAME);
                    // A null session name is written as empty text.
                    t.InnerText = this.Folder.SessionName == null ? string.Empty : this.Folder.SessionName;
                    xmlFolders.AppendChild(t);
                    //    </ProfileName>

                    //    <Folder>
                    xmlFolder = xml.CreateElement(STR_FOLDER);
                    //       <EntryID>
                    t = xml.CreateElement(STR_ENTRYID);
                    t.InnerText = this.Folder.ID.EntryID;
                    xmlFolder.AppendChild(t);
                    //       </EntryID>

                    //       <StoreID>
                    t = xml.CreateElement(STR_STOREID);
                    t.InnerText = this.Folder.ID.StoreID;
                    xmlFolder.AppendChild(t);
                    //       </StoreID>

                    //       <Path>
                    t = xml.CreateElement(STR_PATH);
                    t.InnerText = this.Folder.Path;
                    xmlFolder.AppendChild(t);
                    //       </Path>

                    //       <DefaultID>
                    t = xml.CreateElement(STR_DEFAULTID);
                    // A folder with no DefaultFolder gets empty DefaultID text. Otherwise the enum
                    // is written in Wizard's string form, which Wizard.Str2ERdoDefaultFolder reads
                    // back.
                    t.InnerText = this.Folder.DefaultFolder == null ? string.Empty : Wizard.ERdoDefaultFolder2Str((rdoDefaultFolders)this.Folder.DefaultFolder);
                    xmlFolder.AppendChild(t);
                    //       </DefaultID>

                    xmlFolders.AppendChild(xmlFolder);
                    //    </Folder>

                    xmlProfile.AppendChild(xmlFolders);
                    //</Folders>
                }


                // The Searches element is always written, even with zero searches; the reader
                // rejects a profile that has none.
                xmlSearches = xml.CreateElement(STR_SEARCHES);
                for (int s = 0; s < Searches.Count; s++)
                {
                    CProfileSearch profilesearch = Searches[s];
                    // Copied to locals so that the resolve flag can override them without changing
                    // the search itself.
                    EPropsSelected eSelectedProps = profilesearch.Selected;
                    XmlElement xmlSearch = xml.CreateElement(STR_SEARCH);

                    CCompareProperties cpCmpProps = profilesearch.CustomProps;
                    XmlElement xmlCustomProps = null;
                    // With ResolveSelected2CustomProps the search is exported as an explicit
                    // property list. Selected becomes Custom and the keys come from
                    // GetSelectedProps for the profile's item type, so a propset or default
                    // selection is written as the properties it stands for.
                    if ((eFlags & EProfileXmlFlags.ResolveSelected2CustomProps) == EProfileXmlFlags.ResolveSelected2CustomProps)
                    {
                        eSelectedProps = EPropsSelected.Custom;
                        cpCmpProps = profilesearch.GetSelectedProps(ItemType);
                    }

                    //<Filter>
                    t = xml.CreateElement(STR_FILTER);
                    t.InnerText = EItemsFilter2Str(profilesearch.ItemsFilter);
                    xmlSearch.AppendChild(t);
                    //</Filter>

                    //<Selected>
                    t = xml.CreateElement(STR_SELECTED);
                    // For a propset selection the text is "Propset:" plus the propset name, for
                    // example "Propset:Mails.Out"; every other selection writes a fixed word.
                    t.InnerText = EPropsSelected2Str(eSelectedProps, profilesearch.Propset);
                    xmlSearch.AppendChild(t);
                    //</Selected>


                    if (cpCmpProps.Count > 0)
                    {
                        int nMinCmpGroup, nMaxCmpGroup;
                        // IsCmpGroupsEx reports whether the properties use compare groups and
                        // returns the lowest and highest group number, which bound the group loop
                        // below.
                        bool bHaveGroups = cpCmpProps.IsCmpGroupsEx(false, out nMinCmpGroup, out nMaxCmpGroup);

                        //<CustomProps>
                        xmlCustomProps = xml.CreateElement(STR_CUSTOM_PROPS);

                        if (!bHaveGroups)
                        {
                            // This collection is indexed from 1 to Count, unlike the zero-based
                            // lists elsewhere in this file.
                            for (int i = 1; i <= cpCmpProps.Count; i++)
                            {
                                //<PropKey>
                                t = xml.CreateElement(STR_PROP_KEY);
                                // Keys are written without their item-type prefix; the reader puts
                                // Props.ItemType2Key(ItemType) and a dot back in front.
                                t.InnerXml = cpCmpProps[i].KeyNoPrefix;
                                xmlCustomProps.AppendChild(t);
                                //</PropKey>
                            }
                        }
                        else
                        {
                            // Each group number from min to max becomes one PropGroup holding that
                            // group's properties in collection order. The number itself is not
                            // written, so groups 2 and 5 are written as two PropGroup elements and
                            // reload as groups 0 and 1.
                            for (int g = nMinCmpGroup; g <= nMaxCmpGroup; g++)
                            {
                                // Created only when a property has this group number, so numbers
                                // with no properties produce no empty PropGroup, which the reader
                                // would reject.
                                XmlElement xmlPropGroup = null;
                                for (int i = 1; i <= cpCmpProps.Count; i++)
                                {
                                    CCompareProperty cp = cpCmpProps[i];
                                    if (cp.CmpGroup == g)
                                    {
                                        if (xmlPropGroup == null)
                                        {
                                            //<PropGroup>
                                            xmlPropGroup = xml.CreateElement(STR_PROP_GROUP);
                                        }

                                        //<PropKey>
                                        t = xml.CreateElement(STR_PROP_KEY);
                                        t.InnerXml = cp.KeyNoPrefix;
                                        xmlPropGroup.AppendChild(t);
                                        //</PropKey>
                                    }
                                }

                                if (xmlPropGroup != null)
                                {
                                    xmlCustomProps.AppendChild(xmlPropGroup);
                                    //</PropGroup>
                                }
                            }
                        }

                        xmlSearch.AppendChild(xmlCustomProps);
                        //</CustomProps>
                    }

                    xmlSearches.AppendChild(xmlSearch);
                }

                xmlProfile.AppendChild(xmlSearches);


                //<DayRange>
                {
                    // Written only when set; a missing element loads back as null.
                    if (this.DayRange != null)
                    {
                        t = xml.CreateElement(STR_DAY_RANGE);
                        t.InnerText = this.DayRange == null ? string.Empty : this.DayRange.ToString();
                        xmlProfile.AppendChild(t);
                    }
                }
                //</DayRange>

                //<OriginalDefinition>
                {
                    // OriginalDefinition and its Value are always written. FieldValue is added
                    // whenever the profile's field value is valid, whichever definition is chosen.
                    xmlOD = xml.CreateElement(STR_OD);

                    //<Value>
                    t = xml.CreateElement(STR_OD_VALUE);
                    t.InnerText = EOD2Str(this.OriginalDefinition);
                    xmlOD.AppendChild(t);
                    //</Value>

                    //<FieldValue>
                    CProfileFieldValue fieldvalue = this.FieldValue;
                    // IsValid gates the export, so an incomplete field value is left out of the
                    // file.
                    if (fieldvalue.IsValid)
                    {
                        XmlElement t2;
                        XmlElement xmlFieldValue = xml.CreateElement(STR_OD_FV);

                        //<PropKey>
                        t = xml.CreateElement(STR_OD_FV_PROP_KEY);
                        t.InnerText = fieldvalue.KeyNoPrefix;
                        xmlFieldValue.AppendChild(t);
                        //</PropKey>

                        t2 = xml.CreateElement(STR_OD_FV_PROP_VALUE);
                        // The text form depends on the field's type; a null value becomes empty
                        // text and loads back as null.
                        t2.InnerText = FieldValue2InnerStr(fieldvalue.Value, fieldvalue.Type.Value);
                        xmlFieldValue.AppendChild(t2);

                        xmlOD.AppendChild(xmlFieldValue);
                    }
                    //</FieldValue>

                    xmlProfile.AppendChild(xmlOD);
                }
                //</OriginalDefinition>

                //<SearchDL>
                if (this.ItemType == rdoItemType.olContactItem)
                {
                    // Only contact profiles carry SearchDL; the reader ignores it for any other
                    // item type.
                    t = xml.CreateElement(STR_SEARCH_DL);
                    t.InnerText = this.SearchDL ? "1" : "0";
                    xmlProfile.AppendChild(t);
                }
                //</SearchDL>

                //<CompareAlgorithm>
                t = xml.CreateElement(STR_COMPARE_ALGORITHM);
                // Always written; when it is absent the reader keeps the Similar default set by
                // Clear.
                t.InnerText = ECompareAlgorithm2Str(this.CompareAlgorithm);
                xmlProfile.AppendChild(t);
                //</CompareAlgorithm>

                if (this.Exceptions.Count > 0)
                {
                    // The Exceptions element is omitted when the list is empty; each entry is
                    // written under its exact enum name.
                    xmlEx = xml.CreateElement(STR_EXCEPTIONS);
                    foreach (ECompareLibException ex in this.Exceptions)
                    {
                        t = xml.CreateElement(STR_EXCEPTION);
                        t.InnerText = ECompareLibException2Str(ex);
                        xmlEx.AppendChild(t);
                    }

                    xmlProfile.AppendChild(xmlEx);
                }

                return xmlProfile;
            }
            catch (Exception ex)
            {
                Globals.Log.Error("CProfile.ToXmlElement", ex);
                return null;
            }
        }

        /// <summary>
        /// Loads this profile from a profile element. Returns true only if every part parses and
        /// IsValidEx accepts the result. On failure it logs and returns false, keeping whatever was
        /// set before the failing step, so the object may be partly loaded. peForceItemType
        /// overrides the item type stored in the XML, and eFlags skip the name, the item type or
        /// the folder.
        /// </summary>
        public bool FromXmlElement(XmlElement xmlProfile, rdoItemType? peForceItemType = null, EProfileXmlFlags eFlags = 0)
        {
            try
            {
                Dictionary<string, XmlElement> xmlmProfile = null;
                List<XmlElement> lstXmlElement = null;


                // Clear resets every setting to its default, so any optional element missing from
                // the XML leaves that default in place.
                this.Clear();

                // The children are put in a dictionary keyed by element name; a profile with no
                // child elements is rejected.
                xmlmProfile = Globals.XmlElement_GetUniqueChildElements(xmlProfile);
                // Every throw below is caught at the end of the method, so the message text
                // reaches only the log.
                if (xmlmProfile == null || xmlmProfile.Count == 0) throw new Exception("No Child Elements");


                if ((eFlags & EProfileXmlFlags.NoName) != EProfileXmlFlags.NoName)
                {
                    // <Profile Name = "ABCD">
                    XmlAttribute xmlProfileAttribName = xmlProfile.GetAttributeNode(STR_NAME);
                    // Without a Name attribute the name stays empty, as Clear left it.
                    if (xmlProfileAttribName != null)
                    {
                        this.Name = xmlProfileAttribName.InnerText;
                    }
                }


                // A forced item type replaces the stored one. The NoItemType bit is then removed
                // from eFlags, so the final IsValidEx still checks that the type is supported and
                // that the exceptions fit it. The XOR runs only when the bit is set, so it always
                // clears it.
                if (peForceItemType != null)
                {
                    // ItemType must be set before searches and exceptions are read. The setter
                    // resets both when the type changes, and the type's key is the prefix of every
                    // property key looked up below.
                    this.ItemType = (rdoItemType)peForceItemType;
                    if ((eFlags & EProfileXmlFlags.NoItemType) == EProfileXmlFlags.NoItemType)
                    {
                        eFlags ^= EProfileXmlFlags.NoItemType;
                    }
                }
                else if ((eFlags & EProfileXmlFlags.NoItemType) != EProfileXmlFlags.NoItemType)
                {
                    // Reached only when no type is forced and NoItemType is clear. With NoItemType
                    // and no forced type, the item type stays the mail default set by Clear.
                    XmlElement xmlelemItemType = null;
                    rdoItemType? einternalItemType = null;

                    string sItemType = null;
                    // A missing ItemType element, or a key that Props.Key2ItemType does not
                    // recognise, ends loading.
                    if (xmlmProfile.TryGetValue(STR_ITEM_TYPE, out xmlelemItemType))
                    {
                        sItemType = xmlelemItemType.InnerText;
                        einternalItemType = Props.Key2ItemType(sItemType);
                    }

                    if (einternalItemType == null)
                    {
                        throw new Exception("ItemType - invalid or not exists");
                    }

                    this.ItemType = (rdoItemType)einternalItemType;
                }

                if ((eFlags & EProfileXmlFlags.NoFolder) != EProfileXmlFlags.NoFolder)
                {
                    XmlElement xmlFolders = null;
                    Dictionary<string, List<XmlElement>> xmmFolders = null;

                    XmlElement xmlSessionName = null;

                    string sSessionName = null;
                    string sEntryID = null;
                    string sStoreID = null;
                    string sPath = null;
                    rdoDefaultFolders? eDFID = null;

                    if (!xmlmProfile.TryGetValue(STR_FOLDERS, out xmlFolders))
                    {
                        throw new Exception("No Folders or Folders is not XmlElement");
                    }

                    // GetChildElements groups children by name into lists, so repeated Folder
                    // elements are all seen.
                    xmmFolders = Globals.XmlElement_GetChildElements(xmlFolders);
                    if (xmmFolders == null || xmmFolders.Count == 0) throw new Exception("No Folders Elements");

                    //  <ProfileName>
                    if (xmmFolders.TryGetValue(STR_SESSION_NAME, out lstXmlElement))
                    {
                        // Only the first ProfileName element is used.
                        xmlSessionName = lstXmlElement[0];
                        sSessionName = xmlSessionName.InnerText;
                    }

                    //  <Folder>
                    foreach (KeyValuePair<string, List<XmlElement>> someFolder in xmmFolders)
                    {
                        // Keys are matched to "Folder" ignoring case. Only the first Folder
                        // element is applied; a second one throws.
                        if (string.Compare(someFolder.Key, STR_FOLDER, true) == 0)
                        {
                            List<XmlElement> lstFolder = someFolder.Value;
                            for (int i = 0; i < lstFolder.Count; i++)
                            {
                                XmlElement xmlFolder = lstFolder[i];
                                Dictionary<string, XmlElement> xmlmFolder = Globals.XmlElement_GetUniqueChildElements(xmlFolder);

                                XmlElement xmlEntryID     = null;
                                XmlElement xmlStoreID     = null;
                                XmlElement xmlPath        = null;
                                XmlElement xmlDefaultID   = null;

                                string sDefaultID = null;

                                // A Folder with no children is rejected. Any missing EntryID,
                                // StoreID, Path or DefaultID is passed to Folder.Set as null.
                                if (xmlmFolder == null || xmlmFolder.Count == 0) throw new Exception("No Folder Elements");

                                //       <EntryID>
                                if (xmlmFolder.TryGetValue(STR_ENTRYID, out xmlEntryID)) sEntryID = xmlEntryID.InnerText;

                                //       <StoreID>
                                if (xmlmFolder.TryGetValue(STR_STOREID, out xmlStoreID)) sStoreID = xmlStoreID.InnerText;

                                //       <Path>
                                if (xmlmFolder.TryGetValue(STR_PATH, out xmlPath))       sPath    = xmlPath.InnerText;

                                //       <DefaultID>
                                if (xmlmFolder.TryGetValue(STR_DEFAULTID, out xmlDefaultID))
                                {
                                    sDefaultID = xmlDefaultID.InnerText;
                                    eDFID = Wizard.Str2ERdoDefaultFolder(sDefaultID);
                                }

                                // The first Folder is applied at once, so the exception for a
                                // second Folder is thrown after the first one has been set.
                                if (i == 0)
                                {
                                    this.Folder.Set(sSessionName, sEntryID, sStoreID, sPath, eDFID);
                                }
                                else
                                {
                                    throw new Exception("Multi Folder Search is not implemented");
                                }
                            }
                        }
                    }

                    if (this.Folder.IsEmpty) throw new Exception("Folder is empty/invalid");
                }



                XmlElement xmlSearches = null;
                Dictionary<string, List<XmlElement>> xmmSearches = null;
                List<XmlElement> lstXmlElementSearch = null;

                int numSearches = 0;

                // Searches is required and must have children. If those children hold no Search
                // element, numSearches stays 0 and the count check after the loop fails.
                if (!xmlmProfile.TryGetValue(STR_SEARCHES, out xmlSearches)) throw new Exception("No Searches");

                xmmSearches = Globals.XmlElement_GetChildElements(xmlSearches);
                if (xmmSearches == null || xmmSearches.Count == 0) throw new Exception("Searches - no any items");

                if (xmmSearches.TryGetValue(STR_SEARCH, out lstXmlElementSearch))
                {
                    numSearches = lstXmlElementSearch == null ? 0 : lstXmlElementSearch.Count;
                }

                // Removes the single default search that Clear or the ItemType setter added, so
                // only the searches from the XML remain.
                this.Searches.Clear();

                for (int iSearch = 0; iSearch < numSearches; iSearch++)
                {
                    XmlElement xmlSearch = lstXmlElementSearch[iSearch];
                    Dictionary<string, XmlElement> xmlmSearch = Globals.XmlElement_GetUniqueChildElements(xmlSearch);

                    XmlElement xmlFilter = null;
                    XmlElement xmlSelected = null;
                    XmlElement xmlCustomProps = null;

                    EPropsSelected? peSelected = null;
                    EPropsetDR? pePropset = null;
                    EItemsFilter? peFilter = null;

                    CCompareProperties ccpCustomProps = null;

                    // A Search element with no children is rejected.
                    if (xmlmSearch == null || xmlmSearch.Count == 0) throw new Exception("Search - no child props");


                    // Selected is optional. Empty text gives no selection and no propset; unknown
                    // text or an unknown propset name fails.
                    if (xmlmSearch.TryGetValue(STR_SELECTED, out xmlSelected))
                    {
                        string s = xmlSelected.InnerText;
                        if (!Str2EPropsSelected(s, out peSelected, out pePropset))
                        {
                            throw new Exception("Search.Selected - invalid value");
                        }
                    }


                    // Filter is optional. An absent or empty Filter means All; unknown text fails.
                    if (xmlmSearch.TryGetValue(STR_FILTER, out xmlFilter))
                    {
                        string s = xmlFilter.InnerText;
                        peFilter = Str2EItemsFilter(s);
                        if (peFilter == null)
                        {
                            throw new Exception("Search.ItemsFilter - invalid value");
                        }
                    }


                    // CustomProps holds either plain PropKey elements or PropGroup elements;
                    // mixing the two is rejected below.
                    xmlmSearch.TryGetValue(STR_CUSTOM_PROPS, out xmlCustomProps);
                    if (xmlCustomProps != null)
                    {
                        Dictionary<string, List<XmlElement>> xmmSelectedProps = Globals.XmlElement_GetChildElements(xmlCustomProps);

                        List<XmlElement> lstPropKeys = null;
                        List<XmlElement> lstPropGroups = null;

                        int numCustomProps = 0;
                        int numCustomPropGroups = 0;

                        // Created whenever a CustomProps element exists, even if it turns out
                        // empty. The selection logic below counts it only when it holds
                        // properties.
                        ccpCustomProps = new CCompareProperties();

                        if (xmmSelectedProps != null)
                        {
                            xmmSelectedProps.TryGetValue(STR_PROP_KEY, out lstPropKeys);
                            if (lstPropKeys != null) numCustomProps = lstPropKeys.Count;

                            xmmSelectedProps.TryGetValue(STR_PROP_GROUP, out lstPropGroups);
                            if (lstPropGroups != null) numCustomPropGroups = lstPropGroups.Count;
                        }

                        if (numCustomProps != 0 || numCustomPropGroups != 0)
                        {
                            if (numCustomPropGroups > 0 && numCustomProps > 0)
                            {
                                throw new Exception("Search.CustomProps - invalid groups");
                            }

                            if (numCustomProps > 0)
                            {
                                Globals.Log.Assert(numCustomProps > 0 && numCustomPropGroups == 0, "CProfile.FromXmlElement", "941");
                                for (int i = 0; i < numCustomProps; i++)
                                {
                                    string skeyPropStrExt = lstPropKeys[i].InnerText;
                                    // The stored key has no item-type prefix, so the full key is
                                    // rebuilt as the item type key, a dot, then the stored text,
                                    // and looked up in PropsDR. A key that is unknown for this
                                    // item type fails loading.
                                    string skeyPropKeyReal = Props.ItemType2Key(this.ItemType) + "." + skeyPropStrExt;
                                    CCompareProperty cprop = PropsDR.GetProperty(skeyPropKeyReal);
                                    if (cprop == null)
                                    {
                                        throw new Exception(string.Format("Search.CustomProps - unknown prop \"{0}\"", skeyPropStrExt));
                                    }

                                    ccpCustomProps.Add(cprop);
                                }
                            }
                            else
                            {
                                Globals.Log.Assert(numCustomPropGroups > 0 && numCustomProps == 0, "CProfile.FromXmlElement", "962");
                                // Each PropGroup becomes a compare group numbered by its position,
                                // 0 for the first, and its keys are added with that number.
                                for (int g = 0; g < numCustomPropGroups; g++)
                                {
                                    XmlElement xmlOneGroup = lstPropGroups[g];
                                    Dictionary<string, List<XmlElement>> xmmOneGroup = Globals.XmlElement_GetChildElements(xmlOneGroup);
                                    if (xmmOneGroup != null)
                                    {
                                        // numCustomProps is still 0 on entry, because this branch
                                        // runs only when no plain keys were found. The empty-group
                                        // check below therefore fires when the first group has no
                                        // PropKey.
                                        xmmOneGroup.TryGetValue(STR_PROP_KEY, out lstPropKeys);
                                        if (lstPropKeys != null)
                                        {
                                            numCustomProps = lstPropKeys.Count;
                                        }
                                    }

                                    if (numCustomProps == 0)
                                    {
                                        throw new Exception("Search.CustomProps - empty group");
                                    }

                                    for (int i = 0; i < numCustomProps; i++)
                                    {
                                        string skeyPropStrExt = lstPropKeys[i].InnerText;
                                        string skeyPropKeyReal = Props.ItemType2Key(this.ItemType) + "." + skeyPropStrExt;
                                        CCompareProperty cprop = PropsDR.GetProperty(skeyPropKeyReal);
                                        if (cprop == null)
                                        {
                                            throw new Exception(string.Format("Search.CustomProps - unknown prop \"{0}\"", skeyPropStrExt));
                                        }

                                        // The second argument is the group's zero-based position
                                        // in the file.
                                        ccpCustomProps.Add(cprop, g);
                                    }
                                }
                            }
                        }
                    }

                    // The selection is settled in priority order: an explicit Selected value, then
                    // a propset, then non-empty custom properties, which imply Custom. A search
                    // with none of these fails. So a Search with only CustomProps and no Selected
                    // element loads as Custom.
                    CProfileSearch profilesearch = new CProfileSearch();
                    profilesearch.ItemsFilter = (peFilter == null) ? EItemsFilter.All : (EItemsFilter)peFilter;
                    if (peSelected != null)
                    {
                        profilesearch.Selected = (EPropsSelected)peSelected;
                    }
                    else if (pePropset != null)
                    {
                        profilesearch.Selected = EPropsSelected.Propset;
                    }
                    else if (ccpCustomProps != null && ccpCustomProps.Count > 0)
                    {
                        profilesearch.Selected = EPropsSelected.Custom;
                    }
                    else
                    {
                        throw new Exception("Invalid search - no selected & propset & custom props");
                    }

                    // Propset falls back to Default when the text named none, which includes every
                    // non-propset selection.
                    profilesearch.Propset = (pePropset == null) ? EPropsetDR.Default : (EPropsetDR)pePropset;
                    if (ccpCustomProps != null && ccpCustomProps.Count > 0)
                    {
                        // Custom properties are copied even when the selection is not Custom, so
                        // they are kept alongside a propset or default selection.
                        profilesearch.CustomProps.CopyFrom(ccpCustomProps);
                    }

                    // A Custom selection with no properties is rejected, for example Selected set
                    // to "CustomSelection" with no CustomProps element.
                    if (profilesearch.Selected == EPropsSelected.Custom)
                    {
                        if (profilesearch.CustomProps.Count == 0)
                        {
                            throw new Exception("Invalid search - selected empties custom props");
                        }
                    }

                    this.Searches.Add(profilesearch);
                }

                if (this.Searches.Count == 0)
                {
                    throw new Exception("Searches - empty/invalid");
                }



                //<DayRange>
                XmlElement xmlDayRange = null;
                // A missing or empty DayRange element gives null. Otherwise the text must parse as
                // a non-negative int: "30" gives 30, while "-1" or "abc" fails.
                uint? peDayRange = null;
                if (xmlmProfile.TryGetValue(STR_DAY_RANGE, out xmlDayRange))
                {
                    string sDayRange = xmlDayRange.InnerText;
                    int nDayRange = 0;
                    if (string.IsNullOrEmpty(sDayRange))
                    {
                        peDayRange = null;
                    }
                    else
                    {
                        if (!int.TryParse(sDayRange, out nDayRange))
                        {
                            throw new Exception("Invalid DayRange");
                        }
                        else if (nDayRange < 0)
                        {
                            throw new Exception("Negative DayRange");
                        }
                        else
                        {
                            peDayRange = (uint)nDayRange;
                        }
                    }
                }

                // Assigned even when the element is absent, which keeps the null set by Clear.
                this.DayRange = peDayRange;
                //</DayRange>


                //<OriginalDefinition>
                XmlElement xmlOD = null;
                // OriginalDefinition is optional; without it the definition stays MostFilled, as
                // Clear set it, and no field value is read.
                if (xmlmProfile.TryGetValue(STR_OD, out xmlOD))
                {
                    Dictionary<string, XmlElement> xmmOD = Globals.XmlElement_GetUniqueChildElements(xmlOD);

                    XmlElement xmlOD_Value = null;
                    EProfileOriginalDefinition? eOD = null;

                    XmlElement xmlOD_FV = null;

                    if (xmmOD != null)
                    {
                        xmmOD.TryGetValue(STR_OD_VALUE, out xmlOD_Value);
                        xmmOD.TryGetValue(STR_OD_FV, out xmlOD_FV);
                    }


                    // An empty Value leaves the definition unchanged; unknown text fails.
                    if (xmlOD_Value != null)
                    {
                        string s = xmlOD_Value.InnerText;
                        if (!string.IsNullOrEmpty(s))
                        {
                            eOD = Str2EOD(s);
                            if (eOD == null)
                            {
                                throw new Exception("Invalid Original Definition");
                            }
                        }
                    }

                    if (eOD != null) this.OriginalDefinition =(EProfileOriginalDefinition) eOD;



                    // A FieldValue needs a PropKey that resolves, with the item-type prefix added,
                    // to a property whose MAPI type MapiType2EFieldValueType supports. PropValue
                    // is optional, and empty text gives a null value.
                    if (xmlOD_FV != null)
                    {
                        Dictionary<string, XmlElement> xmmOD_FV = Globals.XmlElement_GetUniqueChildElements(xmlOD_FV);
                        XmlElement xmlOD_PropKey = null;
                        XmlElement xmlOD_PropValue = null;

                        string sOD_PropKey = null;
                        string sOD_PropValue = null;

                        CCompareProperty cprop = null;

                        EProfileFieldValueType? eOD_PropType = null;
                        object objValue = null;

                        if (xmmOD_FV != null)
                        {
                            xmmOD_FV.TryGetValue(STR_OD_FV_PROP_KEY, out xmlOD_PropKey);
                            xmmOD_FV.TryGetValue(STR_OD_FV_PROP_VALUE, out xmlOD_PropValue);
                        }

                        if (xmlOD_PropKey == null)
                        {
                            throw new Exception("No OD.FieldValue.Key");
                        }
                        
                        sOD_PropKey = xmlOD_PropKey.InnerText;
                        if (string.IsNullOrEmpty(sOD_PropKey))
                        {
                            throw new Exception("Empty OD.FieldValue.Key");
                        }

                        sOD_PropKey = Props.ItemType2Key(this.ItemType) + "." + sOD_PropKey;
                        cprop = PropsDR.GetProperty(sOD_PropKey);
                        if (cprop == null)
                        {
                            throw new Exception("Invalid OD.FieldValue.Key");
                        }

                        // The property's MAPI type, not any text in the file, decides how
                        // PropValue is parsed.
                        eOD_PropType = MapiType2EFieldValueType(cprop.MAPIType);
                        if (eOD_PropType == null)
                        {
                            throw new Exception("Invalid OD.FieldValue.Key.Type");
                        }

                        if (xmlOD_PropValue != null)
                        {
                            sOD_PropValue = xmlOD_PropValue.InnerText;
                            if (string.IsNullOrEmpty(sOD_PropValue))
                            {
                                objValue = null;
                            }
                            else
                            {
                                // Text that does not parse for the type also gives null, because
                                // InnerStr2FieldValue returns null rather than throwing.
                                objValue= InnerStr2FieldValue(sOD_PropValue, (EProfileFieldValueType)eOD_PropType);
                            }
                        }

                        // The full prefixed key of the property is stored, not the shorter text
                        // from the XML.
                        this.FieldValue.Key = cprop.Key;
                        this.FieldValue.SetValue(objValue, (EProfileFieldValueType)eOD_PropType);
                    }

                    // Checked only when the OriginalDefinition element exists; IsValidEx at the
                    // end checks the same condition for every profile.
                    if (this.OriginalDefinition == EProfileOriginalDefinition.FieldValue && !this.FieldValue.IsValid)
                    {
                        throw new Exception("Invalid OD.FieldValue");
                    }
                }
                //</OriginalDefinition>

                //<SearchDL>
                if (this.ItemType == rdoItemType.olContactItem)
                {
                    // Read only for contacts; when it is absent, SearchDL keeps the true set by
                    // Clear. Str2Bool accepts "1", "0", "true", "false" or any integer.
                    XmlElement xmlSDL = null;
                    if (xmlmProfile.TryGetValue(STR_SEARCH_DL, out xmlSDL))
                    {
                        string sDL = xmlSDL.InnerText;
                        bool? peDL = Str2Bool(sDL);
                        if (peDL == null)
                        {
                            throw new Exception("Invalid SearchDL");
                        }
                        this.SearchDL= (bool)peDL;
                    }
                }
                //</SearchDL>

                //<CompareAlgorithm>
                XmlElement xmlCompAlg = null;
                // An absent CompareAlgorithm element leaves Similar, as Clear set it.
                if (xmlmProfile.TryGetValue(STR_COMPARE_ALGORITHM, out xmlCompAlg))
                {
                    string sCompAlg = xmlCompAlg.InnerText;
                    ECompareAlgorithm? peAlg = Str2ECompareAlgorithm(sCompAlg);
                    if (peAlg == null)
                    {
                        throw new Exception("Invalid CompareAlgorithm");
                    }
                    this.CompareAlgorithm = (ECompareAlgorithm)peAlg;
                }
                //</CompareAlgorithm>

                //<Exceptions>
                XmlElement xmlEx = null;
                // Each Exception text must match an enum name exactly, including case. Entries are
                // appended in file order, and duplicates are kept.
                if (xmlmProfile.TryGetValue(STR_EXCEPTIONS, out xmlEx))
                {
                    Dictionary<string, List<XmlElement>> xmmEx = Globals.XmlElement_GetChildElements(xmlEx);
                    List<XmlElement> lstEx = null;
                    int numEx = 0;

                    if (xmmEx != null && xmmEx.Count > 0 && xmmEx.TryGetValue(STR_EXCEPTION, out lstEx))
                    {
                        numEx = lstEx == null ? 0 : lstEx.Count;
                    }

                    for (int i = 0; i < numEx; i++)
                    {
                        XmlElement xmlOneEx = lstEx[i];
                        string sOneEx = xmlOneEx.InnerText;

                        ECompareLibException? peOneEx = Str2ECompareLibException(sOneEx);
                        if (peOneEx == null)
                        {
                            throw new Exception("Invalid exception: " + sOneEx);
                        }

                        this.Exceptions.Add((ECompareLibException)peOneEx);
                    }
                }
                //</Exceptions>

                string sInvalidReason = null;
                // Final cross-check, using the flags as adjusted above. A resolved folder is not
                // required here, so a non-empty but unresolved folder still loads.
                if (!IsValidEx(out sInvalidReason, eFlags, false))
                {
                    throw new Exception("Invalid profile: " + (sInvalidReason ?? string.Empty));
                }

                return true;
            }
            catch (Exception ex)
            {
                // Every failure above, including exceptions thrown inside helpers, ends here: it
                // is logged with its message, and the method returns false instead of throwing.
                Globals.Log.Error("CProfile.FromXmlElement", ex);
                return false;
            }
        }

        //
        // Helper functions
        //
        private static string EPropsetDR2Str(EPropsetDR e)
        {
            // Gives the propset name that follows "Propset:"; an unlisted value asserts and
            // returns null.
            switch (e)
            {
                case EPropsetDR.Default          : return "Default";
                case EPropsetDR.Mails_Out        : return "Mails.Out";

                case EPropsetDR.Appointments_NonAlldaylike: return "Appointments.NonAlldaylike";
                case EPropsetDR.Appointments_Alldaylike   : return "Appointments.Alldaylike";
            }

            Globals.Log.Assert(false, MODULENAME, "1623");
            return null;
        }

        /// <summary>
        /// Parses a propset name ignoring case. Empty or unknown text gives null, and unknown text
        /// is also logged.
        /// </summary>
        private static EPropsetDR? Str2EPropsetDR(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;

            if (string.Compare(s, "Default", true) == 0) return EPropsetDR.Default;
            if (string.Compare(s, "Mails.Out", true) == 0) return EPropsetDR.Mails_Out;

            if (string.Compare(s, "Appointments.NonAlldaylike", true) == 0) return EPropsetDR.Appointments_NonAlldaylike;
            if (string.Compare(s, "Appointments.Alldaylike",    true) == 0) return EPropsetDR.Appointments_Alldaylike;

            Globals.Log.Error(MODULENAME, 0, "invalid value:" + s);
            return null;
        }

        /// <summary>
        /// Builds the Selected text: "Propset:" plus the propset name for Propset, otherwise a
        /// fixed word for Custom, DefaultDK or AllDK. An unlisted value asserts and falls back to
        /// the enum name, which Str2EPropsSelected rejects.
        /// </summary>
        private static string EPropsSelected2Str(EPropsSelected eSelected, EPropsetDR? pePropset)
        {
            switch (eSelected)
            {
                case EPropsSelected.Propset: return "Propset:" + EPropsetDR2Str((EPropsetDR)pePropset);
                case EPropsSelected.Custom: return STR_CUSTOM_PROPS;
                case EPropsSelected.DefaultDK: return STR_DEFAULT_DK_PROPS;
                case EPropsSelected.AllDK: return STR_ALL_DK_PROPS;
            }

            Globals.Log.Assert(false, MODULENAME, "1623");
            return eSelected.ToString();
        }

        /// <summary>
        /// Returns false only for text it cannot map. Empty text returns true with both outputs
        /// null, and FromXmlElement then decides the selection from the custom properties.
        /// </summary>
        private static bool Str2EPropsSelected(string s, out EPropsSelected? peSelected, out EPropsetDR? pePropset)
        {
            peSelected = null;
            pePropset = null;

            if (string.IsNullOrEmpty(s)) return true;

            if (string.Compare(s, STR_CUSTOM_PROPS, true) == 0)
            {
                peSelected = EPropsSelected.Custom;
                return true;
            }

            if (string.Compare(s, STR_DEFAULT_DK_PROPS, true) == 0)
            {
                peSelected = EPropsSelected.DefaultDK;
                return true;
            }

            if (string.Compare(s, STR_ALL_DK_PROPS, true) == 0)
            {
                peSelected = EPropsSelected.AllDK;
                return true;
            }

            if (s.StartsWith("Propset:", StringComparison.OrdinalIgnoreCase))
            {
                peSelected = EPropsSelected.Propset;
                // STR_PROPSET.Length+1 is 8, the length of "Propset:", so
                // "Propset:Appointments.Alldaylike" yields Appointments_Alldaylike. An unknown
                // name leaves the selection as Propset but returns false.
                pePropset  = Str2EPropsetDR(s.Substring(STR_PROPSET.Length+1));
                return (pePropset != null);
            }

            return false;
        }

        /// <summary>
        /// Filter names drop the "Appointments." prefix that the propset names use. Unlisted values
        /// are logged and written by enum name, which the reader rejects.
        /// </summary>
        public static string EItemsFilter2Str(EItemsFilter eFilter)
        {
            switch (eFilter)
            {
                case EItemsFilter.All                   : return "All";
                case EItemsFilter.Appointments_NonAlldaylike: return "NonAlldaylike";
                case EItemsFilter.Appointments_Alldaylike   : return "Alldaylike";
            }

            Globals.Log.Error("CProfile.EItemsFilter2Str", 0, "invalid value:" + eFilter.ToString());
            return eFilter.ToString();
        }

        /// <summary>
        /// Empty text counts as All, so a blank Filter element loads the same as a missing one.
        /// </summary>
        private static EItemsFilter? Str2EItemsFilter(string sFilter)
        {
            if (string.IsNullOrEmpty(sFilter) || string.Compare(sFilter, "All", true) == 0)
                return EItemsFilter.All;

            if (string.Compare(sFilter, "NonAlldaylike", true) == 0)
                return EItemsFilter.Appointments_NonAlldaylike;

            if (string.Compare(sFilter, "Alldaylike", true) == 0)
                return EItemsFilter.Appointments_Alldaylike;

            Globals.Log.Error("CProfile.Str2EItemsFilter", 0, "invalid value:" + sFilter);
            return null;
        }

        /// <summary>
        /// The None alias has the same value as MostFilled and so is written as "MostFilled".
        /// </summary>
        public static string EOD2Str(EProfileOriginalDefinition eOD)
        {
            switch (eOD)
            {
                case EProfileOriginalDefinition.MostFilled: return "MostFilled";
                case EProfileOriginalDefinition.Oldest: return "Oldest";
                case EProfileOriginalDefinition.LongerValues: return "LongerValues";
                case EProfileOriginalDefinition.LastModified: return "LastModified";
                case EProfileOriginalDefinition.Largest: return "Largest";
                case EProfileOriginalDefinition.FieldValue: return STR_OD_FV;
                case EProfileOriginalDefinition.AppointmentsDR: return "AppointmentsDR";
                case EProfileOriginalDefinition.CRM: return "CRM";
            }

            Globals.Log.Error("CProfile.EOD2Str", 0, "invalid value:" + eOD.ToString());
            return eOD.ToString();
        }

        /// <summary>
        /// Case-insensitive inverse of EOD2Str. Empty text gives null without logging;
        /// FromXmlElement skips empty text before calling this.
        /// </summary>
        private static EProfileOriginalDefinition? Str2EOD(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;

            if (string.Compare(s, "MostFilled", true) == 0) return EProfileOriginalDefinition.MostFilled;
            if (string.Compare(s, "Oldest", true) == 0) return EProfileOriginalDefinition.Oldest;
            if (string.Compare(s, "LongerValues", true) == 0) return EProfileOriginalDefinition.LongerValues;
            if (string.Compare(s, "LastModified", true) == 0) return EProfileOriginalDefinition.LastModified;
            if (string.Compare(s, "Largest", true) == 0) return EProfileOriginalDefinition.Largest;
            if (string.Compare(s, STR_OD_FV, true) == 0) return EProfileOriginalDefinition.FieldValue;
            if (string.Compare(s, "AppointmentsDR", true) == 0) return EProfileOriginalDefinition.AppointmentsDR;
            if (string.Compare(s, "CRM", true) == 0) return EProfileOriginalDefinition.CRM;

            Globals.Log.Error("CProfile.EItemsFilter2Str", 0, "invalid value:" + s);
            return null;
        }

        /// <summary>
        /// Type names for EProfileFieldValueType; unlisted values are logged and fall back to the
        /// enum name.
        /// </summary>
        private static string EFieldValueType2Str(EProfileFieldValueType e)
        {
            switch (e)
            {
                case EProfileFieldValueType.ptBoolean: return "Boolean";
                case EProfileFieldValueType.ptShort: return "Short";
                case EProfileFieldValueType.ptLong: return "Long";
                case EProfileFieldValueType.ptDouble: return "Double";
                case EProfileFieldValueType.ptDateTime: return "DateTime";
                case EProfileFieldValueType.ptString: return "String";
            }

            Globals.Log.Error("CProfile.EFieldValueType2Str", 0, "invalid value:" + e.ToString());
            return e.ToString();
        }

        /// <summary>
        /// Case-insensitive inverse of EFieldValueType2Str; empty or unknown text gives null.
        /// </summary>
        private static EProfileFieldValueType? Str2EFieldValueType(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;

            if (string.Compare(s, "Boolean", true) == 0) return EProfileFieldValueType.ptBoolean;
            if (string.Compare(s, "Short", true) == 0) return EProfileFieldValueType.ptShort;
            if (string.Compare(s, "Long", true) == 0) return EProfileFieldValueType.ptLong;
            if (string.Compare(s, "Double", true) == 0) return EProfileFieldValueType.ptDouble;
            if (string.Compare(s, "DateTime", true) == 0) return EProfileFieldValueType.ptDateTime;
            if (string.Compare(s, "String", true) == 0) return EProfileFieldValueType.ptString;

            Globals.Log.Error("CProfile.Str2EFieldValueType", 0, "invalid value:" + s);
            return null;
        }

        /// <summary>
        /// Maps a MAPI property type to the value type of an original-definition field. All four
        /// string types, single- and multi-valued, become ptString. Any other type gives null,
        /// which makes FromXmlElement reject the field's key.
        /// </summary>
        private static EProfileFieldValueType? MapiType2EFieldValueType(int nType)
        {
            if (nType == PropertyType.PT_BOOLEAN) return EProfileFieldValueType.ptBoolean;
            if (nType == PropertyType.PT_I2) return EProfileFieldValueType.ptShort;
            if (nType == PropertyType.PT_I4) return EProfileFieldValueType.ptLong;
            if (nType == PropertyType.PT_DOUBLE) return EProfileFieldValueType.ptDouble;
            if (nType == PropertyType.PT_SYSTIME) return EProfileFieldValueType.ptDateTime;
            if (nType == PropertyType.PT_STRING8) return EProfileFieldValueType.ptString;
            if (nType == PropertyType.PT_MV_STRING8) return EProfileFieldValueType.ptString;
            if (nType == PropertyType.PT_UNICODE) return EProfileFieldValueType.ptString;
            if (nType == PropertyType.PT_MV_UNICODE) return EProfileFieldValueType.ptString;

            return null;
        }

        /// <summary>
        /// Booleans become "1" or "0" and doubles the en-US decimal text. Date-times are converted
        /// to UTC and written with milliseconds and a trailing Z. Integers and strings are written
        /// as they are, and null becomes empty text.
        /// </summary>
        private static string FieldValue2InnerStr(object value, EProfileFieldValueType eType)
        {
            if (value == null) return string.Empty;

            switch (eType)
            {
                case EProfileFieldValueType.ptBoolean: return Bool2Str((bool)value);
                case EProfileFieldValueType.ptShort: return value.ToString();
                case EProfileFieldValueType.ptLong: return value.ToString();
                case EProfileFieldValueType.ptDouble: return Double2Str((double)value);
                case EProfileFieldValueType.ptDateTime: return DateTime2Str(((DateTime)value).ToUniversalTime(), true);
                case EProfileFieldValueType.ptString: return (string)value;
            }

            Globals.Log.Error("CProfile.FieldValue2InnerStr", 0, "invalid type:" + eType.ToString());
            return value.ToString();
        }

        /// <summary>
        /// Inverse of FieldValue2InnerStr for the type taken from the property. A parse failure
        /// returns null instead of throwing, and an empty nullable result from Str2Bool, Str2Double
        /// or Str2DateTime boxes to null.
        /// </summary>
        private static object InnerStr2FieldValue(string sValue, EProfileFieldValueType eType)
        {
            if (string.IsNullOrEmpty(sValue)) return null;

            switch (eType)
            {
                // Accepts the "1" and "0" written by Bool2Str, plus true, false and other
                // integers.
                case EProfileFieldValueType.ptBoolean:
                    return Str2Bool(sValue);

                case EProfileFieldValueType.ptShort:
                {
                    short nValue;
                    // ptShort must fit Int16, so "40000" gives null; ptLong below parses as Int32.
                    if (short.TryParse(sValue, out nValue)) return nValue;
                    return null;
                }

                case EProfileFieldValueType.ptLong:
                {
                    int nValue;
                    if (int.TryParse(sValue, out nValue)) return nValue;
                    return null;
                }

                case EProfileFieldValueType.ptDouble:
                    return Str2Double(sValue);

                case EProfileFieldValueType.ptDateTime:
                    return Str2DateTime(sValue);

                case EProfileFieldValueType.ptString:
                    return sValue;

            }

            Globals.Log.Error("CProfile.FieldValue2InnerStr", 0, "invalid type:" + eType.ToString());
            return null;
        }

        /// <summary>
        /// Writes "1" or "0" rather than true or false; Str2Bool accepts both forms.
        /// </summary>
        public static string Bool2Str(bool bValue)
        {
            return bValue ? "1" : "0";
        }

        /// <summary>
        /// Returns null for empty or unparsable text. Any nonzero integer means true, so "2" gives
        /// true and "yes" gives null.
        /// </summary>
        public static bool? Str2Bool(string sValue)
        {
            int value = 0;
            if (string.IsNullOrEmpty(sValue)) return null;
            if (string.Compare(sValue, "true", true) == 0) return true;
            if (string.Compare(sValue, "false", true) == 0) return false;
            if (int.TryParse(sValue, out value))
            {
                return (value != 0);
            }

            return null;
        }


        /// <summary>
        /// A fixed culture keeps the decimal separator a dot whatever the user's locale, so 1.5 is
        /// written and read as "1.5".
        /// </summary>
        static System.Globalization.CultureInfo CultureEnUs = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");

        /// <summary>
        /// The default form is en-US decimal text, which FieldValue2InnerStr uses. The hex form
        /// writes "0x" and the 16 hex digits of the IEEE 754 bit pattern, which keeps the exact
        /// value.
        /// </summary>
        static private string Double2Str(double dbl, bool bHexFormat=false)
        {
            if (!bHexFormat)
            {
                return dbl.ToString(CultureEnUs);
            }

            return string.Format("0x{0:X16}", System.BitConverter.DoubleToInt64Bits(dbl));
        }

        /// <summary>
        /// Accepts both Double2Str forms: decimal text parsed with CultureEnUs, or "0x" followed by
        /// hex digits turned back into the double's bits, so "0x3FF0000000000000" gives 1.0. A bare
        /// "0x" or bad digits give null.
        /// </summary>
        static private double? Str2Double(string s)
        {
            if (s == null) return null;
            s = s.Trim();
            if (s.Length == 0) return null;

            if (!s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                double d;
                if (!double.TryParse(s, System.Globalization.NumberStyles.Float, CultureEnUs, out d)) return null;
                return d;
            }

            if (s.Length == 2) return null;
            s = s.Substring(2);

            {
                long lHexVal;
                if (!long.TryParse(s, System.Globalization.NumberStyles.HexNumber, null, out lHexVal)) return null;

                return System.BitConverter.Int64BitsToDouble(lHexVal);
            }
        }

        /// <summary>
        /// Writes YYYY-MM-DDTHH:NN, then :SS and .MMM when enabled (milliseconds only together with
        /// seconds), then Z when bUTC is set. No conversion happens here, so with bUTC the caller
        /// must pass a time that is already in UTC.
        /// </summary>
        static private string DateTime2Str(DateTime dt, bool bUTC, bool bSeconds = true, bool bMilliseconds = true)
        {
            return string.Format("{0:D4}-{1:D2}-{2:D2}T{3:D2}:{4:D2}{5}{6}{7}",
                    dt.Year, dt.Month, dt.Day, // YYYY-MM-DD
                    dt.Hour, dt.Minute,        // HH:NN
                    bSeconds ? string.Format(":{0:D2}", dt.Second) : string.Empty,
                    bSeconds && bMilliseconds ? string.Format(".{0:D3}", dt.Millisecond) : string.Empty,
                    bUTC ? "Z" : "");

        }

        /// <summary>
        /// Parses the DateTime2Str layout, ignoring case because the text is upper-cased first. A
        /// trailing Z marks UTC, and the result is then converted to local time. Returns null for
        /// any malformed part and, after logging, for values that DateTime rejects, such as month
        /// 13.
        /// </summary>
        static private DateTime? Str2DateTime(string s)
        {
        /*★<DateTime>*/
            bool        bUTC           = false;
            int         i_TPos         = -1;//  YYYY-MM-DD(T)HH:NN(:SS)(.MMM)(Z)
            string      sDate          = null;
            string      sTime          = null;
            int         nDateYear      = 0;//  YYYY-MM-DD
            int         nDateMonth     = 0;
            int         nDateDay       = 0;
            int         nTimeHours     = 0;//  HH:NN
            int         nTimeMinutes   = 0;
            int         nTimeSeconds   = 0;//(:SS)
            int         nTimeMSeconds  = 0;//(:MMM)
        /*★</DateTime>*/
            if (s == null) return null;
            s = s.Trim();
            if (s.Length == 0) return null;


            s = s.ToUpper();

            /*★<UTC>*/
            if (s.EndsWith("Z"))
            {
                bUTC = true;
                // A lone "Z" leaves nothing to parse.
                if (s.Length == 1) return null;

                s = s.Substring(0, s.Length - 1);
            }
            /*★</UTC>*/

            /*★<DATE-TIME>*/
            i_TPos = s.IndexOf('T');
            // Splits at the first T. Without a T the whole text is the date; a leading or trailing
            // T leaves the date or the time empty.
            if (i_TPos < 0)
            {
                sDate = s;
            }
            else
            {
                if (i_TPos > 0) sDate = s.Substring(0, i_TPos);
                if (i_TPos < s.Length - 1) sTime = s.Substring(i_TPos + 1);
            }

            /*★<Date>*/
            if (!string.IsNullOrEmpty(sDate))
            {
                // The date must split on dashes into exactly three integers, so extra dashes or a
                // negative year fail.
                string[] arrDate = sDate.Split('-');
                if (arrDate.Length != 3) return null;

                if (!int.TryParse(arrDate[0], out nDateYear) ||
                    !int.TryParse(arrDate[1], out nDateMonth) ||
                    !int.TryParse(arrDate[2], out nDateDay))
                {
                    return null;
                }
            }
            /*★</Date>*/

            /*★<Time>*/
            if (!string.IsNullOrEmpty(sTime))
            {
                string[] arrTime = null;
                string sTimeMSeconds = null;

                // Milliseconds are read as a plain integer after the dot, so the writer's ".045"
                // gives 45; a dot with nothing after it gives 0.
                int iDotPos = sTime.IndexOf('.');
                if (iDotPos >=0)
                {
                    if (iDotPos + 1 < sTime.Length)
                    {
                        sTimeMSeconds = sTime.Substring(iDotPos + 1);
                    }

                    // A dot at the very start of the time leaves no hours and minutes, which
                    // fails.
                    sTime = (iDotPos == 0) ? string.Empty : sTime.Substring(0, iDotPos);
                    if (string.IsNullOrEmpty(sTime))
                    {
                        return null;
                    }
                }

                arrTime = sTime.Split(':');

                // Without a dot the time may be HH:NN or HH:NN:SS; with a dot the seconds are
                // required.
                if (iDotPos < 0)
                {
                    if (arrTime.Length != 2 && arrTime.Length != 3)
                    {
                        return null;
                    }
                }
                else
                {
                    if (arrTime.Length != 3)
                    {
                        return null;
                    }
                }

                if (!int.TryParse(arrTime[0], out nTimeHours) ||
                    !int.TryParse(arrTime[1], out nTimeMinutes))
                {
                    return null;
                }

                if (arrTime.Length > 2)
                {
                    if (!int.TryParse(arrTime[2], out nTimeSeconds))
                    {
                        return null;
                    }

                    if (!string.IsNullOrEmpty(sTimeMSeconds) &&
                        !int.TryParse(sTimeMSeconds, out nTimeMSeconds))
                    {
                        return null;
                    }
                }
            }
            /*★</Time>*/
            /*★</DATE-TIME>*/

            if (string.IsNullOrEmpty(sDate) && string.IsNullOrEmpty(sTime)) return null;

            /*★<Value>*/
            try
            {
                // A date without a time gives midnight. A time without a date leaves year, month
                // and day at 0, which the constructor rejects, so the catch returns null.
                DateTime dt = new DateTime(nDateYear, nDateMonth, nDateDay,
                                           nTimeHours, nTimeMinutes, nTimeSeconds, nTimeMSeconds);
                // The new value has unspecified kind, which ToLocalTime treats as UTC, so text
                // written by FieldValue2InnerStr comes back in local time.
                if (bUTC) dt = dt.ToLocalTime();
                return dt;
            }
            catch(Exception ex)
            {
                Globals.Log.Error("CProfile.Str2DateTime", ex, s);
                return null;
            }
            /*★</Value>*/
        }

        /// <summary>
        /// Names for the two algorithms; other values are logged and written by enum name, which
        /// the reader rejects.
        /// </summary>
        public static string ECompareAlgorithm2Str(ECompareAlgorithm e)
        {
            switch (e)
            {
                case ECompareAlgorithm.Similar: return "Similar";
                case ECompareAlgorithm.Identical: return "Identical";
            }

            Globals.Log.Error("CProfile.ECompareAlgorithm2Str", 0, "invalid value:" + e.ToString());
            return e.ToString();
        }

        /// <summary>
        /// Case-insensitive; empty or unknown text gives null, which makes FromXmlElement fail.
        /// </summary>
        private static ECompareAlgorithm? Str2ECompareAlgorithm(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;

            if (string.Compare(s, "Similar", true) == 0) return ECompareAlgorithm.Similar;
            if (string.Compare(s, "Identical", true) == 0) return ECompareAlgorithm.Identical;

            Globals.Log.Error("CProfile.Str2ECompareAlgorithm", 0, "invalid value:" + s);
            return null;
        }

        /// <summary>
        /// Each exception is written under its exact enum name; unlisted values are logged and also
        /// written by enum name.
        /// </summary>
        private static string ECompareLibException2Str(ECompareLibException e)
        {
            switch (e)
            {
                case ECompareLibException.ApntSubject                : return "ApntSubject"                ;
                case ECompareLibException.ContCompanyContact         : return "ContCompanyContact"         ;
                case ECompareLibException.ContFirstLastOnDiffSides   : return "ContFirstLastOnDiffSides"   ;
                case ECompareLibException.ContFirstLast              : return "ContFirstLast"              ;
                case ECompareLibException.TaskSubjectEmptyOnOneSide  : return "TaskSubjectEmptyOnOneSide"  ;
                case ECompareLibException.TaskStartAndDueOnDiffSides : return "TaskStartAndDueOnDiffSides" ;
                case ECompareLibException.MailSubjectEmptyOnOneSide  : return "MailSubjectEmptyOnOneSide"  ;
                case ECompareLibException.JrnlSubjectEmptyOnOneSide  : return "JrnlSubjectEmptyOnOneSide"  ;
                case ECompareLibException.JrnlSubjectEmptyOnBothSides: return "JrnlSubjectEmptyOnBothSides";
            }

            Globals.Log.Error("CProfile.ECompareLibException2Str", 0, "invalid value:" + e.ToString());
            return e.ToString();
        }

        /// <summary>
        /// Unlike the other parsers here, this comparison is case-sensitive, so "apntsubject" is
        /// logged, gives null, and makes FromXmlElement fail.
        /// </summary>
        private static ECompareLibException? Str2ECompareLibException(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;

            if (string.Compare(s,  "ApntSubject"                ) == 0) return ECompareLibException.ApntSubject;
            if (string.Compare(s,  "ContCompanyContact"         ) == 0) return ECompareLibException.ContCompanyContact;
            if (string.Compare(s,  "ContFirstLastOnDiffSides"   ) == 0) return ECompareLibException.ContFirstLastOnDiffSides;
            if (string.Compare(s,  "ContFirstLast"              ) == 0) return ECompareLibException.ContFirstLast;
            if (string.Compare(s,  "TaskSubjectEmptyOnOneSide"  ) == 0) return ECompareLibException.TaskSubjectEmptyOnOneSide;
            if (string.Compare(s,  "TaskStartAndDueOnDiffSides" ) == 0) return ECompareLibException.TaskStartAndDueOnDiffSides;
            if (string.Compare(s,  "MailSubjectEmptyOnOneSide"  ) == 0) return ECompareLibException.MailSubjectEmptyOnOneSide;
            if (string.Compare(s,  "JrnlSubjectEmptyOnOneSide"  ) == 0) return ECompareLibException.JrnlSubjectEmptyOnOneSide;
            if (string.Compare(s,  "JrnlSubjectEmptyOnBothSides") == 0) return ECompareLibException.JrnlSubjectEmptyOnBothSides;

            Globals.Log.Error("CProfile.Str2ECompareLibException", 0, "invalid value:" + s);
            return null;
        }
    }
}
