/*
 * Builds the catalogue of properties that duplicate comparison can use for six Outlook item types
 * read through the Redemption library. Each property gets a localized display name, an internal
 * "Type.Name" key and a MAPI location: either a fixed tag made from the PR_ constants, or a named
 * property given by a property-set GUID, an ID and a type. GetProperties sends each item type to
 * its own private builder and can drop non-default entries. GetProperty merges all six builders
 * into one static map on its first call and then hands out copies. ItemType2Key and Key2ItemType
 * translate between Redemption item types and the key prefixes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Redemption;

namespace DuplicateRemover {
	/// <summary>
	/// Holds only constants, one lazily filled static map and static methods, so nothing is
	/// constructed. Once the map is built by GetProperty, it stays as it is for the rest of the
	/// process.
	/// </summary>
	internal static class Props {
		//======================================================================
		// keys
		//======================================================================

		// name of module used for logging
		private const string MODULENAME = ".Props";

		// primary keys
		private const string APPOINTMENT = "Appointment";
		private const string APPOINTMENT_ = "Appointment.";
		/// <summary>
		/// ItemType2Key returns these undotted names (Appointment, Contact, Journal, Mail, Note,
		/// Task), and Key2ItemType compares its input against them. Each one equals the text before
		/// the first dot in the property keys of its type, for example "Contact" in
		/// "Contact.FullName". Changing one here without changing the matching keys would make the
		/// prefix and the keys disagree.
		/// </summary>
		private const string CONTACT = "Contact";
		private const string CONTACT_ = "Contact.";
		private const string JOURNAL = "Journal";
		private const string JOURNAL_ = "Journal.";
		private const string MAIL = "Mail";
		private const string MAIL_ = "Mail.";
		private const string NOTE = "Note";
		private const string NOTE_ = "Note.";
		private const string TASK = "Task";
		private const string TASK_ = "Task.";

		// appointment
		public const string APPOINTMENT_SUBJECT = "Appointment.Subject";
		/// <summary>
		/// Each key is the item-type prefix, a dot and a property name. A builder passes the key as
		/// the third argument to Add, and GetProperty looks entries up by it. Keys must stay unique
		/// within one type: if a builder adds the same key twice, GetProperty logs an error and the
		/// later entry replaces the earlier one in its map.
		/// </summary>
		public const string APPOINTMENT_LOCATION = "Appointment.Location";
		public const string APPOINTMENT_BODY = "Appointment.Body";
		public const string APPOINTMENT_START = "Appointment.Start";
		/// <summary>
		/// ApproxStart and Start are two keys over the same stored start value, because both
		/// builder entries use named ID 0x820D in the same property set. Only ApproxStart sets the
		/// approximate comparison method cmSysTimeApprox24h. A caller can therefore match
		/// appointment starts exactly or loosely just by choosing the key.
		/// </summary>
		public const string APPOINTMENT_APPROX_START = "Appointment.ApproxStart";
		public const string APPOINTMENT_END = "Appointment.End";
		/// <summary>
		/// AllDayEvent and AllDayEventLike also address one stored flag, named ID 0x8215. In the
		/// appointment builder only AllDayEvent gets MergeMode, OOMType and the manual merge flag,
		/// so the two keys behave differently even though they read the same value.
		/// </summary>
		public const string APPOINTMENT_ALLDAYEVENT = "Appointment.AllDayEvent";
		public const string APPOINTMENT_ALLDAYEVENT_LIKE = "Appointment.AllDayEventLike";
		public const string APPOINTMENT_REQUIREDATTENDEES = "Appointment.RequiredAttendees";
		public const string APPOINTMENT_OPTIONALATTENDEES = "Appointment.OptionalAttendees";
		public const string APPOINTMENT_RESOURCES = "Appointment.Resources";
		public const string APPOINTMENT_ATTACHMENTS_COUNT = "Appointment.Attachments.Count";
		public const string APPOINTMENT_BILLINGINFORMATION = "Appointment.BillingInformation";
		public const string APPOINTMENT_CATEGORIES = "Appointment.Categories";
		public const string APPOINTMENT_LINKS = "Appointment.Links";
		public const string APPOINTMENT_CONVERSATIONTOPIC = "Appointment.ConversationTopic";
		public const string APPOINTMENT_NETMEETINGSERVER = "Appointment.NetMeetingServer";
		public const string APPOINTMENT_DURATION = "Appointment.Duration";
		public const string APPOINTMENT_MILEAGE = "Appointment.Mileage";
		public const string APPOINTMENT_NETMEETINGORGANIZERALIAS = "Appointment.NetMeetingOrganizerAlias";
		public const string APPOINTMENT_GETRECURRENCEPATTERN_RECURRENCETYPE = "Appointment.GetRecurrencePattern.RecurrenceType";
		public const string APPOINTMENT_RECURRENCEPATTERN_ = "Appointment._RecurrencePattern";
		public const string APPOINTMENT_GETRECURRENCEPATTERN_PATTERNENDDATE = "Appointment.GetRecurrencePattern.PatternEndDate";
		public const string APPOINTMENT_GETRECURRENCEPATTERN_PATTERNSTARTDATE = "Appointment.GetRecurrencePattern.PatternStartDate";
		public const string APPOINTMENT_ISRECURRING = "Appointment.IsRecurring";
		public const string APPOINTMENT_CREATIONTIME = "Appointment.CreationTime";
		public const string APPOINTMENT_REMINDERMINUTESBEFORESTART = "Appointment.ReminderMinutesBeforeStart";
		public const string APPOINTMENT_REMINDERSET = "Appointment.ReminderSet";
		public const string APPOINTMENT_RESPONSEREQUESTED = "Appointment.ResponseRequested";
		public const string APPOINTMENT_SENSITIVITY = "Appointment.Sensitivity";
		public const string APPOINTMENT_BUSYSTATUS = "Appointment.BusyStatus";
		public const string APPOINTMENT_IMPORTANCE = "Appointment.Importance";
		public const string APPOINTMENT_LABEL_ = "Appointment._Label";
		public const string APPOINTMENT_SIZE = "Appointment.Size";
		public const string APPOINTMENT_NOAGING = "Appointment.NoAging";
		public const string APPOINTMENT_NETSHOWURL = "Appointment.NetShowURL";
		public const string APPOINTMENT_MEETINGSTATUS = "Appointment.MeetingStatus";
		public const string APPOINTMENT_MESSAGECLASS = "Appointment.MessageClass";
		public const string APPOINTMENT_LASTMODIFICATIONTIME = "Appointment.LastModificationTime";
		public const string APPOINTMENT_NETMEETINGAUTOSTART = "Appointment.NetMeetingAutoStart";
		public const string APPOINTMENT_NETMEETINGDOCPATHNAME = "Appointment.NetMeetingDocPathName";
		public const string APPOINTMENT_ISONLINEMEETING = "Appointment.IsOnlineMeeting";
		public const string APPOINTMENT_NETMEETINGTYPE = "Appointment.NetMeetingType";
		public const string APPOINTMENT_UNREAD = "Appointment.UnRead";
		public const string APPOINTMENT_REMINDEROVERRIDEDEFAULT = "Appointment.ReminderOverrideDefault";
		public const string APPOINTMENT_REMINDERPLAYSOUND = "Appointment.ReminderPlaySound";
		public const string APPOINTMENT_REMINDERSOUNDFILE = "Appointment.ReminderSoundFile";

		// contact
		public const string CONTACT_FULLNAME = "Contact.FullName";
		public const string CONTACT_EMAIL1ADDRESS = "Contact.Email1Address";
		/// <summary>
		/// Email1DisplayName, Email2DisplayName, Email3DisplayName and IMAddress are registered
		/// only when Globals.OutlookVersion is 10 or more. Below that, these keys are absent from
		/// GetContactProperties and from the GetProperty map. A plain GetProperty call then throws
		/// for them, and a call with bSafeGet set returns null.
		/// </summary>
		public const string CONTACT_EMAIL1DISPLAYNAME = "Contact.Email1DisplayName";
		public const string CONTACT_EMAIL1ADDRESSTYPE = "Contact.Email1AddressType";
		public const string CONTACT_FIRSTNAME = "Contact.FirstName";
		public const string CONTACT_MIDDLENAME = "Contact.MiddleName";
		public const string CONTACT_LASTNAME = "Contact.LastName";
		public const string CONTACT_ATTACHMENTS_COUNT = "Contact.Attachments.Count";
		public const string CONTACT_PRIMARYTELEPHONENUMBER = "Contact.PrimaryTelephoneNumber";
		public const string CONTACT_BUSINESSADDRESSCITY = "Contact.BusinessAddressCity";
		public const string CONTACT_BUSINESSADDRESSCOUNTRY = "Contact.BusinessAddressCountry";
		public const string CONTACT_BUSINESSADDRESSPOSTOFFICEBOX = "Contact.BusinessAddressPostOfficeBox";
		public const string CONTACT_BUSINESSADDRESSPOSTALCODE = "Contact.BusinessAddressPostalCode";
		public const string CONTACT_BUSINESSADDRESSSTATE = "Contact.BusinessAddressState";
		public const string CONTACT_BUSINESSADDRESSSTREET = "Contact.BusinessAddressStreet";
		public const string CONTACT_BUSINESSFAXNUMBER = "Contact.BusinessFaxNumber";
		public const string CONTACT_BUSINESSHOMEPAGE = "Contact.BusinessHomePage";
		public const string CONTACT_BUSINESSTELEPHONENUMBER = "Contact.BusinessTelephoneNumber";
		public const string CONTACT_BUSINESS2TELEPHONENUMBER = "Contact.Business2TelephoneNumber";
		public const string CONTACT_CALLBACKTELEPHONENUMBER = "Contact.CallbackTelephoneNumber";
		public const string CONTACT_CARTELEPHONENUMBER = "Contact.CarTelephoneNumber";
		public const string CONTACT_CATEGORIES = "Contact.Categories";
		public const string CONTACT_COMPANYNAME = "Contact.CompanyName";
		public const string CONTACT_COMPANYMAINTELEPHONENUMBER = "Contact.CompanyMainTelephoneNumber";
		public const string CONTACT_COMPUTERNETWORKNAME = "Contact.ComputerNetworkName";
		public const string CONTACT_LINKS = "Contact.Links";
		public const string CONTACT_MAILINGADDRESSCOUNTRY = "Contact.MailingAddressCountry";
		public const string CONTACT_CUSTOMERID = "Contact.CustomerID";
		public const string CONTACT_DEPARTMENT = "Contact.Department";
		public const string CONTACT_EMAIL2ADDRESS = "Contact.Email2Address";
		public const string CONTACT_EMAIL3ADDRESS = "Contact.Email3Address";
		public const string CONTACT_EMAIL2DISPLAYNAME = "Contact.Email2DisplayName";
		public const string CONTACT_EMAIL3DISPLAYNAME = "Contact.Email3DisplayName";
		public const string CONTACT_EMAIL2ADDRESSTYPE = "Contact.Email2AddressType";
		public const string CONTACT_EMAIL3ADDRESSTYPE = "Contact.Email3AddressType";
		public const string CONTACT_FILEAS = "Contact.FileAs";
		public const string CONTACT_GOVERNMENTIDNUMBER = "Contact.GovernmentIDNumber";
		public const string CONTACT_HOMEADDRESS = "Contact.HomeAddress";
		public const string CONTACT_HOMEADDRESSCITY = "Contact.HomeAddressCity";
		public const string CONTACT_HOMEADDRESSCOUNTRY = "Contact.HomeAddressCountry";
		public const string CONTACT_HOMEADDRESSPOSTOFFICEBOX = "Contact.HomeAddressPostOfficeBox";
		public const string CONTACT_HOMEADDRESSPOSTALCODE = "Contact.HomeAddressPostalCode";
		public const string CONTACT_HOMEADDRESSSTATE = "Contact.HomeAddressState";
		public const string CONTACT_HOMEADDRESSSTREET = "Contact.HomeAddressStreet";
		public const string CONTACT_HOMEFAXNUMBER = "Contact.HomeFaxNumber";
		public const string CONTACT_HOMETELEPHONENUMBER = "Contact.HomeTelephoneNumber";
		public const string CONTACT_HOME2TELEPHONENUMBER = "Contact.Home2TelephoneNumber";
		public const string CONTACT_IMADDRESS = "Contact.IMAddress";
		public const string CONTACT_INITIALS = "Contact.Initials";
		public const string CONTACT_INTERNETFREEBUSYADDRESS = "Contact.InternetFreeBusyAddress";
		public const string CONTACT_ISDNNUMBER = "Contact.ISDNNumber";
		public const string CONTACT_JOBTITLE = "Contact.JobTitle";
		public const string CONTACT_LANGUAGE = "Contact.Language";
		public const string CONTACT_LOCATION_ = "Contact._Location";
		public const string CONTACT_MANAGERNAME = "Contact.ManagerName";
		public const string CONTACT_MILEAGE = "Contact.Mileage";
		public const string CONTACT_MOBILETELEPHONENUMBER = "Contact.MobileTelephoneNumber";
		public const string CONTACT_NICKNAME = "Contact.NickName";
		public const string CONTACT_OFFICELOCATION = "Contact.OfficeLocation";
		public const string CONTACT_ORGANIZATIONALIDNUMBER = "Contact.OrganizationalIDNumber";
		public const string CONTACT_MAILINGADDRESS = "Contact.MailingAddress";
		public const string CONTACT_BUSINESSADDRESS = "Contact.BusinessAddress";
		public const string CONTACT_OTHERADDRESS = "Contact.OtherAddress";
		public const string CONTACT_OTHERADDRESSCITY = "Contact.OtherAddressCity";
		public const string CONTACT_OTHERADDRESSCOUNTRY = "Contact.OtherAddressCountry";
		public const string CONTACT_OTHERADDRESSPOSTOFFICEBOX = "Contact.OtherAddressPostOfficeBox";
		public const string CONTACT_OTHERADDRESSPOSTALCODE = "Contact.OtherAddressPostalCode";
		public const string CONTACT_OTHERADDRESSSTATE = "Contact.OtherAddressState";
		public const string CONTACT_OTHERADDRESSSTREET = "Contact.OtherAddressStreet";
		public const string CONTACT_OTHERFAXNUMBER = "Contact.OtherFaxNumber";
		public const string CONTACT_OTHERTELEPHONENUMBER = "Contact.OtherTelephoneNumber";
		public const string CONTACT_PAGERNUMBER = "Contact.PagerNumber";
		public const string CONTACT_PERSONALHOMEPAGE = "Contact.PersonalHomePage";
		public const string CONTACT_SENSITIVITY = "Contact.Sensitivity";
		public const string CONTACT_PROFESSION = "Contact.Profession";
		public const string CONTACT_RADIOTELEPHONENUMBER = "Contact.RadioTelephoneNumber";
		public const string CONTACT_MAILINGADDRESSSTATE = "Contact.MailingAddressState";
		public const string CONTACT_MAILINGADDRESSSTREET = "Contact.MailingAddressStreet";
		public const string CONTACT_MAILINGADDRESSPOSTALCODE = "Contact.MailingAddressPostalCode";
		public const string CONTACT_ASSISTANTNAME = "Contact.AssistantName";
		public const string CONTACT_ASSISTANTTELEPHONENUMBER = "Contact.AssistantTelephoneNumber";
		public const string CONTACT_ANNIVERSARY = "Contact.Anniversary";
		public const string CONTACT_SUFFIX = "Contact.Suffix";
		public const string CONTACT_TITLE = "Contact.Title";
		public const string CONTACT_ACCOUNT = "Contact.Account";
		public const string CONTACT_BILLINGINFORMATION = "Contact.BillingInformation";
		public const string CONTACT_BIRTHDAY = "Contact.Birthday";
		public const string CONTACT_CHILDREN = "Contact.Children";
		public const string CONTACT_MAILINGADDRESSCITY = "Contact.MailingAddressCity";
		public const string CONTACT_CREATIONTIME = "Contact.CreationTime";
		public const string CONTACT_FOLLOWUPFLAG_ = "Contact._FollowUpFlag";
		public const string CONTACT_FTPSITE = "Contact.FTPSite";
		public const string CONTACT_HOBBY = "Contact.Hobby";
		public const string CONTACT_WEBPAGE = "Contact.WebPage";
		public const string CONTACT_USER1 = "Contact.User1";
		public const string CONTACT_USER2 = "Contact.User2";
		public const string CONTACT_USER3 = "Contact.User3";
		public const string CONTACT_USER4 = "Contact.User4";
		public const string CONTACT_TELEXNUMBER = "Contact.TelexNumber";
		public const string CONTACT_TTYTDDTELEPHONENUMBER = "Contact.TTYTDDTelephoneNumber";
		public const string CONTACT_SUBJECT = "Contact.Subject";
		public const string CONTACT_SIZE = "Contact.Size";
		public const string CONTACT_SPOUSE = "Contact.Spouse";
		public const string CONTACT_REMINDER_ = "Contact._Reminder";
		public const string CONTACT_REMINDERTIME_ = "Contact._ReminderTime";
		public const string CONTACT_JOURNAL = "Contact.Journal";
		public const string CONTACT_GENDER = "Contact.Gender";
		public const string CONTACT_MESSAGECLASS = "Contact.MessageClass";
		public const string CONTACT_LASTMODIFICATIONTIME = "Contact.LastModificationTime";
		public const string CONTACT_BODY = "Contact.Body";
		public const string CONTACT_UNREAD = "Contact.UnRead";
		public const string CONTACT_REFERREDBY = "Contact.ReferredBy";

		// journal
		public const string JOURNAL_SUBJECT = "Journal.Subject";
		/// <summary>
		/// Most journal keys reuse storage shared with other types: categories, links, billing
		/// information, mileage and no-aging. Only Type, Start, Duration and End use the GUID that
		/// appears in the journal builder alone.
		/// </summary>
		public const string JOURNAL_BODY = "Journal.Body";
		public const string JOURNAL_TYPE = "Journal.Type";
		public const string JOURNAL_START = "Journal.Start";
		public const string JOURNAL_DURATION = "Journal.Duration";
		public const string JOURNAL_END = "Journal.End";
		public const string JOURNAL_LINKS = "Journal.Links";
		public const string JOURNAL_CATEGORIES = "Journal.Categories";
		public const string JOURNAL_ATTACHMENTS_COUNT = "Journal.Attachments.Count";
		public const string JOURNAL_COMPANIES = "Journal.Companies";
		public const string JOURNAL_CREATIONTIME = "Journal.CreationTime";
		public const string JOURNAL_LASTMODIFICATIONTIME = "Journal.LastModificationTime";
		public const string JOURNAL_SIZE = "Journal.Size";
		public const string JOURNAL_SENSITIVITY = "Journal.Sensitivity";
		public const string JOURNAL_BILLINGINFORMATION = "Journal.BillingInformation";
		public const string JOURNAL_NOAGING = "Journal.NoAging";
		public const string JOURNAL_MESSAGECLASS = "Journal.MessageClass";
		public const string JOURNAL_MILEAGE = "Journal.Mileage";
		public const string JOURNAL_UNREAD = "Journal.UnRead";

		// mail
		public const string MAIL_BODY = "Mail.Body";
		public const string MAIL_SUBJECT = "Mail.Subject";
		public const string MAIL_SENDEREMAILADDRESS = "Mail.SenderEmailAddress";
		public const string MAIL_SENTONBEHALFOFNAME = "Mail.SentOnBehalfOfName";
		public const string MAIL_TO = "Mail.To";
		public const string MAIL_CC = "Mail.CC";
		public const string MAIL_BCC = "Mail.BCC";
		public const string MAIL_IMPORTANCE = "Mail.Importance";
		public const string MAIL_INTERNETHEADERS_ = "Mail._InternetHeaders";
		public const string MAIL_ATTACHMENTS_COUNT = "Mail.Attachments.Count";
		public const string MAIL_SENTON = "Mail.SentOn";
		/// <summary>
		/// SentOn and ApproxSentOn both resolve to PR_CLIENT_SUBMIT_TIME in the mail builder. They
		/// differ only in the comparison method set on the approximate one.
		/// </summary>
		public const string MAIL_APPROX_SENTON = "Mail.ApproxSentOn";
		public const string MAIL_AUTOFORWARDED = "Mail.AutoForwarded";
		public const string MAIL_CREATIONTIME = "Mail.CreationTime";
		public const string MAIL_LASTMODIFICATIONTIME = "Mail.LastModificationTime";
		public const string MAIL_RECEIVEDTIME = "Mail.ReceivedTime";
		public const string MAIL_REPLYRECIPIENTNAMES = "Mail.ReplyRecipientNames";
		public const string MAIL_UNREAD = "Mail.UnRead";
		public const string MAIL_DEFERREDDELIVERYTIME = "Mail.DeferredDeliveryTime";
		public const string MAIL_LINKS = "Mail.Links";
		public const string MAIL_NOAGING = "Mail.NoAging";
		public const string MAIL_FLAGDUEBY = "Mail.FlagDueBy";
		public const string MAIL_BILLINGINFORMATION = "Mail.BillingInformation";
		public const string MAIL_CATEGORIES = "Mail.Categories";
		public const string MAIL_CONVERSATIONTOPIC = "Mail.ConversationTopic";
		public const string MAIL_EXPIRYTIME = "Mail.ExpiryTime";
		public const string MAIL_MESSAGECLASS = "Mail.MessageClass";
		public const string MAIL_MILEAGE = "Mail.Mileage";
		public const string MAIL_SENSITIVITY = "Mail.Sensitivity";
		public const string MAIL_SIZE = "Mail.Size";
		public const string MAIL_ORIGINATORDELIVERYREPORTREQUESTED = "Mail.OriginatorDeliveryReportRequested";

		// note
		public const string NOTE_SUBJECT = "Note.Subject";
		/// <summary>
		/// Note has nine keys, the fewest of the six types. None of them gets merge settings in the
		/// note builder.
		/// </summary>
		public const string NOTE_BODY = "Note.Body";
		public const string NOTE_CATEGORIES = "Note.Categories";
		public const string NOTE_COLOR = "Note.Color";
		public const string NOTE_CREATIONTIME = "Note.CreationTime";
		public const string NOTE_SIZE = "Note.Size";
		public const string NOTE_LINKS = "Note.Links";
		public const string NOTE_MESSAGECLASS = "Note.MessageClass";
		public const string NOTE_LASTMODIFICATIONTIME = "Note.LastModificationTime";

		// task
		public const string TASK_SUBJECT = "Task.Subject";
		public const string TASK_BODY = "Task.Body";
		public const string TASK_DUEDATE = "Task.DueDate";
		public const string TASK_STARTDATE = "Task.StartDate";
		public const string TASK_OWNER = "Task.Owner";
		public const string TASK_TOTALWORK = "Task.TotalWork";
		public const string TASK_ACTUALWORK = "Task.ActualWork";
		public const string TASK_ATTACHMENTS_COUNT = "Task.Attachments.Count";
		public const string TASK_CATEGORIES = "Task.Categories";
		public const string TASK_LINKS = "Task.Links";
		public const string TASK_RECIPIENTSALLOWED_ = "Task._RecipientsAllowed";
		public const string TASK_ISRECURRING = "Task.IsRecurring";
		public const string TASK_REQUESTEDBY_ = "Task._RequestedBy";
		public const string TASK_ROLE = "Task.Role";
		public const string TASK_SENSITIVITY = "Task.Sensitivity";
		public const string TASK_TEAMTASK = "Task.TeamTask";
		public const string TASK_DELEGATIONSTATE = "Task.DelegationState";
		public const string TASK_MILEAGE = "Task.Mileage";
		public const string TASK_BILLINGINFORMATION = "Task.BillingInformation";
		public const string TASK_COMPANIES = "Task.Companies";
		public const string TASK_CONVERSATIONTOPIC = "Task.ConversationTopic";
		public const string TASK_REMINDERSET = "Task.ReminderSet";
		public const string TASK_REQUESTSTATUS_ = "Task._RequestStatus";
		public const string TASK_CREATIONTIME = "Task.CreationTime";
		public const string TASK_IMPORTANCE = "Task.Importance";
		public const string TASK_STATUS = "Task.Status";
		public const string TASK_COMPLETE = "Task.Complete";
		public const string TASK_PERCENTCOMPLETE = "Task.PercentComplete";
		public const string TASK_DATECOMPLETED = "Task.DateCompleted";
		public const string TASK_SCHEDULEPLUSPRIORITY = "Task.SchedulePlusPriority";
		public const string TASK_NOAGING = "Task.NoAging";
		public const string TASK_MESSAGECLASS = "Task.MessageClass";
		public const string TASK_LASTMODIFICATIONTIME = "Task.LastModificationTime";
		public const string TASK_UNREAD = "Task.UnRead";
		public const string TASK_REMINDEROVERRIDEDEFAULT = "Task.ReminderOverrideDefault";
		public const string TASK_REMINDERPLAYSOUND = "Task.ReminderPlaySound";
		public const string TASK_REMINDERSOUNDFILE = "Task.ReminderSoundFile";
		/// <summary>
		/// Task.ReminderTime and Contact._ReminderTime both use named ID 0x8502 under the same
		/// GUID. Task.ReminderSet, Contact._Reminder and Appointment.ReminderSet all use 0x8503.
		/// </summary>
		public const string TASK_REMINDERTIME = "Task.ReminderTime";
		public const string TASK_SIZE = "Task.Size";

		// property types
		public const int PT_LONG = 0x0003;
		/// <summary>
		/// These type codes fill the low 16 bits of every PR_ tag below. They are also passed
		/// straight to MAPINamedPropType for named properties. A wrong code would make a tag
		/// address a different MAPI property than the one its name suggests.
		/// </summary>
		public const int PT_DOUBLE = 0x0005;
		public const int PT_BOOLEAN = 0x000b;
		public const int PT_SYSTIME = 0x0040;
		public const int PT_SHORT = 0x0002;
		public const int PT_STRING8 = 0x001e;
		public const int PT_UNICODE = 0x001f;
		/// <summary>
		/// PT_TSTRING is fixed to the Unicode code 0x001F, so every string tag built with it, such
		/// as PR_SUBJECT, asks for Unicode text rather than the 8-bit PT_STRING8 form.
		/// </summary>
		public const int PT_TSTRING = PT_UNICODE;
		/// <summary>
		/// The multi-valued forms set bit 0x1000 on the single-valued code: 0x001E | 0x1000 =
		/// 0x101E and 0x001F | 0x1000 = 0x101F. PT_MV_TSTRING is therefore 0x101F. Categories,
		/// Companies and PR_CHILDRENS_NAMES use it.
		/// </summary>
		public const int PT_MV_STRING8 = (PT_STRING8 | 0x1000);
		public const int PT_MV_UNICODE = (PT_UNICODE | 0x1000);
		public const int PT_MV_TSTRING = PT_MV_UNICODE;
		public const int PT_BINARY = 0x0102;

		/// <summary>
		/// Assigned to MAPIInterface on the Body entry of each of the six builders, and on no other
		/// entry.
		/// </summary>
		public const int IID_IStream = 1;
		/// <summary>
		/// Each PR_ tag puts a 16-bit property ID in the high half and a PT_ type in the low half.
		/// Example: (0x0002 &lt;&lt; 16) | 0x000B = 0x0002000B. Every ID used here is below 0x8000,
		/// so the shift stays under int.MaxValue and every tag is a positive int. Named IDs from
		/// 0x8000 upward are never shifted here; the builders hand them to MAPINamedPropID instead.
		/// </summary>
		public const int PR_ALTERNATE_RECIPIENT_ALLOWED = ((0x0002 << 16) | PT_BOOLEAN);
		public const int PR_AUTO_FORWARDED = ((0x0005 << 16) | PT_BOOLEAN);
		public const int PR_DEFERRED_DELIVERY_TIME = ((0x000f << 16) | PT_SYSTIME);
		public const int PR_EXPIRY_TIME = ((0x0015 << 16) | PT_SYSTIME);
		public const int PR_IMPORTANCE = ((0x0017 << 16) | PT_LONG);
		public const int PR_MESSAGE_CLASS = ((0x001a << 16) | PT_TSTRING);
		public const int PR_ORIGINATOR_DELIVERY_REPORT_REQUESTED = ((0x0023 << 16) | PT_BOOLEAN);
		public const int PR_REPLY_TIME = ((0x0030 << 16) | PT_SYSTIME);
		public const int PR_SENSITIVITY = ((0x0036 << 16) | PT_LONG);
		/// <summary>
		/// (0x0037 &lt;&lt; 16) | 0x001F = 0x0037001F. The Subject key of all six item types reads
		/// this tag.
		/// </summary>
		public const int PR_SUBJECT = ((0x0037 << 16) | PT_TSTRING);
		public const int PR_CLIENT_SUBMIT_TIME = ((0x0039 << 16) | PT_SYSTIME);
		public const int PR_SENT_REPRESENTING_NAME = ((0x0042 << 16) | PT_TSTRING);
		public const int PR_REPLY_RECIPIENT_NAMES = ((0x0050 << 16) | PT_TSTRING);
		public const int PR_RESPONSE_REQUESTED = ((0x0063 << 16) | PT_BOOLEAN);
		public const int PR_SENT_REPRESENTING_EMAIL_ADDRESS = ((0x0065 << 16) | PT_TSTRING);
		public const int PR_CONVERSATION_TOPIC = ((0x0070 << 16) | PT_TSTRING);
		public const int PR_TRANSPORT_MESSAGE_HEADERS = ((0x007d << 16) | PT_TSTRING);
		/// <summary>
		/// (0x1000 &lt;&lt; 16) | 0x001F = 0x1000001F. It is the only tag here whose ID sits
		/// outside the 0x0000–0x0FFF and 0x3000–0x3FFF ranges used by the rest.
		/// </summary>
		public const int PR_BODY = ((0x1000 << 16) | PT_TSTRING);
		public const int PR_DISPLAY_BCC = ((0x0e02 << 16) | PT_TSTRING);
		public const int PR_DISPLAY_CC = ((0x0e03 << 16) | PT_TSTRING);
		public const int PR_DISPLAY_TO = ((0x0e04 << 16) | PT_TSTRING);
		public const int PR_MESSAGE_DELIVERY_TIME = ((0x0e06 << 16) | PT_SYSTIME);
		/// <summary>
		/// (0x0E08 &lt;&lt; 16) | 0x0003 = 0x0E080003, a PT_LONG tag. The Size key of all six item
		/// types reads it.
		/// </summary>
		public const int PR_MESSAGE_SIZE = ((0x0e08 << 16) | PT_LONG);
		public const int PR_HASATTACH = ((0x0e1b << 16) | PT_BOOLEAN);
		public const int PR_DISPLAY_NAME = ((0x3001 << 16) | PT_TSTRING);
		public const int PR_CREATION_TIME = ((0x3007 << 16) | PT_SYSTIME);
		public const int PR_LAST_MODIFICATION_TIME = ((0x3008 << 16) | PT_SYSTIME);
		/// <summary>
		/// The UnRead keys of appointment, contact, journal, mail and task read this PT_LONG tag
		/// and pair it with the mapiOlUnreadX subtype. Note has no UnRead key.
		/// </summary>
		public const int PR_CONTENT_UNREAD = ((0x3603 << 16) | PT_LONG);
		public const int PR_ACCOUNT = ((0x3a00 << 16) | PT_TSTRING);
		public const int PR_CALLBACK_TELEPHONE_NUMBER = ((0x3a02 << 16) | PT_TSTRING);
		public const int PR_GENERATION = ((0x3a05 << 16) | PT_TSTRING);
		public const int PR_GIVEN_NAME = ((0x3a06 << 16) | PT_TSTRING);
		public const int PR_GOVERNMENT_ID_NUMBER = ((0x3a07 << 16) | PT_TSTRING);
		public const int PR_BUSINESS_TELEPHONE_NUMBER = ((0x3a08 << 16) | PT_TSTRING);
		public const int PR_HOME_TELEPHONE_NUMBER = ((0x3a09 << 16) | PT_TSTRING);
		public const int PR_INITIALS = ((0x3a0a << 16) | PT_TSTRING);
		public const int PR_LANGUAGE = ((0x3a0c << 16) | PT_TSTRING);
		public const int PR_LOCATION = ((0x3a0d << 16) | PT_TSTRING);
		public const int PR_ORGANIZATIONAL_ID_NUMBER = ((0x3a10 << 16) | PT_TSTRING);
		public const int PR_SURNAME = ((0x3a11 << 16) | PT_TSTRING);
		public const int PR_POSTAL_ADDRESS = ((0x3a15 << 16) | PT_TSTRING);
		public const int PR_COMPANY_NAME = ((0x3a16 << 16) | PT_TSTRING);
		public const int PR_TITLE = ((0x3a17 << 16) | PT_TSTRING);
		public const int PR_DEPARTMENT_NAME = ((0x3a18 << 16) | PT_TSTRING);
		public const int PR_OFFICE_LOCATION = ((0x3a19 << 16) | PT_TSTRING);
		public const int PR_PRIMARY_TELEPHONE_NUMBER = ((0x3a1a << 16) | PT_TSTRING);
		public const int PR_BUSINESS2_TELEPHONE_NUMBER = ((0x3a1b << 16) | PT_TSTRING);
		public const int PR_MOBILE_TELEPHONE_NUMBER = ((0x3a1c << 16) | PT_TSTRING);
		public const int PR_RADIO_TELEPHONE_NUMBER = ((0x3a1d << 16) | PT_TSTRING);
		public const int PR_CAR_TELEPHONE_NUMBER = ((0x3a1e << 16) | PT_TSTRING);
		public const int PR_OTHER_TELEPHONE_NUMBER = ((0x3a1f << 16) | PT_TSTRING);
		public const int PR_PAGER_TELEPHONE_NUMBER = ((0x3a21 << 16) | PT_TSTRING);
		public const int PR_PRIMARY_FAX_NUMBER = ((0x3a23 << 16) | PT_TSTRING);
		public const int PR_BUSINESS_FAX_NUMBER = ((0x3a24 << 16) | PT_TSTRING);
		public const int PR_HOME_FAX_NUMBER = ((0x3a25 << 16) | PT_TSTRING);
		public const int PR_COUNTRY = ((0x3a26 << 16) | PT_TSTRING);
		public const int PR_LOCALITY = ((0x3a27 << 16) | PT_TSTRING);
		public const int PR_STATE_OR_PROVINCE = ((0x3a28 << 16) | PT_TSTRING);
		public const int PR_STREET_ADDRESS = ((0x3a29 << 16) | PT_TSTRING);
		public const int PR_POSTAL_CODE = ((0x3a2a << 16) | PT_TSTRING);
		public const int PR_TELEX_NUMBER = ((0x3a2c << 16) | PT_TSTRING);
		public const int PR_ISDN_NUMBER = ((0x3a2d << 16) | PT_TSTRING);
		public const int PR_ASSISTANT_TELEPHONE_NUMBER = ((0x3a2e << 16) | PT_TSTRING);
		public const int PR_HOME2_TELEPHONE_NUMBER = ((0x3a2f << 16) | PT_TSTRING);
		public const int PR_ASSISTANT = ((0x3a30 << 16) | PT_TSTRING);
		public const int PR_WEDDING_ANNIVERSARY = ((0x3a41 << 16) | PT_SYSTIME);
		public const int PR_BIRTHDAY = ((0x3a42 << 16) | PT_SYSTIME);
		public const int PR_HOBBIES = ((0x3a43 << 16) | PT_TSTRING);
		public const int PR_MIDDLE_NAME = ((0x3a44 << 16) | PT_TSTRING);
		public const int PR_DISPLAY_NAME_PREFIX = ((0x3a45 << 16) | PT_TSTRING);
		public const int PR_PROFESSION = ((0x3a46 << 16) | PT_TSTRING);
		public const int PR_PREFERRED_BY_NAME = ((0x3a47 << 16) | PT_TSTRING);
		public const int PR_SPOUSE_NAME = ((0x3a48 << 16) | PT_TSTRING);
		public const int PR_COMPUTER_NETWORK_NAME = ((0x3a49 << 16) | PT_TSTRING);
		public const int PR_CUSTOMER_ID = ((0x3a4a << 16) | PT_TSTRING);
		public const int PR_TTYTDD_PHONE_NUMBER = ((0x3a4b << 16) | PT_TSTRING);
		public const int PR_FTP_SITE = ((0x3a4c << 16) | PT_TSTRING);
		/// <summary>
		/// The only tag built with PT_SHORT: (0x3A4D &lt;&lt; 16) | 0x0002 = 0x3A4D0002. Contact
		/// Gender pairs it with oomOlGender and mapiOlGender.
		/// </summary>
		public const int PR_GENDER = ((0x3a4d << 16) | PT_SHORT);
		public const int PR_MANAGER_NAME = ((0x3a4e << 16) | PT_TSTRING);
		public const int PR_NICKNAME = ((0x3a4f << 16) | PT_TSTRING);
		public const int PR_PERSONAL_HOME_PAGE = ((0x3a50 << 16) | PT_TSTRING);
		public const int PR_BUSINESS_HOME_PAGE = ((0x3a51 << 16) | PT_TSTRING);
		public const int PR_COMPANY_MAIN_PHONE_NUMBER = ((0x3a57 << 16) | PT_TSTRING);
		/// <summary>
		/// The only PR_ tag with a multi-valued type: (0x3A58 &lt;&lt; 16) | 0x101F = 0x3A58101F.
		/// </summary>
		public const int PR_CHILDRENS_NAMES = ((0x3a58 << 16) | PT_MV_TSTRING);
		public const int PR_HOME_ADDRESS_CITY = ((0x3a59 << 16) | PT_TSTRING);
		public const int PR_HOME_ADDRESS_COUNTRY = ((0x3a5a << 16) | PT_TSTRING);
		public const int PR_HOME_ADDRESS_POSTAL_CODE = ((0x3a5b << 16) | PT_TSTRING);
		public const int PR_HOME_ADDRESS_STATE_OR_PROVINCE = ((0x3a5c << 16) | PT_TSTRING);
		public const int PR_HOME_ADDRESS_STREET = ((0x3a5d << 16) | PT_TSTRING);
		public const int PR_HOME_ADDRESS_POST_OFFICE_BOX = ((0x3a5e << 16) | PT_TSTRING);
		public const int PR_OTHER_ADDRESS_CITY = ((0x3a5f << 16) | PT_TSTRING);
		public const int PR_OTHER_ADDRESS_COUNTRY = ((0x3a60 << 16) | PT_TSTRING);
		public const int PR_OTHER_ADDRESS_POSTAL_CODE = ((0x3a61 << 16) | PT_TSTRING);
		public const int PR_OTHER_ADDRESS_STATE_OR_PROVINCE = ((0x3a62 << 16) | PT_TSTRING);
		public const int PR_OTHER_ADDRESS_STREET = ((0x3a63 << 16) | PT_TSTRING);
		public const int PR_OTHER_ADDRESS_POST_OFFICE_BOX = ((0x3a64 << 16) | PT_TSTRING);

		// define mapping array, will be initialized in code, because there exists
		// multiplie items having the same key!
		private static Dictionary<string, CCompareProperty> mapKey2Prop = null;


		//**************************************************************************
		// function to get a copy of a single property out of a dictionary of all
		// properties of all relevant Outlook item types, the key is the internal
		// property key, e.g. "Mail.Subject".
		//**************************************************************************
		public static CCompareProperty GetProperty(string sKey, bool bSafeGet = false) {
			// first time called, build dictionary of all supported properties
			if (mapKey2Prop == null) {
				// This block runs only while mapKey2Prop is still null, so every later call skips
				// it. The map keeps the display names from Globals.Lang and the set of entries
				// allowed by Globals.OutlookVersion as they were at this first call. Later changes
				// to either do not refresh it. The six types listed are exactly the ones
				// GetProperties accepts. GetProperties is called with bOnlyDefaults false, so
				// non-default entries enter the map as well.
				rdoItemType[] enItemTypes = new rdoItemType[] {
					rdoItemType.olAppointmentItem, rdoItemType.olContactItem,
					rdoItemType.olJournalItem, rdoItemType.olMailItem,
					rdoItemType.olNoteItem, rdoItemType.olTaskItem
				};

				// initialize mapping dictionary
				mapKey2Prop = new Dictionary<string, CCompareProperty>();

				// iterate all item types
				for (int i = 0; i < enItemTypes.GetLength(0); i++) {
					// get keys of item type
					CCompareProperties props = GetProperties(enItemTypes[i], false);

					// iterate properties
					for (int j = 1; j <= props.Count; j++) {
						// j runs from 1 through Count because the CCompareProperties collection is
						// indexed from 1. GetProperties uses the same convention when it removes
						// entries.
						CCompareProperty prop = props[j];

						// log if duplicate key found
						CCompareProperty propDummy = null;
						// All keys carry their type prefix, so entries from different builders
						// cannot collide. A hit here means one builder added the same key twice.
						// The error is logged and construction continues; the assignment below
						// then overwrites, so the later Add wins.
						if (mapKey2Prop.TryGetValue(prop.Key, out propDummy)) {
							Globals.Log.Error(MODULENAME + ".GetProperty", 0, "Duplicate Prop for Key = " + prop.Key);
						}

						// add to dictionary
						mapKey2Prop[prop.Key] = prop;
					}
				}
			}

			// get property object for key from map
			CCompareProperty result = null;
			CCompareProperty propCopy = null;
			// With bSafeGet false, an unknown key makes the Dictionary indexer throw
			// KeyNotFoundException. With bSafeGet true, a miss returns null instead, which suits
			// keys that exist only under some conditions, such as Appointment._Label when
			// OutlookVersion is below 10. A null sKey throws ArgumentNullException in either
			// branch, because both the indexer and TryGetValue reject null keys.
			if (!bSafeGet) {
				// fail of not found
				result = mapKey2Prop[sKey];
			}
			else if (!mapKey2Prop.TryGetValue(sKey, out result)) {
				// return null on missing
				return null;
			}

			// clone result for destructive manipulation
			propCopy = new CCompareProperty();
			// The caller receives a fresh CCompareProperty filled by CopyFrom, not the map entry.
			// Map entries are shared by every call, so handing one out directly would let one
			// caller's changes show up in all later lookups of that key.
			propCopy.CopyFrom(result);
			return propCopy;

		} // GetProperty


		//**************************************************************************
		// get the properties of an item type
		//**************************************************************************
		public static CCompareProperties GetProperties(rdoItemType eItemType, bool bOnlyDefaults = false) {
			// Each call runs a builder afresh and returns a new container, not anything held in
			// mapKey2Prop. Callers can therefore shrink or edit the result without touching what
			// GetProperty serves.
			CCompareProperties result = null;
			// Only the six item types below have builders; any other rdoItemType throws.
			// ItemType2Key, by contrast, returns null for the same input.
			switch (eItemType) {
				case rdoItemType.olAppointmentItem:
					result = GetAppointmentProperties();
					break;
				case rdoItemType.olContactItem:
					result = GetContactProperties();
					break;
				case rdoItemType.olJournalItem:
					result = GetJournalProperties();
					break;
				case rdoItemType.olMailItem:
					result = GetMailProperties();
					break;
				case rdoItemType.olNoteItem:
					result = GetNoteProperties();
					break;
				case rdoItemType.olTaskItem:
					result = GetTaskProperties();
					break;
				default:
					throw new Exception("Unsuported item type = " + eItemType.ToString());
			}

			// remove all non-defaults
			if (bOnlyDefaults) {
				// Walking from Count down to 1 means that any shift of later entries caused by
				// Remove never touches an index still to be visited. Example: five entries where 2
				// and 4 are not defaults. i=5 keeps, i=4 removes, i=3 keeps, i=2 removes, i=1
				// keeps, leaving three entries. If every entry is non-default, the container comes
				// back empty rather than null.
				for (int i = result.Count; i >= 1; i--) {
					if (!result[i].Default) {
						result.Remove(i);
					}
				}
			}

			// When bOnlyDefaults is false, which is what GetProperty passes, the full set is
			// returned unchanged, including the version-dependent entries that were added.
			return result;
		} // GetProperties


		//**************************************************************************
		// create the appointment properties
		//**************************************************************************
		private static CCompareProperties GetAppointmentProperties() {
			// create container
			CCompareProperties result = new CCompareProperties();

			// create all properties
			CCompareProperty prop = null;
			// In this builder, Subject, Location and Start are passed true as the second Add
			// argument; all others get false. Each Add returns the new entry, and the lines that
			// follow configure it until the next Add reassigns prop.
			prop = result.Add(Globals.Lang["LID_PROPA_SUBJECT"], true, APPOINTMENT_SUBJECT);
			// An entry is addressed in one of two ways: by a fixed MAPIPropTag, as here, or by the
			// MAPINamedPropGUID, MAPINamedPropID and MAPINamedPropType trio, as Location shows
			// next. No entry in these builders sets both.
			prop.MAPIPropTag = PR_SUBJECT;
			// In every builder, an entry that sets MergeMode also sets OOMType, and an entry
			// without MergeMode sets neither. Appointment uses mrgMulti for Subject, Location,
			// Body and the three attendee lists, and mrgSingle for AllDayEvent and Categories.
			prop.MergeMode = EMergeMode.mrgMulti;
			prop.OOMType = EOomType.oomString;
			prop = result.Add(Globals.Lang["LID_PROPA_LOCATION"], true, APPOINTMENT_LOCATION);
			// Location is the first named property. The GUID string picks the property set and
			// 0x8208 the ID within it. The same GUID recurs below for Start, End, Duration, the
			// recurrence entries, busy status, label and the meeting entries.
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8208;
			prop.MAPINamedPropType = PT_TSTRING;
			prop.MergeMode = EMergeMode.mrgMulti;
			prop.OOMType = EOomType.oomString;
			// ApproxStart and Start (added after Body) read the same named property, with the same
			// GUID and ID 0x820D. ApproxStart alone sets a CmpMethod and is passed false; Start is
			// passed true and leaves CmpMethod unset.
			prop = result.Add(Globals.Lang["LID_PROPA_APPROX_START"], false, APPOINTMENT_APPROX_START);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x820D;
			prop.MAPINamedPropType = PT_SYSTIME;
			prop.CmpMethod = ECompareMethod.cmSysTimeApprox24h;
			// Body is configured like Subject, with mrgMulti and oomString. It also carries
			// MAPIInterface, as the Body entry of every builder does.
			prop = result.Add(Globals.Lang["LID_PROPA_BODY"], false, APPOINTMENT_BODY);
			prop.MAPIPropTag = PR_BODY;
			prop.MAPIInterface = IID_IStream;
			prop.MergeMode = EMergeMode.mrgMulti;
			prop.OOMType = EOomType.oomString;
			prop = result.Add(Globals.Lang["LID_PROPA_START"], true, APPOINTMENT_START);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x820D;
			prop.MAPINamedPropType = PT_SYSTIME;
			// End uses ID 0x820E in the same set as Start. It has no merge settings and is passed
			// false, so a filtered set from GetProperties keeps Start but not End.
			prop = result.Add(Globals.Lang["LID_PROPA_END"], false, APPOINTMENT_END);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x820E;
			prop.MAPINamedPropType = PT_SYSTIME;
			// AllDayEventLike and the following AllDayEvent both address ID 0x8215 in the same
			// set. The keys differ, so both survive in mapKey2Prop. Only AllDayEvent adds
			// mrgSingle, oomBoolean and mgfManualMerge.
			prop = result.Add(Globals.Lang["LID_PROPA_ALLDAYEVENT_LIKE"], false, APPOINTMENT_ALLDAYEVENT_LIKE);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8215;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop = result.Add(Globals.Lang["LID_PROPA_ALLDAYEVENT"], false, APPOINTMENT_ALLDAYEVENT);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8215;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomBoolean;
			// mgfManualMerge is set on only four entries in the file: this one and Task DueDate,
			// StartDate and PercentComplete. None of them uses oomString.
			prop.MergeFlags = EMergeFlags.mgfManualMerge;
			prop = result.Add(Globals.Lang["LID_PROPA_REQUIREDATTENDEES"], false, APPOINTMENT_REQUIREDATTENDEES);
			// The three attendee lists reuse the display tags that Mail.To, Mail.CC and Mail.BCC
			// use: required to PR_DISPLAY_TO, optional to PR_DISPLAY_CC and resources to
			// PR_DISPLAY_BCC. All three merge with mrgMulti.
			prop.MAPIPropTag = PR_DISPLAY_TO;
			prop.MergeMode = EMergeMode.mrgMulti;
			prop.OOMType = EOomType.oomString;
			prop = result.Add(Globals.Lang["LID_PROPA_OPTIONALATTENDEES"], false, APPOINTMENT_OPTIONALATTENDEES);
			prop.MAPIPropTag = PR_DISPLAY_CC;
			prop.MergeMode = EMergeMode.mrgMulti;
			prop.OOMType = EOomType.oomString;
			prop = result.Add(Globals.Lang["LID_PROPA_RESOURCES"], false, APPOINTMENT_RESOURCES);
			prop.MAPIPropTag = PR_DISPLAY_BCC;
			prop.MergeMode = EMergeMode.mrgMulti;
			prop.OOMType = EOomType.oomString;
			prop = result.Add(Globals.Lang["LID_PROPA_ATTACHMENTS_COUNT"], false, APPOINTMENT_ATTACHMENTS_COUNT);
			prop.MAPIPropTag = PR_HASATTACH;
			// Billing information, mileage, links, no-aging and the reminder entries use a second
			// GUID. That GUID recurs in the other builders with the same IDs; billing information,
			// for example, is 0x8535 in five types. These keys therefore address one shared
			// location across item types.
			prop = result.Add(Globals.Lang["LID_PROPA_BILLINGINFORMATION"], false, APPOINTMENT_BILLINGINFORMATION);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8535;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPA_CATEGORIES"], false, APPOINTMENT_CATEGORIES);
			prop.MAPINamedPropGUID = "{00020329-0000-0000-C000-000000000046}";
			// Categories uses the string "Keywords" as its named-property ID instead of a number,
			// under its own GUID and with the multi-valued PT_MV_TSTRING type. All six builders
			// define Categories this way. Only appointment, contact and task add merge settings to
			// it.
			prop.MAPINamedPropID = "Keywords";
			prop.MAPINamedPropType = PT_MV_TSTRING;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop = result.Add(Globals.Lang["LID_PROPA_LINKS"], false, APPOINTMENT_LINKS);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8586;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPA_CONVERSATIONTOPIC"], false, APPOINTMENT_CONVERSATIONTOPIC);
			prop.MAPIPropTag = PR_CONVERSATION_TOPIC;
			prop = result.Add(Globals.Lang["LID_PROPA_NETMEETINGSERVER"], false, APPOINTMENT_NETMEETINGSERVER);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8242;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPA_DURATION"], false, APPOINTMENT_DURATION);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8213;
			prop.MAPINamedPropType = PT_LONG;
			prop = result.Add(Globals.Lang["LID_PROPA_MILEAGE"], false, APPOINTMENT_MILEAGE);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8534;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPA_NETMEETINGORGANIZERALIAS"], false, APPOINTMENT_NETMEETINGORGANIZERALIAS);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8243;
			prop.MAPINamedPropType = PT_TSTRING;
			// RecurrenceType pairs PT_LONG with a MapiSubType. Every entry in the file that sets a
			// MapiSubType has an integer type: PT_LONG, or PT_SHORT for contact gender. Subtypes
			// sit on both named and fixed-tag entries.
			prop = result.Add(Globals.Lang["LID_PROPA_GETRECURRENCEPATTERN_RECURRENCETYPE"], false, APPOINTMENT_GETRECURRENCEPATTERN_RECURRENCETYPE);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8231;
			prop.MAPINamedPropType = PT_LONG;
			prop.MapiSubType = EMapiSubType.mapiOlRecurrenceType;
			prop = result.Add(Globals.Lang["LID_PROPA_RECURRENCEPATTERN_"], false, APPOINTMENT_RECURRENCEPATTERN_);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8232;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPA_GETRECURRENCEPATTERN_PATTERNENDDATE"], false, APPOINTMENT_GETRECURRENCEPATTERN_PATTERNENDDATE);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8236;
			prop.MAPINamedPropType = PT_SYSTIME;
			prop = result.Add(Globals.Lang["LID_PROPA_GETRECURRENCEPATTERN_PATTERNSTARTDATE"], false, APPOINTMENT_GETRECURRENCEPATTERN_PATTERNSTARTDATE);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8235;
			prop.MAPINamedPropType = PT_SYSTIME;
			prop = result.Add(Globals.Lang["LID_PROPA_ISRECURRING"], false, APPOINTMENT_ISRECURRING);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8223;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop = result.Add(Globals.Lang["LID_PROPA_CREATIONTIME"], false, APPOINTMENT_CREATIONTIME);
			prop.MAPIPropTag = PR_CREATION_TIME;
			prop = result.Add(Globals.Lang["LID_PROPA_REMINDERMINUTESBEFORESTART"], false, APPOINTMENT_REMINDERMINUTESBEFORESTART);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8501;
			prop.MAPINamedPropType = PT_LONG;
			// ReminderSet uses ID 0x8503 under the shared GUID. Task.ReminderSet and
			// Contact._Reminder use the same ID.
			prop = result.Add(Globals.Lang["LID_PROPA_REMINDERSET"], false, APPOINTMENT_REMINDERSET);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8503;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop = result.Add(Globals.Lang["LID_PROPA_RESPONSEREQUESTED"], false, APPOINTMENT_RESPONSEREQUESTED);
			prop.MAPIPropTag = PR_RESPONSE_REQUESTED;
			prop = result.Add(Globals.Lang["LID_PROPA_SENSITIVITY"], false, APPOINTMENT_SENSITIVITY);
			prop.MAPIPropTag = PR_SENSITIVITY;
			prop.MapiSubType = EMapiSubType.mapiOlSensitivity;
			prop = result.Add(Globals.Lang["LID_PROPA_BUSYSTATUS"], false, APPOINTMENT_BUSYSTATUS);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8205;
			prop.MAPINamedPropType = PT_LONG;
			prop.MapiSubType = EMapiSubType.mapiOlBusyStatus;
			prop = result.Add(Globals.Lang["LID_PROPA_IMPORTANCE"], false, APPOINTMENT_IMPORTANCE);
			prop.MAPIPropTag = PR_IMPORTANCE;
			prop.MapiSubType = EMapiSubType.mapiOlImportance;
			// When this test fails, Label is skipped and prop still refers to Importance until the
			// Size entry below reassigns it, so nothing is configured twice. The same
			// OutlookVersion test guards four entries in the contact builder.
			if (Globals.OutlookVersion >= 10) {
				// only for Outlook 2002/2003 and above: OOM Label
				prop = result.Add(Globals.Lang["LID_PROPA_LABEL_"], false, APPOINTMENT_LABEL_);
				prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
				prop.MAPINamedPropID = 0x8214;
				prop.MAPINamedPropType = PT_LONG;
				prop.MapiSubType = EMapiSubType.mapiOlEventLabelX;
			}
			prop = result.Add(Globals.Lang["LID_PROPA_SIZE"], false, APPOINTMENT_SIZE);
			prop.MAPIPropTag = PR_MESSAGE_SIZE;
			prop = result.Add(Globals.Lang["LID_PROPA_NOAGING"], false, APPOINTMENT_NOAGING);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x850E;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop = result.Add(Globals.Lang["LID_PROPA_NETSHOWURL"], false, APPOINTMENT_NETSHOWURL);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8248;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPA_MEETINGSTATUS"], false, APPOINTMENT_MEETINGSTATUS);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8218;
			prop.MAPINamedPropType = PT_LONG;
			prop.MapiSubType = EMapiSubType.mapiOlMeetingStatus;
			prop = result.Add(Globals.Lang["LID_PROPA_MESSAGECLASS"], false, APPOINTMENT_MESSAGECLASS);
			prop.MAPIPropTag = PR_MESSAGE_CLASS;
			prop = result.Add(Globals.Lang["LID_PROPA_LASTMODIFICATIONTIME"], false, APPOINTMENT_LASTMODIFICATIONTIME);
			prop.MAPIPropTag = PR_LAST_MODIFICATION_TIME;
			prop = result.Add(Globals.Lang["LID_PROPA_NETMEETINGAUTOSTART"], false, APPOINTMENT_NETMEETINGAUTOSTART);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8244;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop = result.Add(Globals.Lang["LID_PROPA_NETMEETINGDOCPATHNAME"], false, APPOINTMENT_NETMEETINGDOCPATHNAME);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8247;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPA_ISONLINEMEETING"], false, APPOINTMENT_ISONLINEMEETING);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8240;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop = result.Add(Globals.Lang["LID_PROPA_NETMEETINGTYPE"], false, APPOINTMENT_NETMEETINGTYPE);
			prop.MAPINamedPropGUID = "{00062002-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8241;
			prop.MAPINamedPropType = PT_LONG;
			prop.MapiSubType = EMapiSubType.mapiOlNetMeetingType;
			prop = result.Add(Globals.Lang["LID_PROPA_UNREAD"], false, APPOINTMENT_UNREAD);
			prop.MAPIPropTag = PR_CONTENT_UNREAD;
			prop.MapiSubType = EMapiSubType.mapiOlUnreadX;
			// The reminder override, play-sound and sound-file entries reappear in the task
			// builder with the same GUID and IDs 0x851C, 0x851E and 0x851F.
			prop = result.Add(Globals.Lang["LID_PROPA_REMINDEROVERRIDEDEFAULT"], false, APPOINTMENT_REMINDEROVERRIDEDEFAULT);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x851C;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop = result.Add(Globals.Lang["LID_PROPA_REMINDERPLAYSOUND"], false, APPOINTMENT_REMINDERPLAYSOUND);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x851E;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop = result.Add(Globals.Lang["LID_PROPA_REMINDERSOUNDFILE"], false, APPOINTMENT_REMINDERSOUNDFILE);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x851F;
			prop.MAPINamedPropType = PT_TSTRING;

			// check setup and return dictionary
			result.DebugCheck();
			return result;
		} // GetAppointmentProperties

		//**************************************************************************
		// create the contact properties
		//**************************************************************************
		private static CCompareProperties GetContactProperties() {
			// create container
			CCompareProperties result = new CCompareProperties();
			
			// create all properties
			CCompareProperty prop = null;
			// Contact and task are the only builders that set OrderInMergeForm, and each sets it
			// on every entry that has a MergeMode. Here FullName gets 100, but it is passed false.
			// Only Email1Address, FirstName and LastName are passed true. The numbers do not
			// follow Add order, and steps of 100 leave room for values in between, such as 1450,
			// 2010, 2550 and 3410.
			prop = result.Add(Globals.Lang["LID_PROPC_FULLNAME"], false, CONTACT_FULLNAME);
			prop.MAPIPropTag = PR_DISPLAY_NAME;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 100;
			prop = result.Add(Globals.Lang["LID_PROPC_EMAIL1ADDRESS"], true, CONTACT_EMAIL1ADDRESS);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8083;
			prop.MAPINamedPropType = PT_TSTRING;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 200;
			// When OutlookVersion is below 10, this entry and its order value 300 are absent. No
			// other contact entry uses 300.
			if (Globals.OutlookVersion >= 10) {
				// only for Outlook 2002/2003 and above: OOM Email1DisplayName
				prop = result.Add(Globals.Lang["LID_PROPC_EMAIL1DISPLAYNAME"], false, CONTACT_EMAIL1DISPLAYNAME);
				prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
				prop.MAPINamedPropID = 0x8080;
				prop.MAPINamedPropType = PT_TSTRING;
				prop.MergeMode = EMergeMode.mrgSingle;
				prop.OOMType = EOomType.oomString;
				prop.OrderInMergeForm = 300;
			}
			prop = result.Add(Globals.Lang["LID_PROPC_EMAIL1ADDRESSTYPE"], false, CONTACT_EMAIL1ADDRESSTYPE);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8082;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_FIRSTNAME"], true, CONTACT_FIRSTNAME);
			prop.MAPIPropTag = PR_GIVEN_NAME;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 800;
			prop = result.Add(Globals.Lang["LID_PROPC_MIDDLENAME"], false, CONTACT_MIDDLENAME);
			prop.MAPIPropTag = PR_MIDDLE_NAME;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 900;
			prop = result.Add(Globals.Lang["LID_PROPC_LASTNAME"], true, CONTACT_LASTNAME);
			prop.MAPIPropTag = PR_SURNAME;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 1000;
			prop = result.Add(Globals.Lang["LID_PROPC_ATTACHMENTS_COUNT"], false, CONTACT_ATTACHMENTS_COUNT);
			prop.MAPIPropTag = PR_HASATTACH;
			prop = result.Add(Globals.Lang["LID_PROPC_PRIMARYTELEPHONENUMBER"], false, CONTACT_PRIMARYTELEPHONENUMBER);
			prop.MAPIPropTag = PR_PRIMARY_TELEPHONE_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 1100;
			// The business address parts (street, city, state, postal code, post office box,
			// country) are named IDs 0x8045 to 0x804A and carry no merge settings. The combined
			// BusinessAddress entry further down, 0x801B, is mergeable with order 3420. Home,
			// other and mailing addresses follow the same split, using fixed PR_ tags for their
			// parts.
			prop = result.Add(Globals.Lang["LID_PROPC_BUSINESSADDRESSCITY"], false, CONTACT_BUSINESSADDRESSCITY);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8046;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_BUSINESSADDRESSCOUNTRY"], false, CONTACT_BUSINESSADDRESSCOUNTRY);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8049;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_BUSINESSADDRESSPOSTOFFICEBOX"], false, CONTACT_BUSINESSADDRESSPOSTOFFICEBOX);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x804A;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_BUSINESSADDRESSPOSTALCODE"], false, CONTACT_BUSINESSADDRESSPOSTALCODE);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8048;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_BUSINESSADDRESSSTATE"], false, CONTACT_BUSINESSADDRESSSTATE);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8047;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_BUSINESSADDRESSSTREET"], false, CONTACT_BUSINESSADDRESSSTREET);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8045;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_BUSINESSFAXNUMBER"], false, CONTACT_BUSINESSFAXNUMBER);
			prop.MAPIPropTag = PR_BUSINESS_FAX_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 2300;
			prop = result.Add(Globals.Lang["LID_PROPC_BUSINESSHOMEPAGE"], false, CONTACT_BUSINESSHOMEPAGE);
			prop.MAPIPropTag = PR_BUSINESS_HOME_PAGE;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 1200;
			prop = result.Add(Globals.Lang["LID_PROPC_BUSINESSTELEPHONENUMBER"], false, CONTACT_BUSINESSTELEPHONENUMBER);
			prop.MAPIPropTag = PR_BUSINESS_TELEPHONE_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 1300;
			prop = result.Add(Globals.Lang["LID_PROPC_BUSINESS2TELEPHONENUMBER"], false, CONTACT_BUSINESS2TELEPHONENUMBER);
			prop.MAPIPropTag = PR_BUSINESS2_TELEPHONE_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 1400;
			prop = result.Add(Globals.Lang["LID_PROPC_CALLBACKTELEPHONENUMBER"], false, CONTACT_CALLBACKTELEPHONENUMBER);
			prop.MAPIPropTag = PR_CALLBACK_TELEPHONE_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 1450;
			prop = result.Add(Globals.Lang["LID_PROPC_CARTELEPHONENUMBER"], false, CONTACT_CARTELEPHONENUMBER);
			prop.MAPIPropTag = PR_CAR_TELEPHONE_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 1500;
			// Contact Categories is mergeable with order 2700. The journal, mail and note builders
			// define Categories without merge settings.
			prop = result.Add(Globals.Lang["LID_PROPC_CATEGORIES"], false, CONTACT_CATEGORIES);
			prop.MAPINamedPropGUID = "{00020329-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = "Keywords";
			prop.MAPINamedPropType = PT_MV_TSTRING;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 2700;
			prop = result.Add(Globals.Lang["LID_PROPC_COMPANYNAME"], false, CONTACT_COMPANYNAME);
			prop.MAPIPropTag = PR_COMPANY_NAME;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 2800;
			prop = result.Add(Globals.Lang["LID_PROPC_COMPANYMAINTELEPHONENUMBER"], false, CONTACT_COMPANYMAINTELEPHONENUMBER);
			prop.MAPIPropTag = PR_COMPANY_MAIN_PHONE_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 1600;
			prop = result.Add(Globals.Lang["LID_PROPC_COMPUTERNETWORKNAME"], false, CONTACT_COMPUTERNETWORKNAME);
			prop.MAPIPropTag = PR_COMPUTER_NETWORK_NAME;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 2900;
			// Links uses the shared GUID and ID 0x8586 in all six builders. No builder gives it
			// merge settings.
			prop = result.Add(Globals.Lang["LID_PROPC_LINKS"], false, CONTACT_LINKS);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8586;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_MAILINGADDRESSCOUNTRY"], false, CONTACT_MAILINGADDRESSCOUNTRY);
			prop.MAPIPropTag = PR_COUNTRY;
			prop = result.Add(Globals.Lang["LID_PROPC_CUSTOMERID"], false, CONTACT_CUSTOMERID);
			prop.MAPIPropTag = PR_CUSTOMER_ID;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 3000;
			prop = result.Add(Globals.Lang["LID_PROPC_DEPARTMENT"], false, CONTACT_DEPARTMENT);
			prop.MAPIPropTag = PR_DEPARTMENT_NAME;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 3100;
			// Email2Address and Email3Address get orders 400 and 600, with their display names at
			// 500 and 700. In ascending OrderInMergeForm, each address is followed by its display
			// name, even though these entries are added after Department.
			prop = result.Add(Globals.Lang["LID_PROPC_EMAIL2ADDRESS"], false, CONTACT_EMAIL2ADDRESS);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8093;
			prop.MAPINamedPropType = PT_TSTRING;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 400;
			prop = result.Add(Globals.Lang["LID_PROPC_EMAIL3ADDRESS"], false, CONTACT_EMAIL3ADDRESS);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x80A3;
			prop.MAPINamedPropType = PT_TSTRING;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 600;
			if (Globals.OutlookVersion >= 10) {
				// only for Outlook 2002/2003 and above: OOM Email2DisplayName
				prop = result.Add(Globals.Lang["LID_PROPC_EMAIL2DISPLAYNAME"], false, CONTACT_EMAIL2DISPLAYNAME);
				prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
				prop.MAPINamedPropID = 0x8090;
				prop.MAPINamedPropType = PT_TSTRING;
				prop.MergeMode = EMergeMode.mrgSingle;
				prop.OOMType = EOomType.oomString;
				prop.OrderInMergeForm = 500;
			}
			// This check tests the same condition as the one above, so Email2DisplayName and
			// Email3DisplayName are either both present or both absent for a given OutlookVersion.
			if (Globals.OutlookVersion >= 10) {
				// only for Outlook 2002/2003 and above: OOM Email3DisplayName
				prop = result.Add(Globals.Lang["LID_PROPC_EMAIL3DISPLAYNAME"], false, CONTACT_EMAIL3DISPLAYNAME);
				prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
				prop.MAPINamedPropID = 0x80A0;
				prop.MAPINamedPropType = PT_TSTRING;
				prop.MergeMode = EMergeMode.mrgSingle;
				prop.OOMType = EOomType.oomString;
				prop.OrderInMergeForm = 700;
			}
			prop = result.Add(Globals.Lang["LID_PROPC_EMAIL2ADDRESSTYPE"], false, CONTACT_EMAIL2ADDRESSTYPE);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8092;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_EMAIL3ADDRESSTYPE"], false, CONTACT_EMAIL3ADDRESSTYPE);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x80A2;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_FILEAS"], false, CONTACT_FILEAS);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8005;
			prop.MAPINamedPropType = PT_TSTRING;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 3200;
			prop = result.Add(Globals.Lang["LID_PROPC_GOVERNMENTIDNUMBER"], false, CONTACT_GOVERNMENTIDNUMBER);
			prop.MAPIPropTag = PR_GOVERNMENT_ID_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 3300;
			prop = result.Add(Globals.Lang["LID_PROPC_HOMEADDRESS"], false, CONTACT_HOMEADDRESS);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x801A;
			prop.MAPINamedPropType = PT_TSTRING;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 3400;
			prop = result.Add(Globals.Lang["LID_PROPC_HOMEADDRESSCITY"], false, CONTACT_HOMEADDRESSCITY);
			prop.MAPIPropTag = PR_HOME_ADDRESS_CITY;
			prop = result.Add(Globals.Lang["LID_PROPC_HOMEADDRESSCOUNTRY"], false, CONTACT_HOMEADDRESSCOUNTRY);
			prop.MAPIPropTag = PR_HOME_ADDRESS_COUNTRY;
			prop = result.Add(Globals.Lang["LID_PROPC_HOMEADDRESSPOSTOFFICEBOX"], false, CONTACT_HOMEADDRESSPOSTOFFICEBOX);
			prop.MAPIPropTag = PR_HOME_ADDRESS_POST_OFFICE_BOX;
			prop = result.Add(Globals.Lang["LID_PROPC_HOMEADDRESSPOSTALCODE"], false, CONTACT_HOMEADDRESSPOSTALCODE);
			prop.MAPIPropTag = PR_HOME_ADDRESS_POSTAL_CODE;
			prop = result.Add(Globals.Lang["LID_PROPC_HOMEADDRESSSTATE"], false, CONTACT_HOMEADDRESSSTATE);
			prop.MAPIPropTag = PR_HOME_ADDRESS_STATE_OR_PROVINCE;
			prop = result.Add(Globals.Lang["LID_PROPC_HOMEADDRESSSTREET"], false, CONTACT_HOMEADDRESSSTREET);
			prop.MAPIPropTag = PR_HOME_ADDRESS_STREET;
			prop = result.Add(Globals.Lang["LID_PROPC_HOMEFAXNUMBER"], false, CONTACT_HOMEFAXNUMBER);
			prop.MAPIPropTag = PR_HOME_FAX_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 2400;
			prop = result.Add(Globals.Lang["LID_PROPC_HOMETELEPHONENUMBER"], false, CONTACT_HOMETELEPHONENUMBER);
			prop.MAPIPropTag = PR_HOME_TELEPHONE_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 1700;
			prop = result.Add(Globals.Lang["LID_PROPC_HOME2TELEPHONENUMBER"], false, CONTACT_HOME2TELEPHONENUMBER);
			prop.MAPIPropTag = PR_HOME2_TELEPHONE_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 1800;
			// IMAddress is the last contact entry behind the version check. Its order 3500 is used
			// only when the entry exists.
			if (Globals.OutlookVersion >= 10) {
				// only for Outlook 2002/2003 and above: OOM IMAddress
				prop = result.Add(Globals.Lang["LID_PROPC_IMADDRESS"], false, CONTACT_IMADDRESS);
				prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
				prop.MAPINamedPropID = 0x8062;
				prop.MAPINamedPropType = PT_TSTRING;
				prop.MergeMode = EMergeMode.mrgSingle;
				prop.OOMType = EOomType.oomString;
				prop.OrderInMergeForm = 3500;
			}
			prop = result.Add(Globals.Lang["LID_PROPC_INITIALS"], false, CONTACT_INITIALS);
			prop.MAPIPropTag = PR_INITIALS;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 3600;
			prop = result.Add(Globals.Lang["LID_PROPC_INTERNETFREEBUSYADDRESS"], false, CONTACT_INTERNETFREEBUSYADDRESS);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x80D8;
			prop.MAPINamedPropType = PT_TSTRING;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 3700;
			prop = result.Add(Globals.Lang["LID_PROPC_ISDNNUMBER"], false, CONTACT_ISDNNUMBER);
			prop.MAPIPropTag = PR_ISDN_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 3800;
			prop = result.Add(Globals.Lang["LID_PROPC_JOBTITLE"], false, CONTACT_JOBTITLE);
			prop.MAPIPropTag = PR_TITLE;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 3900;
			prop = result.Add(Globals.Lang["LID_PROPC_LANGUAGE"], false, CONTACT_LANGUAGE);
			prop.MAPIPropTag = PR_LANGUAGE;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 4000;
			prop = result.Add(Globals.Lang["LID_PROPC_LOCATION_"], false, CONTACT_LOCATION_);
			prop.MAPIPropTag = PR_LOCATION;
			prop = result.Add(Globals.Lang["LID_PROPC_MANAGERNAME"], false, CONTACT_MANAGERNAME);
			prop.MAPIPropTag = PR_MANAGER_NAME;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 4100;
			// Mileage uses ID 0x8534 under the shared GUID in the appointment, contact, journal,
			// mail and task builders.
			prop = result.Add(Globals.Lang["LID_PROPC_MILEAGE"], false, CONTACT_MILEAGE);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8534;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_MOBILETELEPHONENUMBER"], false, CONTACT_MOBILETELEPHONENUMBER);
			prop.MAPIPropTag = PR_MOBILE_TELEPHONE_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 1900;
			prop = result.Add(Globals.Lang["LID_PROPC_NICKNAME"], false, CONTACT_NICKNAME);
			prop.MAPIPropTag = PR_NICKNAME;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 4200;
			prop = result.Add(Globals.Lang["LID_PROPC_OFFICELOCATION"], false, CONTACT_OFFICELOCATION);
			prop.MAPIPropTag = PR_OFFICE_LOCATION;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 4300;
			prop = result.Add(Globals.Lang["LID_PROPC_ORGANIZATIONALIDNUMBER"], false, CONTACT_ORGANIZATIONALIDNUMBER);
			prop.MAPIPropTag = PR_ORGANIZATIONAL_ID_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 4400;
			prop = result.Add(Globals.Lang["LID_PROPC_MAILINGADDRESS"], false, CONTACT_MAILINGADDRESS);
			prop.MAPIPropTag = PR_POSTAL_ADDRESS;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 3410;
			prop = result.Add(Globals.Lang["LID_PROPC_BUSINESSADDRESS"], false, CONTACT_BUSINESSADDRESS);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x801B;
			prop.MAPINamedPropType = PT_TSTRING;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 3420;
			prop = result.Add(Globals.Lang["LID_PROPC_OTHERADDRESS"], false, CONTACT_OTHERADDRESS);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x801C;
			prop.MAPINamedPropType = PT_TSTRING;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 3430;
			prop = result.Add(Globals.Lang["LID_PROPC_OTHERADDRESSCITY"], false, CONTACT_OTHERADDRESSCITY);
			prop.MAPIPropTag = PR_OTHER_ADDRESS_CITY;
			prop = result.Add(Globals.Lang["LID_PROPC_OTHERADDRESSCOUNTRY"], false, CONTACT_OTHERADDRESSCOUNTRY);
			prop.MAPIPropTag = PR_OTHER_ADDRESS_COUNTRY;
			prop = result.Add(Globals.Lang["LID_PROPC_OTHERADDRESSPOSTOFFICEBOX"], false, CONTACT_OTHERADDRESSPOSTOFFICEBOX);
			prop.MAPIPropTag = PR_OTHER_ADDRESS_POST_OFFICE_BOX;
			prop = result.Add(Globals.Lang["LID_PROPC_OTHERADDRESSPOSTALCODE"], false, CONTACT_OTHERADDRESSPOSTALCODE);
			prop.MAPIPropTag = PR_OTHER_ADDRESS_POSTAL_CODE;
			prop = result.Add(Globals.Lang["LID_PROPC_OTHERADDRESSSTATE"], false, CONTACT_OTHERADDRESSSTATE);
			prop.MAPIPropTag = PR_OTHER_ADDRESS_STATE_OR_PROVINCE;
			prop = result.Add(Globals.Lang["LID_PROPC_OTHERADDRESSSTREET"], false, CONTACT_OTHERADDRESSSTREET);
			prop.MAPIPropTag = PR_OTHER_ADDRESS_STREET;
			prop = result.Add(Globals.Lang["LID_PROPC_OTHERFAXNUMBER"], false, CONTACT_OTHERFAXNUMBER);
			prop.MAPIPropTag = PR_PRIMARY_FAX_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 2500;
			prop = result.Add(Globals.Lang["LID_PROPC_OTHERTELEPHONENUMBER"], false, CONTACT_OTHERTELEPHONENUMBER);
			prop.MAPIPropTag = PR_OTHER_TELEPHONE_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 2000;
			prop = result.Add(Globals.Lang["LID_PROPC_PAGERNUMBER"], false, CONTACT_PAGERNUMBER);
			prop.MAPIPropTag = PR_PAGER_TELEPHONE_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 2010;
			prop = result.Add(Globals.Lang["LID_PROPC_PERSONALHOMEPAGE"], false, CONTACT_PERSONALHOMEPAGE);
			prop.MAPIPropTag = PR_PERSONAL_HOME_PAGE;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 4900;
			// Sensitivity reads PR_SENSITIVITY with the mapiOlSensitivity subtype in five
			// builders; note has no Sensitivity key.
			prop = result.Add(Globals.Lang["LID_PROPC_SENSITIVITY"], false, CONTACT_SENSITIVITY);
			prop.MAPIPropTag = PR_SENSITIVITY;
			prop.MapiSubType = EMapiSubType.mapiOlSensitivity;
			prop = result.Add(Globals.Lang["LID_PROPC_PROFESSION"], false, CONTACT_PROFESSION);
			prop.MAPIPropTag = PR_PROFESSION;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 5000;
			prop = result.Add(Globals.Lang["LID_PROPC_RADIOTELEPHONENUMBER"], false, CONTACT_RADIOTELEPHONENUMBER);
			prop.MAPIPropTag = PR_RADIO_TELEPHONE_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 2100;
			prop = result.Add(Globals.Lang["LID_PROPC_MAILINGADDRESSSTATE"], false, CONTACT_MAILINGADDRESSSTATE);
			prop.MAPIPropTag = PR_STATE_OR_PROVINCE;
			prop = result.Add(Globals.Lang["LID_PROPC_MAILINGADDRESSSTREET"], false, CONTACT_MAILINGADDRESSSTREET);
			prop.MAPIPropTag = PR_STREET_ADDRESS;
			prop = result.Add(Globals.Lang["LID_PROPC_MAILINGADDRESSPOSTALCODE"], false, CONTACT_MAILINGADDRESSPOSTALCODE);
			prop.MAPIPropTag = PR_POSTAL_CODE;
			prop = result.Add(Globals.Lang["LID_PROPC_ASSISTANTNAME"], false, CONTACT_ASSISTANTNAME);
			prop.MAPIPropTag = PR_ASSISTANT;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 5100;
			prop = result.Add(Globals.Lang["LID_PROPC_ASSISTANTTELEPHONENUMBER"], false, CONTACT_ASSISTANTTELEPHONENUMBER);
			prop.MAPIPropTag = PR_ASSISTANT_TELEPHONE_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 5200;
			// Anniversary and Birthday are the only contact entries with OOMType oomDate. Both are
			// read from PT_SYSTIME tags.
			prop = result.Add(Globals.Lang["LID_PROPC_ANNIVERSARY"], false, CONTACT_ANNIVERSARY);
			prop.MAPIPropTag = PR_WEDDING_ANNIVERSARY;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomDate;
			prop.OrderInMergeForm = 5300;
			prop = result.Add(Globals.Lang["LID_PROPC_SUFFIX"], false, CONTACT_SUFFIX);
			prop.MAPIPropTag = PR_GENERATION;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 5400;
			prop = result.Add(Globals.Lang["LID_PROPC_TITLE"], false, CONTACT_TITLE);
			prop.MAPIPropTag = PR_DISPLAY_NAME_PREFIX;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 5500;
			prop = result.Add(Globals.Lang["LID_PROPC_ACCOUNT"], false, CONTACT_ACCOUNT);
			prop.MAPIPropTag = PR_ACCOUNT;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 5600;
			prop = result.Add(Globals.Lang["LID_PROPC_BILLINGINFORMATION"], false, CONTACT_BILLINGINFORMATION);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8535;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_BIRTHDAY"], false, CONTACT_BIRTHDAY);
			prop.MAPIPropTag = PR_BIRTHDAY;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomDate;
			prop.OrderInMergeForm = 5700;
			// Children is the one contact entry whose fixed tag is multi-valued, yet it is set up
			// like the text entries, with mrgSingle and oomString.
			prop = result.Add(Globals.Lang["LID_PROPC_CHILDREN"], false, CONTACT_CHILDREN);
			prop.MAPIPropTag = PR_CHILDRENS_NAMES;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 5800;
			prop = result.Add(Globals.Lang["LID_PROPC_MAILINGADDRESSCITY"], false, CONTACT_MAILINGADDRESSCITY);
			prop.MAPIPropTag = PR_LOCALITY;
			prop = result.Add(Globals.Lang["LID_PROPC_CREATIONTIME"], false, CONTACT_CREATIONTIME);
			prop.MAPIPropTag = PR_CREATION_TIME;
			prop = result.Add(Globals.Lang["LID_PROPC_FOLLOWUPFLAG_"], false, CONTACT_FOLLOWUPFLAG_);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8530;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_FTPSITE"], false, CONTACT_FTPSITE);
			prop.MAPIPropTag = PR_FTP_SITE;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 5900;
			prop = result.Add(Globals.Lang["LID_PROPC_HOBBY"], false, CONTACT_HOBBY);
			prop.MAPIPropTag = PR_HOBBIES;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 6000;
			prop = result.Add(Globals.Lang["LID_PROPC_WEBPAGE"], false, CONTACT_WEBPAGE);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x802B;
			prop.MAPINamedPropType = PT_TSTRING;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 6100;
			// User1 to User4 are consecutive named IDs 0x804F to 0x8052 in the contact set. They
			// carry no merge settings.
			prop = result.Add(Globals.Lang["LID_PROPC_USER1"], false, CONTACT_USER1);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x804F;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_USER2"], false, CONTACT_USER2);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8050;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_USER3"], false, CONTACT_USER3);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8051;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_USER4"], false, CONTACT_USER4);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8052;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPC_TELEXNUMBER"], false, CONTACT_TELEXNUMBER);
			prop.MAPIPropTag = PR_TELEX_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 2550;
			prop = result.Add(Globals.Lang["LID_PROPC_TTYTDDTELEPHONENUMBER"], false, CONTACT_TTYTDDTELEPHONENUMBER);
			prop.MAPIPropTag = PR_TTYTDD_PHONE_NUMBER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 2200;
			// Subject and Body are the only contact entries merged with mrgMulti; every other
			// mergeable contact entry uses mrgSingle.
			prop = result.Add(Globals.Lang["LID_PROPC_SUBJECT"], false, CONTACT_SUBJECT);
			prop.MAPIPropTag = PR_SUBJECT;
			prop.MergeMode = EMergeMode.mrgMulti;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 6300;
			prop = result.Add(Globals.Lang["LID_PROPC_SIZE"], false, CONTACT_SIZE);
			prop.MAPIPropTag = PR_MESSAGE_SIZE;
			prop = result.Add(Globals.Lang["LID_PROPC_SPOUSE"], false, CONTACT_SPOUSE);
			prop.MAPIPropTag = PR_SPOUSE_NAME;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 6400;
			// _Reminder (0x8503) and _ReminderTime (0x8502) share their GUID and IDs with the task
			// reminder entries. _Reminder also matches Appointment.ReminderSet.
			prop = result.Add(Globals.Lang["LID_PROPC_REMINDER_"], false, CONTACT_REMINDER_);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8503;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop = result.Add(Globals.Lang["LID_PROPC_REMINDERTIME_"], false, CONTACT_REMINDERTIME_);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8502;
			prop.MAPINamedPropType = PT_SYSTIME;
			prop = result.Add(Globals.Lang["LID_PROPC_JOURNAL"], false, CONTACT_JOURNAL);
			prop.MAPINamedPropGUID = "{00062004-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8025;
			prop.MAPINamedPropType = PT_BOOLEAN;
			// Gender is the only entry in the file with OOMType oomOlGender. Its tag uses PT_SHORT
			// rather than PT_LONG.
			prop = result.Add(Globals.Lang["LID_PROPC_GENDER"], false, CONTACT_GENDER);
			prop.MAPIPropTag = PR_GENDER;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomOlGender;
			prop.MapiSubType = EMapiSubType.mapiOlGender;
			prop.OrderInMergeForm = 6500;
			prop = result.Add(Globals.Lang["LID_PROPC_MESSAGECLASS"], false, CONTACT_MESSAGECLASS);
			prop.MAPIPropTag = PR_MESSAGE_CLASS;
			prop = result.Add(Globals.Lang["LID_PROPC_LASTMODIFICATIONTIME"], false, CONTACT_LASTMODIFICATIONTIME);
			prop.MAPIPropTag = PR_LAST_MODIFICATION_TIME;
			// Body carries the highest contact order, 6600.
			prop = result.Add(Globals.Lang["LID_PROPC_BODY"], false, CONTACT_BODY);
			prop.MAPIPropTag = PR_BODY;
			prop.MAPIInterface = IID_IStream;
			prop.MergeMode = EMergeMode.mrgMulti;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 6600;
			prop = result.Add(Globals.Lang["LID_PROPC_UNREAD"], false, CONTACT_UNREAD);
			prop.MAPIPropTag = PR_CONTENT_UNREAD;
			prop.MapiSubType = EMapiSubType.mapiOlUnreadX;
			prop = result.Add(Globals.Lang["LID_PROPC_REFERREDBY"], false, CONTACT_REFERREDBY);
			prop.MAPIPropTag = PR_PREFERRED_BY_NAME;

			// check setup and return dictionary
			result.DebugCheck();
			return result;
		} // GetContactProperties

		//**************************************************************************
		// create the journal properties
		//**************************************************************************
		private static CCompareProperties GetJournalProperties() {
			// create container
			CCompareProperties result = new CCompareProperties();

			// create all properties
			CCompareProperty prop = null;
			// Journal passes Subject and Body as true. No journal entry sets MergeMode, OOMType or
			// OrderInMergeForm.
			prop = result.Add(Globals.Lang["LID_PROPJ_SUBJECT"], true, JOURNAL_SUBJECT);
			prop.MAPIPropTag = PR_SUBJECT;
			prop = result.Add(Globals.Lang["LID_PROPJ_BODY"], true, JOURNAL_BODY);
			prop.MAPIPropTag = PR_BODY;
			prop.MAPIInterface = IID_IStream;
			// Type, Start, Duration and End use IDs 0x8712 and 0x8706 to 0x8708 under a GUID that
			// no other builder uses.
			prop = result.Add(Globals.Lang["LID_PROPJ_TYPE"], false, JOURNAL_TYPE);
			prop.MAPINamedPropGUID = "{0006200A-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8712;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPJ_START"], false, JOURNAL_START);
			prop.MAPINamedPropGUID = "{0006200A-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8706;
			prop.MAPINamedPropType = PT_SYSTIME;
			prop = result.Add(Globals.Lang["LID_PROPJ_DURATION"], false, JOURNAL_DURATION);
			prop.MAPINamedPropGUID = "{0006200A-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8707;
			prop.MAPINamedPropType = PT_LONG;
			prop = result.Add(Globals.Lang["LID_PROPJ_END"], false, JOURNAL_END);
			prop.MAPINamedPropGUID = "{0006200A-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8708;
			prop.MAPINamedPropType = PT_SYSTIME;
			prop = result.Add(Globals.Lang["LID_PROPJ_LINKS"], false, JOURNAL_LINKS);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8586;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPJ_CATEGORIES"], false, JOURNAL_CATEGORIES);
			prop.MAPINamedPropGUID = "{00020329-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = "Keywords";
			prop.MAPINamedPropType = PT_MV_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPJ_ATTACHMENTS_COUNT"], false, JOURNAL_ATTACHMENTS_COUNT);
			prop.MAPIPropTag = PR_HASATTACH;
			// Companies uses ID 0x8539 with the multi-valued string type. Task.Companies uses the
			// same storage but adds merge settings and order 800.
			prop = result.Add(Globals.Lang["LID_PROPJ_COMPANIES"], false, JOURNAL_COMPANIES);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8539;
			prop.MAPINamedPropType = PT_MV_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPJ_CREATIONTIME"], false, JOURNAL_CREATIONTIME);
			prop.MAPIPropTag = PR_CREATION_TIME;
			prop = result.Add(Globals.Lang["LID_PROPJ_LASTMODIFICATIONTIME"], false, JOURNAL_LASTMODIFICATIONTIME);
			prop.MAPIPropTag = PR_LAST_MODIFICATION_TIME;
			prop = result.Add(Globals.Lang["LID_PROPJ_SIZE"], false, JOURNAL_SIZE);
			prop.MAPIPropTag = PR_MESSAGE_SIZE;
			prop = result.Add(Globals.Lang["LID_PROPJ_SENSITIVITY"], false, JOURNAL_SENSITIVITY);
			prop.MAPIPropTag = PR_SENSITIVITY;
			prop.MapiSubType = EMapiSubType.mapiOlSensitivity;
			prop = result.Add(Globals.Lang["LID_PROPJ_BILLINGINFORMATION"], false, JOURNAL_BILLINGINFORMATION);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8535;
			prop.MAPINamedPropType = PT_TSTRING;
			// No-aging uses ID 0x850E under the shared GUID in the appointment, journal, mail and
			// task builders.
			prop = result.Add(Globals.Lang["LID_PROPJ_NOAGING"], false, JOURNAL_NOAGING);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x850E;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop = result.Add(Globals.Lang["LID_PROPJ_MESSAGECLASS"], false, JOURNAL_MESSAGECLASS);
			prop.MAPIPropTag = PR_MESSAGE_CLASS;
			prop = result.Add(Globals.Lang["LID_PROPJ_MILEAGE"], false, JOURNAL_MILEAGE);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8534;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPJ_UNREAD"], false, JOURNAL_UNREAD);
			prop.MAPIPropTag = PR_CONTENT_UNREAD;
			prop.MapiSubType = EMapiSubType.mapiOlUnreadX;

			// check setup and return dictionary
			result.DebugCheck();
			return result;
		} // GetJournalProperties

		//**************************************************************************
		// create the mail properties
		//**************************************************************************
		private static CCompareProperties GetMailProperties() {
			// create container
			CCompareProperties result = new CCompareProperties();

			// create all properties
			CCompareProperty prop = null;
			// In mail, Body and Subject are passed false; ConversationTopic, SentOnBehalfOfName
			// and Size are passed true. Body, Subject, To, CC and BCC are the only mail entries
			// with merge settings, all mrgMulti with oomString, and none has an OrderInMergeForm.
			prop = result.Add(Globals.Lang["LID_PROPM_BODY"], false, MAIL_BODY);
			prop.MAPIPropTag = PR_BODY;
			prop.MAPIInterface = IID_IStream;
			prop.MergeMode = EMergeMode.mrgMulti;
			prop.OOMType = EOomType.oomString;
			prop = result.Add(Globals.Lang["LID_PROPM_SUBJECT"], false, MAIL_SUBJECT);
			prop.MAPIPropTag = PR_SUBJECT;
			prop.MergeMode = EMergeMode.mrgMulti;
			prop.OOMType = EOomType.oomString;
			// PR_CONVERSATION_TOPIC also backs Appointment.ConversationTopic and
			// Task.ConversationTopic, but only mail passes it as true.
			prop = result.Add(Globals.Lang["LID_PROPM_CONVERSATIONTOPIC"], true, MAIL_CONVERSATIONTOPIC);
			prop.MAPIPropTag = PR_CONVERSATION_TOPIC;
			prop = result.Add(Globals.Lang["LID_PROPM_SENDEREMAILADDRESS"], false, MAIL_SENDEREMAILADDRESS);
			prop.MAPIPropTag = PR_SENT_REPRESENTING_EMAIL_ADDRESS;
			prop = result.Add(Globals.Lang["LID_PROPM_SENTONBEHALFOFNAME"], true, MAIL_SENTONBEHALFOFNAME);
			prop.MAPIPropTag = PR_SENT_REPRESENTING_NAME;
			prop = result.Add(Globals.Lang["LID_PROPM_TO"], false, MAIL_TO);
			prop.MAPIPropTag = PR_DISPLAY_TO;
			prop.MergeMode = EMergeMode.mrgMulti;
			prop.OOMType = EOomType.oomString;
			prop = result.Add(Globals.Lang["LID_PROPM_CC"], false, MAIL_CC);
			prop.MAPIPropTag = PR_DISPLAY_CC;
			prop.MergeMode = EMergeMode.mrgMulti;
			prop.OOMType = EOomType.oomString;
			prop = result.Add(Globals.Lang["LID_PROPM_BCC"], false, MAIL_BCC);
			prop.MAPIPropTag = PR_DISPLAY_BCC;
			prop.MergeMode = EMergeMode.mrgMulti;
			prop.OOMType = EOomType.oomString;
			prop = result.Add(Globals.Lang["LID_PROPM_IMPORTANCE"], false, MAIL_IMPORTANCE);
			prop.MAPIPropTag = PR_IMPORTANCE;
			prop.MapiSubType = EMapiSubType.mapiOlImportance;
			prop = result.Add(Globals.Lang["LID_PROPM_INTERNETHEADERS_"], false, MAIL_INTERNETHEADERS_);
			prop.MAPIPropTag = PR_TRANSPORT_MESSAGE_HEADERS;
			prop = result.Add(Globals.Lang["LID_PROPM_ATTACHMENTS_COUNT"], false, MAIL_ATTACHMENTS_COUNT);
			prop.MAPIPropTag = PR_HASATTACH;
			// SentOn reads PR_CLIENT_SUBMIT_TIME, which is (0x0039 << 16) | 0x0040 = 0x00390040.
			// ApproxSentOn, added next, reads the same tag.
			prop = result.Add(Globals.Lang["LID_PROPM_SENTON"], false, MAIL_SENTON);
			prop.MAPIPropTag = PR_CLIENT_SUBMIT_TIME;
			prop = result.Add(Globals.Lang["LID_PROPM_APPROX_SENTON"], false, MAIL_APPROX_SENTON);
			prop.MAPIPropTag = PR_CLIENT_SUBMIT_TIME;
			//--- Even though this property differs in different Outlook versions by 5m 41s, it
			//    is neccessary to use a 10m tolerance to find Outlook's built-in duplicates!
			prop.CmpMethod = ECompareMethod.cmSysTimeApprox10m;
			prop = result.Add(Globals.Lang["LID_PROPM_AUTOFORWARDED"], false, MAIL_AUTOFORWARDED);
			prop.MAPIPropTag = PR_AUTO_FORWARDED;
			prop = result.Add(Globals.Lang["LID_PROPM_CREATIONTIME"], false, MAIL_CREATIONTIME);
			prop.MAPIPropTag = PR_CREATION_TIME;
			prop = result.Add(Globals.Lang["LID_PROPM_LASTMODIFICATIONTIME"], false, MAIL_LASTMODIFICATIONTIME);
			prop.MAPIPropTag = PR_LAST_MODIFICATION_TIME;
			prop = result.Add(Globals.Lang["LID_PROPM_RECEIVEDTIME"], false, MAIL_RECEIVEDTIME);
			prop.MAPIPropTag = PR_MESSAGE_DELIVERY_TIME;
			prop = result.Add(Globals.Lang["LID_PROPM_REPLYRECIPIENTNAMES"], false, MAIL_REPLYRECIPIENTNAMES);
			prop.MAPIPropTag = PR_REPLY_RECIPIENT_NAMES;
			prop = result.Add(Globals.Lang["LID_PROPM_UNREAD"], false, MAIL_UNREAD);
			prop.MAPIPropTag = PR_CONTENT_UNREAD;
			prop.MapiSubType = EMapiSubType.mapiOlUnreadX;
			prop = result.Add(Globals.Lang["LID_PROPM_DEFERREDDELIVERYTIME"], false, MAIL_DEFERREDDELIVERYTIME);
			prop.MAPIPropTag = PR_DEFERRED_DELIVERY_TIME;
			prop = result.Add(Globals.Lang["LID_PROPM_LINKS"], false, MAIL_LINKS);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8586;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPM_NOAGING"], false, MAIL_NOAGING);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x850E;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop = result.Add(Globals.Lang["LID_PROPM_FLAGDUEBY"], false, MAIL_FLAGDUEBY);
			prop.MAPIPropTag = PR_REPLY_TIME;
			prop = result.Add(Globals.Lang["LID_PROPM_BILLINGINFORMATION"], false, MAIL_BILLINGINFORMATION);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8535;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPM_CATEGORIES"], false, MAIL_CATEGORIES);
			prop.MAPINamedPropGUID = "{00020329-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = "Keywords";
			prop.MAPINamedPropType = PT_MV_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPM_EXPIRYTIME"], false, MAIL_EXPIRYTIME);
			prop.MAPIPropTag = PR_EXPIRY_TIME;
			prop = result.Add(Globals.Lang["LID_PROPM_MESSAGECLASS"], false, MAIL_MESSAGECLASS);
			prop.MAPIPropTag = PR_MESSAGE_CLASS;
			prop = result.Add(Globals.Lang["LID_PROPM_MILEAGE"], false, MAIL_MILEAGE);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8534;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPM_SENSITIVITY"], false, MAIL_SENSITIVITY);
			prop.MAPIPropTag = PR_SENSITIVITY;
			prop.MapiSubType = EMapiSubType.mapiOlSensitivity;
			// Mail is the only builder that passes its Size entry as true. Every other builder
			// passes false.
			prop = result.Add(Globals.Lang["LID_PROPM_SIZE"], true, MAIL_SIZE);
			prop.MAPIPropTag = PR_MESSAGE_SIZE;
			prop = result.Add(Globals.Lang["LID_PROPM_ORIGINATORDELIVERYREPORTREQUESTED"], false, MAIL_ORIGINATORDELIVERYREPORTREQUESTED);
			prop.MAPIPropTag = PR_ORIGINATOR_DELIVERY_REPORT_REQUESTED;

			// check setup and return dictionary
			result.DebugCheck();
			return result;
		} // GetMailProperties

		//**************************************************************************
		// create the note properties
		//**************************************************************************
		private static CCompareProperties GetNoteProperties() {
			// create container
			CCompareProperties result = new CCompareProperties();

			// create all properties
			CCompareProperty prop = null;
			// Note passes Subject and Body as true. None of its nine entries sets MergeMode,
			// OOMType or OrderInMergeForm.
			prop = result.Add(Globals.Lang["LID_PROPN_SUBJECT"], true, NOTE_SUBJECT);
			prop.MAPIPropTag = PR_SUBJECT;
			prop = result.Add(Globals.Lang["LID_PROPN_BODY"], true, NOTE_BODY);
			prop.MAPIPropTag = PR_BODY;
			prop.MAPIInterface = IID_IStream;
			prop = result.Add(Globals.Lang["LID_PROPN_CATEGORIES"], false, NOTE_CATEGORIES);
			prop.MAPINamedPropGUID = "{00020329-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = "Keywords";
			prop.MAPINamedPropType = PT_MV_TSTRING;
			// Color is the only note entry whose GUID no other builder uses. Like the other
			// subtype entries, it pairs PT_LONG with a MapiSubType.
			prop = result.Add(Globals.Lang["LID_PROPN_COLOR"], false, NOTE_COLOR);
			prop.MAPINamedPropGUID = "{0006200E-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8B00;
			prop.MAPINamedPropType = PT_LONG;
			prop.MapiSubType = EMapiSubType.mapiOlNoteColor;
			prop = result.Add(Globals.Lang["LID_PROPN_CREATIONTIME"], false, NOTE_CREATIONTIME);
			prop.MAPIPropTag = PR_CREATION_TIME;
			prop = result.Add(Globals.Lang["LID_PROPN_SIZE"], false, NOTE_SIZE);
			prop.MAPIPropTag = PR_MESSAGE_SIZE;
			prop = result.Add(Globals.Lang["LID_PROPN_LINKS"], false, NOTE_LINKS);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8586;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPN_MESSAGECLASS"], false, NOTE_MESSAGECLASS);
			prop.MAPIPropTag = PR_MESSAGE_CLASS;
			prop = result.Add(Globals.Lang["LID_PROPN_LASTMODIFICATIONTIME"], false, NOTE_LASTMODIFICATIONTIME);
			prop.MAPIPropTag = PR_LAST_MODIFICATION_TIME;

			// check setup and return dictionary
			result.DebugCheck();
			return result;
		} // GetNoteProperties

		//**************************************************************************
		// create the task properties
		//**************************************************************************
		private static CCompareProperties GetTaskProperties() {
			// create container
			CCompareProperties result = new CCompareProperties();

			// create all properties
			CCompareProperty prop = null;
			// Task follows the contact scheme: every entry with merge settings has an
			// OrderInMergeForm from 100 to 1000 in steps of 100. Subject and Body, both passed
			// true, are the only mrgMulti entries.
			prop = result.Add(Globals.Lang["LID_PROPT_SUBJECT"], true, TASK_SUBJECT);
			prop.MAPIPropTag = PR_SUBJECT;
			prop.MergeMode = EMergeMode.mrgMulti;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 100;
			prop = result.Add(Globals.Lang["LID_PROPT_BODY"], true, TASK_BODY);
			prop.MAPIPropTag = PR_BODY;
			prop.MAPIInterface = IID_IStream;
			prop.MergeMode = EMergeMode.mrgMulti;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 200;
			// DueDate gets order 400 and is added before StartDate, which gets 300. In ascending
			// order, the start date therefore comes first. Both carry mgfManualMerge.
			prop = result.Add(Globals.Lang["LID_PROPT_DUEDATE"], false, TASK_DUEDATE);
			prop.MAPINamedPropGUID = "{00062003-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8105;
			prop.MAPINamedPropType = PT_SYSTIME;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomDate;
			prop.OrderInMergeForm = 400;
			prop.MergeFlags = EMergeFlags.mgfManualMerge;
			prop = result.Add(Globals.Lang["LID_PROPT_STARTDATE"], false, TASK_STARTDATE);
			prop.MAPINamedPropGUID = "{00062003-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8104;
			prop.MAPINamedPropType = PT_SYSTIME;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomDate;
			prop.OrderInMergeForm = 300;
			prop.MergeFlags = EMergeFlags.mgfManualMerge;
			prop = result.Add(Globals.Lang["LID_PROPT_OWNER"], false, TASK_OWNER);
			prop.MAPINamedPropGUID = "{00062003-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x811F;
			prop.MAPINamedPropType = PT_TSTRING;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 500;
			prop = result.Add(Globals.Lang["LID_PROPT_TOTALWORK"], false, TASK_TOTALWORK);
			prop.MAPINamedPropGUID = "{00062003-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8111;
			prop.MAPINamedPropType = PT_LONG;
			prop = result.Add(Globals.Lang["LID_PROPT_ACTUALWORK"], false, TASK_ACTUALWORK);
			prop.MAPINamedPropGUID = "{00062003-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8110;
			prop.MAPINamedPropType = PT_LONG;
			prop = result.Add(Globals.Lang["LID_PROPT_ATTACHMENTS_COUNT"], false, TASK_ATTACHMENTS_COUNT);
			prop.MAPIPropTag = PR_HASATTACH;
			prop = result.Add(Globals.Lang["LID_PROPT_CATEGORIES"], false, TASK_CATEGORIES);
			prop.MAPINamedPropGUID = "{00020329-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = "Keywords";
			prop.MAPINamedPropType = PT_MV_TSTRING;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 600;
			prop = result.Add(Globals.Lang["LID_PROPT_LINKS"], false, TASK_LINKS);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8586;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPT_RECIPIENTSALLOWED_"], false, TASK_RECIPIENTSALLOWED_);
			prop.MAPIPropTag = PR_ALTERNATE_RECIPIENT_ALLOWED;
			prop = result.Add(Globals.Lang["LID_PROPT_ISRECURRING"], false, TASK_ISRECURRING);
			prop.MAPINamedPropGUID = "{00062003-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8126;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop = result.Add(Globals.Lang["LID_PROPT_REQUESTEDBY_"], false, TASK_REQUESTEDBY_);
			prop.MAPINamedPropGUID = "{00062003-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8121;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPT_ROLE"], false, TASK_ROLE);
			prop.MAPINamedPropGUID = "{00062003-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8127;
			prop.MAPINamedPropType = PT_TSTRING;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 700;
			prop = result.Add(Globals.Lang["LID_PROPT_SENSITIVITY"], false, TASK_SENSITIVITY);
			prop.MAPIPropTag = PR_SENSITIVITY;
			prop.MapiSubType = EMapiSubType.mapiOlSensitivity;
			prop = result.Add(Globals.Lang["LID_PROPT_TEAMTASK"], false, TASK_TEAMTASK);
			prop.MAPINamedPropGUID = "{00062003-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8103;
			prop.MAPINamedPropType = PT_BOOLEAN;
			// DelegationState and Status below pair PT_LONG with task-specific subtypes,
			// mapiOlTaskDelegationState and mapiOlTaskStatus.
			prop = result.Add(Globals.Lang["LID_PROPT_DELEGATIONSTATE"], false, TASK_DELEGATIONSTATE);
			prop.MAPINamedPropGUID = "{00062003-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8129;
			prop.MAPINamedPropType = PT_LONG;
			prop.MapiSubType = EMapiSubType.mapiOlTaskDelegationState;
			prop = result.Add(Globals.Lang["LID_PROPT_MILEAGE"], false, TASK_MILEAGE);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8534;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPT_BILLINGINFORMATION"], false, TASK_BILLINGINFORMATION);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8535;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPT_COMPANIES"], false, TASK_COMPANIES);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8539;
			prop.MAPINamedPropType = PT_MV_TSTRING;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 800;
			prop = result.Add(Globals.Lang["LID_PROPT_CONVERSATIONTOPIC"], false, TASK_CONVERSATIONTOPIC);
			prop.MAPIPropTag = PR_CONVERSATION_TOPIC;
			prop = result.Add(Globals.Lang["LID_PROPT_REMINDERSET"], false, TASK_REMINDERSET);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8503;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop = result.Add(Globals.Lang["LID_PROPT_REQUESTSTATUS_"], false, TASK_REQUESTSTATUS_);
			prop.MAPINamedPropGUID = "{00062003-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x812A;
			prop.MAPINamedPropType = PT_LONG;
			prop = result.Add(Globals.Lang["LID_PROPT_CREATIONTIME"], false, TASK_CREATIONTIME);
			prop.MAPIPropTag = PR_CREATION_TIME;
			prop = result.Add(Globals.Lang["LID_PROPT_IMPORTANCE"], false, TASK_IMPORTANCE);
			prop.MAPIPropTag = PR_IMPORTANCE;
			prop.MapiSubType = EMapiSubType.mapiOlImportance;
			prop = result.Add(Globals.Lang["LID_PROPT_STATUS"], false, TASK_STATUS);
			prop.MAPINamedPropGUID = "{00062003-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8101;
			prop.MAPINamedPropType = PT_LONG;
			prop.MapiSubType = EMapiSubType.mapiOlTaskStatus;
			prop = result.Add(Globals.Lang["LID_PROPT_COMPLETE"], false, TASK_COMPLETE);
			prop.MAPINamedPropGUID = "{00062003-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x811C;
			prop.MAPINamedPropType = PT_BOOLEAN;
			// PercentComplete is the only PT_DOUBLE entry in the file and the only one with
			// OOMType oomOlPercent. It also carries mgfManualMerge.
			prop = result.Add(Globals.Lang["LID_PROPT_PERCENTCOMPLETE"], false, TASK_PERCENTCOMPLETE);
			prop.MAPINamedPropGUID = "{00062003-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8102;
			prop.MAPINamedPropType = PT_DOUBLE;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomOlPercent;
			prop.OrderInMergeForm = 900;
			prop.MergeFlags = EMergeFlags.mgfManualMerge;
			prop = result.Add(Globals.Lang["LID_PROPT_DATECOMPLETED"], false, TASK_DATECOMPLETED);
			prop.MAPINamedPropGUID = "{00062003-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x810F;
			prop.MAPINamedPropType = PT_SYSTIME;
			prop = result.Add(Globals.Lang["LID_PROPT_SCHEDULEPLUSPRIORITY"], false, TASK_SCHEDULEPLUSPRIORITY);
			prop.MAPINamedPropGUID = "{00062003-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x812F;
			prop.MAPINamedPropType = PT_TSTRING;
			prop.MergeMode = EMergeMode.mrgSingle;
			prop.OOMType = EOomType.oomString;
			prop.OrderInMergeForm = 1000;
			prop = result.Add(Globals.Lang["LID_PROPT_NOAGING"], false, TASK_NOAGING);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x850E;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop = result.Add(Globals.Lang["LID_PROPT_MESSAGECLASS"], false, TASK_MESSAGECLASS);
			prop.MAPIPropTag = PR_MESSAGE_CLASS;
			prop = result.Add(Globals.Lang["LID_PROPT_LASTMODIFICATIONTIME"], false, TASK_LASTMODIFICATIONTIME);
			prop.MAPIPropTag = PR_LAST_MODIFICATION_TIME;
			prop = result.Add(Globals.Lang["LID_PROPT_UNREAD"], false, TASK_UNREAD);
			prop.MAPIPropTag = PR_CONTENT_UNREAD;
			prop.MapiSubType = EMapiSubType.mapiOlUnreadX;
			prop = result.Add(Globals.Lang["LID_PROPT_REMINDEROVERRIDEDEFAULT"], false, TASK_REMINDEROVERRIDEDEFAULT);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x851C;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop = result.Add(Globals.Lang["LID_PROPT_REMINDERPLAYSOUND"], false, TASK_REMINDERPLAYSOUND);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x851E;
			prop.MAPINamedPropType = PT_BOOLEAN;
			prop = result.Add(Globals.Lang["LID_PROPT_REMINDERSOUNDFILE"], false, TASK_REMINDERSOUNDFILE);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x851F;
			prop.MAPINamedPropType = PT_TSTRING;
			prop = result.Add(Globals.Lang["LID_PROPT_REMINDERTIME"], false, TASK_REMINDERTIME);
			prop.MAPINamedPropGUID = "{00062008-0000-0000-C000-000000000046}";
			prop.MAPINamedPropID = 0x8502;
			prop.MAPINamedPropType = PT_SYSTIME;
			prop = result.Add(Globals.Lang["LID_PROPT_SIZE"], false, TASK_SIZE);
			prop.MAPIPropTag = PR_MESSAGE_SIZE;

			// check setup and return dictionary
			result.DebugCheck();
			return result;
		} // GetTaskProperties


		//**************************************************************************
		// convert elements between Redemption and internal key
		//**************************************************************************
		public static string ItemType2Key(rdoItemType eItemType) {
			// Maps the six supported types to their undotted prefixes. Any other value yields null
			// instead of an exception. Concatenating that null with ".Subject" gives just
			// ".Subject", which GetProperty does not find.
			switch (eItemType) {
				case rdoItemType.olAppointmentItem:			return APPOINTMENT;
				case rdoItemType.olContactItem: return CONTACT;
				case rdoItemType.olJournalItem: return JOURNAL;
				case rdoItemType.olMailItem: return MAIL;
				case rdoItemType.olNoteItem: return NOTE;
				case rdoItemType.olTaskItem: return TASK;
				default:
					return null;
			}
		} // ItemType2Key
		/// <summary>
		/// Inverse of ItemType2Key. Null or empty input returns null before any comparison.
		/// string.Compare with ignoreCase true makes "mail", "MAIL" and "Mail" all return
		/// olMailItem. A full key such as "Mail.Subject" returns null, because the whole string is
		/// compared, not its prefix.
		/// </summary>
		public static rdoItemType? Key2ItemType(string sItemType) {
			// check parameter
			if (string.IsNullOrEmpty(sItemType)) {
				return null;
			}
			
			// do compare
			if (string.Compare(sItemType, APPOINTMENT, true) == 0) {
				return rdoItemType.olAppointmentItem;
			}
			else if (string.Compare(sItemType, CONTACT, true) == 0) {
				return rdoItemType.olContactItem;
			}
			else if (string.Compare(sItemType, JOURNAL, true) == 0) {
				return rdoItemType.olJournalItem;
			}
			else if (string.Compare(sItemType, MAIL, true) == 0) {
				return rdoItemType.olMailItem;
			}
			else if (string.Compare(sItemType, NOTE, true) == 0) {
				return rdoItemType.olNoteItem;
			}
			else if (string.Compare(sItemType, TASK, true) == 0) {
				return rdoItemType.olTaskItem;
			}
			// Text that matches none of the six names ends here and returns null rather than
			// throwing, unlike GetProperties for an unknown type.
			return null;
		} // Key2ItemType

	} // class Props
} // namespace DuplicateRemover
