using System;
using System.Collections.Generic;
using System.Text;
using Redemption;

namespace DuplicateRemover
{
	/// <summary>
	/// One contact found by the junk search, with the five fields the junk editor shows (first
	/// name, last name, one phone, one e-mail, company), their values as read, and the marks the
	/// user sets. A contact is junk when nothing in it identifies and reaches a person:
	/// - with a name or company: NameOnly when it holds nothing else (no phone, e-mail or other
	///   field), otherwise it is not junk;
	/// - without a name and company: EmptyJunk when it holds nothing, PhoneOnly with phones only,
	///   EmailOnly with e-mails only, OnlyOneOtherField with a single other field and no phone or
	///   e-mail, and OtherPossibleJunk for anything else.
	/// </summary>
	internal class JunkContact
	{
		private const string dbgMODULENAME = "JunkContact";

		/// <summary>
		/// Classification log for the debug view (FormDebugJunkContacts); null when not logging.
		/// </summary>
		public static StringBuilder g_sLog;

		/// <summary>
		/// The phone fields by their language ID, in the order the first filled one is taken.
		/// Wizard.JC.Kill_SaveDirty writes the edited phone back by the same IDs.
		/// </summary>
		private static readonly string[] s_aPhoneLIDs = new string[]
		{
			"LID_PROPC_MOBILETELEPHONENUMBER",
			"LID_PROPC_BUSINESSTELEPHONENUMBER",
			"LID_PROPC_HOMETELEPHONENUMBER",
			"LID_PROPC_PRIMARYTELEPHONENUMBER",
			"LID_PROPC_BUSINESS2TELEPHONENUMBER",
			"LID_PROPC_HOME2TELEPHONENUMBER",
			"LID_PROPC_COMPANYMAINTELEPHONENUMBER",
			"LID_PROPC_OTHERTELEPHONENUMBER",
			"LID_PROPC_ASSISTANTTELEPHONENUMBER",
			"LID_PROPC_CALLBACKTELEPHONENUMBER",
			"LID_PROPC_CARTELEPHONENUMBER",
			"LID_PROPC_BUSINESSFAXNUMBER",
			"LID_PROPC_HOMEFAXNUMBER",
			"LID_PROPC_OTHERFAXNUMBER",
			"LID_PROPC_ISDNNUMBER",
			"LID_PROPC_PAGERNUMBER",
			"LID_PROPC_RADIOTELEPHONENUMBER",
			"LID_PROPC_TELEXNUMBER",
			"LID_PROPC_TTYTDDTELEPHONENUMBER"
		};

		#region Members

		public string EntryID { get; private set; }
		public string StoreID { get; private set; }
		public EJunkContactType JunkType { get; private set; }

		public bool Marked4Delete { get; set; }
		public bool Marked4DeleteSaved { get; set; }
		public bool Processed { get; set; }

		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Phone { get; set; }
		public string Email { get; set; }
		public string Company { get; set; }

		public string FirstNameOriginal { get; private set; }
		public string LastNameOriginal { get; private set; }
		public string PhoneOriginal { get; private set; }
		public string EmailOriginal { get; private set; }
		public string CompanyOriginal { get; private set; }

		/// <summary>
		/// The phone field Phone was read from, or the mobile phone when the contact has none.
		/// </summary>
		public string PhoneLID { get; private set; }
		/// <summary>
		/// 1 to 3: the e-mail slot Email was read from, or 1 when the contact has none.
		/// </summary>
		public int EmailIndex { get; private set; }

		private int m_cPhones;
		private int m_cEmails;
		/// <summary>
		/// Every filled field as (language ID, value), for the read-only summary.
		/// </summary>
		private List<KeyValuePair<string, string>> m_lstFields = new List<KeyValuePair<string, string>>();
		private int m_cOthers;

		#endregion Members

		private JunkContact(string sEntryID, string sStoreID)
		{
			EntryID = sEntryID ?? "";
			StoreID = sStoreID ?? "";
			PhoneLID = s_aPhoneLIDs[0];
			EmailIndex = 1;
			FirstName = LastName = Phone = Email = Company = "";
		}

