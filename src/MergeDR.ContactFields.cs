/*
 * Merges fields of a second contact (Item2) into a first contact (Item1): the title, the three
 * postal addresses, the three e-mail slots and the four user fields. It also classifies a contact
 * as personal, company or empty. Each merge reads both sides into local strings or arrays and
 * decides, slot by slot, whether a value is already present, fits into a free or replaceable slot,
 * or conflicts. Only after that does it write the changed slots back to Item1 and record the
 * action through MergeLogAction. Title, address and e-mail merges can run in a detect-only mode
 * that computes the same EMergeItemsResult without writing; the user-field merge has no such mode.
 * The merge methods log any exception through Globals.Log and rethrow it.
 */
using System;
using System.Windows.Forms;
using Redemption;
using static JaldaRel.IO.Log;


namespace DuplicateRemover
{
	static internal partial class MergeDR
	{
		private static JaldaRel.IO.Log.ELevel m_nMergeLogLevel = JaldaRel.IO.Log.ELevel.Min;

		/// <summary>
		/// Both titles are trimmed before any comparison. The result is mirNone when Item1 keeps
		/// its title and mirOK when Item1's title is set, replaced or combined (or would be, in
		/// detect-only mode). It is mirConflict when two known titles clash.
		/// </summary>
		private static EMergeItemsResult MergePropContactTitle (MergeDR.IContactProps Item1, MergeDR.IContactProps Item2, bool bDetectOnly)
		{
			EMergeItemsResult nResult = EMergeItemsResult.mirNone;
			try {
				string sTitle1 = SafeString (Item1.Title).Trim ();
				string sTitle2 = SafeString (Item2.Title).Trim ();

				if (IsEmptyString (sTitle2)) {
					//type2=empty -> nothing to merge
					nResult = EMergeItemsResult.mirNone;

				} else if (IsEmptyString (sTitle1)) {
					// In detect-only mode the title is only judged, so the result is still mirOK
					// while Item1 is left untouched.
					if (!bDetectOnly) {
						MergeLogAction ("Title", EMergeLogAction.mlaSet, sTitle2);
						Item1.Title = sTitle2;
					}
					nResult = EMergeItemsResult.mirOK;

				} else if (StrComp (sTitle1, sTitle2, true) == 0) {
					//equal types -> nothing to merge
					nResult = EMergeItemsResult.mirNone;

				
				} else if (sTitle1.IndexOf ('/') != -1 || sTitle2.IndexOf ('/') != -1) {
					//one of them is merged without rule -> merge by used MergeDR.MergePropStrList()
					if (!MergePropStrList (ref sTitle1, sTitle2, "/", EStrCompEx.sceTextCompare, true, false, false)){
						// MergePropStrList takes sTitle1 by ref. On false, Item1 keeps its title.
						// On true, sTitle1 holds the combined list, which is logged against both
						// original titles and written to Item1.
						nResult = EMergeItemsResult.mirNone;
					}else{
						if (!bDetectOnly) {
							MergeLogAction ("Title", EMergeLogAction.mlaMerge, Item1.Title, Item2.Title, sTitle1, "Rule=MergeStrList");
							Item1.Title = sTitle1;
						}
						nResult = EMergeItemsResult.mirOK;
					}
				} else {
					//get types
					EContactTitleType nType1 = MergePropContactTitle_GetType (sTitle1);
					EContactTitleType nType2 = MergePropContactTitle_GetType (sTitle2);
					// A title outside the fixed lists, e.g. "Sir", gets cttUnknown, and then both
					// titles are kept side by side: "Sir" and "Mr" become "Sir/Mr". A later merge
					// of that title sees the slash and takes the MergePropStrList branch instead.
					if (nType1 == EContactTitleType.cttUnknown || nType2 == EContactTitleType.cttUnknown) {
						//one of them is unknown -> join both titles
						if (!bDetectOnly) {
							sTitle1 = sTitle1 + "/" + sTitle2;
							MergeLogAction ("Title", EMergeLogAction.mlaMerge, Item1.Title, Item2.Title, sTitle1, "Rule=MergeStrList");
							Item1.Title = sTitle1;
						}
						nResult = EMergeItemsResult.mirOK;

					} else {
 						//both types are known
						//now MergeContactTitlesMergeKnowTypes can return anything
						//  EMergeItemsResult.mirNone
						//  MergeDR.EMergeItemsResult.mirOK 
						//  EMergeItemsResult.mirConflict
						switch (MergePropContactTitle_MergeKnownTypes (ref nType1, nType2)) {
							// Both types are known but Item2 offers nothing better, so Item1 keeps
							// its title. This case and the conflict case below log even in
							// detect-only mode.
							case EMergeItemsResult.mirNone:
								MergeLogAction ("Title", EMergeLogAction.mlaLeave, Item1.Title, Item2.Title);
								nResult = EMergeItemsResult.mirNone;
								break;
							// MergePropContactTitle_MergeKnownTypes raised nType1 to Item2's type,
							// so Item1 takes Item2's title text as it is. For example, Item1 "Ms"
							// and Item2 "Mrs." gives "Mrs.".
							case EMergeItemsResult.mirOK:
								if (!bDetectOnly) {
									MergeLogAction ("Title", EMergeLogAction.mlaReplace, Item1.Title, sTitle2);
									Item1.Title = sTitle2;
								}
								nResult = EMergeItemsResult.mirOK;
								break;
							// A man's title against any woman's title; Item1 is not changed.
							case EMergeItemsResult.mirConflict:
								MergeLogAction ("Title", EMergeLogAction.mlaConflict, Item1.Title, Item2.Title);
								nResult = EMergeItemsResult.mirConflict;
								break;
							default:
								// Guards against a result value this switch does not handle.
								throw (new System.Exception ("MergeDR.MergePropContactTitle: MergeContactTitlesMergeKnowTypes return unknown value"));
						}
					}
				}

			} catch (System.Exception e) {
				// The error is logged here and rethrown, so the caller still sees the exception.
				Globals.Log.Error ("MergeDR.MergePropContactTitle", e);
				throw (e);
			}
			return nResult;
		}

