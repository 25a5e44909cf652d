using System;

namespace DuplicateRemover
{
	/// <summary>
	/// One change of the found groups, as CCompareLib.SearchBuildEx reads it from the native search;
	/// CFoundGroups.Update applies the list.
	/// </summary>
	class TSearchBuildChange
	{
		public ESearchBuildChange eChangeType;
		public string sOriginalEntryID;
		public string sOriginalStoreID;
		public string sDuplicateEntryID;
		public string sDuplicateStoreID;
		// 0-based position of the duplicate in the original's group (DuplicateAdd)
		public int nDuplicateIndex;
	}

	/// <summary>
	/// Attachment of a compare-matrix item, as CCompareLib.Matrix_AttachInfo reads it; nNum is the
	/// attachment's number in its owner item, nType a rdoAttachmentType value.
	/// </summary>
	class TAttachInfo
	{
		public string sOwnerEntryID;
		public string sOwnerStoreID;
		public int nNum;
		public int nType;
		public int nSize;
		public string sDisplayName;
		public string sFilename;
		public string sPathName;
	}
}
