/*
 * Wraps the native CompareLib.dll exports that detect duplicate and similar items in MAPI stores
 * opened through a Redemption RDO session. An instance holds up to three native handles: a
 * duplicate search, an attachment comparison matrix and a similar-item search. Each is made by its
 * create method, used only by methods that first check it is nonzero, and released by its delete
 * method or all together by Done, which Init also calls. Comparison properties are marshalled into
 * unmanaged memory only for the create call, and session pointers are released in finally blocks.
 * Most failures are logged and returned as false, zero, empty strings or null.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Redemption;


namespace DuplicateRemover
{
	/// <summary>
	/// The handle fields make each instance stateful. Creating a second search, matrix or similar
	/// search on the same instance deletes the previous one and logs a warning.
	/// </summary>
	internal class CCompareLib
	{
		private const string dbgMODULENAME = "CCompareLib";

		/// <summary>
		/// Returns the interface code of the loaded DLL. Init refuses to continue unless it equals
		/// 4.
		/// </summary>
		[DllImport("CompareLib.dll")]
		private static extern int CompareLib_GetCompatibleCode();

		[DllImport("CompareLib.dll")]
		private static extern void CompareLib_ConfigLogEx(string lpFilenameErr, string lpFilenameLog, int bDebuggerOutput,
			int nLogLevel, int nExtraLogLevel);

		/// <summary>
		/// Returns a native ANSI string pointer, or null when the library has no log file set. Init
		/// and GetLogFilename both rely on the null case.
		/// </summary>
		[DllImport("CompareLib.dll")]
		private static extern IntPtr CompareLib_GetFilenameLog();

		[DllImport("CompareLib.dll")]
		private static extern IntPtr CompareLib_GetFilenameErr();

		/// <summary>
		/// The RDO object's MAPIOBJECT crosses as an IUnknown, and the message pointer comes back
		/// through lppItem. GetIMessage treats a nonzero result as a MAPI error code.
		/// </summary>
		[DllImport("CompareLib.dll")]
		private static extern int CompareLib_GetIMessageNet([MarshalAs(UnmanagedType.IUnknown)] object lpUnknown, ref IntPtr lppItem,
			int bCallQueryInterface);

		[DllImport("CompareLib.dll")]
		private static extern int CompareLib_CopyAttachment(IntPtr pDstMsg, ref int pDstAttachNum, IntPtr pSrcMsg, int SrcAttachNum,
			int bSave);

		[DllImport("CompareLib.dll")]
		private static extern int CompareLib_SetPhotoAttachment(IntPtr pDstMsg, ref int pDstAttachNum, IntPtr pSrcMsg,
			int SrcAttachNum, int bSave);

		[DllImport("CompareLib.dll")]
		private static extern void CompareLib_CloseItem(IntPtr lpItem);

		//Search API
		[DllImport("CompareLib.dll")]
		private static extern IntPtr Search_Create2(IntPtr lpSession, TComparyProps lpProps, TOriginalDefinition od,
			int nCompareAlgorithm, int bUseCmpGroups, [In, MarshalAs(UnmanagedType.LPArray)] int [] lpExceptions, int cExceptions);

		[DllImport("CompareLib.dll")]
		private static extern int Search_Add(IntPtr hSearch, [MarshalAs(UnmanagedType.LPStr)] string lpszEntryID,
			[MarshalAs(UnmanagedType.LPStr)] string lpszStoreID, ref int lpbDuplicate, int nPriority);

		[DllImport("CompareLib.dll")]
		private static extern int Search_Build(IntPtr hSearch);

		[DllImport("CompareLib.dll")]
		private static extern int Search_GetBuildChange(IntPtr hSearch,
			int index, ref int nType, ref IntPtr ppOriginalEntryID, ref IntPtr ppOriginalStoreID,
			ref IntPtr ppDuplicateEntryID, ref IntPtr ppDuplicateStoreID, ref int nDuplicateIndex);

		[DllImport("CompareLib.dll")]
		private static extern int Search_GetOriginalCount(IntPtr hSearch);

		/// <summary>
		/// Called twice by GetOriginal. With zero buffer pointers only the two byte counts are
		/// written, and the second call fills buffers of those sizes.
		/// </summary>
		[DllImport("CompareLib.dll")]
		private static extern void Search_GetOriginal(IntPtr hSearch, int iOriginal,
			IntPtr lpEntryID, ref int lpcbEntryID,
			IntPtr lpStoreID, ref int lpcbStoreID);

		[DllImport("CompareLib.dll")]
		private static extern int Search_GetDuplicateCount(IntPtr hSearch, int iOriginal);
		
		/// <summary>
		/// Uses the same two-call contract as Search_GetOriginal, with the duplicate addressed by
		/// its original's index and its own index.
		/// </summary>
		[DllImport("CompareLib.dll")]
		private static extern void Search_GetDuplicate(IntPtr hSearch, int iOriginal, int iDuplicate,
			IntPtr lpEntryID, ref int lpcbEntryID,
			IntPtr lpStoreID, ref int lpcbStoreID);

		[DllImport("CompareLib.dll")]
		private static extern void Search_Delete(IntPtr hSearch);


		//CmpMatrix API
		[DllImport("CompareLib.dll")]
		private static extern IntPtr CmpMatrix_CreateEx(IntPtr lpSession, TComparyProps lpProps,	int nFlags);

		[DllImport("CompareLib.dll")]
		private static extern int CmpMatrix_Add(IntPtr hCmpMarix,
			[MarshalAs(UnmanagedType.LPStr)] string lpEntryID,
			[MarshalAs(UnmanagedType.LPStr)] string lpStoreID);

		[DllImport("CompareLib.dll")]
		private static extern void CmpMatrix_BuildAttachMatrix(IntPtr hCmpMarix);

		[DllImport("CompareLib.dll")]
		private static extern int CmpMatrix_AttachCount(IntPtr hCmpMarix);
		[DllImport("CompareLib.dll")]
		private static extern int CmpMatrix_PhotoAttachCount(IntPtr hCmpMarix);

		[DllImport("CompareLib.dll")]
		private static extern int CmpMatrix_AttachInfo(IntPtr hCmpMarix, int nAttach, [In, Out] TAttachInfo_ pInfo, int nEqualAttach);
		[DllImport("CompareLib.dll")]
		private static extern int CmpMatrix_PhotoAttachInfo(IntPtr hCmpMarix, int nAttach, [In, Out] TAttachInfo_ pInfo, int nEqualAttach);

		[DllImport("CompareLib.dll")]
		private static extern int CmpMatrix_AttachValue(IntPtr hCmpMarix, int nItem, int nAttach);
		[DllImport("CompareLib.dll")]
		private static extern int CmpMatrix_PhotoAttachValue(IntPtr hCmpMarix, int nItem, int nAttach);

		[DllImport("CompareLib.dll")]
		private static extern void CmpMatrix_Delete(IntPtr hCmpMarix);

		//SimilarSearch API
		[DllImport("CompareLib.dll")]
		private static extern IntPtr SimilarSearch_Create(IntPtr lpSession, [MarshalAs(UnmanagedType.LPStr)] string lpszDefStoreID, int nFlags);

		[DllImport("CompareLib.dll")]
		private static extern int SimilarSearch_SetSearchByItem(IntPtr hSearch, IntPtr lpItem, ref int lpnFilledProps);

		[DllImport("CompareLib.dll")]
		private static extern void SimilarSearch_LogSearchByPos(IntPtr hSearch);

		[DllImport("CompareLib.dll")]
		private static extern int SimilarSearch_CheckItem(IntPtr hSearch, IntPtr lpItem,
			ref int lpnSimilarType, ref int lpnFilledProps, ref IntPtr lpszReasonLog, ref IntPtr lpszReasonFields);

		[DllImport("CompareLib.dll")]
		private static extern int SimilarSearch_AddToCache(IntPtr hSearch, IntPtr lpItem);

		[DllImport("CompareLib.dll")]
		private static extern int SimilarSearch_CheckItemFast(IntPtr hSearch, string lpszEntryID, ref int lpnSimilarType,
			ref int lpnFilledProps, ref IntPtr lpszReasonLog, ref IntPtr lpszReasonFields);

		[DllImport("CompareLib.dll")]
		private static extern int SimilarSearch_RemoveFromCache(IntPtr hSearch, string lpszEntryID, int bSearchIsOver);

		[DllImport("CompareLib.dll")]
		private static extern void SimilarSearch_Delete(IntPtr hSearch);

		//appointment.cpp
		[DllImport("CompareLib.dll")]
		private static extern int Appointment_AllDayEventLike(IntPtr lpItem, ref int bAllDayEventLike, int bUseAllDayEventProp);

		//normalize.cpp
		[DllImport("CompareLib.dll")]
		private static extern int Normalize_BirthdayOrAnnvrsrySubject(IntPtr szSubject, int bOnlyDetect);


		/// <summary>
		/// Kernel32's RtlMoveMemory under another name. TComparyProps_Alloc uses it to copy each
		/// marshalled property record into its slot of the contiguous array.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
		private static extern IntPtr CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] int Length);


		public const int MAPI_NO_CACHE = 0x00000200,
			MAPI_BEST_ACCESS = 0x00000010;
		public const string STR_CLPROPEX_GUID = @"{6C707544-6369-7461-654B-696C6C657200}";

		/// <summary>
		/// Values written into TComparyProp.nPropUsage: cpuTrue for properties marked Selected,
		/// cpuFalse for all others.
		/// </summary>
		private enum EComparyPropUsage : int
		{
			cpuFalse = 0,
			cpuTrue = 65535,
		}

		/// <summary>
		/// Header passed to the native create calls: cValues records in the unmanaged block at
		/// lpValues. As a sequential-layout class, it is marshalled as a pointer to this layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
			private class TComparyProps
		{
			public int cValues;
			public IntPtr lpValues;
		}

		/// <summary>
		/// One comparison property in the layout the DLL reads. Text fields go across as UTF-16
		/// except sGUID, which is ANSI, and both enums as 32-bit unsigned values. StructureToPtr
		/// allocates native copies of the strings, so TComparyProps_Free must call DestroyStructure
		/// on each record.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
			private class TComparyProp
		{
			[MarshalAs(UnmanagedType.LPWStr)] public string swKey;
			[MarshalAs(UnmanagedType.LPWStr)] public string swName;
			public int bDefault;
			public int nTag;
			[MarshalAs(UnmanagedType.LPStr)] public string sGUID;
			public int nID;
			[MarshalAs(UnmanagedType.LPWStr)] public string swID;
			public int nType;
			public int nInterface;
			[MarshalAs(UnmanagedType.U4)] public EComparyPropUsage nPropUsage;
			[MarshalAs(UnmanagedType.U4)] public ECompareMethod nCmpMethod;
			public int nCmpGroup;
		}

		/// <summary>
		/// Mirrors the Win32 SYSTEMTIME layout of eight 16-bit fields and is used as a member of
		/// TOriginalDefinition.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class SYSTEMTIME
		{
			public short wYear;
			public short wMonth;
			public short wDayOfWeek;
			public short wDay;
			public short wHour;
			public short wMinute;
			public short wSecond;
			public short wMilliseconds;
		}

		/// <summary>
		/// Tells the search how to pick the original in a group. CreateSearch fills only
		/// dwDefinition and leaves strVal null. The field-value mode, which would need the other
		/// members, throws before any native call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
			private class TOriginalDefinition
		{
			public int dwDefinition;
			public int nFieldIndex;
			public int nFieldType;
			public int bVal;
			public int i2Val;
			public int i4Val;
			public double dblVal;
			public SYSTEMTIME stVal;
			public IntPtr strVal;
			public int bEmptyVal;
		}

		/// <summary>
		/// Native form of an attachment description holding string pointers. Matrix_AttachInfo and
		/// Matrix_PhotoAttachInfo turn each pointer into a managed string, using an empty string
		/// for null.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
			private  class TAttachInfo_
			{
				public IntPtr sOwnerEntryID;
				public IntPtr sOwnerStoreID;
				public int nNum;
				public int nType;
				public int nSize;
				public IntPtr sDisplayName;
				public IntPtr sFilename;
				public IntPtr sPathName;
			}

		/// <summary>
		/// Native handles, IntPtr.Zero while not created. Each public method checks its handle and
		/// logs an error instead of calling the DLL when the handle is zero.
		/// </summary>
		private IntPtr m_hSearch = IntPtr.Zero;
		private IntPtr m_hCmpMatrix = IntPtr.Zero;
		private IntPtr m_hSimilarSearch = IntPtr.Zero;
		/// <summary>
		/// Base name for the log and error files this wrapper configures. Init sets it.
		/// </summary>
		private string m_sLogBaseName = "";
		/// <summary>
		/// Null until the first Init. After that it is true when this wrapper sets the library's
		/// log files itself, and false when the library already reported a log file of its own.
		/// </summary>
		private bool? m_bOwnLogs = null;

		public bool Init()
		{
			return Init("CompareLib");
		}

		public bool Init(string sLogBaseName)
		{
			return Init( sLogBaseName, false);
		}

		/// <summary>
		/// Releases any existing handles and rejects a DLL whose compatibility code is not 4. It
		/// decides log ownership once per instance, then configures logging with the global log
		/// levels. bForceLogOwner makes this wrapper set its own files even when the library
		/// already has some. Returns false on incompatibility or on any exception.
		/// </summary>
		public bool Init(string sLogBaseName, bool bForceLogOwner)
		{
			int iV;
			bool bRes;
			IntPtr szLogFilename;

			try
			{
				Done();
				iV = CompareLib_GetCompatibleCode();
				if (iV != 4) 
				{
					Globals.Log.Error("CCompareLib.Init", 0, "CompareLib.dll is not compatible with current version of DKr\n" +
						"(CurCompatCode=" + iV.ToString() + ",NeededCompatCode=" + 4.ToString() + ")");
					return false;
				}
				// Ownership is decided only on the first call. Later Inits keep the earlier
				// answer, so an owning wrapper reconfigures the files under each new base name.
				if (m_bOwnLogs == null) //First calling Init()
				{
					try 
					{
						szLogFilename = CompareLib_GetFilenameLog();
						// A null log filename means the library has no logging set up, so this
						// wrapper becomes the owner. If the call itself throws, ownership is
						// assumed as well.
						m_bOwnLogs = (szLogFilename == IntPtr.Zero);
					}
					catch
					{
						m_bOwnLogs = true;
					}
				}
				// Must be set before ConfigLogEx, because the owned file names are built from it.
				m_sLogBaseName = sLogBaseName;
				ConfigLogEx((int)Globals.Options.LogLevel, Globals.Options.CL_ExtraLogLevel, bForceLogOwner);
				bRes = true;
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.Init", e);
				bRes = false;
			}
			return bRes;
		}

		/// <summary>
		/// Example: with base name CompareLib the file is &lt;LogFolder&gt;\CompareLib.log.
		/// </summary>
		private string GetLogFilenameOwned()
		{
			return Globals.LogFolder + "\\" + m_sLogBaseName + ".log";
		}

		/// <summary>
		/// Prefers the file name the library reports. If the library reports none or the call
		/// throws, it falls back to the owned name built from the current base name.
		/// </summary>
		public string GetLogFilename()
		{
			IntPtr szLogFilename = IntPtr.Zero;

			try
			{
				szLogFilename= CompareLib_GetFilenameLog();
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.GetLogFilename", e);
			}

			if ( szLogFilename == IntPtr.Zero)
					return GetLogFilenameOwned();
			else 
				return Marshal.PtrToStringAnsi(szLogFilename);
		}

		private string GetErrFilenameOwned()
		{
			return Globals.LogFolder + "\\" + m_sLogBaseName + ".err";
		}

		/// <summary>
		/// Same fallback rule as GetLogFilename, for the error file with the .err extension.
		/// </summary>
		public string GetErrFilename()
		{
			IntPtr szErrFilename = IntPtr.Zero;

			try
			{
				szErrFilename = CompareLib_GetFilenameErr();
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.GetErrFilename", e);
			}
			if (szErrFilename == IntPtr.Zero) 
				return GetErrFilenameOwned();
			else 
				return Marshal.PtrToStringAnsi(szErrFilename);
		}

		public bool  ConfigLogEx(int nLogLevel, int nExtraLogLevel)
		{
			return ConfigLogEx( nLogLevel, nExtraLogLevel, false);
		}

		/// <summary>
		/// if m_bOwnLogs == true or bForce == true set own log for m_sLogBaseName 
		/// </summary>
		private bool ConfigLogEx(int nLogLevel, int nExtraLogLevel, bool bForce)
		{
			bool bRes = false;

			try
			{
				// Does nothing and returns false when the library owns the logs and bForce is not
				// set. The 0 argument turns debugger output off.
				if (m_bOwnLogs == true || bForce)
				{
					CompareLib_ConfigLogEx(GetErrFilenameOwned(), GetLogFilenameOwned(), 0,
						nLogLevel, nExtraLogLevel);
					// Forcing once makes the wrapper the owner for every later ConfigLogEx call.
					m_bOwnLogs = true;
					bRes = true;
				}
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.ConfigLogEx", e);
			}

			return bRes;
		}

		/// <summary>
		/// Releases all three native handles. Each delete method also zeroes its field, so Done can
		/// be called repeatedly. Any exception is swallowed.
		/// </summary>
		public void  Done()
		{
			try
			{
				if (m_hSearch != IntPtr.Zero)
					DeleteSearch();
				if (m_hCmpMatrix != IntPtr.Zero)
					Matrix_Delete();
				if (m_hSimilarSearch != IntPtr.Zero)
					SimilarSearch_Delete();
			}
			catch
			{
			}

		}

		/// <summary>
		/// GetIUnknownForObject returns an IUnknown with an added reference. The caller must hand
		/// it to MAPISessionFromRDO_Release once the native call is done.
		/// </summary>
		private IntPtr MAPISessionFromRDO(RDOSession oRdoSession)
		{
			return Marshal.GetIUnknownForObject(((IRDOSession)oRdoSession).MAPIOBJECT);
		}

		/// <summary>
		/// Releases that reference and zeroes the caller's variable, so a second release does
		/// nothing.
		/// </summary>
		private void MAPISessionFromRDO_Release(ref IntPtr lpMAPISession)
		{
			if (lpMAPISession != IntPtr.Zero)
			{
				try
				{
					Marshal.Release(lpMAPISession);
				}
				catch (System.Exception e)
				{
					Globals.Log.Error("CCompareLib.MAPISessionFromRDO_Release", e, "Marshal.Release");
				}
				lpMAPISession = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Builds a native duplicate search over the given comparison properties. The
		/// original-definition mode, algorithm, group flag and exceptions cross as integers, and a
		/// null or empty exception list becomes a null array with count 0. Returns true only when
		/// the DLL gave back a nonzero handle.
		/// </summary>
		public bool CreateSearch(RDOSession oRdoSession, CCompareProperties colCompareProps,
			EProfileOriginalDefinition dwOriginalDefinition,
			ECompareAlgorithm nCompareAlgorithm, bool bUseCmpGroups,
			List<ECompareLibException> colExceptions)
		{
			TOriginalDefinition pOriginal;
			TComparyProps pProps = null;
			IntPtr[] pPtrs = null;
			int [] arExceptions;
			int nExceptions;
			IntPtr lpMAPISession = IntPtr.Zero;

			if (m_hSearch != IntPtr.Zero)
			{
				Globals.Log.Warning("CCompareLib.CreateSearch", "m_hSearch <> 0");
				DeleteSearch();
			}
			pOriginal = new TOriginalDefinition();
			pOriginal.dwDefinition = (int)dwOriginalDefinition;
			pOriginal.strVal = IntPtr.Zero;
			if (dwOriginalDefinition == EProfileOriginalDefinition.FieldValue)
			{
				// This throws before any unmanaged memory is allocated. Callers get an exception
				// here, whereas other failures in this method only return false.
				throw new Exception("podFieldValue is not implemented");
			}
			if (colExceptions == null || colExceptions.Count == 0)
			{
				nExceptions = 0;
				arExceptions = null;
			}
			else
			{
				// Example: exceptions ApntSubject and MailSubjectEmptyOnOneSide become their two
				// enum integers with nExceptions = 2.
				nExceptions = colExceptions.Count;
				arExceptions = new int[nExceptions];
				for (int i = 0; i < nExceptions; i++)
					arExceptions[i] = (int)colExceptions[i];
			}
			pProps = TComparyProps_Alloc(colCompareProps, out pPtrs);
			try
			{
				lpMAPISession = MAPISessionFromRDO(oRdoSession);
				// True is sent as 1 here, unlike the -1 used for boolean arguments elsewhere in
				// this class.
				m_hSearch = Search_Create2(lpMAPISession, pProps, pOriginal, (int)nCompareAlgorithm, bUseCmpGroups ? 1 : 0,
					arExceptions, nExceptions);
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.CreateSearch", e);
			}
			finally
			{
				MAPISessionFromRDO_Release(ref lpMAPISession);
			}
			// The property block is freed after Search_Create2 has returned, whether or not
			// creation succeeded.
			TComparyProps_Free(pProps, pPtrs);
			return (m_hSearch != IntPtr.Zero);
		}

		/// <summary>
		/// Zeroes the handle even if the native delete throws, so the same handle is never passed
		/// to Search_Delete twice.
		/// </summary>
		public void DeleteSearch()
			{
			if (m_hSearch != IntPtr.Zero)
			{
				try
				{
					Search_Delete(m_hSearch);
				}
				catch (System.Exception e)
				{
					Globals.Log.Error("CCompareLib.DeleteSearch", e);
				}
				m_hSearch = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Adds one item by its ANSI entry and store IDs with a priority. bDuplicate reports the
		/// flag the DLL set, and is false whenever the call was skipped or threw. The return value
		/// is the DLL's success flag.
		/// </summary>
		public bool Add2Search(string sEntryID, string sStoreID, out bool bDuplicate, int nPriority)
		{
			bool bRes = false;
			int iRes = 0;

			if (m_hSearch == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib::Add2Search", 0,"m_hSearch = 0");
			}
			else
			{
				try
				{
					bRes = (Search_Add(m_hSearch, sEntryID, sStoreID, ref iRes, nPriority) != 0);
				}
				catch (System.Exception e)
				{
					Globals.Log.Error("CCompareLib::Add2Search", e);
				}
			}
			bDuplicate = (iRes != 0);
			return bRes;
		}

		/// <summary>
		/// Runs the native build and ignores its result. SearchBuildEx is the variant that reads
		/// the change records the build reports.
		/// </summary>
		public void SearchBuild()
		{
			if (m_hSearch == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib::SearchBuild", 0,"m_hSearch = 0");
				return;
			}
			try
			{
				Search_Build(m_hSearch);
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib::SearchBuild", e);
			}
		}

		/// <summary>
		/// Treats the Search_Build result as a count of change records and fetches each with
		/// SearchBuild_GetChange. Returns null when there is no handle, the count is zero or
		/// negative, no record could be read, or an exception occurs. Example: a count of 3 with
		/// one unreadable record yields a list of 2 plus an error log entry.
		/// </summary>
		public List<TSearchBuildChange> SearchBuildEx()
		{
			int iRes = 0;
			List<TSearchBuildChange> lstChanges = null;
			if (m_hSearch == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.SearchBuildEx", 0,"m_hSearch == 0");
				return null;
			}

			try
			{
				iRes = Search_Build(m_hSearch);
				if (iRes > 0)
				{
					lstChanges = new List<TSearchBuildChange>();
					for (int i = 0; i < iRes; i++)
					{
						TSearchBuildChange kBuildChange = SearchBuild_GetChange(i);
						if (kBuildChange != null)
							lstChanges.Add(kBuildChange);
					}
					if (lstChanges.Count < iRes)
					{
						Globals.Log.ErrorFormat("CCompareLib.SearchBuildEx", 0,"lstChanges.Count({0}) < cChanges{1}", lstChanges.Count, iRes);
						if (lstChanges.Count <= 0)
							lstChanges = null;
					}
				}
				return lstChanges;
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.SearchBuildEx", e);
				return null;
			}
		}

		/// <summary>
		/// Copies one change record into managed strings, turning any null ID pointer into an empty
		/// string. The native strings are only read here, not freed. Returns null when the DLL
		/// reports 0 for the index.
		/// </summary>
		private TSearchBuildChange SearchBuild_GetChange(int nIndex)
		{
			int iRes = 0;
			int nEvent = 0;
			IntPtr pOriginalEntryID = IntPtr.Zero;
			IntPtr pOriginalStoreID = IntPtr.Zero;
			IntPtr pDuplicateEntryID = IntPtr.Zero;
			IntPtr pDuplicateStoreID = IntPtr.Zero;
			int nDuplicateIndex = 0;
			TSearchBuildChange kBuildChange = null;

			if (m_hSearch == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.SearchBuild_GetChange", 0, "m_hSearch == 0");
				return null;
			}
			try
			{
				iRes = Search_GetBuildChange(m_hSearch, nIndex, ref nEvent, ref pOriginalEntryID, ref pOriginalStoreID,
					                                   ref pDuplicateEntryID, ref pDuplicateStoreID, ref nDuplicateIndex);
				if (iRes == 0)
					return null;
				kBuildChange = new TSearchBuildChange();
				kBuildChange.eChangeType = (ESearchBuildChange)nEvent;
				kBuildChange.sOriginalEntryID = (pOriginalEntryID != IntPtr.Zero) ? Marshal.PtrToStringAnsi(pOriginalEntryID) : "";
				kBuildChange.sOriginalStoreID = (pOriginalStoreID != IntPtr.Zero) ? Marshal.PtrToStringAnsi(pOriginalStoreID) : "";
				kBuildChange.sDuplicateEntryID = (pDuplicateEntryID != IntPtr.Zero) ? Marshal.PtrToStringAnsi(pDuplicateEntryID) : "";
				kBuildChange.sDuplicateStoreID = (pDuplicateStoreID != IntPtr.Zero) ? Marshal.PtrToStringAnsi(pDuplicateStoreID) : "";
				kBuildChange.nDuplicateIndex = nDuplicateIndex;
				return kBuildChange;
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.SearchBuild_GetChange",e);
				return null;
			}
		}

		/// <summary>
		/// Returns 0 when there is no search, so loops over originals then do nothing.
		/// </summary>
		public int OriginalCount()
		{
			int iRes = 0;
			if (m_hSearch == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.OriginalCount", 0,"m_hSearch = 0");
			}
			else
			{
				try
				{
					iRes = Search_GetOriginalCount(m_hSearch);
				}
				catch (System.Exception e)
				{
					Globals.Log.Error("CCompareLib.OriginalCount",e);
				}
			}
			return iRes;
		}

		/// <summary>
		/// nOriginal is passed straight through in the DLL's indexing, which OverallDuplicateCount
		/// starts at 0.
		/// </summary>
		public int DuplicateCount(int nOriginal)
		{
			int iRes;
			iRes = 0;
			if (m_hSearch == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.DuplicateCount", 0,"m_hSearch = 0");
			}
			else
			{
				try
				{
					iRes = Search_GetDuplicateCount(m_hSearch, nOriginal);
				}
				catch (System.Exception e)
				{
					Globals.Log.Error("CCompareLib.DuplicateCount", e);
				}
			}
			return iRes;
		}

		/// <summary>
		/// Sums duplicates for originals 0 to OriginalCount()-1, re-reading OriginalCount on each
		/// loop test. Example: originals with 2, 0 and 5 duplicates give 7.
		/// </summary>
		public int OverallDuplicateCount()
		{
			int iRes = 0;
			for (int i = 0; i < OriginalCount(); i++)
				iRes += DuplicateCount(i);
			return iRes;
		}

		/// <summary>
		/// The sized buffers are freed in finally even if the second call or the string conversion
		/// throws. On any failure the out strings stay empty and false is returned.
		/// </summary>
		public bool GetOriginal(int nOriginal,out string sEntryID, out string sStoreID)
		{
			IntPtr pEntryID = IntPtr.Zero, pStoreID = IntPtr.Zero;
			bool bRes = false;

			sEntryID = "";
			sStoreID = "";
			if (m_hSearch == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib::GetOriginal", 0,"m_hSearch = 0");
				return bRes;
			}
			try
			{
				int iEntryIDLen = 0, iStoreIDLen = 0;

				//получили размеры для выделения памяти
				Search_GetOriginal(m_hSearch, nOriginal, IntPtr.Zero, ref iEntryIDLen, IntPtr.Zero, ref iStoreIDLen);
				pEntryID = Marshal.AllocHGlobal(iEntryIDLen);
				pStoreID = Marshal.AllocHGlobal(iStoreIDLen);
				//результаты
				Search_GetOriginal(m_hSearch, nOriginal, pEntryID, ref iEntryIDLen, pStoreID, ref iStoreIDLen);
				sEntryID = Marshal.PtrToStringAnsi(pEntryID);
				sStoreID = Marshal.PtrToStringAnsi(pStoreID);
				bRes = true;
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib::GetOriginal",e);
			}
			finally
			{
				if (pEntryID != IntPtr.Zero)
					Marshal.FreeHGlobal(pEntryID);
				if (pStoreID != IntPtr.Zero)
					Marshal.FreeHGlobal(pStoreID);
			}
			return bRes;
		}

		/// <summary>
		/// Same buffer handling and failure results as GetOriginal, for one duplicate of one
		/// original.
		/// </summary>
		public bool GetDuplicate(int nOriginal, int nDuplicate, out string sEntryID, out string sStoreID)
		{
			IntPtr pEntryID = IntPtr.Zero, pStoreID = IntPtr.Zero;
			bool bRes = false;

			sEntryID = "";
			sStoreID = "";
			if (m_hSearch == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.GetDuplicate", 0,"m_hSearch = 0");
				return bRes;
			}
			try
			{
				int iEntryIDLen = 0, iStoreIDLen = 0;

				//получили размеры для выделения памяти
				Search_GetDuplicate(m_hSearch, nOriginal, nDuplicate, IntPtr.Zero, ref iEntryIDLen, IntPtr.Zero, ref iStoreIDLen);
				pEntryID = Marshal.AllocHGlobal(iEntryIDLen);
				pStoreID = Marshal.AllocHGlobal(iStoreIDLen);
				//результаты
				Search_GetDuplicate(m_hSearch, nOriginal, nDuplicate, pEntryID, ref iEntryIDLen, pStoreID, ref iStoreIDLen);
				sEntryID = Marshal.PtrToStringAnsi(pEntryID);
				sStoreID = Marshal.PtrToStringAnsi(pStoreID);
				bRes = true;
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.GetDuplicate",e);
			}
			finally
			{
				if (pEntryID != IntPtr.Zero)
					Marshal.FreeHGlobal(pEntryID);
				if (pStoreID != IntPtr.Zero)
					Marshal.FreeHGlobal(pStoreID);
			}
			return bRes;
		}

/* Matrix */

		public bool Matrix_Create(RDOSession oRdoSession, CCompareProperties colProps,
			ECmpMatrixCreateFlags nFlags)
		{
			// Creates the attachment comparison matrix with the same property marshalling and
			// session release as CreateSearch. An existing matrix is deleted first with a warning,
			// and success means a nonzero handle.
			IntPtr lpMAPISession = IntPtr.Zero;
			TComparyProps pProps = null;
			IntPtr[] pPtrs = null;

			if (m_hCmpMatrix != IntPtr.Zero)
			{
				Globals.Log.Warning("CCompareLib.Matrix_Create", "m_hCmpMatrix <> 0");
				Matrix_Delete();
			}
			pProps = TComparyProps_Alloc(colProps, out pPtrs);
			try
			{
				lpMAPISession = MAPISessionFromRDO(oRdoSession);
				m_hCmpMatrix = CmpMatrix_CreateEx(lpMAPISession, pProps, (int)nFlags);
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.Matrix_Create", e);
			}
			finally
			{
				MAPISessionFromRDO_Release(ref lpMAPISession);
			}
			TComparyProps_Free(pProps, pPtrs);
			return (m_hCmpMatrix != IntPtr.Zero);
		}

		/// <summary>
		/// Zeroes the handle even if the native delete throws.
		/// </summary>
		public void Matrix_Delete()
		{
			if (m_hCmpMatrix != IntPtr.Zero)
			{
				try
				{
					CmpMatrix_Delete(m_hCmpMatrix);
				}
				catch (System.Exception e)
				{
					Globals.Log.Error("CCompareLib.Matrix_Delete", e);
				}
				m_hCmpMatrix = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Adds one item to the matrix by ANSI entry and store IDs. Returns the DLL's nonzero
		/// success flag, or false when there is no matrix.
		/// </summary>
		public bool Matrix_Add(string sEntryID, string sStoreID)
		{
			bool bRes = false;
			if (m_hCmpMatrix == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.Matrix_Add", 0,"m_hCmpMatrix = 0");
				return false;
			}
			try
			{
				bRes = (CmpMatrix_Add(m_hCmpMatrix, sEntryID, sStoreID) != 0);
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.Matrix_Add", e);
			}
			return bRes;
		}

		/// <summary>
		/// Native build call for the matrix. Its result is not checked, and exceptions are only
		/// logged.
		/// </summary>
		public void Matrix_BuildAttachMatrix()
		{
			if (m_hCmpMatrix == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.Matrix_BuildAttachMatrix", 0,"m_hCmpMatrix = 0");
				return;
			}
			try
			{
				CmpMatrix_BuildAttachMatrix(m_hCmpMatrix);
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.Matrix_BuildAttachMatrix", e);
			}
		}

		/// <summary>
		/// Returns 0 when there is no matrix, so the 1-based loops over attachments run zero times.
		/// </summary>
		public int Matrix_AttachCount()
		{
			int iRes = 0;
			if (m_hCmpMatrix == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.Matrix_AttachCount", 0,"m_hCmpMatrix = 0");
				return iRes;
			}
			try
			{
				iRes = CmpMatrix_AttachCount(m_hCmpMatrix);
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.Matrix_AttachCount", e);
			}
			return iRes;
		}

		public int Matrix_PhotoAttachCount()
		{
			int iRes = 0;
			if (m_hCmpMatrix == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.Matrix_PhotoAttachCount", 0, "m_hCmpMatrix = 0");
				return iRes;
			}
			try
			{
				iRes = CmpMatrix_PhotoAttachCount(m_hCmpMatrix);
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.Matrix_PhotoAttachCount", e);
			}
			return iRes;
		}

		/// <summary>
		/// Defaults nEqualAttach to 1, which the overload below sends as 0.
		/// </summary>
		public TAttachInfo Matrix_AttachInfo(int nAttach)
		{
			return Matrix_AttachInfo(nAttach, 1);
		}

		/// <summary>
		/// Takes 1-based indices and passes them 0-based: nAttach 3 with nEqualAttach 1 becomes
		/// native attachment 2 with equal index 0. Null comes back when there is no matrix, when
		/// the DLL returns 0, or on an exception.
		/// </summary>
		public TAttachInfo Matrix_AttachInfo(int nAttach, int nEqualAttach)
		{
			TAttachInfo pInfo = new TAttachInfo();
			TAttachInfo_ pInfo_ = new TAttachInfo_();

			if (m_hCmpMatrix == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.Matrix_AttachInfo", 0,"m_hCmpMatrix = 0");
				return null;
			}
			try
			{
				int iRes = CmpMatrix_AttachInfo(m_hCmpMatrix, nAttach - 1, pInfo_, nEqualAttach - 1);
				if (iRes == 0)
				{
					Globals.Log.Error("CCompareLib.Matrix_AttachInfo", 0,"nRes = 0");
					return null;
				}
				pInfo.sOwnerEntryID = (pInfo_.sOwnerEntryID == IntPtr.Zero) ? "" : Marshal.PtrToStringAnsi(pInfo_.sOwnerEntryID);
				pInfo.sOwnerStoreID = (pInfo_.sOwnerStoreID == IntPtr.Zero) ? "" : Marshal.PtrToStringAnsi(pInfo_.sOwnerStoreID);
				pInfo.nNum = pInfo_.nNum;
				pInfo.nType = pInfo_.nType;
				pInfo.nSize = pInfo_.nSize;
				pInfo.sDisplayName = (pInfo_.sDisplayName == IntPtr.Zero) ? "" : Marshal.PtrToStringAnsi(pInfo_.sDisplayName);
				pInfo.sFilename = (pInfo_.sFilename == IntPtr.Zero) ? "" : Marshal.PtrToStringAnsi(pInfo_.sFilename);
				pInfo.sPathName = (pInfo_.sPathName == IntPtr.Zero) ? "" : Marshal.PtrToStringAnsi(pInfo_.sPathName);
				return pInfo;
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.Matrix_AttachInfo", e);
				return null;
			}
		}

		/// <summary>
		/// Defaults nEqualAttach to 1, as Matrix_AttachInfo does.
		/// </summary>
		public TAttachInfo Matrix_PhotoAttachInfo(int nAttach)
		{
			return Matrix_PhotoAttachInfo(nAttach, 1);
		}

		/// <summary>
		/// Photo counterpart of Matrix_AttachInfo, with the same 1-based indexing, string
		/// conversion and null results.
		/// </summary>
		public TAttachInfo Matrix_PhotoAttachInfo(int nAttach, int nEqualAttach)
		{
			TAttachInfo pInfo = new TAttachInfo();
			TAttachInfo_ pInfo_ = new TAttachInfo_();

			if (m_hCmpMatrix == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.Matrix_PhotoAttachInfo", 0, "m_hCmpMatrix = 0");
				return null;
			}
			try
			{
				int iRes = CmpMatrix_PhotoAttachInfo(m_hCmpMatrix, nAttach - 1, pInfo_, nEqualAttach - 1);
				if (iRes == 0)
				{
					Globals.Log.Error("CCompareLib.Matrix_PhotoAttachInfo", 0, "nRes = 0");
					return null;
				}
				pInfo.sOwnerEntryID = (pInfo_.sOwnerEntryID == IntPtr.Zero) ? "" : Marshal.PtrToStringAnsi(pInfo_.sOwnerEntryID);
				pInfo.sOwnerStoreID = (pInfo_.sOwnerStoreID == IntPtr.Zero) ? "" : Marshal.PtrToStringAnsi(pInfo_.sOwnerStoreID);
				pInfo.nNum = pInfo_.nNum;
				pInfo.nType = pInfo_.nType;
				pInfo.nSize = pInfo_.nSize;
				pInfo.sDisplayName = (pInfo_.sDisplayName == IntPtr.Zero) ? "" : Marshal.PtrToStringAnsi(pInfo_.sDisplayName);
				pInfo.sFilename = (pInfo_.sFilename == IntPtr.Zero) ? "" : Marshal.PtrToStringAnsi(pInfo_.sFilename);
				pInfo.sPathName = (pInfo_.sPathName == IntPtr.Zero) ? "" : Marshal.PtrToStringAnsi(pInfo_.sPathName);
				return pInfo;
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.Matrix_PhotoAttachInfo", e);
				return null;
			}
		}

		/// <summary>
		/// Both indices are 1-based: item 1 with attachment 1 asks the DLL for cell (0, 0). Returns
		/// 0 on any failure, which callers cannot tell apart from a zero cell.
		/// </summary>
		public int Matrix_AttachValue(int nItem, int nAttach)
		{
			int iRes = 0; 
			if (m_hCmpMatrix == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.Matrix_AttachValue", 0,"m_hCmpMatrix = 0");
				return iRes;
			}
			try
			{
				iRes = CmpMatrix_AttachValue(m_hCmpMatrix, nItem - 1, nAttach - 1);
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.Matrix_AttachValue", e);
			}
			return iRes;
		}

		/// <summary>
		/// Photo counterpart of Matrix_AttachValue, with the same index shift and 0 on failure.
		/// </summary>
		public int Matrix_PhotoAttachValue(int nItem, int nAttach)
		{
			int iRes = 0;
			if (m_hCmpMatrix == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.Matrix_PhotoAttachValue", 0, "m_hCmpMatrix = 0");
				return iRes;
			}
			try
			{
				iRes = CmpMatrix_PhotoAttachValue(m_hCmpMatrix, nItem - 1, nAttach - 1);
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.Matrix_PhotoAttachValue", e);
			}
			return iRes;
		}

		/// <summary>
		/// Scans photo attachments 1 to Matrix_PhotoAttachCount() and returns the 1-based index
		/// whose value for nItem is nonzero, or 0 when none is. The assertion expects at most one
		/// match; if several match, the last one wins. Example: values 0, 1, 0 for attachments 1 to
		/// 3 give 2.
		/// </summary>
		public int Matrix_ItemPhotoAttachIndex(int nItem)
		{
			int iRes = 0;

			if (m_hCmpMatrix == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.Matrix_ItemPhotoAttach", 0, "m_hCmpMatrix = 0");
				return 0;
			}
			for (int i = 1; i <= Matrix_PhotoAttachCount(); i++)
			{
				if (Matrix_PhotoAttachValue(nItem, i) != 0)
				{
					Globals.Log.Assert(iRes == 0, "CCompareLib.Matrix_ItemPhotoAttach", "1089");
					iRes = i;
				}
			}
			return iRes;
		}

		/// <summary>
		/// Gets the native message pointer for an RDO item, passing -1 for bCallQueryInterface.
		/// Returns IntPtr.Zero on a MAPI error or an exception. A nonzero result should go to
		/// CloseItem when finished, as the methods below do.
		/// </summary>
		public IntPtr GetIMessage(RDOMail oItem)
		{
			IntPtr pItem = IntPtr.Zero;
			int iRes;

			try
			{
				iRes = CompareLib_GetIMessageNet(((IRDOMail)oItem).MAPIOBJECT, ref pItem, -1);
				if (iRes != 0)
				{
					Globals.Log.Error("CCompareLib.GetIMessage", 0, "MAPI ERROR 0x" + Globals.Hex(iRes));
					pItem = IntPtr.Zero;
				}
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.GetIMessage", e);
			}
			return pItem;
		}

		public bool CopyAttachment(IntPtr pDstItem, IntPtr pSrcItem, int SrcAttachNum)
		{
			return CopyAttachment(pDstItem, pSrcItem, SrcAttachNum, false);
		}

		/// <summary>
		/// Rejects a zero pointer or attachment number 0 before calling the DLL. A nonzero native
		/// result is logged as a hex MAPI error and returns false. bSave crosses as -1 or 0, and
		/// the destination attachment number the DLL writes back is discarded.
		/// </summary>
		public bool CopyAttachment(IntPtr pDstItem, IntPtr pSrcItem, int SrcAttachNum, bool bSave)
		{
			if ((pDstItem == IntPtr.Zero)  || (pSrcItem == IntPtr.Zero) || (SrcAttachNum == 0))
			{
				Globals.Log.Error("CCompareLib.CopyAttachment", 0, "Incorrect parameter(s)");
				return false;
			}
			try
			{
				int iDstAttachNum = 0;
				int iRes = CompareLib_CopyAttachment(pDstItem, ref iDstAttachNum, pSrcItem, SrcAttachNum, bSave ? -1 : 0);
			    if (iRes != 0)
			    {
				    Globals.Log.Error("CCompareLib.CopyAttachment", 0, "MAPI ERROR 0x" + Globals.Hex(iRes));
			        return false;
			    }
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.CopyAttachment", e);
				return false;
			}
			return true;
		}

		public bool SetPhotoAttachment(IntPtr pDstItem, IntPtr pSrcItem, int SrcAttachNum)
		{
			return SetPhotoAttachment(pDstItem, pSrcItem, SrcAttachNum, false);
		}

		/// <summary>
		/// Same argument checks, boolean encoding and error handling as CopyAttachment, using the
		/// DLL's photo-attachment call.
		/// </summary>
		public bool SetPhotoAttachment(IntPtr pDstItem, IntPtr pSrcItem, int SrcAttachNum, bool bSave)
		{
			if ((pDstItem == IntPtr.Zero)  || (pSrcItem == IntPtr.Zero) || (SrcAttachNum == 0))
			{
				Globals.Log.Error("CCompareLib.SetPhotoAttachment", 0, "Incorrect parameter(s)");
				return false;
			}
			try
			{
				int iDstAttachNum = 0;
				int iRes = CompareLib_SetPhotoAttachment(pDstItem, ref iDstAttachNum, pSrcItem, SrcAttachNum, bSave ? -1 : 0);
				if (iRes != 0)
				{
					Globals.Log.Error("CCompareLib.SetPhotoAttachment", 0, "MAPI ERROR 0x" + Globals.Hex(iRes));
			        return false;
				}
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.SetPhotoAttachment", e);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Hands a pointer from GetIMessage back to the DLL. A zero pointer is logged and ignored.
		/// </summary>
		public void CloseItem(IntPtr pItem)
		{
			if (pItem == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.CloseItem", 0, "Null parameter");
				return;
			}
			try
			{
				CompareLib_CloseItem(pItem);
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.CloseItem", e);
			}
		}

		/*Appointment API*/

		public bool Item_AllDayEventLike(RDOMail oItem)
		{
			// Opens the item's message and asks the DLL whether it looks like an all-day event,
			// passing 1 for bUseAllDayEventProp. The message is closed again afterwards. Any
			// failure yields false, because bRes stays 0 unless the DLL sets it.
			IntPtr pItem = IntPtr.Zero;
			int bRes = 0;

			pItem = GetIMessage(oItem);
			if (pItem == IntPtr.Zero)
				Globals.Log.Error("CCompareLib.Item_AllDayEventLike", 0, "GetIMessage failed");
			else
			{
				try
				{
					int iRes = Appointment_AllDayEventLike(pItem,ref bRes,1);
					if (iRes != 0)
						Globals.Log.Error("CCompareLib.Item_AllDayEventLike", iRes,
							"Appointment_AllDayEventLike failed");
				}
				catch (System.Exception e)
				{
					Globals.Log.Error("CCompareLib.Item_AllDayEventLike", e);
				}
				if (pItem != IntPtr.Zero)
					CloseItem(pItem);
			}
			return (bRes != 0);
		}

		/// <summary>
		/// Copies the subject into an ANSI buffer and passes -1 for bOnlyDetect, so only the DLL's
		/// nonzero-or-zero answer is used. The buffer is freed in finally, and exceptions give
		/// false.
		/// </summary>
		public bool IsBirthdayOrAnnvrsrySubject(string sSubject)
		{
			bool bRes = false;
			IntPtr pSubjectMem = IntPtr.Zero;

			try
			{
				pSubjectMem = Marshal.StringToHGlobalAnsi(sSubject);
				bRes = Normalize_BirthdayOrAnnvrsrySubject(pSubjectMem, -1) != 0;
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.Normalize_BirthdayOrAnnvrsrySubject", e);
				bRes = false;
			}
			finally
			{
				if (pSubjectMem != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pSubjectMem);
					pSubjectMem = IntPtr.Zero;
				}
			}
			return bRes;
		}

		/// <summary>
		/// Passes 0 for bOnlyDetect. When the DLL returns nonzero, the same buffer is read back as
		/// the result, so whatever the DLL wrote into it in place is returned. Otherwise, or on an
		/// exception, the input string comes back unchanged.
		/// </summary>
		public string NormalizeBirthdayOrAnnvrsrySubject(string sSubject)
		{
			IntPtr pSubjectMem = IntPtr.Zero;

			try
			{
				pSubjectMem = Marshal.StringToHGlobalAnsi(sSubject);
				if (Normalize_BirthdayOrAnnvrsrySubject(pSubjectMem, 0) != 0)
					sSubject = Marshal.PtrToStringAnsi(pSubjectMem);
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.NormalizeBirthdayOrAnnvrsrySubject", e);
			}
			finally
			{
				if (pSubjectMem != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pSubjectMem);
					pSubjectMem = IntPtr.Zero;
				}
			}
			return sSubject;
		}

		/// <summary>
		/// Names an exception value for display. bShort drops the parenthesised explanation that
		/// some entries add after a line break, and unknown values show their enum text.
		/// </summary>
		public static string CompareLibException2Str(ECompareLibException nException, bool bShort)
		{
			switch (nException)
			{
				case ECompareLibException.ApntSubject:
					return "ApntSubject" + (bShort ? "" : "\n (if_SubjectEmptyAtLeastOneSide_then_CompareDuration)");
				case ECompareLibException.ContCompanyContact:
					return "ContCompanyContact" + (bShort ? "" : "\n (CompanyContact_notequal_PersonalContact)");
				case ECompareLibException.ContFirstLastOnDiffSides:
					return "ContFirstLastOnDiffSides";
				case ECompareLibException.ContFirstLast:
					return "ContFirstLast" + (bShort ? "" :
						"\n (FirstOrLastEqual_or_PersonalAndEmpty_then_FindAtLeastOneEqual_from_AnyEmail_or_AnyAddress_or_AnyPersonalPhone_or_Birthday)");
				case ECompareLibException.TaskSubjectEmptyOnOneSide:
					return "TaskSubjectEmptyOnOneSide";
				case ECompareLibException.TaskStartAndDueOnDiffSides:
					return "TaskStartAndDueOnDiffSides";
				case ECompareLibException.MailSubjectEmptyOnOneSide:
					return "MailSubjectEmptyOnOneSide";
				case ECompareLibException.JrnlSubjectEmptyOnOneSide:
					return "JrnlSubjectEmptyOnOneSide";
				case ECompareLibException.JrnlSubjectEmptyOnBothSides:
					return "JrnlSubjectEmptyOnBothSides" + (bShort ? "" : "\n (SubjectEmptyOnBothSides_then_CompareDuration)");
				default:
					return "UnknownException(" + nException.ToString() + ")";
			}
		}

		/// <summary>
		/// Maps each exception to the item type it concerns, or to null for any value outside the
		/// listed cases.
		/// </summary>
		public static rdoItemType? CompareLibException2ItemType(ECompareLibException e)
		{
			switch (e)
			{
				case ECompareLibException.ApntSubject:
					return rdoItemType.olAppointmentItem;
				case ECompareLibException.ContCompanyContact:
				case ECompareLibException.ContFirstLast:
				case ECompareLibException.ContFirstLastOnDiffSides:
					return rdoItemType.olContactItem;
				case ECompareLibException.TaskSubjectEmptyOnOneSide:
				case ECompareLibException.TaskStartAndDueOnDiffSides:
					return rdoItemType.olTaskItem;
				case ECompareLibException.MailSubjectEmptyOnOneSide:
					return rdoItemType.olMailItem;
				case ECompareLibException.JrnlSubjectEmptyOnOneSide:
				case ECompareLibException.JrnlSubjectEmptyOnBothSides:
					return rdoItemType.olJournalItem;
				default:
					return null;
			}
		}

		/// <summary>
		/// Builds the unmanaged property array the create calls need. colProps is read with indices
		/// 1 to Count, and record i lands in slot i-1 of one contiguous block. If an exception
		/// occurs, the returned header still has cValues 0 and a null lpValues.
		/// </summary>
		private static TComparyProps TComparyProps_Alloc(CCompareProperties colProps, out IntPtr[] arPtrs)
 		{
 			IntPtr pEntries = IntPtr.Zero;
 			int sizeTComparyProp = Marshal.SizeOf(typeof(TComparyProp));
 			TComparyProps pProps = new TComparyProps();
 
 			pProps.cValues = 0;
 			pProps.lpValues = IntPtr.Zero;
 			arPtrs = new IntPtr[colProps.Count];
 			try
 			{
 				// Example: three properties with a record size of S bytes give a block of 3S
 				// bytes, with the second property at offset S.
 				pEntries = Marshal.AllocHGlobal(sizeTComparyProp * colProps.Count);
 				for (int i = 1; i <= colProps.Count; i++)
 				{
					TComparyProp prop = new TComparyProp();
					CCompareProperty pkProperty = colProps[i];
					
					prop.swKey = pkProperty.Key;
					prop.swName = pkProperty.Name;
					prop.bDefault = (pkProperty.Default == true) ? -1 : 0;
					prop.nTag = pkProperty.MAPIPropTag;
					prop.sGUID = pkProperty.MAPINamedPropGUID;
					prop.nID = pkProperty.MAPINamedPropIDn;
					prop.swID = pkProperty.MAPINamedPropIDs;
					prop.nType = pkProperty.MAPINamedPropType;
					prop.nInterface = pkProperty.MAPIInterface;
					prop.nPropUsage = (pkProperty.Selected == true) ? EComparyPropUsage.cpuTrue : EComparyPropUsage.cpuFalse;
					prop.nCmpMethod = pkProperty.CmpMethod;
					prop.nCmpGroup = pkProperty.CmpGroup;
					// Each record is first marshalled into its own block, which allocates native
					// copies of its strings, and then copied byte for byte into its slot. The slot
					// and the separate block therefore share the same string pointers.
					IntPtr pEntry = Marshal.AllocHGlobal(sizeTComparyProp);
					Marshal.StructureToPtr(prop, pEntry, false);
					IntPtr pOff = new IntPtr(((Int64)pEntries) + (i - 1)*sizeTComparyProp);
					CopyMemory(pOff, pEntry, sizeTComparyProp);
					// The separate blocks are kept so TComparyProps_Free can release the shared
					// strings once, through DestroyStructure. The slots in pEntries are only freed
					// as a whole block.
					arPtrs[i - 1] = pEntry;//Save for destroy
				}
				pProps = new TComparyProps();
				pProps.cValues = colProps.Count;
				pProps.lpValues = pEntries;
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.TComparyProps_Alloc", e);
			}
			return pProps;
		}

		
		/// <summary>
		/// For each saved block it releases the native strings and then the block, and finally
		/// frees the contiguous array and clears lpValues. The create methods call it only after
		/// their native call has returned.
		/// </summary>
		private static void TComparyProps_Free(TComparyProps props, IntPtr[] arPtrs)
		{
			try
			{
				for (int i = arPtrs.GetLowerBound(0); i <= arPtrs.GetUpperBound(0); i++)
				{
					Marshal.DestroyStructure(arPtrs[i], typeof(TComparyProp));
					Marshal.FreeHGlobal(arPtrs[i]);
					arPtrs[i] = IntPtr.Zero;
				}
				Marshal.FreeHGlobal(props.lpValues);
				props.lpValues = IntPtr.Zero;
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.TComparyProps_Free", e);
			}
 		}


		/// <summary>
		/// Creates the similar-item search for a default store ID, deleting an existing one first
		/// with a warning. The session reference is released in finally, and success means a
		/// nonzero handle.
		/// </summary>
		public bool SimilarSearch_Create(RDOSession oRdoSession, string sDefStoreID,
			ESimilarSearchFlags nFlags)
		{
			IntPtr lpMAPISession = IntPtr.Zero;

			if (m_hSimilarSearch != IntPtr.Zero)
			{
				Globals.Log.Warning("CCompareLib.SimilarSearch_Create", "m_hSimilarSearch <> 0");
				SimilarSearch_Delete();
			}
			try
			{
				lpMAPISession = MAPISessionFromRDO(oRdoSession);
				m_hSimilarSearch = SimilarSearch_Create(lpMAPISession, sDefStoreID, (int)nFlags);
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.SimilarSearch_Create", e);
			}
			finally
			{
				MAPISessionFromRDO_Release(ref lpMAPISession);
			}
			return (m_hSimilarSearch != IntPtr.Zero);
		}

		/// <summary>
		/// Sets the search template from a contact, opened as a message through GetIMessage and
		/// closed again after the call. nFilledProps is the count the DLL wrote, or 0 on an early
		/// failure.
		/// </summary>
		public bool SimilarSearch_SetSearchByItem(RDOContactItem oItem, out int nFilledProps)
		{
			bool bRes = false;
			IntPtr pItem = IntPtr.Zero;
			
			nFilledProps = 0;
			if (m_hSimilarSearch == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.SimilarSearch_SetSearchByItem", 0, "m_hSimilarSearch = 0");
				return false;
			}
			pItem = GetIMessage((RDOMail)oItem);
			if (pItem == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.SimilarSearch_SetSearchByItem", 0, "GetIMessage failed");
				return false;
			}
			try
			{
				bRes = (SimilarSearch_SetSearchByItem(m_hSimilarSearch, pItem, ref nFilledProps) != 0);
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.SimilarSearch_SetSearchByItem", e);
			}
			if (pItem != IntPtr.Zero)
				CloseItem(pItem);
			return bRes;
		}

		/// <summary>
		/// Only asks the DLL to log its current search template; nothing is returned.
		/// </summary>
		public void SimilarSearch_LogSearchByPos()
		{
			if (m_hSimilarSearch == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.SimilarSearch_LogSearchByPos", 0, "m_hSimilarSearch = 0");
				return;
			}
			try
			{
				SimilarSearch_LogSearchByPos(m_hSimilarSearch);
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.SimilarSearch_LogSearchByPos", e);
			}
		}

		/// <summary>
		/// Compares a contact against the search. nSimilarType stays NotSimilar unless the DLL sets
		/// another type. The reason strings are copied only for a similar result and only from
		/// non-null pointers, so they stay empty otherwise. The return value is the DLL's success
		/// flag, separate from the similarity type.
		/// </summary>
		public bool SimilarSearch_CheckItem(RDOContactItem oItem,
			out ESimilarType nSimilarType, out int nFilledProps, out string sReasonLog, out string sReasonFields)
		{
			bool bRes = false;
			IntPtr pItem = IntPtr.Zero;
			int nType;
			IntPtr pStrReasonLog = IntPtr.Zero, pStrReasonFields = IntPtr.Zero;

			nSimilarType = ESimilarType.NotSimilar;
			nType = (int)nSimilarType;
			nFilledProps = 0;
			sReasonLog = "";
			sReasonFields = "";
			if (m_hSimilarSearch == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.SimilarSearch_CheckItem", 0, "m_hSimilarSearch = 0");
				return false;
			}
			pItem = GetIMessage((RDOMail)oItem);
			if (pItem == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.SimilarSearch_CheckItem", 0, "GetIMessage failed");
				return false;
			}
			try
			{
				bRes = (SimilarSearch_CheckItem(m_hSimilarSearch, pItem, ref nType, ref nFilledProps,
					ref pStrReasonLog, ref pStrReasonFields) != 0);
				nSimilarType = (ESimilarType)nType;
				if (nSimilarType != ESimilarType.NotSimilar)
				{
					if (pStrReasonLog != IntPtr.Zero)
						sReasonLog = Marshal.PtrToStringAnsi(pStrReasonLog);
					if (pStrReasonFields != IntPtr.Zero)
						sReasonFields = Marshal.PtrToStringAnsi(pStrReasonFields);
				}
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.SimilarSearch_CheckItem", e);
			}
			if (pItem != IntPtr.Zero)
				CloseItem(pItem);
			return bRes;
		}

		/// <summary>
		/// Opens the contact's message, adds it to the DLL's cache and closes it again. Returns
		/// false when there is no search or the message cannot be opened.
		/// </summary>
		public bool SimilarSearch_AddToCache(RDOContactItem oItem)
		{
			bool bRes = false;
			IntPtr pItem = IntPtr.Zero;

			if (m_hSimilarSearch == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.SimilarSearch_AddToCache", 0, "m_hSimilarSearch = 0");
				return false;
			}
			pItem = GetIMessage((RDOMail)oItem);
			if (pItem == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.SimilarSearch_AddToCache", 0, "GetIMessage failed");
				return false;
			}
			try
			{
				bRes = (SimilarSearch_AddToCache(m_hSimilarSearch, pItem) != 0);
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.SimilarSearch_AddToCache", e);
			}
			if (pItem != IntPtr.Zero)
				CloseItem(pItem);
			return bRes;
		}

		/// <summary>
		/// Same result handling as SimilarSearch_CheckItem, but the item is named only by its entry
		/// ID, so no message is opened or closed here.
		/// </summary>
		public bool SimilarSearch_CheckItemFast(string sEntryID,
			out ESimilarType nSimilarType, out int nFilledProps, out string sReasonLog, out string sReasonFields)
		{
			bool bRes = false;
			int nType;
			IntPtr pStrReasonLog = IntPtr.Zero, pStrReasonFields = IntPtr.Zero;

			nSimilarType = ESimilarType.NotSimilar;
			nType = (int)nSimilarType;
			nFilledProps = 0;
			sReasonLog = "";
			sReasonFields = "";
			if (m_hSimilarSearch == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.SimilarSearch_CheckItemFast", 0, "m_hSimilarSearch = 0");
				return false;
			}
			try
			{
				bRes = (SimilarSearch_CheckItemFast(m_hSimilarSearch, sEntryID, ref nType, ref nFilledProps,
					ref pStrReasonLog, ref pStrReasonFields) != 0);
				nSimilarType = (ESimilarType)nType;
				if (nSimilarType != ESimilarType.NotSimilar)
				{
					if (pStrReasonLog != IntPtr.Zero)
						sReasonLog = Marshal.PtrToStringAnsi(pStrReasonLog);
					if (pStrReasonFields != IntPtr.Zero)
						sReasonFields = Marshal.PtrToStringAnsi(pStrReasonFields);
				}
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.SimilarSearch_CheckItemFast", e);
			}
			return bRes;
		}

		/// <summary>
		/// Removes an entry ID from the DLL's cache, with bSearchIsOver sent as -1 or 0. Returns
		/// false when there is no search.
		/// </summary>
		public bool SimilarSearch_RemoveFromCache(string sEntryID, bool bSearchIsOver)
		{
			bool bRes = false;

			if (m_hSimilarSearch == IntPtr.Zero)
			{
				Globals.Log.Error("CCompareLib.SimilarSearch_RemoveFromCache", 0, "m_hSimilarSearch = 0");
				return false;
			}
			try
			{
				bRes = (SimilarSearch_RemoveFromCache(m_hSimilarSearch, sEntryID, bSearchIsOver ? -1 : 0) != 0);
			}
			catch (System.Exception e)
			{
				Globals.Log.Error("CCompareLib.SimilarSearch_RemoveFromCache", e);
			}
			return bRes;
		}

		/// <summary>
		/// Zeroes the handle even if the native delete throws, so a later Done or create does not
		/// delete it again.
		/// </summary>
		public void SimilarSearch_Delete()
		{
			if (m_hSimilarSearch != IntPtr.Zero)
			{
				try
				{
					SimilarSearch_Delete(m_hSimilarSearch);
				}
				catch (System.Exception e)
				{
					Globals.Log.Error("CCompareLib.SimilarSearch_Delete", e);
				}
				m_hSimilarSearch = IntPtr.Zero;
			}
		}

		/// <summary>
		/// True while no similar search exists, whether it was never created, creation failed, or
		/// it was deleted.
		/// </summary>
		public bool SimilarSearch_IsNull
		{
			get { return m_hSimilarSearch == IntPtr.Zero; }
		}

	}
}