		/// <summary>
		/// Title classes used to rank two known titles. cttUnknown (0) marks text found in none of
		/// the lists and must never be passed to MergePropContactTitle_MergeKnownTypes.
		/// </summary>
		private enum EContactTitleType
		{
			cttUnknown = 0,

			cttMan,
			cttWomanUnknown,
			cttWomanUnmarried,
			cttWomanMarried,

			cttDoctor,
			cttProfessor,
		}
		/// <summary>
		/// Matching is by whole entries. The title is wrapped in slashes and searched in a
		/// slash-separated list, ignoring case, so "mr." finds "/mr./" in "/Mr/Mr./Mister/", while
		/// "M" (as "/M/") finds nothing. The lists are tried in order and the first hit wins.
		/// </summary>
		private static EContactTitleType MergePropContactTitle_GetType (string sTitleItem)
		{
			EContactTitleType nResult = EContactTitleType.cttUnknown;

			string sTitleTypes = "/" + sTitleItem.Trim () + "/";
			if ("/Mr/Mr./Mister/".IndexOf (sTitleTypes, StringComparison.OrdinalIgnoreCase) != -1) {
				nResult = EContactTitleType.cttMan;

			} else if ("/Ms/Ms./".IndexOf (sTitleTypes, StringComparison.OrdinalIgnoreCase) != -1) {
				nResult = EContactTitleType.cttWomanUnknown;

			} else if ("/Miss/".IndexOf (sTitleTypes, StringComparison.OrdinalIgnoreCase) != -1) {
				nResult = EContactTitleType.cttWomanUnmarried;

			} else if ("/Mrs/Mrs./".IndexOf (sTitleTypes, StringComparison.OrdinalIgnoreCase) != -1) {
				nResult = EContactTitleType.cttWomanMarried;

			} else if ("/Dr./Doctor/".IndexOf (sTitleTypes, StringComparison.OrdinalIgnoreCase) != -1) {
				nResult = EContactTitleType.cttDoctor;

			} else if ("/Prof./Professor/".IndexOf (sTitleTypes, StringComparison.OrdinalIgnoreCase) != -1) {
				nResult = EContactTitleType.cttProfessor;

			} else {
				nResult = EContactTitleType.cttUnknown;
			}
			return nResult;
		}

		/// <summary>
		/// Stores the better of two known types in nType1. It returns mirConflict for a man against
		/// any woman type, mirOK when nType1 was raised, and mirNone otherwise. The ranking is:
		/// professor over doctor over any other type; among women, married over unmarried over
		/// unknown. An unknown argument throws.
		/// </summary>
		private static EMergeItemsResult MergePropContactTitle_MergeKnownTypes (ref EContactTitleType nType1, EContactTitleType nType2)
		{
			bool bConflictPrecondition = false;
			EContactTitleType nType1New = nType1;

			if (nType1 == EContactTitleType.cttUnknown || nType2 == EContactTitleType.cttUnknown) {
				throw (new System.Exception ("MergeDR.MergePropContactTitle_MergeKnownTypes: nType1 == cttUnknown Or nType2 == cttUnknown"));
			}

			// Equal types never change anything: "Mr" against "Mister" is cttMan on both sides and
			// gives mirNone.
			if (nType1 != nType2) {
				//different types
				if ((nType1 == EContactTitleType.cttMan && (nType2 == EContactTitleType.cttWomanUnknown || nType2 == EContactTitleType.cttWomanUnmarried || nType2 == EContactTitleType.cttWomanMarried)) ||
					(nType2 == EContactTitleType.cttMan && (nType1 == EContactTitleType.cttWomanUnknown || nType1 == EContactTitleType.cttWomanUnmarried || nType1 == EContactTitleType.cttWomanMarried))) {
					//man vs. woman
					bConflictPrecondition = true;

				} else if (nType1 == EContactTitleType.cttProfessor || nType2 == EContactTitleType.cttProfessor) {
					// Professor wins over every other known type, a man's or woman's title
					// included. Item1 "Mr" with Item2 "Prof." gives cttProfessor and mirOK. Item1
					// "Prof." with Item2 "Dr." keeps cttProfessor, so the result is mirNone.
					nType1New = EContactTitleType.cttProfessor;
				} else if (nType1 == EContactTitleType.cttDoctor || nType2 == EContactTitleType.cttDoctor) {
					nType1New = EContactTitleType.cttDoctor;

				} else if (nType1 == EContactTitleType.cttWomanUnknown || nType1 == EContactTitleType.cttWomanUnmarried || nType1 == EContactTitleType.cttWomanMarried) {
					if (nType2 == EContactTitleType.cttWomanUnknown || nType2 == EContactTitleType.cttWomanUnmarried || nType2 == EContactTitleType.cttWomanMarried) {
						// Two different woman titles prefer married, then unmarried; e.g. "Ms"
						// against "Miss" yields cttWomanUnmarried.
						if (nType1 == EContactTitleType.cttWomanMarried || nType2 == EContactTitleType.cttWomanMarried) {
							nType1New = EContactTitleType.cttWomanMarried;
						} else if (nType1 == EContactTitleType.cttWomanUnmarried || nType2 == EContactTitleType.cttWomanUnmarried) {
							nType1New = EContactTitleType.cttWomanUnmarried;
						} else {
							Globals.Log.Assert (nType1 == EContactTitleType.cttWomanUnknown && nType2 == EContactTitleType.cttWomanUnknown, "MergeDR.MergePropContactTitle_MergeKnownTypes", "nType1 == cttWomanUnknown And nType2 == cttWomanUnknown");
						}
					}
				}
			}

			// The conflict is checked before any change, and nType1 is left as it was in that
			// case.
			if (bConflictPrecondition) {
				return EMergeItemsResult.mirConflict;
			}
			// Only a change of nType1 counts as a merge. When Item1 already holds the winning
			// type, the caller keeps Item1's title.
			if (nType1New != nType1) {
				nType1 = nType1New;
				return EMergeItemsResult.mirOK;
			}
			return EMergeItemsResult.mirNone;
		}

