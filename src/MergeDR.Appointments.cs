/*
 * Merges two Redemption appointment items by copying or combining values from Item2 into Item1,
 * or, in DetectOnly mode, only checks whether they could be merged without conflict. First it
 * compares the identity fields: Subject, recurrence state and pattern, Start, Duration and
 * AllDayEvent. A mismatch in any of these is logged as a conflict and ends the method with
 * mirConflict through goto lEnd, unless the mode is MergeSkipConflicts. After that it merges
 * fields that never conflict, such as attachments, body, busy status, categories, labels,
 * location, reminder, recipients and sensitivity, and it skips all of them in DetectOnly mode.
 * sPropName follows the current step so an exception log names the property being handled, and the
 * recurrence pattern COM objects are released in finally on every exit path.
 */
using System;


namespace DuplicateRemover
{
	internal static partial class MergeDR
	{
		private static EMergeItemsResult MergeAppointments(Redemption.RDOAppointmentItem Item1, Redemption.RDOAppointmentItem Item2, EMergeItemsMode nMode)
		{
			// Starts as mirError, so a path that jumps to lEnd without setting it, such as the
			// unknown RecurrenceType branch, reports an error.
			EMergeItemsResult Result = EMergeItemsResult.mirError;
			// Updated before each step so the catch block can log which property was being
			// processed when an exception occurred.
			string sPropName = "";
			Redemption.RDORecurrencePattern Item1RPattern = null;
			Redemption.RDORecurrencePattern Item2RPattern = null;
				
			// In DetectOnly mode nothing is written to Item1, and every conflict check still ends
			// the method because the mode is not MergeSkipConflicts.
			bool bDetectOnly = (nMode == EMergeItemsMode.DetectOnly);

			// Set whenever Item1 is modified; it decides between mirMarge and mirUnchanged at the
			// end.
			bool bDirty = false;
			try {
				// Casts to RDOMail because the shared logging and property helpers take the
				// generic mail interface.
				MergeLogStart((Redemption.RDOMail)Item1, (Redemption.RDOMail)Item2, nMode);
				// Property descriptors for appointments, looked up by key below to test and read
				// raw MAPI properties.
				var rowProps = Props.GetProperties(Redemption.rdoItemType.rdoAppointmentItem);
				
				// The BA flags mark an item whose subject looks like a birthday or anniversary;
				// such items get relaxed Subject and Start comparisons below.
				sPropName = "init:bBArule1 & bBArule2";
				bool bBArule1 = false;
				// Duration is in minutes and 1440 is one day, so an item spanning whole days
				// counts as all-day-like even without AllDayEvent (2880 qualifies, 90 does not); a
				// zero duration also passes this test.
				if (Item1.AllDayEvent || (Item1.Duration % 1440 == 0)) {
					bBArule1 = Globals.CompareLib.IsBirthdayOrAnnvrsrySubject(SafeString(Item1.Subject));
				}
				bool bBArule2 = false;
				if (Item2.AllDayEvent || (Item2.Duration % 1440 == 0)) {
					bBArule2 = Globals.CompareLib.IsBirthdayOrAnnvrsrySubject(SafeString(Item2.Subject));
				}

				sPropName = "Subject";
				// Trimmed copies are used only for comparing; when Subject is copied, Item2's
				// untrimmed value is written.
				var sValue1 = (Item1.Subject ?? string.Empty).Trim();
				var sValue2 = (Item2.Subject ?? string.Empty).Trim();
				var bEmpty1 = IsEmptyString(sValue1);
				var bEmpty2 = IsEmptyString(sValue2);
				// Only an empty Item1 subject is filled from Item2; when Item2's subject is empty,
				// Item1 keeps its own.
				if (bEmpty1 && !bEmpty2) {
					if (!bDetectOnly) {
						MergeLogAction(sPropName, EMergeLogAction.mlaSet, Item2.Subject);
						Item1.Subject = Item2.Subject;
						bDirty = true;
					}
				} else if (!bEmpty1 && !bEmpty2) {
					var s1 = sValue1;
					var s2 = sValue2;
					// Any difference that StrComp reports is a conflict, unless a BA rule makes
					// the subjects equal after normalizing.
					if (StrComp(s1, s2) != (int)EStrCompRes.ecEqual)	//Need merge
					{
						if (!bBArule1 && !bBArule2) {
							MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1.Subject, Item2.Subject);
							if (nMode == EMergeItemsMode.MergeSkipConflicts)
                            {
                                //continue
                            }
							else
							{
								Result = EMergeItemsResult.mirConflict;
								goto lEnd;
							}
						}
						else
						{
							// Only the subjects flagged by a BA rule are normalized, and both are
							// compared again; Item1's subject itself is left unchanged.
							if (bBArule1)
								s1 = Globals.CompareLib.NormalizeBirthdayOrAnnvrsrySubject(s1);
							if (bBArule2)
								s2 = Globals.CompareLib.NormalizeBirthdayOrAnnvrsrySubject(s2);
							
							if (StrComp(s1, s2) == (int)EStrCompRes.ecEqual)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaLeave, Item1.Subject, Item2.Subject,null, "equals by BA rule");
							}
							else
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1.Subject, Item2.Subject);
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
	                            {
	                                //continue
	                            }
								else
								{
									Result = EMergeItemsResult.mirConflict;
									goto lEnd;
								}
							}
						}
					}
				}

				sPropName = "RecurrenceState";
				// Only a NotRecurring and Master pair is treated as a conflict; any other
				// mismatch, such as one involving an occurrence or exception state, is only logged
				// and the merge goes on.
				if (Item1.RecurrenceState != Item2.RecurrenceState)
				{
					if ((Item1.RecurrenceState == Redemption.rdoRecurrenceState.rdoRecurrence_NotRecurring) && (Item2.RecurrenceState == Redemption.rdoRecurrenceState.rdoRecurrence_Master))
					{
						MergeLogAction(sPropName, EMergeLogAction.mlaConflict, "NotRecurring", "Recurring");
						if (nMode == EMergeItemsMode.MergeSkipConflicts)
                        {
                            //continue
                        }
						else
						{
							Result = EMergeItemsResult.mirConflict;
							goto lEnd;
						}
					}
					else if ((Item1.RecurrenceState == Redemption.rdoRecurrenceState.rdoRecurrence_Master) && (Item2.RecurrenceState == Redemption.rdoRecurrenceState.rdoRecurrence_NotRecurring))
					{
						MergeLogAction(sPropName, EMergeLogAction.mlaConflict, "Recurring", "NotRecurring");
						if (nMode == EMergeItemsMode.MergeSkipConflicts)
                        {
                            //continue
                        }
						else
						{
							Result = EMergeItemsResult.mirConflict;
							goto lEnd;
						}
					}
					else
					{
						Globals.Log.Info("MergeDR.MergeAppointments", "Invalid RecurrenceState(" + Item1.RecurrenceState + "," + Item2.RecurrenceState + ")");
					}
				}

				sPropName = "RecurrencePattern";
				// Patterns are compared only when both items are recurring masters; otherwise the
				// whole pattern block is skipped.
				if (Item1.RecurrenceState == Redemption.rdoRecurrenceState.rdoRecurrence_Master 
						&& Item2.RecurrenceState == Redemption.rdoRecurrenceState.rdoRecurrence_Master)
				{
					// These COM objects are released either at the end of this block or in finally
					// if a goto or exception leaves the block early.
					Item1RPattern = Item1.GetRecurrencePattern();
					Item2RPattern = Item2.GetRecurrencePattern();
					
					sPropName = "RecurrencePattern.RecurrenceType";
					// When types differ and conflicts are skipped, the switch below still compares
					// fields chosen by Item1's type.
					if (Item1RPattern.RecurrenceType != Item2RPattern.RecurrenceType)
					{
						MergeLogAction(sPropName, EMergeLogAction.mlaConflict, RecurrenceType2Str(Item1RPattern.RecurrenceType), RecurrenceType2Str(Item2RPattern.RecurrenceType));
						if (nMode == EMergeItemsMode.MergeSkipConflicts)
                        {
                            //continue
                        }
						else
						{
							Result = EMergeItemsResult.mirConflict;
							goto lEnd;
						}
					}

					// Each recurrence type checks only the pattern fields that define it, for
					// example Interval and DayOfWeekMask for weekly or DayOfMonth and MonthOfYear
					// for yearly.
					switch (Item1RPattern.RecurrenceType)
					{
						case Redemption.rdoRecurrenceType.rdoRecursDaily:
							sPropName = "RecurrencePattern.Daily.Interval";
							if (Item1RPattern.Interval != Item2RPattern.Interval)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.Interval, Item2RPattern.Interval);
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
                                {
                                    //continue
                                }
								else
								{
									Result = EMergeItemsResult.mirConflict;
									goto lEnd;
								}
							}

							sPropName = "RecurrencePattern.Daily.DayOfWeekMask";
							if (Item1RPattern.DayOfWeekMask != Item2RPattern.DayOfWeekMask)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.DayOfWeekMask, Item2RPattern.DayOfWeekMask);
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
                                {
                                    //continue
                                }
								else
								{
									Result = EMergeItemsResult.mirConflict;
									goto lEnd;
								}
							}
							break;
						case Redemption.rdoRecurrenceType.rdoRecursWeekly:
							sPropName = "RecurrencePattern.Weekly.Interval";
							if (Item1RPattern.Interval != Item2RPattern.Interval)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.Interval, Item2RPattern.Interval);
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
                                {
                                    //continue
                                }
								else
								{
									Result = EMergeItemsResult.mirConflict;
									goto lEnd;
								}
							}

							sPropName = "RecurrencePattern.Weekly.DayOfWeekMask";
							if (Item1RPattern.DayOfWeekMask != Item2RPattern.DayOfWeekMask)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.DayOfWeekMask, Item2RPattern.DayOfWeekMask);
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
                                {
                                    //continue
                                }
								else
								{
									Result = EMergeItemsResult.mirConflict;
									goto lEnd;
								}
							}
							break;
						case Redemption.rdoRecurrenceType.rdoRecursMonthly:
							sPropName = "RecurrencePattern.Monthly.Interval";
							if (Item1RPattern.Interval != Item2RPattern.Interval)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.Interval, Item2RPattern.Interval);
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
                                {
                                    //continue
                                }
								else
								{
									Result = EMergeItemsResult.mirConflict;
									goto lEnd;
								}
							}

							sPropName = "RecurrencePattern.Monthly.DayOfMonth";
							if (Item1RPattern.DayOfMonth != Item2RPattern.DayOfMonth)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.DayOfMonth, Item2RPattern.DayOfMonth);
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
                                {
                                    //continue
                                }
								else
								{
									Result = EMergeItemsResult.mirConflict;
									goto lEnd;
								}
							}
							break;
						case Redemption.rdoRecurrenceType.rdoRecursMonthNth:
							sPropName = "RecurrencePattern.MonthNth.Interval";
							if (Item1RPattern.Interval != Item2RPattern.Interval)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.Interval, Item2RPattern.Interval);
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
                                {
                                    //continue
                                }
								else
								{
									Result = EMergeItemsResult.mirConflict;
									goto lEnd;
								}
							}

							sPropName = "RecurrencePattern.MonthNth.Instance";
							if (Item1RPattern.Instance != Item2RPattern.Instance)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.Instance, Item2RPattern.Instance);
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
                                {
                                    //continue
                                }
								else
								{
									Result = EMergeItemsResult.mirConflict;
									goto lEnd;
								}
							}

							sPropName = "RecurrencePattern.MonthNth.DayOfWeekMask";
							if (Item1RPattern.DayOfWeekMask != Item2RPattern.DayOfWeekMask)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.DayOfWeekMask, Item2RPattern.DayOfWeekMask);
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
                                {
                                    //continue
                                }
								else
								{
									Result = EMergeItemsResult.mirConflict;
									goto lEnd;
								}
							}
							break;
						case Redemption.rdoRecurrenceType.rdoRecursYearly:
							sPropName = "RecurrencePattern.Yearly.DayOfMonth";
							if (Item1RPattern.DayOfMonth != Item2RPattern.DayOfMonth)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.DayOfMonth, Item2RPattern.DayOfMonth);
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
                                {
                                    //continue
                                }
								else
								{
									Result = EMergeItemsResult.mirConflict;
									goto lEnd;
								}
							}

							sPropName = "RecurrencePattern.Yearly.MonthOfYear";
							if (Item1RPattern.MonthOfYear != Item2RPattern.MonthOfYear)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.MonthOfYear, Item2RPattern.MonthOfYear);
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
                                {
                                    //continue
                                }
								else
								{
									Result = EMergeItemsResult.mirConflict;
									goto lEnd;
								}
							}
							break;
						case Redemption.rdoRecurrenceType.rdoRecursYearNth:
							sPropName = "RecurrencePattern.MonthNth.Instance";
							if (Item1RPattern.Instance != Item2RPattern.Instance)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.Instance, Item2RPattern.Instance);
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
                                {
                                    //continue
                                }
								else
								{
									Result = EMergeItemsResult.mirConflict;
									goto lEnd;
								}
							}

							sPropName = "RecurrencePattern.MonthNth.DayOfWeekMask";
							if (Item1RPattern.DayOfWeekMask != Item2RPattern.DayOfWeekMask)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.DayOfWeekMask, Item2RPattern.DayOfWeekMask);
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
                                {
                                    //continue
                                }
								else
								{
									Result = EMergeItemsResult.mirConflict;
									goto lEnd;
								}
							}

							sPropName = "RecurrencePattern.Yearly.MonthOfYear";
							if (Item1RPattern.MonthOfYear != Item2RPattern.MonthOfYear)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.MonthOfYear, Item2RPattern.MonthOfYear);
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
                                {
                                    //continue
                                }
								else
								{
									Result = EMergeItemsResult.mirConflict;
									goto lEnd;
								}
							}
							break;
						// An unrecognized type ends the method with Result still mirError; the
						// finally block still releases both patterns.
						default:
							Globals.Log.Info("MergeDR.MergeAppointments", "Invalid RecurrenceType(" + Item1RPattern.RecurrenceType + "," + Item2RPattern.RecurrenceType + ")");
							goto lEnd;
					}

					sPropName = "RecurrencePattern.NoEndDate";
					// When conflicts are skipped and NoEndDate differs, the Occurrences check
					// below follows Item1's setting.
					if (Item1RPattern.NoEndDate != Item2RPattern.NoEndDate)
					{
						MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.NoEndDate ? "true" : "false", Item2RPattern.NoEndDate ? "true" : "false");
						if (nMode == EMergeItemsMode.MergeSkipConflicts)
                        {
                            //continue
                        }
						else
						{
							Result = EMergeItemsResult.mirConflict;
							goto lEnd;
						}
					}

					// With no end date the occurrence count has no meaning, so it is compared only
					// when Item1 has an end.
					if (!Item1RPattern.NoEndDate)
					{	//Since use NoEndDate - PropertyIgnored
						sPropName = "RecurrencePattern.Occurrences";
						if (Item1RPattern.Occurrences != Item2RPattern.Occurrences)
						{
							MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.Occurrences, Item2RPattern.Occurrences);
							if (nMode == EMergeItemsMode.MergeSkipConflicts)
                            {
                                //continue
                            }
							else
							{
								Result = EMergeItemsResult.mirConflict;
								goto lEnd;
							}
						}
					}

					sPropName = "RecurrencePattern.Exceptions.Count";
					// Only the number of exceptions is compared, not the dates or contents of the
					// exceptions.
					if (Item1RPattern.Exceptions.Count != Item2RPattern.Exceptions.Count)
					{
						MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1RPattern.Exceptions.Count, Item2RPattern.Exceptions.Count);
						if (nMode == EMergeItemsMode.MergeSkipConflicts)
                        {
                            //continue
                        }
						else
						{
							Result = EMergeItemsResult.mirConflict;
							goto lEnd;
						}
					}
					// Released early and set to null so the finally block does not release the
					// same objects again.
					Globals.ReleaseCOM(Item1RPattern, true);
					Item1RPattern = null;
					Globals.ReleaseCOM(Item2RPattern, true);
					Item2RPattern = null;
				}

				sPropName = "Start";
				// Emptiness is tested on the raw MAPI property, because reading Start on an item
				// where it is missing still returns a DateTime.
				var rowProp = rowProps["Appointment.Start"];
				bEmpty1 = IsEmptyMapiProp((Redemption.RDOMail)Item1, rowProp);
				bEmpty2 = IsEmptyMapiProp((Redemption.RDOMail)Item2, rowProp);
				if (bEmpty1 && !bEmpty2) {
					if (!bDetectOnly) {
						MergeLogAction(sPropName, EMergeLogAction.mlaSet, Item2.Start);
						// Duration is saved and restored around the Start assignment, so copying a
						// start time does not change the length of Item1.
						int iDuration = Item1.Duration;
						Item1.Start = Item2.Start;
						if (Item1.Duration != iDuration)
						{	//Probably, Start can recalculate Duration
							Item1.Duration = iDuration;
						}
						bDirty = true;
					}
				} else if (!bEmpty1 && !bEmpty2) {
					var dt1 = Item1.Start;
					var dt2 = Item2.Start;
					if (dt1 != dt2)
					{
						// Both items must be birthday or anniversary items; dates close enough by
						// IsApproxDates are left as they are.
						if (bBArule1 && bBArule2 && IsApproxDates(dt1, dt2))
						{
							MergeLogAction(sPropName, EMergeLogAction.mlaLeave, Item1.Start, Item2.Start, null, "Equals by AllDayLike Approx rule");
						}
						else if (bBArule1 && bBArule2)
						{
							sPropName = "Start(BA+alike rules)";
							// The helper may change dt1 to a merged date, and it returns mirOK,
							// mirNone or mirConflict; any other value throws, and the catch block
							// turns that into mirError.
							var result = MergePropBirthdayOrAnniversary(ref dt1, dt2);
							if(result == EMergeItemsResult.mirOK)
							{
								// A recurring item's Start is never moved here; a needed change on
								// a recurring Item1 counts as a conflict instead.
								if (!Item1.IsRecurring)
								{
									if (!bDetectOnly)
									{
										MergeLogAction(sPropName, EMergeLogAction.mlaMerge, Item1.Start, Item2.Start, dt1);
										int iDuration = Item1.Duration;
										Item1.Start = dt1;
										if (Item1.Duration != iDuration)
										{	//Probably, Start can recalculate Duration
											Item1.Duration = iDuration;
										}
										bDirty = true;
									}
								}
								else
								{
									MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1.Start, Item2.Start, null, "must merged, but original is recurrent");
									if (nMode == EMergeItemsMode.MergeSkipConflicts)
									{
									    //continue
									}
									else
									{
										Result = EMergeItemsResult.mirConflict;
										goto lEnd;
									}
								}
							}
							else if(result == EMergeItemsResult.mirNone)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaLeave, Item1.Start, Item2.Start);
							}
							else if(result == EMergeItemsResult.mirConflict)
							{
								MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1.Start, Item2.Start);
								if (nMode == EMergeItemsMode.MergeSkipConflicts)
								{
								    //continue
								}
								else
								{
									Result = EMergeItemsResult.mirConflict;
									goto lEnd;
								}
							}
							else
							{
								// Caught by the handler below, so the method returns mirError and
								// logs sPropName.
								throw new Exception("MergePropBirthdayOrAnniversary return unknown value");
							}
						}
						else
						{
							MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1.Start, Item2.Start);
							if (nMode == EMergeItemsMode.MergeSkipConflicts)
							{
							    //continue
							}
							else
							{
								Result = EMergeItemsResult.mirConflict;
								goto lEnd;
							}
						}
					}
				}

				sPropName = "Duration";
				// Checked after Start; when Start was copied or merged above, Item1's original
				// Duration was put back, so a real difference still shows up here.
				if (Item1.Duration != Item2.Duration) {
					MergeLogAction(sPropName, EMergeLogAction.mlaConflict, Item1.Duration, Item2.Duration);
					if (nMode == EMergeItemsMode.MergeSkipConflicts)
                    {
                        //continue
                    }
					else
					{
						Result = EMergeItemsResult.mirConflict;
						goto lEnd;
					}
				}

				sPropName = "AllDayEvent";
				// AllDayEvent only moves from false to true on Item1; an all-day Item1 is never
				// turned off when Item2 is timed.
				if (!Item1.AllDayEvent && Item2.AllDayEvent) {
					// Only a log assertion: after a Duration conflict skipped in
					// MergeSkipConflicts mode the durations can differ here.
					Globals.Log.Assert(Item1.Duration == Item2.Duration, "MergeDR.MergeAppointments", "Item1.Duration = Item2.Duration");
					DateTime dtI1Start = Item1.Start;
					// Item1's Start is normalized with RoundToNearestDate before AllDayEvent is
					// turned on; if the result differs from the current Start, it is written
					// first.
					var dtNewI1Start = RoundToNearestDate(Item1.Start);
					
					if (!Item1.IsRecurring) {
						if (!bDetectOnly)
						{
							// Start is rewritten only when rounding actually changes it, and
							// Duration is kept the same in the same way as above.
							if(dtI1Start != dtNewI1Start)
							{
								sPropName = "Start";
								MergeLogAction(sPropName, EMergeLogAction.mlaReplace, dtI1Start, dtNewI1Start,null,"Normalize Start before applying AllDayEvent");
								int iDuration = Item1.Duration;
								Item1.Start = dtNewI1Start;
								if (Item1.Duration != iDuration)
								{	//Probably, Start can recalculate Duration
									Item1.Duration = iDuration;
								}
								// Restores the property name after the Start step so the following
								// log entry and any exception are tagged as AllDayEvent.
								sPropName = "AllDayEvent";
							}

							MergeLogAction(sPropName, EMergeLogAction.mlaSet, "true");
							Item1.AllDayEvent = true;
							bDirty = true;
						}
					}
					else
					{
						// For a recurring Item1 the start is not moved; both Start and
						// StartInStartTimeZone must already equal the rounded value before
						// AllDayEvent can be set.
						if(dtI1Start != dtNewI1Start)
						{
							MergeLogAction(sPropName, EMergeLogAction.mlaConflict,null,null,null,"coz Item1.IsRecurring And Item1.Start != RoundToNearestDate(Item1.Start)");
							if (nMode == EMergeItemsMode.MergeSkipConflicts)
	                        {
	                            // In skip mode this leaves AllDayEvent unchanged and moves on to
	                            // the non-conflicting fields.
	                            goto lAllDayEvent_exit;
	                        }
							Result = EMergeItemsResult.mirConflict;
							goto lEnd;
						}
						if(Item1.StartInStartTimeZone != dtNewI1Start)
						{
							MergeLogAction(sPropName, EMergeLogAction.mlaConflict,null,null,null,"coz Item1.IsRecurring And Item1.StartInStartTimeZone != RoundToNearestDate(Item1.Start)");
							if (nMode == EMergeItemsMode.MergeSkipConflicts)
                            {
                                goto lAllDayEvent_exit;
                            }
							Result = EMergeItemsResult.mirConflict;
							goto lEnd;
						}
						if (!bDetectOnly)
						{
							MergeLogAction(sPropName, EMergeLogAction.mlaSet, "true");
							Item1.AllDayEvent = true;
							bDirty = true;
						}
					}
				}
			// Target for the skip-mode exits above; everything from here on only merges values and
			// never reports a conflict.
			lAllDayEvent_exit:

				sPropName = "Attachments";
				// Attachments, body, categories and contacts are merged by shared helpers, each
				// returning true when it changed Item1.
				if (!bDetectOnly) {
					if (MergePropAttachments((Redemption.RDOMail)Item1, (Redemption.RDOMail)Item2)) {
						bDirty = true;
					}
				}

				sPropName = "Body";
				if (!bDetectOnly && MergePropBody((Redemption.RDOMail)Item1, (Redemption.RDOMail)Item2)) {
						bDirty = true;
				}

				sPropName = "BusyStatus";
				if (!bDetectOnly) {
					// Enum values compare numerically, so the larger BusyStatus wins; Importance
					// and Sensitivity below follow the same rule of taking the higher value.
					if (Item1.BusyStatus < Item2.BusyStatus) {
						MergeLogAction(sPropName, EMergeLogAction.mlaReplace, Item1.BusyStatus, Item2.BusyStatus);
						Item1.BusyStatus = Item2.BusyStatus;
						bDirty = true;
					}
				}

				sPropName = "Categories";
				if (!bDetectOnly && MergePropCategories((Redemption.RDOMail)Item1, (Redemption.RDOMail)Item2)) {
						bDirty = true;
				}

				sPropName = "Contacts";
				if (!bDetectOnly && MergePropContacts((Redemption.RDOMail)Item1, (Redemption.RDOMail)Item2)) {
						bDirty = true;
				}
				
				sPropName = "Importance";
				if (!bDetectOnly) {
					if(Item1.Importance < Item2.Importance) {
						MergeLogAction(sPropName, EMergeLogAction.mlaReplace, Importance2Str(Item1.Importance), Importance2Str(Item2.Importance));
						Item1.Importance = Item2.Importance;
						bDirty = true;
					}
				}

				sPropName = "Label";
				// The label is handled only when Globals.OutlookVersion is at least 10, and it is
				// read and written as a raw MAPI field through the Appointment._Label descriptor.
				if (!bDetectOnly && Globals.OutlookVersion >= 10) {
					rowProp = rowProps["Appointment._Label"];
					bEmpty1 = IsEmptyMapiProp((Redemption.RDOMail)Item1, rowProp);
					bEmpty2 = IsEmptyMapiProp((Redemption.RDOMail)Item2, rowProp);
					// A missing or None label on Item2 never changes Item1.
					if (!bEmpty2) {
						OlEventLabelX v2 = (OlEventLabelX) (Item2.Fields[rowProp.MAPIPropTag]);
						if ((v2 != OlEventLabelX.elbNone)) {
							if (bEmpty1) {
								MergeLogAction(sPropName, EMergeLogAction.mlaSet, EventLabel2Str(v2));
								Item1.Fields[rowProp.MAPIPropTag] = v2;
								bDirty = true;
							} else {
								OlEventLabelX v1 = (OlEventLabelX) (Item1.Fields[rowProp.MAPIPropTag]);
								// Since v2 is already known not to be None, Item1 is replaced when
								// it has no label, or when Item2 is Important and Item1 is not;
								// for example, a non-None, non-Important label on Item1 stays when
								// Item2 has another non-Important label.
								if(((v1 == OlEventLabelX.elbNone) && (v2 != OlEventLabelX.elbNone))	//Replace None with Any value
										|| ((v1 != OlEventLabelX.elbImportant) && (v2 == OlEventLabelX.elbImportant)) ) { //Replace Any but Important with Important
									MergeLogAction(sPropName, EMergeLogAction.mlaReplace, EventLabel2Str(v1), EventLabel2Str(v2));
									Item1.Fields[rowProp.MAPIPropTag] = v2;
									bDirty = true;
								}
							}
						}
					}
				}	//if (Globals.OutlookVersion >= 10)

				sPropName = "Location";
				if (!bDetectOnly) {
					sValue1 = SafeString(Item1.Location);
					// Location values are treated as lists joined by "/" and compared as text; the
					// helper returns true and updates sValue1 only when the combined value differs
					// from Item1's.
					if(MergePropStrList(ref sValue1, SafeString(Item2.Location), "/", EStrCompEx.sceTextCompare, false, false, true)) {
						MergeLogAction(sPropName, EMergeLogAction.mlaMerge, SafeString(Item1.Location), SafeString(Item2.Location), sValue1);
						Item1.Location = sValue1;
						bDirty = true;
					}
				}

				sPropName = "Reminder";
				if (!bDetectOnly && MergePropReminder(Item1, Item2)) {
					bDirty = true;
				}

				sPropName = "Recipients";
				if (!bDetectOnly && MergePropRecipients((Redemption.RDOMail)Item1, (Redemption.RDOMail)Item2, Redemption.rdoItemType.rdoAppointmentItem)) {
					bDirty = true;
				}
 
				sPropName = "Sensitivity";
				if (!bDetectOnly) {
					if (Item1.Sensitivity < Item2.Sensitivity) {
						MergeLogAction(sPropName, EMergeLogAction.mlaReplace, Sensitivity2Str(Item1.Sensitivity), Sensitivity2Str(Item2.Sensitivity));
						Item1.Sensitivity = Item2.Sensitivity;
						bDirty = true;
					}
				}

				sPropName = "";
				// Reaching here in DetectOnly mode means no conflict stopped the checks, and the
				// assertion confirms nothing was written.
				if (bDetectOnly) {
					Result = EMergeItemsResult.mirOK;	//No needs to merge
					Globals.Log.Assert(!bDirty, "MergeDR.MergeAppointments", "Not bDirty");
				} else {
					if (bDirty == true) {
						Result = EMergeItemsResult.mirMarge;	//Will merge
					} else {
						Result = EMergeItemsResult.mirUnchanged;	//No needs to merge
					}
				}
			}
			catch (Exception Ex)
			{
				// Any exception, including one from a COM call, becomes mirError, and sPropName
				// records which step failed.
				Globals.Log.Error("MergeDR.MergeAppointments", Ex, sPropName);
				Result = EMergeItemsResult.mirError;
			}
			finally
			{	
				// Covers every exit from the try block, including the goto lEnd jumps; a pattern
				// already released and set to null above is passed as null here.
				Globals.ReleaseCOM(Item1RPattern, true);
				Globals.ReleaseCOM(Item2RPattern, true);
			}
		// All paths reach this point, whether they completed normally, jumped here on a conflict
		// or an unknown recurrence type, or came from the catch block, so each call logs exactly
		// one end entry.
		lEnd:
			MergeLogEnd(nMode, Result);
			return Result;
		}
	}
}