		#region Create

		/// <summary>
		/// Reads and classifies the contact. Returns null when it is not junk or cannot be read.
		/// </summary>
		public static JunkContact Create(RDOContactItem oContact, string sStoreID)
		{
			JunkContact junk = null;
			try
			{
				junk = new JunkContact(oContact.EntryID, sStoreID);

				junk.FirstName = Str(oContact.FirstName);
				junk.LastName = Str(oContact.LastName);
				junk.Company = Str(oContact.CompanyName);
				junk.AddField("LID_PROPC_FULLNAME", oContact.FullName, false);
				junk.AddField("LID_PROPC_COMPANYNAME", oContact.CompanyName, false);

				string[] aPhones = new string[]
				{
					oContact.MobileTelephoneNumber, oContact.BusinessTelephoneNumber, oContact.HomeTelephoneNumber,
					oContact.PrimaryTelephoneNumber, oContact.Business2TelephoneNumber, oContact.Home2TelephoneNumber,
					oContact.CompanyMainTelephoneNumber, oContact.OtherTelephoneNumber, oContact.AssistantTelephoneNumber,
					oContact.CallbackTelephoneNumber, oContact.CarTelephoneNumber, oContact.BusinessFaxNumber,
					oContact.HomeFaxNumber, oContact.OtherFaxNumber, oContact.ISDNNumber, oContact.PagerNumber,
					oContact.RadioTelephoneNumber, oContact.TelexNumber, oContact.TTYTDDTelephoneNumber
				};
				for (int i = 0; i < aPhones.Length; i++)
					junk.AddPhone(s_aPhoneLIDs[i], aPhones[i]);

				junk.AddEmail(1, oContact.Email1Address);
				junk.AddEmail(2, oContact.Email2Address);
				junk.AddEmail(3, oContact.Email3Address);

				junk.AddField("LID_PROPC_JOBTITLE", oContact.JobTitle, true);
				junk.AddField("LID_PROPC_DEPARTMENT", oContact.Department, true);
				junk.AddField("LID_PROPC_OFFICELOCATION", oContact.OfficeLocation, true);
				junk.AddField("LID_PROPC_PROFESSION", oContact.Profession, true);
				junk.AddField("LID_PROPC_MANAGERNAME", oContact.ManagerName, true);
				junk.AddField("LID_PROPC_ASSISTANTNAME", oContact.AssistantName, true);
				junk.AddField("LID_PROPC_NICKNAME", oContact.NickName, true);
				junk.AddField("LID_PROPC_SPOUSE", oContact.Spouse, true);
				junk.AddField("LID_PROPC_CHILDREN", oContact.Children, true);
				junk.AddField("LID_PROPC_HOBBY", oContact.Hobby, true);
				junk.AddField("LID_PROPC_IMADDRESS", oContact.IMAddress, true);
				junk.AddField("LID_PROPC_BUSINESSHOMEPAGE", oContact.BusinessHomePage, true);
				junk.AddField("LID_PROPC_PERSONALHOMEPAGE", oContact.PersonalHomePage, true);
				junk.AddField("LID_PROPC_BUSINESSADDRESS", oContact.BusinessAddress, true);
				junk.AddField("LID_PROPC_HOMEADDRESS", oContact.HomeAddress, true);
				junk.AddField("LID_PROPC_OTHERADDRESS", oContact.OtherAddress, true);
				junk.AddField("LID_PROPC_CUSTOMERID", oContact.CustomerID, true);
				junk.AddField("LID_PROPC_GOVERNMENTIDNUMBER", oContact.GovernmentIDNumber, true);
				junk.AddField("LID_PROPC_ORGANIZATIONALIDNUMBER", oContact.OrganizationalIDNumber, true);
				junk.AddField("LID_PROPC_COMPUTERNETWORKNAME", oContact.ComputerNetworkName, true);
				junk.AddField("LID_PROPC_FTPSITE", oContact.FTPSite, true);
				junk.AddField("LID_PROPC_USER1", oContact.User1, true);
				junk.AddField("LID_PROPC_USER2", oContact.User2, true);
				junk.AddField("LID_PROPC_USER3", oContact.User3, true);
				junk.AddField("LID_PROPC_USER4", oContact.User4, true);
				junk.AddField("LID_PROPC_BIRTHDAY", Date2Str(oContact.Birthday), true);
				junk.AddField("LID_PROPC_ANNIVERSARY", Date2Str(oContact.Anniversary), true);
				junk.AddField("LID_PROPC_BODY", oContact.Body, true);

				bool bHasName = Str(oContact.FullName).Trim().Length > 0
					|| junk.FirstName.Trim().Length > 0 || junk.LastName.Trim().Length > 0;
				junk.JunkType = Classify(bHasName, junk.Company.Trim().Length > 0, junk.m_cPhones, junk.m_cEmails, junk.m_cOthers);
				junk.SaveOriginals();

				if (g_sLog != null)
					g_sLog.AppendLine(junk.JunkType.ToString() + "\t" + PreviewContact.GetDisplayName(oContact, true) + "\t" + junk.Fields() + "\t" + junk.EntryID);
			}
			catch (Exception exc)
			{
				Globals.Log.Error(dbgMODULENAME + ".Create", exc);
				return null;
			}
			return junk.JunkType == EJunkContactType.NotJunk ? null : junk;
		}