		/// <summary>
		/// merges addresses of 2 contacts
		/// </summary>
		/// <param name="Item1">destination contact</param>
		/// <param name="Item2">source contact</param>
		/// <remarks>
		/// The algorithm works for both 'writing Item1' and 'detecting only' modes
		/// </remarks>
		private static EMergeItemsResult MergePropContactAddresses (MergeDR.IContactProps Item1, MergeDR.IContactProps Item2, EMergeItemsMode nMode)
		{
			EMergeItemsResult nResult = EMergeItemsResult.mirNone;
			// arSrcProps lists contact2's addresses in processing order. Row i of arDstProps lists
			// the contact1 addresses that contact2's address i may go to, ended by capINVALID.
			EContactAddressProp[] arSrcProps = new EContactAddressProp[3];
			EContactAddressProp[,] arDstProps = new EContactAddressProp[3, 3];
			TContactAddress[] arAddresses1Src = new TContactAddress[3];
			TContactAddress[] arAddresses1 = new TContactAddress[3];
			TContactAddress[] arAddresses2 = new TContactAddress[3];
			bool bPropsLookDifferent;
			int i, j, nNextFreeProp1;
			bool bDetectMode = nMode == EMergeItemsMode.DetectOnly;
			// Counts contact2 addresses already placed into contact1. It is used only to choose
			// mirSomeSkipped over mirConflict when a later address cannot be placed.
			int nAddresses1Used = 0;

			Globals.Log.Assert (true, "MergeDR.MergePropContactAddresses", "capBusiness == 1 and capHome == 2 and capOther == 3");
			try {
				//map: address of contact2 -> addresses of contact1 it may be merged to
				i = 0;
				j = 0;
				// A business address may go to Business or Other, a home address to Home or Other,
				// and an other address only to Other. A business address therefore never lands in
				// Home.
				arSrcProps [i] = EContactAddressProp.capBusiness;
				arDstProps [i, j++] = EContactAddressProp.capBusiness;
				arDstProps [i, j++] = EContactAddressProp.capOther;
				arDstProps [i, j++] = EContactAddressProp.capINVALID;
				i++;
				j = 0;
				arSrcProps [i] = EContactAddressProp.capHome;
				arDstProps [i, j++] = EContactAddressProp.capHome;
				arDstProps [i, j++] = EContactAddressProp.capOther;
				arDstProps [i, j++] = EContactAddressProp.capINVALID;
				i++;
				j = 0;
				arSrcProps [i] = EContactAddressProp.capOther;
				arDstProps [i, j++] = EContactAddressProp.capOther;
				arDstProps [i, j++] = EContactAddressProp.capINVALID;
				i++;
				j = 0;
				// Checks that one row was filled for each of the three source addresses.
				Globals.Log.Assert (i == arSrcProps.GetUpperBound (0) + 1, "MergeDR.MergePropContactAddresses", "4918");

				//read info
				for (i = 0; i <= 2; i++) {
					// The int-to-enum cast relies on capBusiness, capHome and capOther being 0, 1
					// and 2, so both arrays are indexed by property.
					EContactAddressProp nProp = (EContactAddressProp)i;
					arAddresses1 [i] = Item1.ReadAddress (nProp);
					// Every contact1 slot starts clean, because only the slots set during this
					// merge are written back.
					arAddresses1 [i]._bDirty = false;
					// Built from contact1's values before merging; it only feeds the log.
					arAddresses1Src [i] = new TContactAddress (arAddresses1 [i]);
					arAddresses2 [i] = Item2.ReadAddress (nProp);
				}

				//merge
				for (i = arSrcProps.GetLowerBound (0); i <= arSrcProps.GetUpperBound (0); i++) {
					if (arSrcProps [i] == EContactAddressProp.capINVALID) {
						break;
					}
					// An empty contact2 address needs no merge, and one holding only a country
					// counts as empty. A filled one is dropped when any of contact1's three
					// addresses, under any property, has the same full address or holds all of its
					// filled parts. Because arAddresses1 is updated as the loop runs, a contact2
					// Home equal to its Business is placed only once.
					bPropsLookDifferent = !MergePropContactAddresses_IsEmpty (arAddresses2 [i]);
					if (bPropsLookDifferent) {
						for (j = 0; j <= 2; j++) {
							if (!MergePropContactAddresses_IsEmpty (arAddresses1 [j])) {
								if ((!IsEmptyString (arAddresses2 [i].sFullAddress) && StrComp (arAddresses1 [j].sFullAddress, arAddresses2 [i].sFullAddress, true) == 0)
								 || MergePropContactAddresses_Contain (arAddresses1 [j], arAddresses2 [i])) {
									//address of contact2 is already in contact1 -> nothing to do
									bPropsLookDifferent = false;
									break;
								}
							}
						}
					}

					//look for a free or a matching prop of contact1
					if (bPropsLookDifferent) {
						// Both indexes are column positions in row i of arDstProps, not property
						// values. A match is a filled contact1 address whose filled parts all
						// appear in contact2's address, so contact2's fuller address may replace
						// it.
						int nFirstMatchingProp1 = -1;
						nNextFreeProp1 = -1;
						for (j = arDstProps.GetLowerBound (1); j <= arDstProps.GetUpperBound (1); j++) {
							int nProp1 = (int)arDstProps [i, j];
							if (nProp1 == (int)EContactAddressProp.capINVALID) {
								break;
							}
							// Example: contact2 Business "City=Rome;Street=Via A", contact1
							// Business "City=Rome" and an empty contact1 Other. Column 0 matches
							// and column 1 is free; the match is preferred below, so contact1's
							// Business is replaced.
							if (MergePropContactAddresses_IsEmpty (arAddresses1 [nProp1])) {
								if (nNextFreeProp1 == -1) {
									nNextFreeProp1 = j;
								}
							} else if (nFirstMatchingProp1 == -1 && MergePropContactAddresses_Contain (arAddresses2 [i], arAddresses1 [nProp1])) {
								nFirstMatchingProp1 = j;
							}
						}
						// No slot is free or replaceable. With MergeSkipConflicts this address is
						// skipped and the loop goes on, reporting mirSomeSkipped if an earlier
						// address was placed and mirConflict if not. Every other mode stops here
						// with mirConflict.
						if (nNextFreeProp1 == -1 && nFirstMatchingProp1 == -1) {
							if (nMode == EMergeItemsMode.MergeSkipConflicts) {
								nResult = nAddresses1Used > 0 ? EMergeItemsResult.mirSomeSkipped : EMergeItemsResult.mirConflict;
								continue;
							}
							nResult = EMergeItemsResult.mirConflict;
							break;
						}
						int nMergedTo = (int)arDstProps [i, nFirstMatchingProp1 != -1 ? nFirstMatchingProp1 : nNextFreeProp1];
						// TContactAddress is a class, so this slot now refers to contact2's read
						// object itself, and the flags below are set on that shared object.
						arAddresses1 [nMergedTo] = arAddresses2 [i];
						arAddresses1 [nMergedTo]._bDirty = true;
						arAddresses1 [nMergedTo]._nSrcProp = arSrcProps [i];
						nAddresses1Used++;
						// A later successful placement sets mirOK again, even after a skip.
						nResult = EMergeItemsResult.mirOK;
					}
				}

				//now write results into the contact
				if (nResult == EMergeItemsResult.mirOK && !bDetectMode) {
					for (i = 0; i <= 2; i++) {
						EContactAddressProp nProp = (EContactAddressProp)i;
						if (arAddresses1 [i]._bDirty) {
							MergeLogAction (ContactAddressProp2Str (nProp), EMergeLogAction.mlaSet, "Type=" + ContactAddressProp2Str (arAddresses1 [i]._nSrcProp) + ";" + ContactAddress2Str (arAddresses1 [i]));
							Item1.WriteAddress (nProp, arAddresses1 [i]);
						}
					}
				}
				// Conflicts are logged in every mode, showing contact1's addresses as they were
				// before merging.
				if (nResult == EMergeItemsResult.mirConflict) {
					MergeLogAction ("Addresses", EMergeLogAction.mlaConflict, ContactAddresses2Str (arAddresses1Src), ContactAddresses2Str (arAddresses2), null, "not enough empty props");
				} else if (nResult == EMergeItemsResult.mirOK && !bDetectMode) {
					MergeLogAction ("Addresses", EMergeLogAction.mlaMerge, ContactAddresses2Str (arAddresses1Src), ContactAddresses2Str (arAddresses2), ContactAddresses2Str (arAddresses1));
				}

			} catch (System.Exception e) {
				Globals.Log.Error ("MergeDR.MergePropContactAddresses", e);
				// The error result is set before rethrowing, so the return below is not reached on
				// this path.
				nResult = EMergeItemsResult.mirError;
				throw (e);
			}
			return nResult;
		}

