using System;
using System.Collections.Generic;
using Redemption;

namespace DuplicateRemover {
	/// <summary>
	/// The property sets (EPropsetDR) a search compares by default, the CompareLib exceptions of each
	/// item type, and the virtual properties CompareLib computes itself: named properties of the set
	/// CCompareLib.STR_CLPROPEX_GUID whose ids the native side knows (SubjectDR = 1 ... BirthdayDR = 9).
	/// Every other key is one of Props.
	/// </summary>
	internal static class PropsDR {
		// name of module used for logging
		private const string MODULENAME = ".PropsDR";

		// virtual properties: key suffix and numeric id in STR_CLPROPEX_GUID (must agree with CompareLib)
		public const string SUBJECTDR = "SubjectDR";
		public const string STARTDR = "StartDR";
		public const string ALLDAYEVENTLIKE = "AllDayEventLike";
		public const string ANYEMAIL = "AnyEmail";
		public const string ANYPHONE_PERSONALS = "AnyPhone[Personals]";
		public const string ANYPHONE_BUSINESSES = "AnyPhone[Businesses]";
		public const string ANYPHONE_UNIVERSALS = "AnyPhone[Universals]";
		public const string ANYADDRESS = "AnyAddress";
		public const string BIRTHDAYDR = "BirthdayDR";

		public const int ID_SUBJECTDR = 1;
		public const int ID_STARTDR = 2;
		public const int ID_ALLDAYEVENTLIKE = 3;
		public const int ID_ANYEMAIL = 4;
		public const int ID_ANYPHONE_PERSONALS = 5;
		public const int ID_ANYPHONE_BUSINESSES = 6;
		public const int ID_ANYPHONE_UNIVERSALS = 7;
		public const int ID_ANYADDRESS = 8;
		public const int ID_BIRTHDAYDR = 9;

		// key => virtual property, built on first use
		private static Dictionary<string, CCompareProperty> mapKey2VirtualProp = null;


		//**************************************************************************
		// a copy of the property with this key: a virtual property or one of Props;
		// null if there is none
		//**************************************************************************
		public static CCompareProperty GetProperty(string sKey) {
			CCompareProperty prop = null;
			if (GetVirtualProperties().TryGetValue(sKey, out prop)) {
				CCompareProperty result = new CCompareProperty();
				result.CopyFrom(prop);
				return result;
			}
			return Props.GetProperty(sKey, true);
		} // GetProperty


		//**************************************************************************
		// the properties of a property set, all selected; CmpGroup numbers the
		// compare groups of contacts
		//**************************************************************************
		public static CCompareProperties GetPropsetProperties(rdoItemType eItemType, EPropsetDR ePropset) {
			CCompareProperties result = new CCompareProperties();
			string sPrefix = Props.ItemType2Key(eItemType) + ".";

			switch (eItemType) {
				case rdoItemType.olAppointmentItem:
					// the all-day-like and the other appointments are searched apart
					// (EItemsFilter); StartDR is the date only when all-day-like
					if (ePropset == EPropsetDR.Mails_Out)
						break;
					AddSelected(result, sPrefix + SUBJECTDR, 0);
					AddSelected(result, Props.APPOINTMENT_ISRECURRING, 0);
					AddSelected(result, sPrefix + STARTDR, 0);
					AddSelected(result, sPrefix + ALLDAYEVENTLIKE, 0);
					return result;

				case rdoItemType.olContactItem:
					if (ePropset != EPropsetDR.Default)
						break;
					AddSelected(result, Props.CONTACT_FIRSTNAME, 0);
					AddSelected(result, Props.CONTACT_LASTNAME, 0);
					AddSelected(result, Props.CONTACT_COMPANYNAME, 1);
					AddSelected(result, sPrefix + ANYEMAIL, 2);
					AddSelected(result, sPrefix + ANYPHONE_PERSONALS, 3);
					AddSelected(result, sPrefix + ANYPHONE_BUSINESSES, 3);
					AddSelected(result, sPrefix + ANYPHONE_UNIVERSALS, 3);
					AddSelected(result, Props.CONTACT_FILEAS, 4);
					return result;

				case rdoItemType.olJournalItem:
					if (ePropset != EPropsetDR.Default)
						break;
					AddSelected(result, Props.JOURNAL_SUBJECT, 0);
					AddSelected(result, Props.JOURNAL_TYPE, 0);
					AddSelected(result, Props.JOURNAL_START, 0);
					return result;

				case rdoItemType.olMailItem:
					if (ePropset == EPropsetDR.Default) {
						// received mails: the senders
						AddSelected(result, Props.MAIL_SUBJECT, 0);
						AddSelected(result, Props.MAIL_SENTONBEHALFOFNAME, 0);
						AddSelected(result, Props.MAIL_SENDEREMAILADDRESS, 0);
						AddSelected(result, Props.MAIL_APPROX_SENTON, 0);
						return result;
					}
					if (ePropset == EPropsetDR.Mails_Out) {
						// sent mails and drafts: the recipients
						AddSelected(result, Props.MAIL_SUBJECT, 0);
						AddSelected(result, Props.MAIL_TO, 0);
						AddSelected(result, Props.MAIL_CC, 0);
						AddSelected(result, Props.MAIL_BCC, 0);
						AddSelected(result, Props.MAIL_APPROX_SENTON, 0);
						return result;
					}
					break;

				case rdoItemType.olNoteItem:
					if (ePropset != EPropsetDR.Default)
						break;
					AddSelected(result, Props.NOTE_SUBJECT, 0);
					return result;

				case rdoItemType.olTaskItem:
					if (ePropset != EPropsetDR.Default)
						break;
					AddSelected(result, Props.TASK_SUBJECT, 0);
					AddSelected(result, Props.TASK_STARTDATE, 0);
					AddSelected(result, Props.TASK_DUEDATE, 0);
					return result;
			}
			throw new Exception("Unsupported propset = " + ePropset.ToString() + " for item type = " + eItemType.ToString());
		} // GetPropsetProperties


