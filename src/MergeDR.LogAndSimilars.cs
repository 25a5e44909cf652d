/*
 * Keeps a per-merge text log for comparing and merging two Redemption items, and holds the small
 * helpers that the merge code uses to format values. MergeLogStart clears the shared
 * g_sLastMergeLog buffer and writes a header, MergeLogAction and MergeLogComments add body lines,
 * and MergeLogEnd adds the result line. Every line goes through MergeLogWrite, which sends it to
 * Globals.Log at the level in m_nMergeLogLevel and also appends it to g_sLastMergeLog.
 * m_bMergeLogBody records whether the "---" separator before the body has been written, so
 * MergeLogStart must run before the other log calls. The file also holds enum-to-name converters,
 * a phone-number accessor for contacts, date and string helpers, and MergeSimilars, which runs a
 * contact merge that skips conflicts.
 */
using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Redemption;
using DuplicateRemover;

namespace DuplicateRemover {
static partial class MergeDR {

//-------------------------------------------------------
//-------------------------------------------------------
static private string MergePropContactPhones_ReadWrite_(Redemption.RDOContactItem oItem, MergeDR.EContactPhoneProp nProp, bool bRead, string sValue) {
	//--does read or write to contact.Assistant/Business/etc..phone numbers

	switch(nProp) {
		// Each case reads or writes one phone property chosen by nProp, with bRead picking the
		// direction; on a read the incoming sValue is ignored and overwritten.
		case MergeDR.EContactPhoneProp.cppAssistant :
			if(bRead)
				sValue = oItem.AssistantTelephoneNumber;
			else
				oItem.AssistantTelephoneNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppBusiness :
			if(bRead)
				sValue = oItem.BusinessTelephoneNumber;
			else
				oItem.BusinessTelephoneNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppBusiness2 :
			if(bRead)
				sValue = oItem.Business2TelephoneNumber;
			else
				oItem.Business2TelephoneNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppBusinessFax :
			if(bRead)
				sValue = oItem.BusinessFaxNumber;
			else
				oItem.BusinessFaxNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppCallback :
			if(bRead)
				sValue = oItem.CallbackTelephoneNumber;
			else
				oItem.CallbackTelephoneNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppCar :
			if(bRead)
				sValue = oItem.CarTelephoneNumber;
			else
				oItem.CarTelephoneNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppCompany :
			if(bRead)
				sValue = oItem.CompanyMainTelephoneNumber;
			else
				oItem.CompanyMainTelephoneNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppHome :
			if(bRead)
				sValue = oItem.HomeTelephoneNumber;
			else
				oItem.HomeTelephoneNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppHome2 :
			if(bRead)
				sValue = oItem.Home2TelephoneNumber;
			else
				oItem.Home2TelephoneNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppHomeFax :
			if(bRead)
				sValue = oItem.HomeFaxNumber;
			else
				oItem.HomeFaxNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppISDN :
			if(bRead)
				sValue = oItem.ISDNNumber;
			else
				oItem.ISDNNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppMobile :
			if(bRead)
				sValue = oItem.MobileTelephoneNumber;
			else
				oItem.MobileTelephoneNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppOther :
			if(bRead)
				sValue = oItem.OtherTelephoneNumber;
			else
				oItem.OtherTelephoneNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppOtherFax :
			if(bRead)
				sValue = oItem.OtherFaxNumber;
			else
				oItem.OtherFaxNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppPager :
			if(bRead)
				sValue = oItem.PagerNumber;
			else
				oItem.PagerNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppPrimary :
			if(bRead)
				sValue = oItem.PrimaryTelephoneNumber;
			else
				oItem.PrimaryTelephoneNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppRadio :
			if(bRead)
				sValue = oItem.RadioTelephoneNumber;
			else
				oItem.RadioTelephoneNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppTelex :
			if(bRead)
				sValue = oItem.TelexNumber;
			else
				oItem.TelexNumber = sValue;
			break;
		case MergeDR.EContactPhoneProp.cppTTYTDD :
			if(bRead)
				sValue = oItem.TTYTDDTelephoneNumber;
			else
				oItem.TTYTDDTelephoneNumber = sValue;
			break;

		// Any enum value without a case here throws, so a new EContactPhoneProp member needs a
		// matching case added.
		default :
			throw new Exception("unknown EContactPhoneProp("+ nProp.ToString() +")");
	}

	// A write always returns null, and a read returns the property with null turned into "", so
	// callers can compare read results without null checks.
	if(!bRead) return null;
				else   return SafeString(sValue);
}
//-------------------------------------------------------
//-------------------------------------------------------
static private void MergeLogTagEntryIDs(ref string sEntryID1, ref string sEntryID2) {
	//example before: sEntryID1 = 00000000181187482D541A11D180C200AA0775B30936
	//                sEntryID2 = 00000000181187482D541A11D180C200AA0775B30902
	//after tag    : sEntryID1 = [00000000181187482D541A11D180C200AA0775B30936]
	//                sEntryID2 =   [00000000181187482D541A11D180C200AA0775B30902
	string s1 = "";
	// Marks the runs where two EntryIDs differ by putting "[" before each run and "]" after it, so
	// the differences stand out in the log.
	string s2 = "";
	int nStop, i;
	bool bCommon = true;

	s1 = sEntryID1;
	s2 = sEntryID2;
	// Only the first nStop characters are compared, where nStop is the shorter length, and any
	// extra tail of the longer ID is left unmarked.
	nStop = (s1.Length > s2.Length ? s2.Length : s1.Length);
	// The walk goes from the end toward the start because inserting a bracket at i+1 leaves the
	// indices below i unchanged. Trace for IDs ending "...B30936" and "...B30902": '6' and '2'
	// differ, so "]" is appended; '3' and '0' differ inside the same run; '9' and '9' match, so
	// "[" goes after the 9, giving "...B309[36]" and "...B309[02]".
	for(i = nStop-1; i >= 0; i--) {
		if(StrComp(s1.Substring(i,1), s2.Substring(i,1), true) == 0) {
			// A match right after a differing run closes that run, seen in walking order, by
			// inserting "[" just after the current character.
			if(!bCommon) {
				s1 = s1.Substring(0, i+1) + "["+ s1.Substring(i+1);
				s2 = s2.Substring(0, i+1) + "["+ s2.Substring(i+1);
			}
			bCommon = true;
		}
		else {
			// The first mismatch after a common stretch opens a run, seen in walking order, by
			// inserting "]" just after the mismatching character.
			if(bCommon) {
				s1 = s1.Substring(0, i+1) + "]"+ s1.Substring(i+1);
				s2 = s2.Substring(0, i+1) + "]"+ s2.Substring(i+1);
			}
			bCommon = false;
		}
	}
	// If the loop ends inside a differing run, that run reaches index 0, so "[" is put at the very
	// start of both strings.
	if(!bCommon) {
		s1 = "["+ s1;
		s2 = "["+ s2;
	}

	sEntryID1 = s1;
	sEntryID2 = s2;
}
//-------------------------------------------------------
static private void MergeLogWrite(string s) {
	// The log level is chosen per merge through m_nMergeLogLevel (MergeSimilars sets Min), not by
	// the message.
	switch (m_nMergeLogLevel) {
		case JaldaRel.IO.Log.ELevel.Min : Globals.Log.Info1("", s); break;
		case JaldaRel.IO.Log.ELevel.Average : Globals.Log.Info2("", s); break;
		case JaldaRel.IO.Log.ELevel.Full : Globals.Log.Info3("", s); break;
		case JaldaRel.IO.Log.ELevel.None : break;
		default : Globals.Log.Assert(false, "MergeDR.MergeLogWrite", "m_nMergeLogLevel"); break;
	}

	// The line is added to g_sLastMergeLog even at level None, so the buffer holds the whole merge
	// log whatever reaches Globals.Log.
	string sLogLine = String.Format("[MRG] : {0}\r\n", s);
	g_sLastMergeLog += sLogLine;
}
//-------------------------------------------------------
static private void MergeLogStart(Redemption.RDOMail Item1, Redemption.RDOMail Item2, MergeDR.EMergeItemsMode nMode) { //is called at the very beginning
	try {
		// Reading the EntryIDs and tagging them happens before g_sLastMergeLog is cleared, so if
		// either read throws, the empty catch leaves the previous buffer contents in place.
		string sEntryID1 = Item1.EntryID;
		string sEntryID2 = Item2.EntryID;
		MergeLogTagEntryIDs(ref sEntryID1, ref sEntryID2);

		string sMessage;
		switch (nMode) {
			case MergeDR.EMergeItemsMode.DetectOnly            : sMessage  = "Detecting.Begin-----------"; break;
			case MergeDR.EMergeItemsMode.Merge                 : sMessage  = "Merging.Begin-------------"; break;
			case MergeDR.EMergeItemsMode.MergeSkipConflicts    : sMessage  = "MergingSkipConflicts.Begin"; break;
			default:
				Globals.Log.Assert(false, "MergeLogStart", "Invalid nMode");
				sMessage = "";
				break;
		}

		// Clearing the buffer here makes g_sLastMergeLog hold only the current merge, from this
		// header to MergeLogEnd.
		g_sLastMergeLog = "";
		MergeLogWrite(String.Format("---{0}-------------------------------------------------------------------------------", sMessage));
		MergeLogWrite(String.Format("Original (EntryID={0}, MessageClass={1}, Subject=\"{2}\")", sEntryID1, Item1.MessageClass, Item1.Subject));
		MergeLogWrite(String.Format("Duplicate(EntryID={0}, MessageClass={1}, Subject=\"{2}\")", sEntryID2, Item2.MessageClass, Item2.Subject));
	}
	catch {}
	// Runs outside the try, so the body flag is reset even when writing the header fails, and the
	// first body line will then write its "---" separator.
	m_bMergeLogBody = false;
}
//-------------------------------------------------------
static private void MergeLogStart(PreviewContact Item1, PreviewContact Item2, MergeDR.EMergeItemsMode nMode) { //is called at the very beginning
	// Same as the RDOMail overload, but the header shows DisplayName instead of MessageClass and
	// Subject.
	try
	{
		string sEntryID1 = Item1.EntryID;
		string sEntryID2 = Item2.EntryID;
		MergeLogTagEntryIDs(ref sEntryID1, ref sEntryID2);

		string sMessage;
		switch (nMode) {
			case MergeDR.EMergeItemsMode.DetectOnly            : sMessage  = "Detecting.Begin(Preview)---"; break;
			case MergeDR.EMergeItemsMode.Merge                 : sMessage  = "Merging.Begin(Preview)-----"; break;
			case MergeDR.EMergeItemsMode.MergeSkipConflicts    : sMessage  = "MergingSkipConflicts.Begin(Preview)-----"; break;
			default:
				Globals.Log.Assert(false, "MergeLogStart", "Invalid nMode");
				sMessage = "";
				break;
		}

		g_sLastMergeLog = "";
		MergeLogWrite(String.Format("---{0}-------------------------------------------------------------------------------", sMessage));
		MergeLogWrite(String.Format("Original (EntryID={0}, DisplayName={1})", sEntryID1, Item1.DisplayName));
		MergeLogWrite(String.Format("Duplicate(EntryID={0}, DisplayName={1})", sEntryID2, Item2.DisplayName));
	}
	catch { }
	m_bMergeLogBody = false;
}

static private void MergeLogEnd(MergeDR.EMergeItemsMode nMode, MergeDR.EMergeItemsResult nResult) { //is called always, at the very end, even if there is an exception, etc..
	try
	{
		// When no action or comment was logged, this writes the separator that would otherwise
		// have come before the body, so the header and result are still split by "---".
		if(!m_bMergeLogBody) MergeLogWrite("---");

		string sMessage;
		switch (nMode) {
			case MergeDR.EMergeItemsMode.DetectOnly            : sMessage  = "Detecting.End-------------"; break;
			case MergeDR.EMergeItemsMode.Merge                 : sMessage  = "Merging.End---------------"; break;
			case MergeDR.EMergeItemsMode.MergeSkipConflicts    : sMessage  = "MergingSkipConflicts.End--"; break;
			default:
				Globals.Log.Assert(false, "MergeLogStart", "Invalid nMode");
				sMessage = "";
				break;
		}

		// The result line is written before the closing banner, and the extra "\r\n" in the banner
		// leaves a blank line between consecutive merge logs.
		MergeLogWrite(String.Format("RESULT = {0}", MergeLogResult2Str(nResult)));
		MergeLogWrite(String.Format("---{0}-------------------------------------------------------------------------------\r\n", sMessage));
	}
	catch {}
}

//-------------------------------------------------------
static private void MergeLogAction(string sPropName, MergeDR.EMergeLogAction ePropAction) {
	// These overloads fill the missing values with null, the comments with "" and the flags with
	// mlfDefault, then call the full form.
	MergeLogAction(sPropName, ePropAction, null, null, null, "", MergeDR.EMergeLogActionFlags.mlfDefault);
}
static private void MergeLogAction(string sPropName, MergeDR.EMergeLogAction ePropAction, object v1) {
	MergeLogAction(sPropName, ePropAction, v1, null, null, "", MergeDR.EMergeLogActionFlags.mlfDefault);
}
static private void MergeLogAction(string sPropName, MergeDR.EMergeLogAction ePropAction, object v1, object v2) {
	MergeLogAction(sPropName, ePropAction, v1, v2, null, "", MergeDR.EMergeLogActionFlags.mlfDefault);
}
static private void MergeLogAction(string sPropName, MergeDR.EMergeLogAction ePropAction, object v1, object v2, object v3) {
	MergeLogAction(sPropName, ePropAction, v1, v2, v3, "", MergeDR.EMergeLogActionFlags.mlfDefault);
}
static private void MergeLogAction(string sPropName, MergeDR.EMergeLogAction ePropAction, object v1, object v2, object v3, string sComments) {
	MergeLogAction(sPropName, ePropAction, v1, v2, v3, sComments, MergeDR.EMergeLogActionFlags.mlfDefault);
}
/// <summary>
/// Builds one line as "Name: Action(values) //comments" and writes it after making sure the body
/// separator is present.
/// </summary>
static private void MergeLogAction(string sPropName, MergeDR.EMergeLogAction ePropAction, object v1, object v2, object v3, string sComments, MergeDR.EMergeLogActionFlags nFlags) {
	string sMessage = "";
	string sValue1  = "";
	string sValue2  = "";
	string sOp     = "";
	string sAssign = "";
	string sValue3  = "";
	bool bMultiLine = false;

	//build msg
	sMessage = sPropName;
	// sOp is the text between v1 and v2 and sAssign comes before v3; Replace uses " <- ", Merge "
	// + ", Conflict " <> ", and Set and Leave keep ", ".
	sOp = ", ";
	sAssign = " = ";
	switch(ePropAction) {
		case MergeDR.EMergeLogAction.mlaSet :
			sMessage += ": Set";
			break;
		case MergeDR.EMergeLogAction.mlaReplace :
			sMessage += ": Replace";
			sOp = " <- ";
			break;
		case MergeDR.EMergeLogAction.mlaMerge :
			sMessage += ": Merge";
			sOp = " + ";
			break;
		case MergeDR.EMergeLogAction.mlaLeave :
			sMessage += ": Leave";
			break;
		case MergeDR.EMergeLogAction.mlaConflict :
			sMessage += ": Conflict";
			sOp = " <> ";
			break;
		default :
			Globals.Log.Assert(false, "MergeDR", "3487");
			break;
	}

	// Values and comments are added only when Globals.Options.LogLevel is at least Average; below
	// that the line is just "Name: Action". This setting is separate from m_nMergeLogLevel.
	if(Globals.Options.LogLevel >= JaldaRel.IO.Log.ELevel.Average) {
		if(v1 != null) {
			// Values are quoted unless their DontQuote flag is set. A null value stays "", but a
			// quoted empty string becomes two quote marks and counts as present.
			if( (nFlags & MergeDR.EMergeLogActionFlags.mlfDontQuoteV1) != 0)
				sValue1 = v1.ToString();
			else
				sValue1 = "\"" +v1.ToString()+ "\"";
		}
		if(v2 != null) {
			if( (nFlags & MergeDR.EMergeLogActionFlags.mlfDontQuoteV2) != 0)
				sValue2 = v2.ToString();
			else
				sValue2 = "\"" + v2.ToString() + "\"";
		}
		if(v3 != null) {
			if( (nFlags & MergeDR.EMergeLogActionFlags.mlfDontQuoteV3) != 0)
				sValue3 = v3.ToString();
			else
				sValue3 = "\"" + v3.ToString() + "\"";
		}
		//single|multiline
		if((nFlags & MergeDR.EMergeLogActionFlags.mlfForceMultiline) != 0) {
			bMultiLine = true;
		}
		else if(sValue1.IndexOf("\n") != -1) {
			bMultiLine = true;
		}
		else if(sValue2.IndexOf("\n") != -1) {
			bMultiLine = true;
		}
		else if(sValue3.IndexOf("\n") != -1) {
			bMultiLine = true;
		}
		else {
			bMultiLine = false;
		}

		//create text
		if(sValue3.Length > 0) { //v3?
			if(!bMultiLine)
				 sMessage = sMessage + "(" + sValue1 + sOp + sValue2 + sAssign + sValue3 + ")";
			else
				sMessage = sMessage + "(\r\n" + sValue1 + "\r\n" + sOp + "\r\n" + sValue2 + "\r\n" + sAssign + "\r\n" + sValue3 +"\r\n" +")";
		}
		else if(sValue2.Length > 0) { //v2?
			if(!bMultiLine)
				 sMessage = sMessage + "(" + sValue1 + sOp + sValue2 + ")";
			else
				sMessage = sMessage + "(\r\n" + sValue1 + "\r\n" + sOp + "\r\n" + sValue2 +")";
		}
		else if(sValue1.Length > 0) { //v1?
			if(!bMultiLine)
				 sMessage = sMessage + "(" + sValue1 + ")";
			else
				sMessage = sMessage + "(\r\n" + sValue1 +"\r\n" +")";
		}
		//comments
		if(sComments != null && sComments.Length > 0)
			sMessage = sMessage + " //" + sComments;
	}

	// The first body line of a merge writes "---" once, and the flag stops MergeLogEnd and later
	// lines from repeating it.
	if(!m_bMergeLogBody) {
		MergeLogWrite("---");
		m_bMergeLogBody = true;
	}
	MergeLogWrite(sMessage);
}
//-------------------------------------------------------
static private void MergeLogComments(string sComments) {
	// Comment lines share the separator rule with MergeLogAction, so whichever comes first writes
	// the "---".
	if(!m_bMergeLogBody) {
		MergeLogWrite("---");
		m_bMergeLogBody = true;
	}
	MergeLogWrite("//"+ sComments);
}

static private string MergeLogResult2Str(MergeDR.EMergeItemsResult nResult) {
 switch(nResult)
 {
  case MergeDR.EMergeItemsResult.mirError:    return "ERROR";
  case MergeDR.EMergeItemsResult.mirConflict: return "CONFLICT";
  case MergeDR.EMergeItemsResult.mirNone:     return "NONE";
  case MergeDR.EMergeItemsResult.mirOK:       return "OK";
  // Unlisted values are still shown, with their numeric or enum text, instead of throwing.
  default:                           return String.Format("mirUnknown[{0}]", nResult);
 }
}
//-------------------------------------------------------
static string Sensitivity2Str(int nValue) {
	// Casts a raw property value to the Redemption enum, so an unlisted number falls through to
	// the Unknown text rather than failing.
	return Sensitivity2Str((Redemption.rdoSensitivity) nValue);
}
static string Sensitivity2Str(Redemption.rdoSensitivity nValue) {
	switch(nValue) {
		case Redemption.rdoSensitivity.rdoNormal:           return "Normal";
		case Redemption.rdoSensitivity.rdoPersonal:         return "Personal";
		case Redemption.rdoSensitivity.rdoPrivate:          return "Private";
		case Redemption.rdoSensitivity.rdoConfidential:     return "Confidential";
	}
	// Unknown values are shown with their number, so the log still records what was stored.
	return "UnknownSensitivity("+ nValue.ToString() +")";
}
//-------------------------------------------------------
static string Gender2Str(Redemption.rdoGender nValue) {
	switch(nValue) {
		case Redemption.rdoGender.geUnspecified: return "Unspecified";
		case Redemption.rdoGender.geFemale:      return "Female";
		case Redemption.rdoGender.geMale:        return "Male";
	}
	return "UnknownValue("+ nValue.ToString() +")";
}
//-------------------------------------------------------
static string EventLabel2Str(OlEventLabelX nLabel) {
	switch(nLabel) {
		case OlEventLabelX.elbNone:           return "None";
		case OlEventLabelX.elbImportant:      return "Important";
		case OlEventLabelX.elbBusiness:       return "Business";
		case OlEventLabelX.elbPersonal:       return "Personal";
		case OlEventLabelX.elbVacation:       return "Vacation";
		case OlEventLabelX.elbMustAttend:     return "MustAttend";
		case OlEventLabelX.elbTravelRequired: return "TravelRequired";
		case OlEventLabelX.elbNeedsPreparation: return "NeedsPreparation";
		case OlEventLabelX.elbBirthday:       return "Birthday";
		case OlEventLabelX.elbAnniversary:    return "Anniversary";
		case OlEventLabelX.elbPhoneCall:      return "PhoneCall";
	}
	return "UnknownLabel"+ nLabel.ToString();

}
//-------------------------------------------------------
static string Importance2Str(int nImportance) {
	return Importance2Str((Redemption.rdoImportance) nImportance);
}
static string Importance2Str(Redemption.rdoImportance nImportance) {
	switch(nImportance) {
		case Redemption.rdoImportance.ruLow:    return "Low";
		case Redemption.rdoImportance.ruNormal: return "Normal";
		case Redemption.rdoImportance.ruHigh:   return "High";
	}
	return "UnknownImportance"+ nImportance.ToString();
}
//-------------------------------------------------------
static string Recipients2Str(Redemption.RDOMail oItem, Redemption.rdoItemType dbgItemType) {
	// Builds one "RecipientN(...)" entry per recipient, separated by "\r\n", for logging; an item
	// with no recipients gives "".
	string sRetVal = "";
	Redemption.RDORecipients oRecipients = null;
	Redemption.RDORecipient  oRecipient = null;

	oRecipients = oItem.Recipients;
	// Redemption collections are indexed from 1, so the loop runs from 1 to Count inclusive.
	for(int iRecipient=1; iRecipient <= oRecipients.Count; iRecipient ++) {
		sRetVal = sRetVal + (iRecipient == 1 ? "" : "\r\n") +"Recipient"+iRecipient.ToString()+"(";
		oRecipient = oRecipients.Item(iRecipient);
		sRetVal = sRetVal +  "Name="+ oRecipient.Name +"; Type="+ RecipientType2Str(oRecipient.Type, dbgItemType) +"; Resolved="+ (oRecipient.Resolved ? "true" : "false");
		// The address is added only for resolved recipients and only at the Full log level.
		if(oRecipient.Resolved && Globals.Options.LogLevel >= JaldaRel.IO.Log.ELevel.Full) {
			sRetVal = sRetVal + "; Address="+ oRecipient.Address;
		}
		sRetVal += ")";
		// Each recipient COM object is released inside the loop, and the collection after it, so
		// no Redemption references stay alive once the string is built.
		Globals.ReleaseCOM(oRecipient, true);
	}
	Globals.ReleaseCOM(oRecipients, true);
	return sRetVal;
}
//-------------------------------------------------------
static string RecipientType2Str(int nType, Redemption.rdoItemType nItemType) {
	// The same numeric type means different things for meeting items and mail items, so the item
	// type picks the name table; every other item type gives Unknown.
	switch(nItemType) {
		case Redemption.rdoItemType.rdoItemTypeMeetingItem:
			switch(nType) {
				case (int)Redemption.rdoMeetingRecipientType.rdoMeetingOrganizer: return "Organizer";
				case (int)Redemption.rdoMeetingRecipientType.rdoMeetingRequired:  return "Required";
				case (int)Redemption.rdoMeetingRecipientType.rdoMeetingOptional:  return "Optional";
				case (int)Redemption.rdoMeetingRecipientType.rdoMeetingResource:  return "Resource";
			}
			break;
		case Redemption.rdoItemType.rdoItemTypeMailItem:
			switch(nType) {
				case (int)Redemption.rdoRecipientType.rdoOriginator: return "Originator";
				case (int)Redemption.rdoRecipientType.rdoTo:         return "To";
				case (int)Redemption.rdoRecipientType.rdoCc:         return "CC";
				case (int)Redemption.rdoRecipientType.rdoBcc:        return "BCC";
			}
			break;
	}

	return "Unknown("+ nType.ToString() +")";
}

//-------------------------------------------------------
public static string InternetCodePage2Str(int nPage) {
	// Gives the code page number as plain text, with no name lookup.
	return nPage.ToString();
}
//-------------------------------------------------------
static string RecurrenceType2Str(Redemption.rdoRecurrenceType nType) {
	switch(nType) {
		case Redemption.rdoRecurrenceType.rdoRecursDaily:    return "Daily";
		case Redemption.rdoRecurrenceType.rdoRecursMonthly:  return "Monthly";
		case Redemption.rdoRecurrenceType.rdoRecursMonthNth: return "MonthNth";
		case Redemption.rdoRecurrenceType.rdoRecursWeekly:   return "Weekly";
		case Redemption.rdoRecurrenceType.rdoRecursYearly:   return "Yearly";
		case Redemption.rdoRecurrenceType.rdoRecursYearNth:  return "YearNth";
	}
	return "Unknown("+ nType +")";
}
//-------------------------------------------------------
static DateTime RoundToNearestDate(DateTime dt) {
	DateTime dtNextDay;
	// The DateTime(year, month, day) constructor gives DateTimeKind.Unspecified, so the input's
	// Kind is not carried over.
	DateTime dtRetVal = new DateTime(dt.Year, dt.Month, dt.Day);

	if(dt.Hour < 12) return dtRetVal;
	dtNextDay = dtRetVal + new TimeSpan(24,0,0);
	return dtNextDay;
}
//-------------------------------------------------------
static bool IsApproxDates(DateTime d1, DateTime d2) {
	try {
		// The absolute difference is used, so the order of d1 and d2 doesn't matter.
		TimeSpan tsDiff = ((d1 > d2) ? d1 - d2 : d2 - d1);
		// A difference of two days or more is rejected early; the next check needs strictly under
		// 24 hours, so 23:59:59 apart is approximate and exactly 24:00:00 apart is not.
		if(tsDiff.Days > 1) return false;
		return tsDiff.TotalSeconds < 24*60*60; //is tsDiff smaller than 24 hours

	}
	catch(Exception e) {
		Globals.Log.Error("MergeDR.IsApproxDates", e, d1.ToString() +"\r\n"+ d2.ToString());
		return false;
	}
}
//-------------------------------------------------------
static string SafeTrimEx(string sStr, string sSpaces) {
	if(sStr == null) return "";
	if(sSpaces.Length == 0) return sStr.Trim();
	return sStr.Trim( sSpaces.ToCharArray() );
}
//-------------------------------------------------------
static string SafeString(string s) {
	return (s == null ? "" : s);
}
/// <summary>
/// Clamps instead of throwing: a start at or past the end gives "", and a length running past the
/// end is cut short, so "abcdef", 4, 5 gives "ef".
/// </summary>
static string SafeSubstring(string s, int startIndex, int length) {
	if(s == null) return "";
	if(startIndex >= s.Length) return "";
	if(startIndex + length > s.Length) length = s.Length - startIndex;
	return s.Substring(startIndex, length);
}


/// <summary>
/// Merges two similar contacts with conflicts skipped, using a fresh log buffer at the Min level,
/// and returns mirError if anything throws.
/// </summary>
public static MergeDR.EMergeItemsResult MergeSimilars(Redemption.RDOContactItem Item1, Redemption.RDOContactItem Item2, TSimilarContactsMergeOptions options) {
	MergeDR.EMergeItemsResult nRetVal = MergeDR.EMergeItemsResult.mirError;

	string sConflicts = null;

	// The assert only reports a null options; it does not stop execution, so MergeContacts still
	// receives it.
	Globals.Log.Assert(options != null, "MergeDR.MergeSimilars", "0");
	g_sLastMergeLog = "";
	m_nMergeLogLevel = JaldaRel.IO.Log.ELevel.Min;

	int nSav1CodePage, nSav2CodePage;

	try {
		// Both code pages are saved before they are set to 0, so the merge treats both items as
		// Unicode.
		nSav1CodePage = Item1.InternetCodepage;
		nSav2CodePage = Item2.InternetCodepage;
		Item1.InternetCodepage = 0; //use unicode - we are being called
		Item2.InternetCodepage = 0; //by remote add, it's safer to lose internet code page
		                            //info then to lose data
		nRetVal = MergeContacts(Item1, Item2, MergeDR.EMergeItemsMode.MergeSkipConflicts, options, out sConflicts);
		// Only Item2 has its saved code page written back; Item1 keeps 0. If MergeContacts throws,
		// neither is restored and the result stays mirError.
		Item2.InternetCodepage = nSav2CodePage;
	}
	catch(Exception e)
	{
		Globals.Log.Error("MergeDR.MergeSimilars", e);
	}

	return nRetVal;
}

} //class
} //namespace