		private static string ContactAddressProp2Str (EContactAddressProp nProp)
		{
			return ContactAddressProp2Str (nProp, false);
		}

		/// <summary>
		/// With bAligned the names are padded to 15 characters, the length of "BusinessAddress".
		/// "HomeAddress" (11) gets 4 spaces and "OtherAddress" (12) gets 3, so the multi-line log
		/// lines up.
		/// </summary>
		private static string ContactAddressProp2Str (EContactAddressProp nProp, bool bAligned)
		{
			switch (nProp) {
				case EContactAddressProp.capBusiness:
					return "BusinessAddress";
				case EContactAddressProp.capHome:
					return "HomeAddress" + (bAligned ? "    " : "");
				case EContactAddressProp.capOther:
					return "OtherAddress" + (bAligned ? "   " : "");
				default:
					return "UnknownAddress(" + nProp.ToString () + ")";
			}
		}

		/// <summary>
		/// Lists only the filled fields, each as Name=value;. For example, a city and a street give
		/// "City=Paris;Street=Main 1;". Line breaks in the full address become spaces so the entry
		/// stays on one line. No field may be null, since .Length is read on each.
		/// </summary>
		private static string ContactAddress2Str (TContactAddress v)
		{
			string s = "";
			if (v.sCity.Length > 0) {
				s += "City=" + v.sCity + ";";
			}
			if (v.sCountry.Length > 0) {
				s += "Country=" + v.sCountry + ";";
			}
			if (v.sPostalCode.Length > 0) {
				s += "PostalCode=" + v.sPostalCode + ";";
			}
			if (v.sPostOfficeBox.Length > 0) {
				s += "PostOfficeBox=" + v.sPostOfficeBox + ";";
			}
			if (v.sState.Length > 0) {
				s += "State=" + v.sState + ";";
			}
			if (v.sStreet.Length > 0) {
				s += "Street=" + v.sStreet + ";";
			}
			if (v.sFullAddress.Length > 0) {
				s += "FullAddress=" + v.sFullAddress.Replace ("\r\n", " ") + ";";
			}
			return s;
		}

