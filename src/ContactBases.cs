using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Redemption;

namespace DuplicateRemover
{
	/// <summary>
	/// A list of all imported contact lists, for the benefit of "Most Similar Contacts"' 
	/// consumers, for example, Macro Wizard
	/// </summary>
	class ContactBases
	{
		/// <summary>
		/// Module name
		/// </summary>
		private const string dbgMODULENAME = "ContactBases";
		/// <summary>
		/// List of stores the contact bases represent
		/// </summary>
		private List<ContactBase> m_bases;
		/// <summary>
		/// The current database
		/// </summary>
		private ContactBase m_CurrentDB;
		/// <summary>
		/// The current session name
		/// </summary>
		public string SessionName { get; private set; }

		/// <summary>
		/// Init
		/// </summary>
		/// <param name="SessionName">Session name to use when processing Outlook stores</param>
		public ContactBases(string SessionName)
		{
			this.SessionName = SessionName;
			Clear();
		}
		/// <summary>
		/// Clear all contacts
		/// </summary>
		public void Clear()
		{
			m_bases = new List<ContactBase>();
			m_CurrentDB = null;
		}

		/// <summary>
		/// Determine whether all bases are empty
		/// </summary>
		/// <returns>True iff all bases are empty</returns>
		public bool IsEmpty()
		{
			foreach (ContactBase CC in m_bases)
			{
				if (!CC.IsEmpty())
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Make a given StoreID –current
		/// </summary>
		/// <param name="StoreID"></param>
		public void SetCurrentDB(string StoreID)
		{
			// An unknown store gets a new empty base, so this never leaves the current base null.
			m_CurrentDB = EnsureDB(StoreID);
		}

		/// <summary>
		/// Find the base of a given store, creating it if missing
		/// </summary>
		/// <param name="StoreID"></param>
		private ContactBase EnsureDB(string StoreID)
		{
			foreach (ContactBase CC in m_bases)
			{
				if (CC.StoreID == StoreID)
				{
					return CC;
				}
			}

			// No such base, create it
			ContactBase newdb = new ContactBase(SessionName, StoreID);
			m_bases.Add(newdb);
			
			return newdb;
		}
		/// <summary>
		/// Get currently active base
		/// </summary>
		public ContactBase db
		{
			get
			{
				return m_CurrentDB;
			}
		}
		/// <summary>
		/// Get the XML base file
		/// </summary>
		public string Filename
		{
			get
			{
				return Globals.LogFolder + "\\" + SessionName + ".xml";
			}
		}

		/// <summary>
		/// Add all stores within the session.
		/// 
		/// This is used when generating the "Similarity log" - it will allow building a global list
		/// instead of partial ones which will be incrementally inflated.
		/// </summary>
		public void EnsureAllDB()
		{
			RDOStores iStores = null;
			RDOStore iStore = null;

			try
			{
				iStores = Globals.Sessions.GetSession(SessionName, true).Stores;
				// Redemption collections are 1-based, so the loop runs from 1 to Count.
				for (int nStore = 1; nStore <= iStores.Count; nStore++)
				{
					iStore = iStores.Item(nStore);
					EnsureDB(iStore.EntryID);

					// Each store COM object is released inside the loop, not held until the end;
					// the later release covers an exception part way through.
					Globals.ReleaseCOM(iStore, true);
					iStore = null;
				}
			}
			catch (Exception e)
			{
				Globals.Log.Error(dbgMODULENAME + ".EnsureAllDB", e);
			}

			Globals.ReleaseCOM(iStore, true);
			Globals.ReleaseCOM(iStores, true);
		}

		/// <summary>
		/// The number of different contact lists currently opened
		/// </summary>
		public int Count
		{
			get
			{
				return m_bases.Count;
			}
		}

		/// <summary>
		/// Get a specific contact base
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public ContactBase Item(int i)
		{
			return m_bases[i];
		}

		/// <summary>
		/// Writes every base under a versioned DRContactBase root in the log folder; errors are
		/// only logged.
		/// </summary>
		public void Save()
		{
			try
			{
				XmlDocument Doc = new XmlDocument();
				XmlElement xmlroot = Doc.CreateElement("DRContactBase");

				XmlAttribute xmlrootatt = Doc.CreateAttribute("Version");
				xmlrootatt.Value = "1.0";
				xmlroot.Attributes.Append(xmlrootatt);

				Doc.AppendChild(xmlroot);
				for(int nBase=0; nBase<m_bases.Count; nBase++)
				{
					m_bases[nBase].Save(Doc, xmlroot);
				}
				Doc.Save(Filename);
			}
			catch (Exception e)
			{
				Globals.Log.Error(dbgMODULENAME + ".Save", e);
			}
		}

		public void Load()
		{
			try
			{
				// Clearing first means that a missing file leaves every list empty.
				Clear();
				if (!File.Exists(Filename))
				{
					return;
				}

				XmlDocument Doc = new XmlDocument();
				// No resolver, so external DTDs and entities in the file are not fetched.
				Doc.XmlResolver = null;
				Doc.Load(Filename);

				XmlNode root = Doc.FirstChild;
				if (root.Name != "DRContactBase")
				{
					throw new Exception("Invalid root element");
				}
				// The root must carry exactly one attribute, Version, with value 1.0, matching
				// what Save writes.
				if (root.Attributes.Count != 1 || root.Attributes.Item(0).Name != "Version")
				{
					throw new Exception("Invalid root element attribute");
				}
				if (root.Attributes.Item(0).Value != "1.0")
				{
					throw new Exception("Unsupported version");
				}

				for (int i = 0; i < root.ChildNodes.Count; i++)
				{
					XmlNode BaseNode = root.ChildNodes.Item(i);
					if (BaseNode.Name != "Store")
					{
						throw new Exception("Unsupported element:" + BaseNode.Name);
					}

					string StoreID = BaseNode.Attributes.GetNamedItem("StoreID").Value;
					ContactBase Base = new ContactBase(SessionName, StoreID);
					Base.Load(BaseNode);
					m_bases.Add(Base);
				}
			}
			catch (Exception e)
			{
				Globals.Log.Error(dbgMODULENAME + ".Load", e);
				// Any bad element or missing StoreID drops everything loaded so far, so a partial
				// load is never kept.
				Clear();
			}
		}
	}
}