		/// <summary>
		/// The junk rule, see the class summary. cOthers counts the filled fields that are not a
		/// name, company, phone or e-mail.
		/// </summary>
		public static EJunkContactType Classify(bool bHasName, bool bHasCompany, int cPhones, int cEmails, int cOthers)
		{
			if (bHasName || bHasCompany)
				return cPhones + cEmails + cOthers == 0 ? EJunkContactType.NameOnly : EJunkContactType.NotJunk;
			if (cPhones + cEmails + cOthers == 0)
				return EJunkContactType.EmptyJunk;
			if (cEmails + cOthers == 0)
				return EJunkContactType.PhoneOnly;
			if (cPhones + cOthers == 0)
				return EJunkContactType.EmailOnly;
			if (cPhones + cEmails == 0 && cOthers == 1)
				return EJunkContactType.OnlyOneOtherField;
			return EJunkContactType.OtherPossibleJunk;
		}

		private void AddPhone(string sLID, string sValue)
		{
			if (!AddField(sLID, sValue, false))
				return;
			if (m_cPhones++ == 0)
			{
				PhoneLID = sLID;
				Phone = sValue;
			}
		}

		private void AddEmail(int iEmail, string sValue)
		{
			if (!AddField("LID_PROPC_EMAIL" + iEmail.ToString() + "ADDRESS", sValue, false))
				return;
			if (m_cEmails++ == 0)
			{
				EmailIndex = iEmail;
				Email = sValue;
			}
		}

		private bool AddField(string sLID, string sValue, bool bOther)
		{
			if (sValue == null || sValue.Trim().Length == 0)
				return false;
			m_lstFields.Add(new KeyValuePair<string, string>(sLID, sValue));
			if (bOther)
				m_cOthers++;
			return true;
		}

		private void SaveOriginals()
		{
			FirstNameOriginal = FirstName;
			LastNameOriginal = LastName;
			PhoneOriginal = Phone;
			EmailOriginal = Email;
			CompanyOriginal = Company;
		}

		private static string Str(string s)
		{
			return s ?? "";
		}

		/// <summary>
		/// An unset contact date reads as 1 Jan 4501 and gives "".
		/// </summary>
		private static string Date2Str(DateTime dt)
		{
			if (dt.Year >= 4501 || dt == DateTime.MinValue)
				return "";
			return dt.ToShortDateString();
		}

		#endregion Create

		#region Dirty state