		/// <summary>
		/// Takes each index i as the property, giving "BusinessAddress{...}" and so on. Each entry
		/// after the first starts on a new line indented by one space.
		/// </summary>
		private static string ContactAddresses2Str (TContactAddress[] arAddresses)
		{
			string s = "";
			for (int i = arAddresses.GetLowerBound (0); i <= arAddresses.GetUpperBound (0); i++) {
				s += ((s.Length > 0) ? "\r\n " : "") + ContactAddressProp2Str ((EContactAddressProp)i, true) + "{" + ContactAddress2Str (arAddresses [i]) + "}";
			}
			return s;
		}

		/// <summary>
		/// Fills v in place from the Redemption contact properties of one address kind, passing
		/// each value through SafeString. A kind outside the three throws.
		/// </summary>
		private static void MergePropContactAddresses_Read (Redemption.RDOContactItem oItem, EContactAddressProp nProp, TContactAddress v)
		{
			switch (nProp) {
				case EContactAddressProp.capBusiness:
					v.sFullAddress = SafeString (oItem.BusinessAddress);
					v.sCity = SafeString (oItem.BusinessAddressCity);
					v.sCountry = SafeString (oItem.BusinessAddressCountry);
					v.sPostalCode = SafeString (oItem.BusinessAddressPostalCode);
					v.sPostOfficeBox = SafeString (oItem.BusinessAddressPostOfficeBox);
					v.sState = SafeString (oItem.BusinessAddressState);
					v.sStreet = SafeString (oItem.BusinessAddressStreet);
					break;
				case EContactAddressProp.capHome:
					v.sFullAddress = SafeString (oItem.HomeAddress);
					v.sCity = SafeString (oItem.HomeAddressCity);
					v.sCountry = SafeString (oItem.HomeAddressCountry);
					v.sPostalCode = SafeString (oItem.HomeAddressPostalCode);
					v.sPostOfficeBox = SafeString (oItem.HomeAddressPostOfficeBox);
					v.sState = SafeString (oItem.HomeAddressState);
					v.sStreet = SafeString (oItem.HomeAddressStreet);
					break;
				case EContactAddressProp.capOther:
					v.sFullAddress = SafeString (oItem.OtherAddress);
					v.sCity = SafeString (oItem.OtherAddressCity);
					v.sCountry = SafeString (oItem.OtherAddressCountry);
					v.sPostalCode = SafeString (oItem.OtherAddressPostalCode);
					v.sPostOfficeBox = SafeString (oItem.OtherAddressPostOfficeBox);
					v.sState = SafeString (oItem.OtherAddressState);
					v.sStreet = SafeString (oItem.OtherAddressStreet);
					break;
				default:
					throw (new System.Exception ("Invalid EContactAddressProp(" + nProp.ToString () + ")"));
			}
		}

