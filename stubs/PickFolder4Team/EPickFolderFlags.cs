// Stand-in for the PickFolder4Team library's picker flags (EPickFolderFlags), written from its
// callers in src/ (Wizard.cs, FormDebug.cs). Bit n of the low byte is the Outlook item type n
// (0 mail ... 7 distribution list): pffAllow* marks the kinds of folder that may be picked,
// pffRestrict* (the same bits shifted by 8) limits the tree to those kinds. Without any
// pffRestrict* bit every folder is shown.
using System;

namespace PickFolder4Team
{
	[Flags]
	public enum EPickFolderFlags
	{
		pffAllowMails = 0x0001,
		pffAllowAppointments = 0x0002,
		pffAllowContacts = 0x0004,
		pffAllowTasks = 0x0008,
		pffAllowJournals = 0x0010,
		pffAllowNotes = 0x0020,
		pffAllowPosts = 0x0040,
		pffAllowDistLists = 0x0080,

		pffRestrictMails = 0x0100,
		pffRestrictAppointments = 0x0200,
		pffRestrictContacts = 0x0400,
		pffRestrictTasks = 0x0800,
		pffRestrictJournals = 0x1000,
		pffRestrictNotes = 0x2000,
		pffRestrictPosts = 0x4000,
		pffRestrictDistLists = 0x8000,

		// every kind of folder may be picked (the 255 of the low byte)
		ObeyForms255 = 0x00FF,
		// only contact folders may be picked
		ObeyFormsContact = pffAllowContacts | pffAllowDistLists,
	}
}
