/*
 * Declares the contact-merge enumerations and an interface for reading and writing multi-valued
 * contact properties: phones by kind, addresses, three e-mail slots and the title. RdoContactProps
 * implements it over one Redemption RDOContactItem. It passes phones and addresses to the shared
 * MergeDR read and write helpers, and maps e-mail slots 1 to 3 onto the item's Email1 to Email3
 * properties. Done drops the held item reference.
 */
namespace DuplicateRemover {
using System;
using Redemption;

internal static partial class MergeDR {
    public enum EContactType {
        ctEmptyContact = 0,
        ctPersonalContact = 1,
        ctCompanyContact = 2,
    }

    enum EMergeLogAction {
        mlaSet = 0,
        mlaReplace = 1,
        mlaLeave = 2,
        mlaMerge = 3,
        mlaConflict = 4,
    }

    /// <summary>
    /// Values are powers of two so they can be combined, e.g. mlfDontQuoteV1 | mlfForceMultiline is
    /// 9.
    /// </summary>
    enum EMergeLogActionFlags {
        mlfDefault = 0,
        mlfDontQuoteV1 = 1,
        mlfDontQuoteV2 = 2,
        mlfDontQuoteV3 = 4,
        mlfForceMultiline = 8,
    }

    // Access to the multi-valued contact properties
    private interface IContactProps {
        string ReadPhone(EContactPhoneProp nPhone);
        void WritePhone(EContactPhoneProp nPhone, string value);
        TContactAddress ReadAddress(EContactAddressProp nAddress);
        void WriteAddress(EContactAddressProp nAddress, TContactAddress value);
        /// <summary>
        /// The email index is 1-based: the shown implementation accepts 1 to 3 and throws for any
        /// other value.
        /// </summary>
        TContactEmail ReadEmail(int iEmail);
        void WriteEmail(int iEmail, TContactEmail value);
        string Title { get; set; }
    }

    private class RdoContactProps : IContactProps {
        private RDOContactItem m_oContact;

        public RdoContactProps(RDOContactItem oContact) {
            m_oContact = oContact;
        }

        public void Done() {
            m_oContact = null;
        }

        string IContactProps.ReadPhone(EContactPhoneProp nPhone) {
            return MergePropContactPhones_Read(m_oContact, nPhone);
        }

        void IContactProps.WritePhone(EContactPhoneProp nPhone, string value) {
            MergePropContactPhones_Write(m_oContact, nPhone, value);
        }

        TContactAddress IContactProps.ReadAddress(EContactAddressProp nAddress) {
            // A new TContactAddress is filled by the helper and returned, so every call gives the
            // caller its own object.
            TContactAddress oAddress = new TContactAddress();
            MergePropContactAddresses_Read(m_oContact, nAddress, oAddress);
            return oAddress;
        }

        void IContactProps.WriteAddress(EContactAddressProp nAddress, TContactAddress value) {
            MergePropContactAddresses_Write(m_oContact, nAddress, value, true, true);
        }

        TContactEmail IContactProps.ReadEmail(int iEmail) {
            TContactEmail oEmail = new TContactEmail();
            switch (iEmail) {
            case 1:
                // Each read goes through SafeString. Type, display name and entry ID are read only
                // when IsEmptyString reports a non-empty address; otherwise they keep their ""
                // defaults.
                oEmail.sEmailAddress    = SafeString(m_oContact.Email1Address);
                if (!IsEmptyString(oEmail.sEmailAddress)) {
                    oEmail.sEmailAddressType    = SafeString(m_oContact.Email1AddressType);
                    oEmail.sEmailDisplayName    = SafeString(m_oContact.Email1DisplayName);
                    oEmail.sEmailEntryID        = SafeString(m_oContact.Email1EntryID);
                }
                break;
            case 2:
                oEmail.sEmailAddress    = SafeString(m_oContact.Email2Address);
                if (!IsEmptyString(oEmail.sEmailAddress)) {
                    oEmail.sEmailAddressType    = SafeString(m_oContact.Email2AddressType);
                    oEmail.sEmailDisplayName    = SafeString(m_oContact.Email2DisplayName);
                    oEmail.sEmailEntryID        = SafeString(m_oContact.Email2EntryID);
                }
                break;
            case 3:
                oEmail.sEmailAddress    = SafeString(m_oContact.Email3Address);
                if (!IsEmptyString(oEmail.sEmailAddress)) {
                    oEmail.sEmailAddressType    = SafeString(m_oContact.Email3AddressType);
                    oEmail.sEmailDisplayName    = SafeString(m_oContact.Email3DisplayName);
                    oEmail.sEmailEntryID        = SafeString(m_oContact.Email3EntryID);
                }
                break;
            default:
                // Any index outside 1 to 3 throws before anything is read.
                throw new Exception("Invalid EmailIndex(" + iEmail + ")");
            }

            return oEmail;
        }

        void IContactProps.WriteEmail(int iEmail, TContactEmail v) {
            switch (iEmail) {
            case 1:
                // The entry ID is written before address and type, and the display name is always
                // set to "" rather than taken from the value.
                m_oContact.Email1EntryID = v.sEmailEntryID;
                m_oContact.Email1Address = v.sEmailAddress;
                m_oContact.Email1AddressType = v.sEmailAddressType;
                m_oContact.Email1DisplayName = "";
                break;
            case 2:
                m_oContact.Email2EntryID = v.sEmailEntryID;
                m_oContact.Email2Address = v.sEmailAddress;
                m_oContact.Email2AddressType = v.sEmailAddressType;
                m_oContact.Email2DisplayName = "";
                break;
            case 3:
                m_oContact.Email3EntryID = v.sEmailEntryID;
                m_oContact.Email3Address = v.sEmailAddress;
                m_oContact.Email3AddressType = v.sEmailAddressType;
                m_oContact.Email3DisplayName = "";
                break;
            default:
                throw new Exception("Invalid EmailIndex(" + iEmail + ")");
            }
        }

        /// <summary>
        /// Reads and writes go straight to the contact's Title with no conversion.
        /// </summary>
        string IContactProps.Title {
            get { return m_oContact.Title; }
            set { m_oContact.Title = value; }
        }
    }
}
}
