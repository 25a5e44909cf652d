using System;
using Redemption;

namespace DuplicateRemover
{
    /// <summary>
    /// Tells whether a duplicate is identical to its original, so it can be removed without a
    /// merge and nothing is lost. Identical means every property the item type knows (Props)
    /// holds the same value in both items, and every attachment of either item is also in the
    /// other. The creation and modification times and the size are not compared, since copies
    /// differ there, nor are the compare library's computed properties.
    /// </summary>
    static class IdenticalDR
    {
        private const string dbgMODULENAME = "IdenticalDR";

        /// <summary>
        /// sReason gets the key of the first property that differs, or "Attachments". Any error
        /// counts as not identical.
        /// </summary>
        public static bool IsIdenticalItems(RDOMail oOriginal, RDOMail oDuplicate, rdoItemType nItemType, ref string sReason)
        {
            try
            {
                CCompareProperties colProps = Props.GetProperties(nItemType, false);
                for (int i = 1; i <= colProps.Count; i++)
                {
                    CCompareProperty oProp = colProps[i];
                    if (IsSkipped(oProp))
                        continue;

                    int nTag = oProp.MAPIPropTag;
                    if (nTag == 0)
                    {
                        if (string.IsNullOrEmpty(oProp.MAPINamedPropGUID))
                            continue;
                        nTag = oOriginal.GetIDsFromNames(oProp.MAPINamedPropGUID, oProp.MAPINamedPropID);
                        if (nTag == 0)
                        {
                            sReason = oProp.Key;
                            return false;
                        }
                        // The named tag comes back with a multi-valued type, so the property's
                        // own type is put in, as MergeDR.IsEmptyMapiProp does.
                        nTag = (nTag & unchecked((int)0xFFFF0000)) | oProp.MAPINamedPropType;
                    }

                    if (!IsEqualValue(oOriginal.get_Fields(nTag), oDuplicate.get_Fields(nTag)))
                    {
                        sReason = oProp.Key;
                        return false;
                    }
                }

                if (!IsSameAttachments(oOriginal, oDuplicate))
                {
                    sReason = "Attachments";
                    return false;
                }
                return true;
            }
            catch (Exception exc)
            {
                Globals.Log.Error(dbgMODULENAME + ".IsIdenticalItems", exc);
                sReason = "Error";
                return false;
            }
        }

        private static bool IsSkipped(CCompareProperty oProp)
        {
            string sKey = oProp.Key ?? "";
            return sKey.EndsWith(".CreationTime", StringComparison.OrdinalIgnoreCase)
                || sKey.EndsWith(".LastModificationTime", StringComparison.OrdinalIgnoreCase)
                || sKey.EndsWith(".Size", StringComparison.OrdinalIgnoreCase)
                || string.Compare(oProp.MAPINamedPropGUID, CCompareLib.STR_CLPROPEX_GUID, true) == 0;
        }

        /// <summary>
        /// Missing and empty are the same. Arrays (multi-valued and binary properties) are equal
        /// when their elements are.
        /// </summary>
        private static bool IsEqualValue(object v1, object v2)
        {
            if (IsEmptyValue(v1) || IsEmptyValue(v2))
                return IsEmptyValue(v1) && IsEmptyValue(v2);

            Array a1 = v1 as Array, a2 = v2 as Array;
            if (a1 != null || a2 != null)
            {
                if (a1 == null || a2 == null || a1.Length != a2.Length)
                    return false;
                int i = 0;
                foreach (object o in a2)
                {
                    if (!object.Equals(a1.GetValue(a1.GetLowerBound(0) + i), o))
                        return false;
                    i++;
                }
                return true;
            }
            return object.Equals(v1, v2);
        }

        private static bool IsEmptyValue(object v)
        {
            return v == null || v is DBNull || (v is string && ((string)v).Length == 0);
        }

        /// <summary>
        /// Through the compare library's attachment matrix, as MergeDR.MergePropAttachments:
        /// row 1 is the original, row 2 the duplicate, and an attachment found in one row only
        /// makes them differ.
        /// </summary>
        private static bool IsSameAttachments(RDOMail oOriginal, RDOMail oDuplicate)
        {
            RDOStore store1 = null, store2 = null;
            try
            {
                CCompareProperties oCompProps = new CCompareProperties();
                CCompareProperty oCompProp = oCompProps.Add("Subject", false, "Subject");
                oCompProp.MAPIPropTag = Props.PR_SUBJECT;
                if (!Globals.CompareLib.Matrix_Create(Wizard.fp.RdoSession, oCompProps, ECmpMatrixCreateFlags.ecmDefault))
                    throw new Exception("Matrix_Create failed");

                store1 = oOriginal.Store;
                store2 = oDuplicate.Store;
                if (!Globals.CompareLib.Matrix_Add(oOriginal.EntryID, store1.EntryID)
                    || !Globals.CompareLib.Matrix_Add(oDuplicate.EntryID, store2.EntryID))
                    throw new Exception("Matrix_Add failed");
                Globals.CompareLib.Matrix_BuildAttachMatrix();

                for (int iAttach = 1; iAttach <= Globals.CompareLib.Matrix_AttachCount(); iAttach++)
                {
                    if (Globals.CompareLib.Matrix_AttachValue(1, iAttach) == 0
                        || Globals.CompareLib.Matrix_AttachValue(2, iAttach) == 0)
                        return false;
                }
                return true;
            }
            finally
            {
                Globals.CompareLib.Matrix_Delete();
                Globals.ReleaseCOM(store1, true);
                Globals.ReleaseCOM(store2, true);
            }
        }
    }
}