		public bool IsFirstNameDirty() { return FirstName != FirstNameOriginal; }
		public bool IsLastNameDirty() { return LastName != LastNameOriginal; }
		public bool IsPhoneDirty() { return Phone != PhoneOriginal; }
		public bool IsEmailDirty() { return Email != EmailOriginal; }
		public bool IsCompanyDirty() { return Company != CompanyOriginal; }

		public bool IsDirty()
		{
			return IsFirstNameDirty() || IsLastNameDirty() || IsPhoneDirty() || IsEmailDirty() || IsCompanyDirty();
		}

		/// <summary>
		/// True when the five edited fields hold all the contact's data: at most one phone, at
		/// most one e-mail and no other field. Otherwise an edit could hide data from the user.
		/// </summary>
		public bool IsEditable()
		{
			return m_cPhones <= 1 && m_cEmails <= 1 && m_cOthers == 0;
		}

		#endregion Dirty state

		/// <summary>
		/// The filled fields as "name: value" pairs separated by "; ", for the read-only list.
		/// </summary>
		public string Fields()
		{
			StringBuilder sb = new StringBuilder();
			foreach (var field in m_lstFields)
			{
				if (sb.Length > 0)
					sb.Append("; ");
				string sValue = field.Value.Replace("\r", " ").Replace("\n", " ").Trim();
				if (sValue.Length > 64)
					sValue = sValue.Substring(0, 64) + "...";
				sb.Append(Globals.Lang[field.Key]).Append(": ").Append(sValue);
			}
			return sb.ToString();
		}

		#region Debug

		/// <summary>
		/// Sample junk contacts for the debug launcher's FormEditJunks, one per junk type. Their
		/// IDs open no item. The read-only list carries other fields for the summary column.
		/// </summary>
		public static List<JunkContact> Debug_GetDemoList(bool bReadOnly)
		{
			var lst = new List<JunkContact>();
			lst.Add(Debug_Create(1, EJunkContactType.NameOnly, "John", "Smith", "", "", "", 0));
			lst.Add(Debug_Create(2, EJunkContactType.NameOnly, "", "", "", "", "Contoso Ltd", 0));
			lst.Add(Debug_Create(3, EJunkContactType.PhoneOnly, "", "", "+1 555 0100", "", "", 0));
			lst.Add(Debug_Create(4, EJunkContactType.EmailOnly, "", "", "", "info@example.com", "", 0));
			lst.Add(Debug_Create(5, EJunkContactType.OtherPossibleJunk, "", "", "+1 555 0101", "sales@example.com", "", 0));
			lst.Add(Debug_Create(6, EJunkContactType.EmptyJunk, "", "", "", "", "", 0));
			if (bReadOnly)
			{
				lst.Add(Debug_Create(7, EJunkContactType.OnlyOneOtherField, "", "", "", "", "", 1));
				lst.Add(Debug_Create(8, EJunkContactType.OtherPossibleJunk, "", "", "+1 555 0102", "", "", 2));
			}
			return lst;
		}

		private static JunkContact Debug_Create(int n, EJunkContactType eType, string sFirst, string sLast, string sPhone, string sEmail, string sCompany, int cOthers)
		{
			var junk = new JunkContact("DEMO" + n.ToString(), "DEMO");
			junk.FirstName = sFirst;
			junk.LastName = sLast;
			junk.Company = sCompany;
			junk.AddField("LID_PROPC_FIRSTNAME", sFirst, false);
			junk.AddField("LID_PROPC_LASTNAME", sLast, false);
			junk.AddField("LID_PROPC_COMPANYNAME", sCompany, false);
			junk.AddPhone(s_aPhoneLIDs[0], sPhone);
			junk.AddEmail(1, sEmail);
			if (cOthers >= 1)
				junk.AddField("LID_PROPC_JOBTITLE", "Manager", true);
			if (cOthers >= 2)
				junk.AddField("LID_PROPC_BODY", "Met at the fair", true);
			junk.JunkType = eType;
			junk.SaveOriginals();
			return junk;
		}

		#endregion Debug
	}
}
