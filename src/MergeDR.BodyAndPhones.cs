using System;
using System.Windows.Forms;
using Redemption;

namespace DuplicateRemover
{
	//-----------------------------------------------------------------------------------
	internal static partial class MergeDR
	{
//----------------------------------------------------------------------
// recipients support
//----------------------------------------------------------------------
		private static int FindRecipient(RDORecipients oRecipients, int nType, string sName, bool bResolved, string sAddress)
		{
			// Returns the 1-based position of the first matching recipient in oRecipients, 0 when
			// none matches, and -1 when reading the list throws.
			int nResult = 0;
			try
			{
				// ищем по типу и имени(если получатели из OL, то можно проверить еще и Resolved, и Address)

				string sRecipientName, sRecipientAddress;
				for(int i=1; i<=oRecipients.Count; i++)
				{
					RDORecipient oRecipient = oRecipients.Item(i);
					// Only recipients of the same type are compared, so the same name under To and
					// under Cc never counts as a match.
					if (nType == oRecipient.Type)
					{
						// ищем по имени
						sRecipientName	 = SafeString(oRecipient.Name);
						sRecipientAddress = SafeString(oRecipient.Address);
						NormalizeRecipient(ref sRecipientName, ref sRecipientAddress);

            // The address is checked only when both sides are resolved. A name match below is
            // enough on its own, so two recipients with equal names and different addresses still
            // match.
            if (bResolved && oRecipient.Resolved)
            {
              if (StrComp(sAddress, sRecipientAddress, true)==0)
              {
                ; // success
                nResult = i;
              }
            }
            if (StrComp(sName, sRecipientName, true)==0)
            {
              ; // success
              nResult = i;
            }
					}
					// Each recipient is released before the loop moves on or breaks, so no item
					// stays referenced after a match is found.
					Globals.ReleaseCOM(oRecipient, true);
					if (nResult>0) break;
				} // for

			}
			catch(System.Exception E)
			{
				Globals.Log.Error("MergeDR.FindRecipient", E);
				nResult = -1;
			}
			return nResult;
		}
		//-----------------------------------------------------------------------------------
		private static bool IsRecipientsFullyEquals(RDORecipients Recipients1, RDORecipients Recipients2, ref string sReason, rdoItemType dbgItemType)
		{
			sReason = "";
			return IsRecipientsFullyEquals_(Recipients1, Recipients2, ref sReason, dbgItemType, false);
		}
		//-----------------------------------------------------------------------------------
		private static bool IsRecipientsFullyEquals_(RDORecipients Recipients1, RDORecipients Recipients2, ref string sReason, rdoItemType dbgItemType, bool bSelfCall)
		{
			try
			{
				// сравниваем по имени,типу и Resolved + по Address для resolved получателей
				if (Recipients1.Count != Recipients2.Count)
				{ 
					sReason = "Recipients1.Count <> Recipients2.Count";
					return false; 
				}
				string sRecipientName;
				bool bRecipientResolved;
				string sRecipientAddress;
				int nRecipientType;
				// Every recipient of Recipients2 must be found in Recipients1. This one pass does
				// not catch repeats: R1 {A,B} against R2 {A,A} passes, because A is found twice.
				for (int i=1; i<=Recipients2.Count; i++)
				{
					RDORecipient oRecipient = Recipients2.Item(i);
					sRecipientName		= SafeString(oRecipient.Name);
					bRecipientResolved	= oRecipient.Resolved;
					sRecipientAddress	= SafeString(oRecipient.Address);
					nRecipientType		= oRecipient.Type;
					NormalizeRecipient(ref sRecipientName, ref sRecipientAddress);

					// A negative result means the lookup threw, which is reported apart from a
					// plain miss (0).
					var nRecipLocation = FindRecipient(Recipients1, nRecipientType, sRecipientName, bRecipientResolved, sRecipientAddress);
					if (nRecipLocation < 0)
					{
						sReason = "FindRecipient("+"Recipients"+",{"
							+ "Type="+RecipientType2Str(nRecipientType, dbgItemType)
							+ ",Name="+sRecipientName
							+ ",Resolved="+(bRecipientResolved ? "true":"false")
							+ ",Address="+sRecipientAddress+"}"
							+ " is failed)";
						return false;
					}
					if (nRecipLocation == 0)
					{
						sReason = "Recipient{"
							+ "Type="+RecipientType2Str(nRecipientType, dbgItemType)
							+ ",Name="+sRecipientName
							+ ",Resolved="+(bRecipientResolved ? "true":"false")
							+ ",Address="+sRecipientAddress+"}"
							+ " is not found in other recipients of same type";
						return false;
					}
				} // for Recipients2

				// на случай неравного кол-ва адресатов в одинаковых группах
				if (!bSelfCall && !IsRecipientsFullyEquals_(Recipients2, Recipients1, ref sReason, dbgItemType, true))
				{ return false; }

				// success, заранее установим пустую строку
				sReason = "";
				return true;
			}
			catch(System.Exception E)
			{
				Globals.Log.Error("MergeDR.IsRecipientsFullyEquals_", E);
				// Any exception makes the lists count as different, so a read failure never leads
				// to a merge.
				sReason = "error";
				return false;
			}
		}



//----------------------------------------------------------------------
// props support
//----------------------------------------------------------------------
// Body support
		private static bool MergePropBody(RDOMail Item1, RDOMail Item2)
		{ // ищет(а потом сливает) отдельные строки из Item2.Body которых нету в Item1.Body
			int nMaxLength;
			string sBody1 = "";
			string sBody2 = "";
			string sMergedBody = "";

			try
			{
				// The logged body is cut to 256 characters, or 1024 at debug level, and "..."
				// marks the cut.
				nMaxLength = 256;
				if (Globals.Options.LogLevel >= JaldaRel.IO.Log.ELevel.Max)
				{ nMaxLength = 1024; }

				// нет смысла делать при пустом Item2.Body
				sBody2 = SafeTrimEx(Item2.Body, " \t\r\n");
				int nLength2 = sBody2.Length;
				if (nLength2 == 0)
				{ return false; }

				// если ItemIni.Body пустой
				sBody1 = SafeTrimEx(Item1.Body, " \t\r\n");
				int nLength1 = sBody1.Length;
				if (nLength1 == 0 && nLength2 > 0)
				{
					if (Globals.Options.LogLevel < JaldaRel.IO.Log.ELevel.Full)
					{ MergeLogAction("Body", EMergeLogAction.mlaSet); }
					else
					{
						MergeLogAction("Body", EMergeLogAction.mlaSet, SafeSubstring(sBody2, 0, nMaxLength) + (nLength2 > nMaxLength ? "..." : "")); 
					}
					// The trimmed text of Item2 is stored, not the raw body.
					Item1.Body = sBody2;
					return true;
				}

				// если оба тела не пустые и не равны, то построчно сравниваем
				if (nLength1 > 0 && nLength2 > 0)
				{
					// Bodies that differ only in letter case count as equal and nothing is merged.
					if (nLength1 == nLength2 && StrComp(sBody1, sBody2, true) == 0)
					{ return false; } // без разницы, в этом случае

					// отдельно обработаем сначала конч строк ибо Split("\r\n") будет возвращать и строки с пробелами в конце
					// ini   : "строка 211  \r\nстрока 212" 
					// update: "строка 211\r\nстрока 2111\r\n строка 212 "
					// без trim будет merge2=0 !!!
					string[] arLines1, arLines2, arSeparators;
					bool bValueIsUnique;
					int nMerge2;
					arLines1 = null;
					arLines2 = null;
					arSeparators = null;

					// разделяем строки
					arSeparators = new string[] { "\r\n________________________________\r\n" };
					nMerge2 = 0;
					sMergedBody = "";
					arLines1 = sBody1.Split(arSeparators, System.StringSplitOptions.None);
					for (int i=arLines1.GetLowerBound(0); i<=arLines1.GetUpperBound(0); i++)
					{ arLines1[i] = SafeTrimEx(arLines1[i], " \t\r\n"); } // обратили в труху
					arLines2 = sBody2.Split(arSeparators, System.StringSplitOptions.None);
					for (int i=arLines2.GetLowerBound(0); i<=arLines2.GetUpperBound(0); i++)
					{ arLines2[i] = SafeTrimEx(arLines2[i], " \t\r\n");} // обратили в труху

					for (int i2=arLines2.GetLowerBound(0); i2<=arLines2.GetUpperBound(0); i2++)
					{
						// Empty sections are skipped, so a separator at either end adds nothing.
						if (arLines2[i2].Length > 0)
						{
							bValueIsUnique = true;
							for (int i1=arLines1.GetLowerBound(0); i1<=arLines1.GetUpperBound(0); i1++)
							{
								// The match ignores case. Sections already taken from Item2 are
								// not added to arLines1, so a section that appears twice in Item2
								// and is missing from Item1 is appended twice.
								if (StrComp(arLines2[i2],arLines1[i1], true)==0)
								{ bValueIsUnique = false; break; }
							}
							if (bValueIsUnique) 
							{ // записали новую, чего нету
								// Each new section is put after a separator, so the merged body
								// can be split the same way on the next merge.
								sMergedBody = sMergedBody + arSeparators[0] + arLines2[i2];
								nMerge2++; 
							}
						}
					} // merge второго
					if (nMerge2 > 0)
					{
						// OK, merge прошел
						if (Globals.Options.LogLevel < JaldaRel.IO.Log.ELevel.Full)
						{ MergeLogAction("Body", EMergeLogAction.mlaMerge); }
						else
						{
							string sResultBody = sBody1 + sMergedBody;
							MergeLogAction("Body", EMergeLogAction.mlaMerge
								, SafeSubstring(sBody1,0,nMaxLength) + (nLength1 > nMaxLength ? "..." : "")
								, SafeSubstring(sBody2, 0, nMaxLength) + (nLength2 > nMaxLength ? "..." : "")
								, SafeSubstring(sResultBody, 0, nMaxLength) + (sResultBody.Length > nMaxLength ? "..." : "")
								, "" // без выбора - merge всегда
								, EMergeLogActionFlags.mlfForceMultiline); 
						}
						// The untrimmed Item1.Body gets the new sections, so its original trailing
						// whitespace stays in front of the first separator.
						Item1.Body = Item1.Body + sMergedBody;
						return true;
					} 
				} // if (nLength1 > 0 && nLength2 > 0)
				return false;
			}
			catch(System.Exception E)
			{
				Globals.Log.Error("MergeDR.MergePropBody", E);
				throw E;
			}
		} // MergePropBody