		/// <summary>
		/// Writes one address kind to the Redemption contact. bWriteFullProp controls the combined
		/// address property and bWriteSubProps the six part properties, so either or both can be
		/// written.
		/// </summary>
		private static void MergePropContactAddresses_Write (Redemption.RDOContactItem oItem, EContactAddressProp nProp, TContactAddress v, bool bWriteFullProp, bool bWriteSubProps)
		{
			switch (nProp) {
				case EContactAddressProp.capBusiness:
					if (bWriteFullProp) {
						oItem.BusinessAddress = v.sFullAddress;
					}
					if (bWriteSubProps) {
						oItem.BusinessAddressCity = v.sCity;
						oItem.BusinessAddressCountry = v.sCountry;
						oItem.BusinessAddressPostalCode = v.sPostalCode;
						oItem.BusinessAddressPostOfficeBox = v.sPostOfficeBox;
						oItem.BusinessAddressState = v.sState;
						oItem.BusinessAddressStreet = v.sStreet;
					}
					break;
				case EContactAddressProp.capHome:
					if (bWriteFullProp) {
						oItem.HomeAddress = v.sFullAddress;
					}
					if (bWriteSubProps) {
						oItem.HomeAddressCity = v.sCity;
						oItem.HomeAddressCountry = v.sCountry;
						oItem.HomeAddressPostalCode = v.sPostalCode;
						oItem.HomeAddressPostOfficeBox = v.sPostOfficeBox;
						oItem.HomeAddressState = v.sState;
						oItem.HomeAddressStreet = v.sStreet;
					}
					break;
				case EContactAddressProp.capOther:
					if (bWriteFullProp) {
						oItem.OtherAddress = v.sFullAddress;
					}
					if (bWriteSubProps) {
						oItem.OtherAddressCity = v.sCity;
						oItem.OtherAddressCountry = v.sCountry;
						oItem.OtherAddressPostalCode = v.sPostalCode;
						oItem.OtherAddressPostOfficeBox = v.sPostOfficeBox;
						oItem.OtherAddressState = v.sState;
						oItem.OtherAddressStreet = v.sStreet;
					}
					break;
				default:
					throw (new System.Exception ("Invalid EContactAddressProp(" + nProp.ToString () + ")"));
			}
		}

		/// <summary>
		/// A contact1 address with only a country is therefore a free slot that may be overwritten,
		/// and such a contact2 address is never copied.
		/// </summary>
		private static bool MergePropContactAddresses_IsEmpty (TContactAddress v)
		{
			if (!IsEmptyString (v.sCity)) return false;
			if (!IsEmptyString (v.sPostalCode)) return false;
			if (!IsEmptyString (v.sPostOfficeBox)) return false;
			if (!IsEmptyString (v.sState)) return false;
			if (!IsEmptyString (v.sStreet)) return false;
			if (!IsEmptyString (v.sFullAddress)) return false;
			//a country alone is not treated as an address
			return true;
		}

