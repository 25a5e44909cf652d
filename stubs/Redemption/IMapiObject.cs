// Stand-in for the Redemption library: the object behind MAPIOBJECT.
// Through it the native CompareLib stand-in (stubs/native/CompareLib.c) opens items and reads
// them. Mono hands it to C as an IUnknown; C calls QueryInterface for this interface's IID and
// then the methods below, in this order, after the three IUnknown slots. Strings are UTF-8; a
// returned string belongs to the caller, who frees it with free(); a returned interface is
// AddRef'd for the caller.
using System.Runtime.InteropServices;

namespace Redemption
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("5B0C6A1E-2F4D-4C8B-9E3A-7D1F0A6B2C91")]
    public interface IMapiObject
    {
        /// <summary>Opens an item of the session by its EntryID in the store of storeID (any store when
        /// storeID is null or empty); null when there is none. On an item's object, opens through its session.</summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Interface)]
        IMapiObject OpenItem([MarshalAs(UnmanagedType.LPStr)] string entryID, [MarshalAs(UnmanagedType.LPStr)] string storeID);

        /// <summary>The item's EntryID (null on the session's object).</summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.LPStr)]
        string GetEntryID();

        /// <summary>The item's StoreID (null on the session's object).</summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.LPStr)]
        string GetStoreID();

        /// <summary>The property id (0x8000 and up) of a named property, as RDOMail.GetIDsFromNames gives it
        /// (created when missing), without a type: the caller ORs in the type. name is used when id is 0.</summary>
        [PreserveSig]
        int GetIDFromName([MarshalAs(UnmanagedType.LPStr)] string guid, int id, [MarshalAs(UnmanagedType.LPStr)] string name);

        /// <summary>The value of the property tag as text; null when it is missing or empty. The property is
        /// found by its id (the upper 16 bits); the type only says how to give it: strings as they are,
        /// multi-valued ones joined with "\n", numbers in invariant culture, booleans as "1"/"0",
        /// times as "yyyy-MM-dd HH:mm:ss", binaries as hex.</summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.LPStr)]
        string GetPropText(int tag);

        /// <summary>Number of attachments of the item.</summary>
        [PreserveSig]
        int GetAttachmentCount();

        /// <summary>Attachment at index (1-based) as one line of tab-separated fields:
        /// number, rdoAttachmentType, size, is-photo (1/0, property 0x7FFF000B), display name,
        /// file name, path name, and a hex digest of its content (of the embedded item's subject for an
        /// embedded item); null when there is none.</summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.LPStr)]
        string GetAttachmentInfo(int index);

        /// <summary>Copies attachment number srcNum of src into this item, in memory (the caller saves the
        /// item through Redemption). With asPhoto != 0 the copy becomes the contact's photo: property
        /// 0x7FFF000B true on the attachment and HasPicture on the item. Returns the new number, 0 on failure.</summary>
        [PreserveSig]
        int CopyAttachment([MarshalAs(UnmanagedType.Interface)] IMapiObject src, int srcNum, int asPhoto);
    }
}