		//-----------------------------------------------------------------------------------
		private static bool IsEmptyString(string s)
		{
			return (s==null || s.Length==0);
		}
		//-----------------------------------------------------------------------------------
		private static bool IsEmptyMapiProp(RDOMail oItem, CCompareProperty oPropInfo)
		{
			int nTag;
			if (oPropInfo.MAPIPropTag == 0)
			{
				// для мапи-пропов требуется получить их ITag)
				nTag = oItem.GetIDsFromNames(oPropInfo.MAPINamedPropGUID, oPropInfo.MAPINamedPropID);
				if (nTag == 0)
				{ throw new System.Exception("oItem.GetIDsFromNames failed for Prop.Key=" + oPropInfo.Key); }
				// GetIDs вообще всегда возвращает PROP_TYPE_MV_UNICODE
				// признак типа будет испорчен, поэтому будем хранить тег, кэшируя его разблокированный вариант
				// для Fields оказалось чувствительно к типу, поэтому будем применять признак
				nTag = nTag | oPropInfo.MAPINamedPropType;
				oPropInfo.MAPIPropTag = nTag;
			}

			// будем считать проп-пустой, если его нету в контакте
			var oValue = oItem.get_Fields(oPropInfo.MAPIPropTag);
			return (oValue == null);
		}