		//**************************************************************************
		// the CompareLib exceptions of an item type
		//**************************************************************************
		public static List<ECompareLibException> GetExceptions(rdoItemType eType) {
			List<ECompareLibException> result = new List<ECompareLibException>();
			foreach (ECompareLibException e in Enum.GetValues(typeof(ECompareLibException))) {
				if (CCompareLib.CompareLibException2ItemType(e) == eType)
					result.Add(e);
			}
			return result;
		} // GetExceptions


		private static void AddSelected(CCompareProperties props, string sKey, int nCmpGroup) {
			CCompareProperty prop = GetProperty(sKey);
			if (prop == null)
				throw new Exception("Unknown property key = " + sKey);
			prop.Selected = true;
			props.Add(prop, nCmpGroup);
		}

		private static Dictionary<string, CCompareProperty> GetVirtualProperties() {
			if (mapKey2VirtualProp == null) {
				Dictionary<string, CCompareProperty> map = new Dictionary<string, CCompareProperty>();
				string sAppointment = Props.ItemType2Key(rdoItemType.olAppointmentItem) + ".";
				string sContact = Props.ItemType2Key(rdoItemType.olContactItem) + ".";
				string sMail = Props.ItemType2Key(rdoItemType.olMailItem) + ".";

				AddVirtual(map, sAppointment, SUBJECTDR, ID_SUBJECTDR, Props.PT_UNICODE);
				AddVirtual(map, sMail, SUBJECTDR, ID_SUBJECTDR, Props.PT_UNICODE);
				AddVirtual(map, sAppointment, STARTDR, ID_STARTDR, Props.PT_SYSTIME);
				AddVirtual(map, sAppointment, ALLDAYEVENTLIKE, ID_ALLDAYEVENTLIKE, Props.PT_BOOLEAN);
				AddVirtual(map, sContact, ANYEMAIL, ID_ANYEMAIL, Props.PT_UNICODE);
				AddVirtual(map, sContact, ANYPHONE_PERSONALS, ID_ANYPHONE_PERSONALS, Props.PT_UNICODE);
				AddVirtual(map, sContact, ANYPHONE_BUSINESSES, ID_ANYPHONE_BUSINESSES, Props.PT_UNICODE);
				AddVirtual(map, sContact, ANYPHONE_UNIVERSALS, ID_ANYPHONE_UNIVERSALS, Props.PT_UNICODE);
				AddVirtual(map, sContact, ANYADDRESS, ID_ANYADDRESS, Props.PT_UNICODE);
				AddVirtual(map, sContact, BIRTHDAYDR, ID_BIRTHDAYDR, Props.PT_SYSTIME);
				mapKey2VirtualProp = map;
			}
			return mapKey2VirtualProp;
		}

		private static void AddVirtual(Dictionary<string, CCompareProperty> map, string sPrefix, string sName, int nID, int nType) {
			CCompareProperty prop = new CCompareProperty();
			prop.Key = sPrefix + sName;
			prop.Name = sName;
			prop.MAPIPropTag = 0;
			prop.MAPINamedPropGUID = CCompareLib.STR_CLPROPEX_GUID;
			prop.MAPINamedPropIDn = nID;
			prop.MAPINamedPropType = nType;
			map.Add(prop.Key, prop);
		}
	}
}
