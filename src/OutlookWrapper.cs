/*
 * Drives an attached Outlook application object by late binding, calling members by name through
 * reflection. It reads or changes the active explorer's current folder and fetches the session's
 * MAPIOBJECT. Each method releases the COM objects it obtains along the way. Exceptions are shown
 * in a message box and reported as false or null.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DuplicateRemover
{
	// .NET wrapper for outlook object, to be able to do stuff even if
	// DuplicateRemover.dll is inaccessible, which may happen together with
	// dll locks from .NET framework, in the worst case scenario.
	internal class OutlookWrapper
	{
		object m_outlook;

		public void Attach(object oOutlook)
		{
			m_outlook = oOutlook;
		}
		/// <summary>
		/// The COM object is released only when bReleaseCOM is set; the reference is dropped either
		/// way.
		/// </summary>
		public void Detach(bool bReleaseCOM)
		{
			if (m_outlook != null)
			{

				if (bReleaseCOM)
				{
					Marshal.ReleaseComObject(m_outlook);
				}
				m_outlook = null;
			}
		}

		/// <summary>
		/// Returns true only when a non-empty folder entry ID was read. When there is no active
		/// explorer, it returns false without showing an error.
		/// </summary>
		public bool GetActiveExplorerFolderID(out string sEntryID, out string sStoreID)
		{
			bool bRes = false;
			object oExplorer = null;
			object oFolder = null;
			string sSrcParentEntryID = null;
			string sSrcParentStoreID = null;

			sEntryID = null;
			sStoreID = null;

			try
			{
				oExplorer = m_outlook.GetType().InvokeMember(
					 "ActiveExplorer", BindingFlags.InvokeMethod, null, m_outlook, null);
				
				if (oExplorer != null)
				{
					oFolder = oExplorer.GetType().InvokeMember(
						 "CurrentFolder", BindingFlags.GetProperty, null, oExplorer, null);
					if (oFolder != null)
					{
						Type oFolderType = oFolder.GetType();
						sSrcParentEntryID = (string)oFolderType.InvokeMember(
							 "EntryID", BindingFlags.GetProperty, null, oFolder, null);
						sSrcParentStoreID = (string)oFolderType.InvokeMember(
							 "StoreID", BindingFlags.GetProperty, null, oFolder, null);
					}
				}
				// An empty entry ID leaves both out values null.
				if (!string.IsNullOrEmpty(sSrcParentEntryID))
				{
					sEntryID = sSrcParentEntryID;
					sStoreID = sSrcParentStoreID;
					bRes = true;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "ERROR");
			}
			if (oFolder != null)
			{
				Marshal.ReleaseComObject(oFolder);
			}
			if (oExplorer != null)
			{
				Marshal.ReleaseComObject(oExplorer);
			}
			return bRes;
		}

		/// <summary>
		/// Opens the folder from its entry and store IDs through the session and makes it the
		/// explorer's current folder. A failed lookup throws and is caught, returning false.
		/// </summary>
		public bool SetActiveExplorerFolderID(string sEntryID, string sStoreID)
		{
			bool bRes = false;
			object oExplorer = null;
			object oFolder = null;
			object oSession = null;

			try
			{
				Type oOutlookType = m_outlook.GetType();

				oExplorer = oOutlookType.InvokeMember(
					 "ActiveExplorer", BindingFlags.InvokeMethod, null, m_outlook, null);

				if (oExplorer != null)
				{
					oSession = oOutlookType.InvokeMember(
						 "Session", BindingFlags.GetProperty, null, m_outlook, null);
					if (oSession != null)
					{
						object[] args = new object[] { sEntryID, sStoreID };
						oFolder = oSession.GetType().InvokeMember(
							 "GetFolderFromID", BindingFlags.InvokeMethod, null, oSession, args);

						args = new object[] { oFolder };
						oExplorer.GetType().InvokeMember(
							 "CurrentFolder", BindingFlags.SetProperty, null, oExplorer, args);
						bRes = true;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "ERROR");
			}
			if (oFolder != null)
			{
				Marshal.ReleaseComObject(oFolder);
			}
			if (oExplorer != null)
			{
				Marshal.ReleaseComObject(oExplorer);
			}
			if(oSession != null)
			{
				Marshal.ReleaseComObject(oSession);
			}
			return bRes;
		}

		/// <summary>
		/// The session is released before returning, but the returned MAPIOBJECT is not, so the
		/// caller holds that reference.
		/// </summary>
		public object MAPIOBJECT()
		{
			object oRes = null;
			object oSession = null;

			try
			{
				oSession = m_outlook.GetType().InvokeMember(
					 "Session", BindingFlags.GetProperty, null, m_outlook, null);
				if (oSession != null)
				{
					oRes = oSession.GetType().InvokeMember(
						 "MAPIOBJECT", BindingFlags.GetProperty, null, oSession, null);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), "ERROR");
			}
			if (oSession != null)
			{
				Marshal.ReleaseComObject(oSession);
			}
			return oRes;
		}
	}
}
