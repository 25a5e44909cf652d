using System;

namespace DuplicateRemover
{
    #region CompareLib (values cross to the native CompareLib.dll: keep them as written)

    /// <summary>
    /// How CompareLib compares one property (TComparyProp.nCmpMethod).
    /// </summary>
    enum ECompareMethod
    {
        cmDefault          = 0,     // plain comparison: equal values (empty equals empty)
        cmSysTimeApprox24h = 1,     // PT_SYSTIME values at most 24 hours apart are equal
        cmSysTimeApprox10m = 2,     // PT_SYSTIME values at most 10 minutes apart are equal
    }

    /// <summary>
    /// Kind of a change reported by Search_GetBuildChange (its nEvent).
    /// </summary>
    enum ESearchBuildChange
    {
        OriginalAdd     = 0,        // a new group with this original
        OriginalRemove  = 1,        // the group of this original is gone (with its duplicates)
        DuplicateAdd    = 2,        // duplicate inserted into the original's group at nDuplicateIndex
        DuplicateRemove = 3,        // duplicate removed from the original's group
    }

    /// <summary>
    /// Flags of CmpMatrix_CreateEx.
    /// </summary>
    [Flags]
    enum ECmpMatrixCreateFlags
    {
        ecmDefault          = 0,    // attachments only
        ecmIncludeItemPhoto = 1,    // contacts: the contact photo is handled apart (PhotoIndex/PhotoAttachInfo)
    }

    /// <summary>
    /// Flags of SimilarSearch_Create: which properties the filled-property count covers.
    /// </summary>
    [Flags]
    enum ESimilarSearchFlags
    {
        ssfCountCmpFilledProps          = 4,    // count the filled properties the search compares
        ssfCountAllFilledPropsIfStrict  = 1,    // count all filled properties when the result is Strict
        ssfCountAllFilledPropsIfSimilar = 2,    // count all filled properties when the result is Similar or Strict
    }

    /// <summary>
    /// Result of SimilarSearch_CheckItem(Fast) (its nType).
    /// </summary>
    enum ESimilarType
    {
        NotSimilar = 0,
        None       = NotSimilar,
        Similar    = 1,
        Strict     = 2,
    }

    #endregion //CompareLib

    #region Merge

    /// <summary>
    /// How MergeDR.StrCompEx compares two strings.
    /// </summary>
    enum EStrCompEx
    {
        sceBinaryCompare,       // case-sensitive
        sceTextCompare,         // case-insensitive
        sceTrimTextCompare,     // case-insensitive, trimmed
        sceHttpUrlCompare,      // case-insensitive, without http://, www. and trailing slashes
        scePhone7Compare,       // the last seven digits
    }

    /// <summary>
    /// Result of MergeDR.StrComp (as the VB function: 0 when equal).
    /// </summary>
    enum EStrCompRes
    {
        ecEqual = 0,
    }

    /// <summary>
    /// Appointment colour label, the value of the appointment colour named property.
    /// </summary>
    enum OlEventLabelX
    {
        elbNone             = 0,
        elbImportant        = 1,
        elbBusiness         = 2,
        elbPersonal         = 3,
        elbVacation         = 4,
        elbMustAttend       = 5,
        elbTravelRequired   = 6,
        elbNeedsPreparation = 7,
        elbBirthday         = 8,
        elbAnniversary      = 9,
        elbPhoneCall        = 10,
    }

    #endregion //Merge

    #region Properties (Props)

    /// <summary>
    /// How a property is merged.
    /// </summary>
    enum EMergeMode
    {
        // 0: not merged
        mrgSingle = 1,      // one value: the duplicate's value fills an empty original
        mrgMulti,           // values are joined
    }

    /// <summary>
    /// Type of the property's value in the object model.
    /// </summary>
    enum EOomType
    {
        // 0: not merged
        oomString = 1,
        oomBoolean,
        oomDate,
        oomOlGender,
        oomOlPercent,
    }

    /// <summary>
    /// What a PT_LONG/PT_SHORT value stands for.
    /// </summary>
    enum EMapiSubType
    {
        // 0: a plain number
        mapiOlBusyStatus = 1,
        mapiOlEventLabelX,
        mapiOlGender,
        mapiOlImportance,
        mapiOlMeetingStatus,
        mapiOlNetMeetingType,
        mapiOlNoteColor,
        mapiOlRecurrenceType,
        mapiOlSensitivity,
        mapiOlTaskDelegationState,
        mapiOlTaskStatus,
        mapiOlUnreadX,
    }

    [Flags]
    enum EMergeFlags
    {
        mgfManualMerge = 1,     // merged by the user only
    }

    /// <summary>
    /// MAPI property types (PT_*).
    /// </summary>
    static class PropertyType
    {
        public const int PT_I2         = 0x0002;
        public const int PT_I4         = 0x0003;
        public const int PT_DOUBLE     = 0x0005;
        public const int PT_BOOLEAN    = 0x000B;
        public const int PT_STRING8    = 0x001E;
        public const int PT_UNICODE    = 0x001F;
        public const int PT_SYSTIME    = 0x0040;
        public const int PT_MV_STRING8 = 0x101E;
        public const int PT_MV_UNICODE = 0x101F;
    }

    #endregion //Properties

    #region Profiles and search

    /// <summary>
    /// Property set of a search (CProfileSearch.Propset), see PropsDR.
    /// </summary>
    enum EPropsetDR
    {
        Default,
        Mails_Out,
        Appointments_NonAlldaylike,
        Appointments_Alldaylike,
    }

    /// <summary>
    /// Which items of the folder a search adds.
    /// </summary>
    enum EItemsFilter
    {
        All,
        Appointments_NonAlldaylike,
        Appointments_Alldaylike,
    }

    /// <summary>
    /// Result of a found item. Errors are negative (CFoundItem.IsError).
    /// </summary>
    enum EFoundItemResult
    {
        ErrorBackup = -5,
        ErrorMerge  = -4,
        ErrorDelete = -3,
        ErrorOpen   = -2,
        Error       = -1,

        None        = 0,    // selectable, not processed
        Conflict,
        Deleted,
        Merged,
        Modified,           // the original was changed by a merge
        Skipped,
        Dismissed,
    }

    #endregion //Profiles and search

    #region Junk contacts

    enum EJunkContactType
    {
        NotJunk = 0,
        NameOnly,
        PhoneOnly,
        EmailOnly,
        OnlyOneOtherField,
        OtherPossibleJunk,
        EmptyJunk,
    }

    #endregion //Junk contacts
}