		/// <summary>
		/// checks if v1 contains all the filled parts of v2
		/// </summary>
		private static bool MergePropContactAddresses_Contain (TContactAddress v1, TContactAddress v2)
		{
			// Each filled part of v2, country included, must equal the same part of v1, while v1
			// may hold more. v2's full address is compared only when v2 has no parts, and an
			// entirely empty v2 counts as contained. For example, v2 "City=Rome" is contained in
			// v1 "City=Rome;Street=Via A", but not the other way round.
			bool bNoSubProps2 = true;
			if (!IsEmptyString (v2.sCity)) {
				bNoSubProps2 = false;
				if (StrComp (v1.sCity, v2.sCity, true) != 0) return false;
			}
			if (!IsEmptyString (v2.sCountry)) {
				bNoSubProps2 = false;
				if (StrComp (v1.sCountry, v2.sCountry, true) != 0) return false;
			}
			if (!IsEmptyString (v2.sPostalCode)) {
				bNoSubProps2 = false;
				if (StrComp (v1.sPostalCode, v2.sPostalCode, true) != 0) return false;
			}
			if (!IsEmptyString (v2.sPostOfficeBox)) {
				bNoSubProps2 = false;
				if (StrComp (v1.sPostOfficeBox, v2.sPostOfficeBox, true) != 0) return false;
			}
			if (!IsEmptyString (v2.sState)) {
				bNoSubProps2 = false;
				if (StrComp (v1.sState, v2.sState, true) != 0) return false;
			}
			if (!IsEmptyString (v2.sStreet)) {
				bNoSubProps2 = false;
				if (StrComp (v1.sStreet, v2.sStreet, true) != 0) return false;
			}
			//only the full address is filled -> compare it
			if (bNoSubProps2 && !IsEmptyString (v2.sFullAddress) && StrComp (v1.sFullAddress, v2.sFullAddress, true) != 0) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Values 0 to 2 double as indexes into the three-element address arrays. capINVALID (-1)
		/// ends a destination row and marks an unset source.
		/// </summary>
		private enum EContactAddressProp
		{
			//map GetKnowProp(i) -> enumKnownProps
			capBusiness = 0,
			capHome = 1,
			capOther = 2,

			capINVALID = -1,
		}

		private partial class TContactAddress
		{
			public string sCity;
			public string sCountry;
			public string sPostalCode;
			public string sPostOfficeBox;
			public string sState;
			public string sStreet;
			public string sFullAddress;

			/// <summary>
			/// _bDirty marks a contact1 slot to be written back; _nSrcProp records which contact2
			/// address filled it, for the log.
			/// </summary>
			public bool _bDirty;
			public EContactAddressProp _nSrcProp = EContactAddressProp.capINVALID;

			public TContactAddress ()
			{
			}
		}

		/// <summary>
		/// merges emails of 2 contacts
		/// </summary>
		/// <param name="Item1">destination contact</param>
		/// <param name="Item2">source contact</param>
		/// <remarks>
		/// The algorithm works for both 'writing Item1' and 'detecting only' modes
		/// </remarks>
		private static EMergeItemsResult MergePropContactEmails (MergeDR.IContactProps Item1, MergeDR.IContactProps Item2, EMergeItemsMode nMode)
		{
			EMergeItemsResult nResult = EMergeItemsResult.mirNone;
			// Array index i stands for e-mail slot i+1 of the contact. Both sides are read once
			// and merged in memory.
			TContactEmail[] arEmails2 = new TContactEmail[3];
			TContactEmail[] arEmails1 = new TContactEmail[3];
			int i, j;
			string sSrcEmails1;
			string sMergedEmail1;
			int nEmails1Used = 0;

			bool bNotDetectMode = nMode != EMergeItemsMode.DetectOnly;

			try {
				//read email props
				for (i = 0; i <= 2; i++) {
					arEmails2 [i] = Item2.ReadEmail (i + 1);
					arEmails1 [i] = Item1.ReadEmail (i + 1);
					// Marks the contact1 slots filled during this call; only those are written
					// back.
					arEmails1 [i]._bMerged = false;
				}
				// Taken before merging, because the arEmails1 objects are changed in place later.
				sSrcEmails1 = MergePropContactEmails_dbgStr (arEmails1);

				//merge
				for (i = 0; i <= 2; i++) {
					// Empty source slots are skipped, and an address already in any of contact1's
					// three slots is not added again. As arEmails1 is updated in place, an address
					// repeated within contact2 is added only once.
					if (IsEmptyString (arEmails2 [i].sEmailAddress)) {
						continue;
					}
					if (StrComp (arEmails2 [i].sEmailAddress, arEmails1 [0].sEmailAddress, true) == 0
					 || StrComp (arEmails2 [i].sEmailAddress, arEmails1 [1].sEmailAddress, true) == 0
					 || StrComp (arEmails2 [i].sEmailAddress, arEmails1 [2].sEmailAddress, true) == 0) {
						continue;
					}

					//merge
					for (j = i; j <= 2; j++) {
						// The search for a free slot starts at j = i, not 0, so contact2's Email2
						// can only land in slot 2 or 3. For example, if contact1 has Email1 empty
						// and Email2 and Email3 filled, a new Email2 from contact2 finds no room
						// and j ends at 3.
						if (IsEmptyString (arEmails1 [j].sEmailAddress)) {
							// The four fields are copied into contact1's existing object for that
							// slot.
							arEmails1 [j].sEmailEntryID = arEmails2 [i].sEmailEntryID;
							arEmails1 [j].sEmailAddress = arEmails2 [i].sEmailAddress;
							arEmails1 [j].sEmailAddressType = arEmails2 [i].sEmailAddressType;
							arEmails1 [j].sEmailDisplayName = arEmails2 [i].sEmailDisplayName;
							arEmails1 [j]._bMerged = true;
							nEmails1Used++;
							nResult = EMergeItemsResult.mirOK;
							break;
						}
					}
					Globals.Log.Assert (j >= 0 && j <= 3, "MergeDR.MergePropContactEmails", "4466");
					// j == 3 means there was no free slot from i onwards. MergeSkipConflicts skips
					// this address (mirSomeSkipped if one was placed before, else mirConflict);
					// any other mode stops at the first address that cannot be placed.
					if (j == 3) {
						//oItem1 has no free EMailProp
						if (nMode == EMergeItemsMode.MergeSkipConflicts) {
							nResult = nEmails1Used > 0 ? EMergeItemsResult.mirSomeSkipped : EMergeItemsResult.mirConflict;
						} else {
							nResult = EMergeItemsResult.mirConflict;
							break;
						}
					}
				}

				//now write results into rdoContactItem
				if (bNotDetectMode && nResult == EMergeItemsResult.mirOK) {
					// As with addresses, only a final mirOK writes. Slot numbers passed to
					// WriteEmail are 1-based.
					for (i = 0; i <= 2; i++) {
						if (!arEmails1 [i]._bMerged) continue;
						Item1.WriteEmail (i + 1, arEmails1 [i]);
					}
				}
				if (nResult == EMergeItemsResult.mirConflict) {
					MergeLogAction ("Emails", EMergeLogAction.mlaConflict, sSrcEmails1, MergePropContactEmails_dbgStr (arEmails2), null, "not enough empty props");
				} else if (nResult == EMergeItemsResult.mirOK && bNotDetectMode) {
					sMergedEmail1 = MergePropContactEmails_dbgStr (arEmails1);
					MergeLogAction ("Emails", EMergeLogAction.mlaMerge, sSrcEmails1, MergePropContactEmails_dbgStr (arEmails2), sMergedEmail1);
				}

			} catch (System.Exception e) {
				Globals.Log.Error ("MergeDR.MergePropContactEmails", e);
				nResult = EMergeItemsResult.mirError;
				throw (e);
			}
			return nResult;
		}

		private static string MergePropContactEmails_dbgStr (TContactEmail[] ar)
		{
			string s = "";
			// Full detail is logged only at log level Max or above. Otherwise only the addresses
			// are joined with "; ", and empty slots still appear as empty entries.
			bool bFullInfo = Globals.Options.LogLevel >= ELevel.Max;

			for (int i = ar.GetLowerBound (0), ii = 1; i <= ar.GetUpperBound (0); i++, ii++) {
				if (!bFullInfo) {
					//compact short info
				  s += (s.Length > 0 ? "; " : "") + ar[i].sEmailAddress;
					continue;
				}
				//verbose info
				s += ((s.Length > 0) ? ";\r\n " : "") + "Email" + ii.ToString() + "{ " +
						 ar [i].sEmailAddress + "; " +
						 ar [i].sEmailDisplayName + "; " +
						 ar [i].sEmailAddressType + " }";
			}
			return s;
		}

		/// <summary>
		/// Merges the four user fields straight into Item1 and returns true when at least one of
		/// them was filled. Item2's fields are only read.
		/// </summary>
		private static bool MergePropContactUserFields (Redemption.RDOContactItem Item1, Redemption.RDOContactItem Item2)
		{
			System.String[] a1 = new System.String[4];
			System.String[] a2 = new System.String[4];
			bool[] aMod1 = new bool[4];

			int n1Modded = 0;

			try {
				a1 [0] = SafeString (Item1.User1);
				aMod1 [0] = false;
				a1 [1] = SafeString (Item1.User2);
				aMod1 [1] = false;
				a1 [2] = SafeString (Item1.User3);
				aMod1 [2] = false;
				a1 [3] = SafeString (Item1.User4);
				aMod1 [3] = false;
				string sLogSrc1 = MergePropContactUserFields_dbgStr (a1);

				a2 [0] = SafeString (Item2.User1);
				a2 [1] = SafeString (Item2.User2);
				a2 [2] = SafeString (Item2.User3);
				a2 [3] = SafeString (Item2.User4);

				// Each filled contact2 field is looked up among contact1's fields, starting at the
				// same position. A match means it is already present; otherwise it goes into the
				// first empty field found in that visiting order.
				for (int ii2 = 0; ii2 < 4; ii2++) {
					string s2 = a2 [ii2];
					if (s2.Length > 0) {
						int iMatched = -1;
						int iEmpty = -1;
						for (int ii1 = ii2; ii1 < ii2 + 4; ii1++) {
							// i1 runs from ii2 up to 3, then wraps downwards below ii2, visiting
							// each field once. For ii2 = 2 the order is 2, 3, 1, 0; for ii2 = 3 it
							// is 3, 2, 1, 0.
							int i1 = ii1 < 4 ? ii1 : ii2 - (ii1 - 3);
							if (a1 [i1].Length == 0) {
								if (iEmpty == -1) {
									iEmpty = i1;
								}
							} else {
								if (StrComp (s2, a1 [i1], true) == 0) {
									iMatched = i1;
									break;
								}
							}
						}//for (…

						// When nothing matches and no field is empty, the outer loop stops, so
						// later contact2 fields are not tried either.
						if (iMatched == -1) {
							if (iEmpty == -1) {
								//not enough empty props - nothing to merge (?)
								break;
							}
							// The newly filled field is seen by the following contact2 fields, so
							// equal values within contact2 are added once.
							a1 [iEmpty] = s2;
							aMod1 [iEmpty] = true;
							n1Modded++;
						}
					}
				}//for (int ii2 = 0; ii2 < 4; ii2++) {

				// Only fields changed here are written back, and the log shows before, source and
				// after.
				if (n1Modded > 0) {
					for (int ii1 = 0; ii1 < 4; ii1++) {
						if (!aMod1 [ii1]) continue;
						string s = a1 [ii1];
						switch (ii1) {
							case 0: Item1.User1 = s; break;
							case 1: Item1.User2 = s; break;
							case 2: Item1.User3 = s; break;
							case 3: Item1.User4 = s; break;
							default: throw (new System.Exception ("6417"));
						}
					}//for (int ii1 = 0; ii1 < 4; ii1++) {
					MergeLogAction ("UserFields", EMergeLogAction.mlaMerge, sLogSrc1, MergePropContactUserFields_dbgStr(a2), MergePropContactUserFields_dbgStr(a1));
				}
			} catch (System.Exception e) {
				Globals.Log.Error ("MergeDR.MergePropContactUserFields", e);
				throw (e);
			}

			return n1Modded > 0 ? true : false;
		}

		/// <summary>
		/// Lists only the filled fields, as UserFieldN=value with a 1-based N, one per line.
		/// </summary>
		private static string MergePropContactUserFields_dbgStr (string[] ar)
		{
			string s = "";
			for (int i = ar.GetLowerBound (0), ii = 1; i <= ar.GetUpperBound (0); i++, ii++) {
				if (ar [i].Length > 0) {
					s += ((s.Length > 0) ? "\r\n " : "") + "UserField" + ii.ToString () + "=" + ar [i];
				}
			}
			return s;
		}

		public static EContactType GetContactType (Redemption.RDOContactItem oItem)
		{
			// The type is decided from first name, last name and company name only.
			return GetContactType (oItem.FirstName, oItem.LastName, oItem.CompanyName);
		}

		public static EContactType GetContactType (string FirstName, string LastName, string CompanyName)
		{
			// A first or last name makes a personal contact even when a company is set. With no
			// names, a company name gives a company contact, and with neither the contact is
			// empty.
			if (!IsEmptyString (FirstName) || !IsEmptyString (LastName)) {
				return EContactType.ctPersonalContact;
			} else if (IsEmptyString (CompanyName)) {
				return EContactType.ctEmptyContact;
			} else {
				return EContactType.ctCompanyContact;
			}
		}

		private static string ContactType2Str (EContactType eType)
		{
			switch (eType) {
				case EContactType.ctEmptyContact:
					return "EmptyContact";
				case EContactType.ctPersonalContact:
					return "PersonalContact";
				case EContactType.ctCompanyContact:
					return "CompanyContact";
				default:
					return "UnknownContact(" + eType.ToString () + ")";
			}
		}
	}//mergeDR
}