		//-----------------------------------------------------------------------------------
		private static EMergeItemsResult MergePropBirthdayOrAnniversary(ref DateTime dtDate1, DateTime dtDate2)
		{
			EMergeItemsResult nResult = EMergeItemsResult.mirNone;

			if (dtDate1.Day != dtDate2.Day || dtDate1.Month != dtDate2.Month)
			{ nResult = EMergeItemsResult.mirConflict; }
			else
			{
				// Day&&Month одинаковые
				int nYear1 = dtDate1.Year;
				int nYear2 = dtDate2.Year;
				int nYearNow = DateTime.Today.Year;
				if (nYear1 == nYear2)
				{ nResult = EMergeItemsResult.mirNone; } // без разницы, выбрали первый
				else if (nYear1-nYear2 >= -2 && nYear1-nYear2 <= 2)
				{ nResult = EMergeItemsResult.mirNone; } // без разницы, год различается не более чем на 2
				// если текущие даты не различаются более чем на 5 лет, то выбирается актуальный год
				else if (nYear1 >= nYearNow-5 && nYear2 <= nYearNow-10)
				{ dtDate1 = dtDate2; nResult = EMergeItemsResult.mirOK; }
				else if (nYear2 >= nYearNow-5 && nYear1 <= nYearNow-10)
				{ nResult = EMergeItemsResult.mirNone; } // без разницы, выбрали первый(актуальнее)
				else
				{ nResult = EMergeItemsResult.mirConflict; }
			} // if (dtDate1.Day != dtDate2.Day || dtDate1.Month != dtDate2.Month)
			return nResult;
		} // MergePropBirthdayOrAnniversary

//----------------------------------------------------------------------
// contacts support
//----------------------------------------------------------------------
// string support
		//-----------------------------------------------------------------------------------
		private static int StrComp(string s1, string s2, bool bIgnoreCase = true)
		{ // аналог vb-функции
			// null is treated as "", so null and an empty string compare equal.
			// The 2-argument form (appointment subjects) ignores case, as SubjectDR of the search does.
			return string.Compare(s1 == null ? "" : s1, s2 == null ? "" : s2, bIgnoreCase);
		}
		//-----------------------------------------------------------------------------------
		public static int StrCompEx(string s1, string s2, EStrCompEx nCompare)
		{
			// trim null
			if (s1 == null) { s1 = ""; }
			if (s2 == null) { s2 = ""; }
			switch(nCompare)
			{
				case EStrCompEx.sceBinaryCompare:
					return string.Compare(s1, s2);
				case EStrCompEx.sceTextCompare:
					return string.Compare(s1, s2, true);
				case EStrCompEx.sceTrimTextCompare:
					// Only sceTrimTextCompare trims; sceTextCompare leaves surrounding spaces
					// significant.
					return string.Compare(s1.Trim(), s2.Trim(), true);
				case EStrCompEx.sceHttpUrlCompare:
					return string.Compare(StrCompEx_TrimHttpUrl(s1), StrCompEx_TrimHttpUrl(s2), true);
				case EStrCompEx.scePhone7Compare:
					// Phones compare by their last seven digits, so the same number with and
					// without a country or area code counts as equal.
					return string.Compare(StrCompEx_TrimPhone7(s1), StrCompEx_TrimPhone7(s2), true);
				default:
					// An enum value with no case here throws, so any new compare mode needs a case
					// added.
					throw new System.Exception("StrCompEx: Unknown compare method("+nCompare.ToString()+")");
			}
		}
		//-----------------------------------------------------------------------------------
		private static string StrCompEx_TrimHttpUrl(string sUrl)
		{
			sUrl = sUrl.Trim();
			sUrl = sUrl.Replace("\\", "/");
			string sPrefix = "http://www.";
			if (sUrl.StartsWith(sPrefix, StringComparison.OrdinalIgnoreCase))
			{ sUrl = sUrl.Substring(sPrefix.Length); }
			else
			{
				sPrefix = "http://";
				if (sUrl.StartsWith(sPrefix, StringComparison.OrdinalIgnoreCase))
				{ sUrl = sUrl.Substring(sPrefix.Length); }
				else
				{
					sPrefix = "www.";
					if (sUrl.StartsWith(sPrefix, StringComparison.OrdinalIgnoreCase))
					{ sUrl = sUrl.Substring(sPrefix.Length); }
				}
			}
			// обрезаем слэши в конце, если таковые есть
			for(int i=sUrl.Length-1; i>=0; i--)
			{
				if (sUrl[i] != '/')	   { break; }
				sUrl = sUrl.Substring(0, sUrl.Length-1);
			}
			return sUrl;
		}
		//-----------------------------------------------------------------------------------
		public static string StrCompEx_TrimPhone7(string sPhone)
		{ // возвращает последние 7 цифр указанного телефона
			string s1 = "";
			sPhone = sPhone.Trim();
			for(int i=sPhone.Length-1; i>=0; i--)
			{
				if (char.IsDigit(sPhone[i]))
				{
					s1 = sPhone[i] + s1;
					if (s1.Length == 7)
					{ break; }
				}
			}
			if (s1.Length <= 0)
			{ return sPhone; }
			else
			{ return s1; }
		} // StrCompEx_TrimPhone7
        //-----------------------------------------------------------------------------------
		private static bool StrOneMissChar(string s1, string s2)
		{ // s1 описывается, как не более чем на один символ какая-то другая строка или эта же строка s2
		  // пока этот метод нужен лишь для обнаружения такого расхождения в адресах, которое можно считать мелкой опечаткой
		  // выясняем брать ли s1 или s2
			string sTmp;
			if (s2.Length == s1.Length + 1 && s1.Length > 0)
			{ /* Ok, проверим s1 на одиночного пропущенного символа в s2 */ }
			else if (s1.Length == s2.Length + 1 && s2.Length > 0)
			{
				// нужно провести перестановку
				sTmp = s1;
				s1 = s2;
				s2 = sTmp;
			}
			else
			{ return false; }

			int nPos1 = 0;
			int nPos2 = 0;
			int nPosDiff = 0;
	    // т.е. бежим по s1 и пытаемся сравнить. при встрече расхождения - оставляем s1 на той же позиции, пропуская символ в s2
	    // при беге заодно подсчитываем кол-во расхождений
			do
			{
				// On a mismatch s1 stays on its character while s2 moves past the extra one. A
				// second mismatch ends the walk.
				if (char.ToLower(s1[nPos1]) != char.ToLower(s2[nPos2]))
				{ nPosDiff++; nPos1--; }
				nPos1++;
				nPos2++;
			}
			while(nPos1 < s1.Length && nPosDiff < 2);
			// No mismatch inside s1 means the extra character is the last one in s2.
			if (nPosDiff == 0)
			{ return true; }

			return (nPosDiff == 1);
		} // StrOneMissChar
//-----------------------------------------------------------------------------------
		private static EMergeItemsResult MergePropContactPhones(IContactProps Item1, IContactProps Item2, EMergeItemsMode nMode)
		{
			EMergeItemsResult nResult = EMergeItemsResult.mirNone;
			// Row i of arDstProps lists the slots that may take the number from arProperties[i],
			// most wanted first, ending with cppINVALID. Rows run in table order, so earlier rows
			// take the free slots first.
			EContactPhoneProp[] arProperties = new EContactPhoneProp[30];
			EContactPhoneProp[,] arDstProps = new EContactPhoneProp[30, 10];
			string[] arValues1, arValues1u, arValues2;
			bool[] arValueIsChanged;
			string[] arContRuleBrief;
			string sValue1, sValue2, sContRule;
			bool bValueIsUnique;
			int i, j, nTo;
			// если есть одинаковые телефоны с разными префиксами(например + или - код страны), то считать одинаковыми, а в iTo оставлять более полный
			// если Mode=emmDetectOnly, то изменения не логируются и не записываются
			bool bDetectOnly = (nMode == EMergeItemsMode.DetectOnly);
			// было ли изменение что-то
			int nChangedCount = 0;

			try
			{
				// порядок следования имеет значение, зависимые за главными физлицами
				// у телефонов зависимости прописаны в массиве. в группе указаны 
				// утановливаемое свойство, список его популятивных зависимостей - проп-ы 
				// оставшийся номер - устанавливается в последний проп
				// -1 - если нету места под номер

				// -1] при отсутствии группы указываем cppINVALID и cppINVALID=>nToPropId
				// 0] подготовка
				// 1] номера-главные
				i=0; j=0;
				arProperties[i] = EContactPhoneProp.cppPrimary;
				arDstProps [i,j] = EContactPhoneProp.cppPrimary;			j++;
				arDstProps [i,j] = EContactPhoneProp.cppBusiness;			j++;
				arDstProps [i,j] = EContactPhoneProp.cppBusiness2;			j++;
				arDstProps [i,j] = EContactPhoneProp.cppHome;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppHome2;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppOther;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;			j++;
				// 2] номера-главные-факс
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppBusinessFax;
				arDstProps [i,j] = EContactPhoneProp.cppBusinessFax;			j++;
				arDstProps [i,j] = EContactPhoneProp.cppOtherFax;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 3] номера-зависимые
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppBusiness;
				arDstProps [i,j] = EContactPhoneProp.cppBusiness;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppBusiness2;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppOther;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 4] номера-зависимые
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppBusiness2;
				arDstProps [i,j] = EContactPhoneProp.cppBusiness2;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppBusiness;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppOther;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 5] номера-зависимые
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppCallback;
				arDstProps [i,j] = EContactPhoneProp.cppCallback;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppOther;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 6] номера-зависимые
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppCar;
				arDstProps [i,j] = EContactPhoneProp.cppCar;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppOther;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 7] номера-зависимые
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppCompany;
				arDstProps [i,j] = EContactPhoneProp.cppCompany;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppOther;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 8] номера-зависимые
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppHomeFax;
				arDstProps [i,j] = EContactPhoneProp.cppHomeFax;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppOtherFax;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 9] номера-зависимые
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppHome;
				arDstProps [i,j] = EContactPhoneProp.cppHome;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppHome2;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppOther;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 10] номера-зависимые
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppHome2;
				arDstProps [i,j] = EContactPhoneProp.cppHome2;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppHome;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppOther;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 11] номера-зависимые
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppISDN;
				arDstProps [i,j] = EContactPhoneProp.cppISDN;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppOther;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 12] номера-зависимые
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppMobile;
				arDstProps [i,j] = EContactPhoneProp.cppMobile;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppPrimary;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppOther;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 13] номера-зависимые
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppOtherFax;
				arDstProps [i,j] = EContactPhoneProp.cppOtherFax;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppBusinessFax;			j++;
				arDstProps [i,j] = EContactPhoneProp.cppHomeFax;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 14] номера-зависимые
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppOther;
				arDstProps [i,j] = EContactPhoneProp.cppOther;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 15] программный номер
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppPager;
				arDstProps [i,j] = EContactPhoneProp.cppPager;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppOther;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 16] программный номер
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppRadio;
				arDstProps [i,j] = EContactPhoneProp.cppRadio;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppOther;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 17] программный номер
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppAssistant;
				arDstProps [i,j] = EContactPhoneProp.cppAssistant;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppOther;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 18] программный номер
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppTelex;
				arDstProps [i,j] = EContactPhoneProp.cppTelex;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppOther;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 19] программный номер
				i++; j=0;
				arProperties[i] = EContactPhoneProp.cppTTYTDD;
				arDstProps [i,j] = EContactPhoneProp.cppTTYTDD;				j++;
				arDstProps [i,j] = EContactPhoneProp.cppOther;					j++;
				arDstProps [i,j] = EContactPhoneProp.cppINVALID;				j++;
				// 20] номера-самозаглушка на случай полного отсутствия номеров в рулесах
				i++; j=0;
				// The cppINVALID entry ends the rows. Its index (20) also becomes the size of the
				// value arrays, so the enum values of the real slots must be 0 to 19.
				arProperties[i] = EContactPhoneProp.cppINVALID;

				// без аггрегативных cppINVALID
				arValues1 = new string[i];
				arValues1u = new string[i];
				arValueIsChanged = new bool[i];
				arValues2 = new string[i];
				arContRuleBrief = new string[i];

				// заполняем массивы текущих значений и массив текущих правил склеек
				for (i=0; i<=arValues1.GetUpperBound(0); i++)
				{
					// The slot index is the enum value itself, so arrays and enum must stay in the
					// same order.
					EContactPhoneProp nProp = (EContactPhoneProp)i;
					arValues1[i] = Item1.ReadPhone(nProp);
					arValueIsChanged[i] = false;
					// arValues1u keeps Item1's original numbers for the conflict log, while
					// arValues1 takes the placed numbers.
					arValues1u[i] = arValues1[i];
					arValues2[i] = Item2.ReadPhone(nProp);
				}

				// для каждой группы выбираем значение success's одного из входящих свойств и сливаем в ini
				// берем значения не по номеру prop, так ибо в группе важна последовательность
				for (i=arProperties.GetLowerBound(0); i<=arProperties.GetUpperBound(0); i++)
				{
					if (arProperties[i] == EContactPhoneProp.cppINVALID) { break; } // параметры отмены на случай полного отсутствия номеров в рулесах

					sValue2 = arValues2[(int)arProperties[i]];
					sContRule = "";
					if (!IsEmptyString(sValue2))
					{
						bValueIsUnique = true;
						for (j=arValues1.GetLowerBound(0); j<=arValues1.GetUpperBound(0); j++)
						{ 
							// The number is checked against every slot of Item1, including numbers
							// placed earlier in this loop, so one number from Item2 is never
							// placed twice.
							if (StrCompEx(arValues1[j], sValue2, EStrCompEx.scePhone7Compare)==0) 
							{ bValueIsUnique = false; break; }
						}
						int nToValueId = -1;
						if (bValueIsUnique)
						{ // каких номеров нету, а поискать в данной группе
							for (j=arDstProps.GetLowerBound(1); j<=arDstProps.GetUpperBound(1); j++)
							{
								if (arDstProps[i, j] == EContactPhoneProp.cppINVALID) { break; }
								sValue1 = arValues1[(int)arDstProps[i, j]];
								sContRule = sContRule + (j==arDstProps.GetLowerBound(1) ? "" : ", ") + ContactPhoneProp2Str(arDstProps[i, j]) + "(\""+sValue1+"\")";
								// The first empty slot in the row is chosen, but the loop keeps
								// going so the log rule lists the whole row.
								if (IsEmptyString(sValue1) && nToValueId == -1) { nToValueId = j; }
							} // by j
							sContRule = sContRule + " <- " + ContactPhoneProp2Str(arProperties[i]) + "(\""+sValue2+"\")";
							//
							if (nToValueId == -1)
							{ // места не нашлось
								MergeLogAction("Phones"
									, EMergeLogAction.mlaConflict
									, ContactPhones2Str(arValues1u)
									, ContactPhones2Str(arValues2)
									, ContactPhones2Str(arValues1)
									, "not enough empty props; rule={"+sContRule+"}"
									, EMergeLogActionFlags.mlfForceMultiline);
								// MergeSkipConflicts drops this number and goes on.
								// mirPulsConflict marks that some numbers were placed before.
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
								{ // Skip/OK, нету места для записи контакта в этом случае, но не смертельно
									// пропуск
									nResult = nChangedCount>0 ? EMergeItemsResult.mirPulsConflict : EMergeItemsResult.mirSkipConflict;
									continue;
								} 
								else 
								{
									// в остальных режимах выходим сразу при найденном конфликте
									nResult = EMergeItemsResult.mirConflict; break;
								} // if (nMode == EMergeItemsMode.MergeSkipConflicts)
							} // if (nToValueId == -1)
							else
							{ // место нашлось, обрадовали!
								if (!bDetectOnly)
								{
									MergeLogAction("Phones."+ContactPhoneProp2Str(arDstProps[i, nToValueId], true)
										, EMergeLogAction.mlaSet, sValue2, "Rule={" + sContRule + "} ", null, "", EMergeLogActionFlags.mlfDontQuoteV2);
								}
								nTo = (int)arDstProps[i, nToValueId];
								// The slot is filled in arValues1 at once, so later rows see it as
								// taken and it counts for the uniqueness check.
								arValues1[nTo] = sValue2;
								arValueIsChanged[nTo] = true;
								// merge был, потому как добавлен новый телефон
								nChangedCount++;
								arContRuleBrief[nTo] = sContRule;
								nResult = EMergeItemsResult.mirOK;
							} // else
						} // if (bValueIsUnique)
					} // if (!IsEmptyString(sValue2))
				} // по группам-ч2

				// копируем results в ini
				if (nResult == EMergeItemsResult.mirOK && !bDetectOnly)
				{
					for (i=arValues1.GetLowerBound(0); i<=arValues1.GetUpperBound(0); i++)
					{
						// Only changed slots are written; other phone fields of Item1 are left as
						// they are.
						if (arValueIsChanged[i])
						{ Item1.WritePhone((EContactPhoneProp)i, arValues1[i]); }
					}
				} // NOT mirSkipConflict
			}
			catch(System.Exception E)
			{
				Globals.Log.Error("MergeDR.MergePropContactPhones", E);
				nResult = EMergeItemsResult.mirError;
				throw E;
			}
			return nResult;
		} // MergePropContactPhones

		//-----------------------------------------------------------------------------------
		private static string ContactPhoneProp2Str(EContactPhoneProp nProp)
		{ return ContactPhoneProp2Str(nProp, false); }
		//-----------------------------------------------------------------------------------
		private static string ContactPhoneProp2Str(EContactPhoneProp nProp, bool bAligned)
		{
			string sResult;
			switch(nProp)
			{
				case EContactPhoneProp.cppAssistant:
					sResult = "Assistant  ";   break;
				case EContactPhoneProp.cppBusiness:
					sResult = "Business   ";   break;
				case EContactPhoneProp.cppBusiness2:
					sResult = "Business2  ";   break;
				case EContactPhoneProp.cppBusinessFax:
					sResult = "BusinessFax";   break;
				case EContactPhoneProp.cppCallback:
					sResult = "Callback   ";   break;
				case EContactPhoneProp.cppCar:
					sResult = "Car        ";   break;
				case EContactPhoneProp.cppCompany:
					sResult = "Company    ";   break;
				case EContactPhoneProp.cppHome:
					sResult = "Home       ";   break;
				case EContactPhoneProp.cppHome2:
					sResult = "Home2      ";   break;
				case EContactPhoneProp.cppHomeFax:
					sResult = "HomeFax    ";   break;
				case EContactPhoneProp.cppISDN:
					sResult = "ISDN       ";   break;
				case EContactPhoneProp.cppMobile:
					sResult = "Mobile     ";   break;
				case EContactPhoneProp.cppOther:
					sResult = "Other      ";   break;
				case EContactPhoneProp.cppOtherFax:
					sResult = "OtherFax   ";   break;
				case EContactPhoneProp.cppPager:
					sResult = "Pager      ";   break;
				case EContactPhoneProp.cppPrimary:
					sResult = "Primary    ";   break;
				case EContactPhoneProp.cppRadio:
					sResult = "Radio      ";   break;
				case EContactPhoneProp.cppTelex:
					sResult = "Telex      ";   break;
				case EContactPhoneProp.cppTTYTDD:
					sResult = "TTYTDD     ";   break;
				default:
					sResult = "Unknown" + nProp.ToString();
					break;
			}
			if (!bAligned) { sResult = sResult.Trim(); }
			return sResult;
		} // ContactPhoneProp2Str
		//-----------------------------------------------------------------------------------
		private static string ContactPhones2Str(string[] arValues)
		{
			string sResult = "";
			for (int i=arValues.GetLowerBound(0); i<=arValues.GetUpperBound(0); i++)
			{
				if (arValues[i].Length > 0)
				{ 
					sResult = sResult
						+ ContactPhoneProp2Str((EContactPhoneProp)i)
						+ "=" + arValues[i] 
						+ ";";
				}
			}
			return sResult;
		} // ContactPhones2Str
//-----------------------------------------------------------------------------------
		private static string MergePropContactPhones_Read(RDOContactItem oItem, EContactPhoneProp nProp)
		{ return MergePropContactPhones_ReadWrite_(oItem, nProp, true, null); }
		private static void MergePropContactPhones_Write(RDOContactItem oItem, EContactPhoneProp nProp, string sValue)
		{ MergePropContactPhones_ReadWrite_(oItem, nProp, false, sValue); }
	} // static class MergeDR
} // namespace DuplicateRemover
