namespace DuplicateRemover {
using Redemption;

internal static partial class MergeDR {
    /// <summary>
    /// Index of a contact phone field; the values are used to pick which phone property is read or
    /// written, and cppINVALID marks no valid field.
    /// </summary>
    enum EContactPhoneProp {
        cppINVALID = -1,

        cppAssistant = 0,       // docs say: "Assistant's telephone number"
        cppBusiness = 1,        // docs say: "Business telephone number"
        cppBusiness2 = 2,       // docs say: "Secondary business telephone number"
        cppBusinessFax = 3,     // docs say: "Business fax number"
        cppCallback = 4,        // docs say: "Inbound callback trunk access number"
        cppCar = 5,             // docs say: "Car telephone number"
        cppCompany = 6,         // docs say: "Company main telephone number"
        cppHome = 7,            // docs say: "Home telephone number"
        cppHome2 = 8,           // docs say: "Secondary Home telephone number"
        cppHomeFax = 9,         // docs say: "Home fax number"
        cppISDN = 10,           // docs say: "ISDN service number"
        cppMobile = 11,         // docs say: "Mobile telephone number"
        cppOther = 12,          // docs say: "Other telephone number"
        cppOtherFax = 13,       // docs say: "Other fax number"
        cppPager = 14,          // docs say: "Pager number"
        cppPrimary = 15,        // docs say: "Primary telephone number"
        cppRadio = 16,          // docs say: "Radio telephone number"
        cppTelex = 17,          // docs say: "Telex number"
        cppTTYTDD = 18,         // docs say: "Telecommunications Device for the Deaf telephone number"
    }
}
}
