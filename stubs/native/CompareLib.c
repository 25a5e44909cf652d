/*
 * Stand-in for CompareLib.dll, the native compare library of the component (README, "Stand-ins").
 * Built by stubs/Stubs.csproj into libCompareLib.so beside DRWizard.dll; src/CCompareLib.cs
 * P/Invokes its 37 exports. Written from those callers and what they do with the results:
 * - the duplicate search (Search_*): compares the selected properties of the items added, exactly
 *   or by the property's compare method and by compare groups, applies the compare exceptions,
 *   keeps the groups, picks each group's original by the profile's original definition and
 *   reports the build changes the grouping code applies;
 * - the similar-contact search (SimilarSearch_*): name, company, e-mail and phone evidence, the
 *   similar type, the filled-property count and the reasons, with a cache by EntryID;
 * - the attachment and photo matrix (CmpMatrix_*) and copying an attachment or the photo;
 * - the all-day-like rule of appointments, the birthday/anniversary subject form, the log files.
 * Items are read through the Redemption stand-in's MAPIOBJECT, the COM-style interface
 * Redemption.IMapiObject (stubs/Redemption/IMapiObject.cs): UTF-8 strings, returned strings freed
 * with free(), returned interfaces AddRef'd. Strings marshalled as LPWStr arrive as UTF-16.
 * Plain C99, no libraries.
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

/* ---- values of the managed enums this library receives or returns ---- */
/* ECompareMethod */
#define CM_PLAIN            0
#define CM_SYSTIME_APPROX24H 1
#define CM_SYSTIME_APPROX10M 2
/* ECompareAlgorithm (CProfile.cs) */
#define ALG_SIMILAR         0
#define ALG_IDENTICAL       1
/* EProfileOriginalDefinition (CProfile.cs) */
#define OD_MOSTFILLED       0
#define OD_OLDEST           1
#define OD_LONGERVALUES     2
#define OD_LASTMODIFIED     3
#define OD_LARGEST          4
/* ECompareLibException (CProfile.cs) */
#define EX_APNT_SUBJECT                 1
#define EX_CONT_COMPANY_CONTACT         2
#define EX_CONT_FIRSTLAST_ON_DIFF_SIDES 3
#define EX_CONT_FIRSTLAST               4
#define EX_TASK_SUBJECT_EMPTY_ONE_SIDE  5
#define EX_TASK_START_DUE_DIFF_SIDES    6
#define EX_MAIL_SUBJECT_EMPTY_ONE_SIDE  7
#define EX_JRNL_SUBJECT_EMPTY_ONE_SIDE  8
#define EX_JRNL_SUBJECT_EMPTY_BOTH      9
/* ESearchBuildChange */
#define SBC_ORIGINAL_ADD     0
#define SBC_ORIGINAL_REMOVE  1
#define SBC_DUPLICATE_ADD    2
#define SBC_DUPLICATE_REMOVE 3
/* ECmpMatrixCreateFlags */
#define ECM_INCLUDE_ITEM_PHOTO 1
/* ESimilarSearchFlags */
#define SSF_ALL_IF_STRICT   1
#define SSF_ALL_IF_SIMILAR  2
#define SSF_CMP_FILLED      4
/* ESimilarType (NotSimilar and None are both 0) */
#define ST_NOT_SIMILAR 0
#define ST_SIMILAR     1
#define ST_STRICT      2

#define HR_OK            0
#define HR_E_FAIL        ((int)0x80004005)
#define HR_E_NOINTERFACE ((int)0x80004002)
#define HR_E_INVALIDARG  ((int)0x80070057)

/* ---- property types and tags (src/Props.cs) ---- */
#define PT_LONG     0x0003
#define PT_BOOLEAN  0x000B
#define PT_UNICODE  0x001F
#define PT_SYSTIME  0x0040
#define MV_FLAG     0x1000
#define TAG(id, type) ((int)(((unsigned)(id) << 16) | (type)))
#define PR_SUBJECT                TAG(0x0037, PT_UNICODE)
#define PR_MESSAGE_CLASS          TAG(0x001A, PT_UNICODE)
#define PR_BODY                   TAG(0x1000, PT_UNICODE)
#define PR_MESSAGE_SIZE           TAG(0x0E08, PT_LONG)
#define PR_DISPLAY_NAME           TAG(0x3001, PT_UNICODE)
#define PR_CREATION_TIME          TAG(0x3007, PT_SYSTIME)
#define PR_LAST_MODIFICATION_TIME TAG(0x3008, PT_SYSTIME)
#define PR_GIVEN_NAME             TAG(0x3A06, PT_UNICODE)
#define PR_MIDDLE_NAME            TAG(0x3A44, PT_UNICODE)
#define PR_SURNAME                TAG(0x3A11, PT_UNICODE)
#define PR_COMPANY_NAME           TAG(0x3A16, PT_UNICODE)
#define PR_TITLE                  TAG(0x3A17, PT_UNICODE)
#define PR_DEPARTMENT_NAME        TAG(0x3A18, PT_UNICODE)
#define PR_NICKNAME               TAG(0x3A4F, PT_UNICODE)
#define PR_BIRTHDAY               TAG(0x3A42, PT_SYSTIME)
#define PR_WEDDING_ANNIVERSARY    TAG(0x3A41, PT_SYSTIME)
#define PR_PERSONAL_HOME_PAGE     TAG(0x3A50, PT_UNICODE)
#define PR_BUSINESS_HOME_PAGE     TAG(0x3A51, PT_UNICODE)

static const char GUID_APPOINTMENT[] = "{00062002-0000-0000-C000-000000000046}";
static const char GUID_TASK[]        = "{00062003-0000-0000-C000-000000000046}";
static const char GUID_ADDRESS[]     = "{00062004-0000-0000-C000-000000000046}";
static const char GUID_CLPROPEX[]    = "{6C707544-6369-7461-654B-696C6C657200}";
#define LID_APPT_START     0x820D
#define LID_APPT_DURATION  0x8213
#define LID_APPT_ALLDAY    0x8215
#define LID_TASK_START     0x8104
#define LID_TASK_DUE       0x8105
#define LID_JRNL_DURATION  0x8707
static const char GUID_JOURNAL[]     = "{0006200A-0000-0000-C000-000000000046}";

/* Virtual properties of STR_CLPROPEX_GUID: the ids src/PropsDR.cs declares them with. */
#define VP_SUBJECT_DR       1
#define VP_START_DR         2
#define VP_ALLDAY_LIKE      3
#define VP_ANY_EMAIL        4
#define VP_PHONE_PERSONALS  5
#define VP_PHONE_BUSINESSES 6
#define VP_PHONE_UNIVERSALS 7
#define VP_ANY_ADDRESS      8
#define VP_BIRTHDAY_DR      9

/* ---- Redemption.IMapiObject as seen from C ---- */
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID_T;
typedef struct MapiObj MapiObj;
typedef struct {
	int (*QueryInterface)(MapiObj *self, const GUID_T *iid, void **ppv);
	uint32_t (*AddRef)(MapiObj *self);
	uint32_t (*Release)(MapiObj *self);
	MapiObj *(*OpenItem)(MapiObj *self, const char *entryID, const char *storeID);
	char *(*GetEntryID)(MapiObj *self);
	char *(*GetStoreID)(MapiObj *self);
	int (*GetIDFromName)(MapiObj *self, const char *guid, int id, const char *name);
	char *(*GetPropText)(MapiObj *self, int tag);
	int (*GetAttachmentCount)(MapiObj *self);
	char *(*GetAttachmentInfo)(MapiObj *self, int index);
	int (*CopyAttachment)(MapiObj *self, MapiObj *src, int srcNum, int asPhoto);
} MapiObjVtbl;
struct MapiObj { const MapiObjVtbl *v; };
static const GUID_T IID_IMapiObject =
	{ 0x5B0C6A1E, 0x2F4D, 0x4C8B, { 0x9E, 0x3A, 0x7D, 0x1F, 0x0A, 0x6B, 0x2C, 0x91 } };

/* Takes the session pointer the caller hands in (it releases its own reference right after). */
static MapiObj *session_take(void *lpSession)
{
	MapiObj *unk = (MapiObj *)lpSession, *s = NULL;
	if (!unk)
		return NULL;
	if (unk->v->QueryInterface(unk, &IID_IMapiObject, (void **)&s) != 0 || !s)
		return NULL;
	return s;
}

/* ---- small string helpers ---- */
static char *xstrdup(const char *s)
{
	size_t n;
	char *r;
	if (!s)
		return NULL;
	n = strlen(s);
	r = (char *)malloc(n + 1);
	if (r)
		memcpy(r, s, n + 1);
	return r;
}

/* Empty strings become NULL, so "missing" and "empty" are one case. */
static char *nonempty(char *s)
{
	if (s && !*s) {
		free(s);
		return NULL;
	}
	return s;
}

static int streq(const char *a, const char *b)
{
	if (!a || !b)
		return a == b;
	return strcmp(a, b) == 0;
}

static int lc(int c)
{
	return (c >= 'A' && c <= 'Z') ? c + 32 : c;
}

static int strieq(const char *a, const char *b)
{
	if (!a || !b)
		return a == b;
	while (*a && lc((unsigned char)*a) == lc((unsigned char)*b)) {
		a++;
		b++;
	}
	return *a == *b;
}

static int istarts(const char *s, const char *prefix)
{
	if (!s)
		return 0;
	while (*prefix) {
		if (lc((unsigned char)*s) != lc((unsigned char)*prefix))
			return 0;
		s++;
		prefix++;
	}
	return 1;
}

typedef struct { char *p; size_t n, cap; } Buf;

static void buf_add(Buf *b, const char *s, size_t n)
{
	if (b->n + n + 1 > b->cap) {
		size_t cap = b->cap ? b->cap * 2 : 64;
		while (cap < b->n + n + 1)
			cap *= 2;
		b->p = (char *)realloc(b->p, cap);
		b->cap = cap;
	}
	memcpy(b->p + b->n, s, n);
	b->n += n;
	b->p[b->n] = 0;
}

static void buf_str(Buf *b, const char *s)
{
	if (s)
		buf_add(b, s, strlen(s));
}

static void buf_chr(Buf *b, char c)
{
	buf_add(b, &c, 1);
}

static char *buf_take(Buf *b)
{
	char *r = b->p;
	b->p = NULL;
	b->n = b->cap = 0;
	return r;
}

static int isws(int c)
{
	return c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\v' || c == '\f';
}

/* Trimmed, white space runs collapsed to one blank, lower case (ASCII and Latin-1 letters). */
static char *norm_text(const char *s)
{
	Buf b = { 0 };
	int space = 0;
	const unsigned char *p = (const unsigned char *)s;
	if (!s)
		return NULL;
	for (; *p; p++) {
		if (isws(*p)) {
			space = 1;
			continue;
		}
		if (space && b.n)
			buf_chr(&b, ' ');
		space = 0;
		if (p[0] == 0xC3 && p[1] >= 0x80 && p[1] <= 0x9E && p[1] != 0x97) {
			buf_chr(&b, (char)0xC3);
			buf_chr(&b, (char)(p[1] + 0x20));
			p++;
		} else
			buf_chr(&b, (char)lc(*p));
	}
	return b.n ? buf_take(&b) : NULL;
}

static char *digits_only(const char *s)
{
	Buf b = { 0 };
	if (!s)
		return NULL;
	for (; *s; s++)
		if (*s >= '0' && *s <= '9')
			buf_chr(&b, *s);
	return b.n ? buf_take(&b) : NULL;
}

/* UTF-16 (LPWStr) to UTF-8. */
static char *utf16_to_utf8(const uint16_t *w)
{
	Buf b = { 0 };
	if (!w)
		return NULL;
	while (*w) {
		uint32_t c = *w++;
		char t[4];
		if (c >= 0xD800 && c < 0xDC00 && *w >= 0xDC00 && *w < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (*w++ - 0xDC00);
		if (c < 0x80) {
			t[0] = (char)c;
			buf_add(&b, t, 1);
		} else if (c < 0x800) {
			t[0] = (char)(0xC0 | (c >> 6));
			t[1] = (char)(0x80 | (c & 0x3F));
			buf_add(&b, t, 2);
		} else if (c < 0x10000) {
			t[0] = (char)(0xE0 | (c >> 12));
			t[1] = (char)(0x80 | ((c >> 6) & 0x3F));
			t[2] = (char)(0x80 | (c & 0x3F));
			buf_add(&b, t, 3);
		} else {
			t[0] = (char)(0xF0 | (c >> 18));
			t[1] = (char)(0x80 | ((c >> 12) & 0x3F));
			t[2] = (char)(0x80 | ((c >> 6) & 0x3F));
			t[3] = (char)(0x80 | (c & 0x3F));
			buf_add(&b, t, 4);
		}
	}
	if (!b.p)
		return xstrdup("");
	return buf_take(&b);
}

/* "yyyy-MM-dd HH:mm:ss" to seconds since 1970 (no time zone); 0 when it does not parse. */
static int parse_time(const char *s, long long *t)
{
	int y, mo, d, h = 0, mi = 0, se = 0;
	long long days;
	if (!s || sscanf(s, "%d-%d-%d %d:%d:%d", &y, &mo, &d, &h, &mi, &se) < 3)
		return 0;
	y -= mo <= 2;
	{
		long long era = (y >= 0 ? y : y - 399) / 400;
		long long yoe = y - era * 400;
		long long doy = (153 * (mo + (mo > 2 ? -3 : 9)) + 2) / 5 + d - 1;
		long long doe = yoe * 365 + yoe / 4 - yoe / 100 + doy;
		days = era * 146097 + doe - 719468;
	}
	*t = days * 86400 + h * 3600 + mi * 60 + se;
	return 1;
}

/* ---- sets kept as sorted "\n"-separated lists ---- */
typedef struct { char **v; int n, cap; } StrList;

static void sl_add(StrList *l, char *s)
{
	int i;
	if (!s)
		return;
	for (i = 0; i < l->n; i++)
		if (strcmp(l->v[i], s) == 0) {
			free(s);
			return;
		}
	if (l->n == l->cap) {
		l->cap = l->cap ? l->cap * 2 : 8;
		l->v = (char **)realloc(l->v, sizeof(char *) * l->cap);
	}
	l->v[l->n++] = s;
}

static int cmp_str(const void *a, const void *b)
{
	return strcmp(*(char *const *)a, *(char *const *)b);
}

static char *sl_join_free(StrList *l)
{
	Buf b = { 0 };
	int i;
	qsort(l->v, (size_t)l->n, sizeof(char *), cmp_str);
	for (i = 0; i < l->n; i++) {
		if (i)
			buf_chr(&b, '\n');
		buf_str(&b, l->v[i]);
		free(l->v[i]);
	}
	free(l->v);
	l->v = NULL;
	l->n = l->cap = 0;
	return b.n ? buf_take(&b) : NULL;
}

/* Two phone numbers (digits) agree when equal, or when the longer ends with the shorter of at least
 * 7 digits (a number written with and without its country or area code). */
static int phone_eq(const char *a, const char *b, size_t na, size_t nb)
{
	if (na == nb)
		return memcmp(a, b, na) == 0;
	if (na < 7 || nb < 7)
		return 0;
	if (na > nb)
		return memcmp(a + (na - nb), b, nb) == 0;
	return memcmp(b + (nb - na), a, na) == 0;
}

/* Do the two "\n" sets share an element? */
static int sets_share(const char *a, const char *b, int phones)
{
	const char *p, *q;
	if (!a || !b)
		return 0;
	for (p = a; *p;) {
		const char *pe = strchr(p, '\n');
		size_t na = pe ? (size_t)(pe - p) : strlen(p);
		for (q = b; *q;) {
			const char *qe = strchr(q, '\n');
			size_t nb = qe ? (size_t)(qe - q) : strlen(q);
			if (phones ? phone_eq(p, q, na, nb) : (na == nb && memcmp(p, q, na) == 0))
				return 1;
			if (!qe)
				break;
			q = qe + 1;
		}
		if (!pe)
			break;
		p = pe + 1;
	}
	return 0;
}

/* ---- logging (CompareLib_ConfigLogEx) ---- */
static char *g_sLogFile, *g_sErrFile;

static char *path_fix(const char *s)
{
	char *r = xstrdup(s), *p;
	for (p = r; p && *p; p++)
		if (*p == '\\')
			*p = '/';
	return r;
}

static void log_to(const char *file, const char *kind, const char *fmt, va_list ap)
{
	FILE *f;
	time_t now;
	char ts[32];
	if (!file)
		return;
	f = fopen(file, "a");
	if (!f)
		return;
	now = time(NULL);
	strftime(ts, sizeof ts, "%Y-%m-%d %H:%M:%S", localtime(&now));
	fprintf(f, "%s %s ", ts, kind);
	vfprintf(f, fmt, ap);
	fputc('\n', f);
	fclose(f);
}

static void log_info(const char *fmt, ...)
{
	va_list ap;
	va_start(ap, fmt);
	log_to(g_sLogFile, "INFO ", fmt, ap);
	va_end(ap);
}

static void log_err(const char *fmt, ...)
{
	va_list ap;
	va_start(ap, fmt);
	log_to(g_sLogFile, "ERROR", fmt, ap);
	va_end(ap);
	va_start(ap, fmt);
	log_to(g_sErrFile, "ERROR", fmt, ap);
	va_end(ap);
}

void CompareLib_ConfigLogEx(const char *lpFilenameErr, const char *lpFilenameLog, int bDebuggerOutput,
	int nLogLevel, int nExtraLogLevel)
{
	(void)bDebuggerOutput;
	free(g_sErrFile);
	free(g_sLogFile);
	g_sErrFile = (lpFilenameErr && *lpFilenameErr) ? path_fix(lpFilenameErr) : NULL;
	g_sLogFile = (lpFilenameLog && *lpFilenameLog) ? path_fix(lpFilenameLog) : NULL;
	log_info("CompareLib configured: LogLevel=%d ExtraLogLevel=%d", nLogLevel, nExtraLogLevel);
}

const char *CompareLib_GetFilenameLog(void)
{
	return g_sLogFile;
}

const char *CompareLib_GetFilenameErr(void)
{
	return g_sErrFile;
}

int CompareLib_GetCompatibleCode(void)
{
	return 4;
}

/* ---- items ---- */
int CompareLib_GetIMessageNet(void *lpUnknown, void **lppItem, int bCallQueryInterface)
{
	MapiObj *unk = (MapiObj *)lpUnknown, *it = NULL;
	if (!unk || !lppItem)
		return HR_E_INVALIDARG;
	if (bCallQueryInterface) {
		if (unk->v->QueryInterface(unk, &IID_IMapiObject, (void **)&it) != 0 || !it)
			return HR_E_NOINTERFACE;
	} else {
		unk->v->AddRef(unk);
		it = unk;
	}
	*lppItem = it;
	return HR_OK;
}

void CompareLib_CloseItem(void *lpItem)
{
	if (lpItem)
		((MapiObj *)lpItem)->v->Release((MapiObj *)lpItem);
}

static int copy_attachment(void *pDstMsg, int *pDstAttachNum, void *pSrcMsg, int nSrcAttachNum, int bPhoto)
{
	MapiObj *dst = (MapiObj *)pDstMsg, *src = (MapiObj *)pSrcMsg;
	int n;
	if (!dst || !src || nSrcAttachNum == 0)
		return HR_E_INVALIDARG;
	/* in memory only: the project saves the item through Redemption afterwards */
	n = dst->v->CopyAttachment(dst, src, nSrcAttachNum, bPhoto);
	if (pDstAttachNum)
		*pDstAttachNum = n;
	if (n == 0) {
		log_err("%s(%d) failed", bPhoto ? "SetPhotoAttachment" : "CopyAttachment", nSrcAttachNum);
		return HR_E_FAIL;
	}
	return HR_OK;
}

int CompareLib_CopyAttachment(void *pDstMsg, int *pDstAttachNum, void *pSrcMsg, int nSrcAttachNum, int bSave)
{
	(void)bSave;
	return copy_attachment(pDstMsg, pDstAttachNum, pSrcMsg, nSrcAttachNum, 0);
}

int CompareLib_SetPhotoAttachment(void *pDstMsg, int *pDstAttachNum, void *pSrcMsg, int nSrcAttachNum, int bSave)
{
	(void)bSave;
	return copy_attachment(pDstMsg, pDstAttachNum, pSrcMsg, nSrcAttachNum, 1);
}

/* Reading values. All return a malloc'd string or NULL when missing/empty. */
static char *rd_tag(MapiObj *it, int tag)
{
	return nonempty(it->v->GetPropText(it, tag));
}

static char *rd_named(MapiObj *it, const char *guid, int id, const char *name, int type)
{
	int pid = it->v->GetIDFromName(it, guid, id, name);
	if (pid == 0)
		return NULL;
	if (((unsigned)pid & 0xFFFF0000u) == 0)
		pid = (int)((unsigned)pid << 16);
	return rd_tag(it, (int)(((unsigned)pid & 0xFFFF0000u) | (unsigned)type));
}

static char *rd_addr(MapiObj *it, int id, int type)
{
	return rd_named(it, GUID_ADDRESS, id, NULL, type);
}

static long rd_long(MapiObj *it, int tag, int *found)
{
	char *s = rd_tag(it, tag);
	long v = s ? strtol(s, NULL, 10) : 0;
	if (found)
		*found = s != NULL;
	free(s);
	return v;
}

/* ---- contact field tables ---- */
typedef struct { int tag; int lid; } Field;  /* tag != 0: plain tag; else named {00062004}/lid */

static const Field F_EMAILS[] = { { 0, 0x8083 }, { 0, 0x8093 }, { 0, 0x80A3 } };
#define TEXT_FIELD(id) { TAG(id, PT_UNICODE), 0 }
/* Callback, Home, Home2, HomeFax, Mobile, Pager, Radio */
static const Field F_PHONES_PERSONAL[] = { TEXT_FIELD(0x3A02), TEXT_FIELD(0x3A09), TEXT_FIELD(0x3A2F), TEXT_FIELD(0x3A25), TEXT_FIELD(0x3A1C), TEXT_FIELD(0x3A21), TEXT_FIELD(0x3A1D) };
/* Business, Business2, BusinessFax, CompanyMain, Telex */
static const Field F_PHONES_BUSINESS[] = { TEXT_FIELD(0x3A08), TEXT_FIELD(0x3A1B), TEXT_FIELD(0x3A24), TEXT_FIELD(0x3A57), TEXT_FIELD(0x3A2C) };
/* Assistant, Callback, ISDN, Primary, Other, OtherFax, TTY/TDD */
static const Field F_PHONES_UNIVERSAL[] = { TEXT_FIELD(0x3A2E), TEXT_FIELD(0x3A02), TEXT_FIELD(0x3A2D), TEXT_FIELD(0x3A1A), TEXT_FIELD(0x3A1F), TEXT_FIELD(0x3A23), TEXT_FIELD(0x3A4B) };
/* every phone field of a contact (the above and Car) */
static const Field F_PHONES_ALL[] = { TEXT_FIELD(0x3A02), TEXT_FIELD(0x3A09), TEXT_FIELD(0x3A2F), TEXT_FIELD(0x3A25), TEXT_FIELD(0x3A1C), TEXT_FIELD(0x3A21), TEXT_FIELD(0x3A1D),
	TEXT_FIELD(0x3A08), TEXT_FIELD(0x3A1B), TEXT_FIELD(0x3A24), TEXT_FIELD(0x3A57), TEXT_FIELD(0x3A2C), TEXT_FIELD(0x3A2E), TEXT_FIELD(0x3A2D), TEXT_FIELD(0x3A1A), TEXT_FIELD(0x3A1F),
	TEXT_FIELD(0x3A23), TEXT_FIELD(0x3A4B), TEXT_FIELD(0x3A1E) };
#define NFIELDS(a) ((int)(sizeof(a) / sizeof((a)[0])))

static char *rd_field(MapiObj *it, const Field *f)
{
	return f->tag ? rd_tag(it, f->tag) : rd_addr(it, f->lid, PT_UNICODE);
}

static char *set_emails(MapiObj *it)
{
	StrList l = { 0 };
	int i;
	for (i = 0; i < NFIELDS(F_EMAILS); i++) {
		char *s = rd_field(it, &F_EMAILS[i]);
		sl_add(&l, norm_text(s));
		free(s);
	}
	return sl_join_free(&l);
}

static char *set_phones(MapiObj *it, const Field *f, int n)
{
	StrList l = { 0 };
	int i;
	for (i = 0; i < n; i++) {
		char *s = rd_field(it, &f[i]);
		sl_add(&l, digits_only(s));
		free(s);
	}
	return sl_join_free(&l);
}

/* An address normalised: lower case letters and digits, one blank between words. */
static char *norm_address(const char *s)
{
	Buf b = { 0 };
	int sep = 0;
	const unsigned char *p = (const unsigned char *)s;
	if (!s)
		return NULL;
	for (; *p; p++) {
		if ((*p >= '0' && *p <= '9') || (*p >= 'a' && *p <= 'z') || (*p >= 'A' && *p <= 'Z') || *p >= 0x80) {
			if (sep && b.n)
				buf_chr(&b, ' ');
			sep = 0;
			buf_chr(&b, (char)lc(*p));
		} else
			sep = 1;
	}
	return b.n ? buf_take(&b) : NULL;
}

/* Business, Home and Other postal address: the full address, else its parts. */
static char *set_addresses(MapiObj *it)
{
	static const int full[3] = { 0x801B, 0x801A, 0x801C };
	static const Field parts[3][5] = {
		{ { 0, 0x8045 }, { 0, 0x8046 }, { 0, 0x8047 }, { 0, 0x8048 }, { 0, 0x8049 } },
		{ TEXT_FIELD(0x3A5D), TEXT_FIELD(0x3A59), TEXT_FIELD(0x3A5C), TEXT_FIELD(0x3A5B), TEXT_FIELD(0x3A5A) },
		{ TEXT_FIELD(0x3A63), TEXT_FIELD(0x3A5F), TEXT_FIELD(0x3A62), TEXT_FIELD(0x3A61), TEXT_FIELD(0x3A60) } };
	StrList l = { 0 };
	int i, j;
	for (i = 0; i < 3; i++) {
		char *s = rd_addr(it, full[i], PT_UNICODE);
		if (!s) {
			Buf b = { 0 };
			for (j = 0; j < 5; j++) {
				char *p = rd_field(it, &parts[i][j]);
				if (p) {
					buf_chr(&b, ' ');
					buf_str(&b, p);
				}
				free(p);
			}
			s = buf_take(&b);
		}
		sl_add(&l, norm_address(s));
		free(s);
	}
	return sl_join_free(&l);
}

static char *date_part(char *s)
{
	if (s && strlen(s) > 10)
		s[10] = 0;
	return s;
}

/* ---- birthday and anniversary subjects ---- */
static int is_sep(unsigned char c)
{
	return isws(c) || c == ':' || c == ';' || c == ',' || c == '-' || c == '(' || c == ')' || c == '[' ||
		c == ']' || c == '!' || c == '.' || c == '"' || c == '/';
}

/* Length of a token without a trailing possessive 's (ASCII or U+2019 apostrophe). */
static size_t tok_len(const char *t, size_t n)
{
	if (n >= 2 && lc((unsigned char)t[n - 1]) == 's' && t[n - 2] == '\'')
		return n - 2;
	if (n >= 4 && lc((unsigned char)t[n - 1]) == 's' && (unsigned char)t[n - 4] == 0xE2 &&
		(unsigned char)t[n - 3] == 0x80 && (unsigned char)t[n - 2] == 0x99)
		return n - 4;
	return n;
}

static int tok_is(const char *t, size_t n, const char *word)
{
	size_t k = strlen(word), i;
	if (n != k)
		return 0;
	for (i = 0; i < n; i++)
		if (lc((unsigned char)t[i]) != word[i])
			return 0;
	return 1;
}

static int tok_is_kw(const char *t, size_t n)
{
	return tok_is(t, n, "birthday") || tok_is(t, n, "anniversary");
}

/* Whether the token after p (past separators) is the keyword. */
static int next_is_kw(const char *p)
{
	const char *t;
	while (*p && is_sep((unsigned char)*p))
		p++;
	for (t = p; *p && !is_sep((unsigned char)*p); p++)
		;
	return tok_is_kw(t, tok_len(t, (size_t)(p - t)));
}

/* Fixed form: "Birthday <name words>" or "Anniversary <name words>", words separated by one blank,
 * separators and possessives dropped, "of"/"happy" kept as name words only when not next to the
 * keyword. Never longer than the input (each word kept had a separator before or after it). */
int Normalize_BirthdayOrAnnvrsrySubject(char *szSubject, int bOnlyDetect)
{
	const char *kw = NULL;
	const char *p;
	int prevKw = 0;
	Buf b = { 0 };
	if (!szSubject)
		return 0;
	for (p = szSubject; *p;) {
		const char *t;
		size_t n;
		while (*p && is_sep((unsigned char)*p))
			p++;
		t = p;
		while (*p && !is_sep((unsigned char)*p))
			p++;
		n = tok_len(t, (size_t)(p - t));
		if (n && tok_is(t, n, "birthday")) {
			kw = "Birthday";
			break;
		}
		if (n && tok_is(t, n, "anniversary")) {
			kw = "Anniversary";
			break;
		}
	}
	if (!kw)
		return 0;
	if (bOnlyDetect)
		return 1;
	buf_str(&b, kw);
	for (p = szSubject; *p;) {
		const char *t;
		size_t n;
		while (*p && is_sep((unsigned char)*p))
			p++;
		t = p;
		while (*p && !is_sep((unsigned char)*p))
			p++;
		n = tok_len(t, (size_t)(p - t));
		if (!n)
			continue;
		if (tok_is_kw(t, n) || ((tok_is(t, n, "of") || tok_is(t, n, "happy")) && (prevKw || next_is_kw(p)))) {
			prevKw = tok_is_kw(t, n);
			continue;
		}
		prevKw = 0;
		buf_chr(&b, ' ');
		buf_add(&b, t, n);
	}
	if (b.n <= strlen(szSubject))
		memcpy(szSubject, b.p, b.n + 1);
	free(b.p);
	return 1;
}

/* ---- virtual properties ---- */
static int item_is(const char *msgClass, const char *cls)
{
	size_t n = strlen(cls);
	return msgClass && istarts(msgClass, cls) && (msgClass[n] == 0 || msgClass[n] == '.');
}

static int allday_like(MapiObj *it, int bUseProp)
{
	char *s;
	int like = 0;
	if (bUseProp) {
		s = rd_named(it, GUID_APPOINTMENT, LID_APPT_ALLDAY, NULL, PT_BOOLEAN);
		like = s && (strcmp(s, "1") == 0 || strieq(s, "true"));
		free(s);
	}
	if (!like) {
		s = rd_named(it, GUID_APPOINTMENT, LID_APPT_DURATION, NULL, PT_LONG);
		if (s) {
			long d = strtol(s, NULL, 10);
			like = d > 0 && d % 1440 == 0;
		}
		free(s);
	}
	return like;
}

int Appointment_AllDayEventLike(void *lpItem, int *pbAllDayEventLike, int bUseAllDayEventProp)
{
	if (!lpItem || !pbAllDayEventLike)
		return HR_E_INVALIDARG;
	*pbAllDayEventLike = allday_like((MapiObj *)lpItem, bUseAllDayEventProp) ? 1 : 0;
	return HR_OK;
}

static char *subject_dr(MapiObj *it, const char *msgClass)
{
	char *s = rd_tag(it, PR_SUBJECT), *r;
	const char *p = s;
	static const char *const prefixes[] = { "re:", "fwd:", "fw:", "aw:", "wg:" };
	if (!s)
		return NULL;
	if (item_is(msgClass, "IPM.Note") || item_is(msgClass, "IPM.Post")) {
		int again = 1;
		while (again) {
			size_t i;
			again = 0;
			while (isws((unsigned char)*p))
				p++;
			for (i = 0; i < sizeof prefixes / sizeof prefixes[0]; i++)
				if (istarts(p, prefixes[i])) {
					p += strlen(prefixes[i]);
					again = 1;
					break;
				}
		}
	}
	r = xstrdup(p);
	free(s);
	Normalize_BirthdayOrAnnvrsrySubject(r, 0);
	s = norm_text(r);
	free(r);
	return s;
}

static char *read_virtual(MapiObj *it, int id)
{
	char *s, *cls;
	switch (id) {
	case VP_SUBJECT_DR:
		cls = rd_tag(it, PR_MESSAGE_CLASS);
		s = subject_dr(it, cls);
		free(cls);
		return s;
	case VP_START_DR:
		s = rd_named(it, GUID_APPOINTMENT, LID_APPT_START, NULL, PT_SYSTIME);
		return (s && allday_like(it, 1)) ? date_part(s) : s;
	case VP_ALLDAY_LIKE:
		return xstrdup(allday_like(it, 1) ? "1" : "0");
	case VP_ANY_EMAIL:
		return set_emails(it);
	case VP_PHONE_PERSONALS:
		return set_phones(it, F_PHONES_PERSONAL, NFIELDS(F_PHONES_PERSONAL));
	case VP_PHONE_BUSINESSES:
		return set_phones(it, F_PHONES_BUSINESS, NFIELDS(F_PHONES_BUSINESS));
	case VP_PHONE_UNIVERSALS:
		return set_phones(it, F_PHONES_UNIVERSAL, NFIELDS(F_PHONES_UNIVERSAL));
	case VP_ANY_ADDRESS:
		return set_addresses(it);
	case VP_BIRTHDAY_DR:
		return date_part(rd_tag(it, PR_BIRTHDAY));
	}
	return NULL;
}

/* =====================================================================================
 * Duplicate search
 * ===================================================================================== */
typedef struct {
	char *key;
	char *guid;
	char *name;   /* string id of a named property */
	int tag, nID, type, iface;
	int selected;
	int cmpMethod, group;
	int virt;     /* id in STR_CLPROPEX_GUID, or 0 */
} SProp;

typedef struct {
	char *msgClass, *subject, *duration, *first, *last, *company, *taskStart, *taskDue;
	char *emails, *addresses, *phonesPersonal, *birthday;
	int hasBody;
} SExtra;

typedef struct {
	char *eid, *sid;
	char **val;       /* compared value of each selected property, NULL when empty */
	long filled, totlen, size;
	char *created, *modified;
	SExtra x;
	int group;        /* index in groups, -1 when not grouped */
} SItem;

typedef struct {
	int *members;     /* item indexes in the order they joined */
	int n, cap;
	int orig;
	int *dups;        /* duplicates in their reported order */
	int ndups;
	int pubOrig;      /* original as last reported by Build, -1 if never */
	int pubCount;     /* duplicates reported so far */
} SGroup;

typedef struct { int type, orig, dup, index; } SChange;

typedef struct {
	MapiObj *session;
	SProp *props;
	int nProps;
	int origDef, algorithm, useGroups;
	int ex[10];
	int anyEx;
	SItem *items;
	int nItems, capItems;
	SGroup *groups;
	int nGroups, capGroups;
	SChange *changes;
	int nChanges, capChanges;
	int *listed;      /* index of the k-th group that has duplicates -> group */
	int nListed;
} SSearch;

/* The layouts src/CCompareLib.cs marshals. */
typedef struct {
	uint16_t *swKey;
	uint16_t *swName;
	int bDefault;
	int nTag;
	char *sGUID;
	int nID;
	uint16_t *swID;
	int nType;
	int nInterface;
	uint32_t nPropUsage;
	uint32_t nCmpMethod;
	int nCmpGroup;
} TComparyProp;

typedef struct {
	int cValues;
	TComparyProp *lpValues;
} TComparyProps;

typedef struct {
	int dwDefinition;
	/* the other fields are never set by the caller */
} TOriginalDefinition;

static SProp *props_copy(const TComparyProps *lpProps, int *pn)
{
	SProp *r;
	int i, n = (lpProps && lpProps->lpValues) ? lpProps->cValues : 0;
	*pn = n;
	r = (SProp *)calloc((size_t)(n ? n : 1), sizeof(SProp));
	for (i = 0; i < n; i++) {
		const TComparyProp *s = &lpProps->lpValues[i];
		SProp *d = &r[i];
		d->key = utf16_to_utf8(s->swKey);
		d->guid = xstrdup(s->sGUID);
		d->name = s->swID ? utf16_to_utf8(s->swID) : NULL;
		d->tag = s->nTag;
		d->nID = s->nID;
		d->type = s->nType;
		d->iface = s->nInterface;
		d->selected = s->nPropUsage != 0;
		d->cmpMethod = (int)s->nCmpMethod;
		d->group = s->nCmpGroup;
		if (!d->tag && d->guid && strieq(d->guid, GUID_CLPROPEX))
			d->virt = d->nID;
	}
	return r;
}

static void props_free(SProp *p, int n)
{
	int i;
	for (i = 0; i < n; i++) {
		free(p[i].key);
		free(p[i].guid);
		free(p[i].name);
	}
	free(p);
}

static int prop_type(const SProp *p)
{
	if (p->tag)
		return p->tag & 0xFFFF;
	switch (p->virt) {
	case VP_START_DR:
	case VP_BIRTHDAY_DR:
		return PT_SYSTIME;
	case VP_ALLDAY_LIKE:
		return PT_BOOLEAN;
	}
	return p->type;
}

static int prop_is_set(const SProp *p)
{
	return p->virt >= VP_ANY_EMAIL && p->virt <= VP_ANY_ADDRESS;
}

static char *read_prop(MapiObj *it, const SProp *p)
{
	if (p->virt)
		return read_virtual(it, p->virt);
	if (p->tag)
		return rd_tag(it, p->tag);
	if (!p->guid)
		return NULL;
	return rd_named(it, p->guid, p->nID, p->nID ? NULL : p->name, p->type);
}

/* The value a selected property is compared by. */
static char *compare_value(const SSearch *S, const SProp *p, const char *raw)
{
	if (!raw)
		return NULL;
	if (p->virt)
		return xstrdup(raw);
	if (prop_type(p) & MV_FLAG) {
		StrList l = { 0 };
		const char *q = raw;
		while (*q) {
			const char *e = strchr(q, '\n');
			size_t n = e ? (size_t)(e - q) : strlen(q);
			char *one = (char *)malloc(n + 1);
			memcpy(one, q, n);
			one[n] = 0;
			if (S->algorithm == ALG_SIMILAR) {
				sl_add(&l, norm_text(one));
				free(one);
			} else
				sl_add(&l, nonempty(one));
			if (!e)
				break;
			q = e + 1;
		}
		return sl_join_free(&l);
	}
	if (S->algorithm == ALG_SIMILAR && (prop_type(p) == PT_UNICODE || prop_type(p) == 0x001E))
		return norm_text(raw);
	return xstrdup(raw);
}

static void read_extra(MapiObj *it, SExtra *x)
{
	char *body;
	x->msgClass = rd_tag(it, PR_MESSAGE_CLASS);
	x->subject = rd_tag(it, PR_SUBJECT);
	body = rd_tag(it, PR_BODY);
	x->hasBody = body != NULL;
	free(body);
	if (item_is(x->msgClass, "IPM.Appointment"))
		x->duration = rd_named(it, GUID_APPOINTMENT, LID_APPT_DURATION, NULL, PT_LONG);
	else if (item_is(x->msgClass, "IPM.Activity"))
		x->duration = rd_named(it, GUID_JOURNAL, LID_JRNL_DURATION, NULL, PT_LONG);
	else if (item_is(x->msgClass, "IPM.Task")) {
		x->taskStart = date_part(rd_named(it, GUID_TASK, LID_TASK_START, NULL, PT_SYSTIME));
		x->taskDue = date_part(rd_named(it, GUID_TASK, LID_TASK_DUE, NULL, PT_SYSTIME));
	} else if (item_is(x->msgClass, "IPM.Contact")) {
		char *s;
		s = rd_tag(it, PR_GIVEN_NAME);
		x->first = norm_text(s);
		free(s);
		s = rd_tag(it, PR_SURNAME);
		x->last = norm_text(s);
		free(s);
		s = rd_tag(it, PR_COMPANY_NAME);
		x->company = norm_text(s);
		free(s);
		x->emails = set_emails(it);
		x->addresses = set_addresses(it);
		x->phonesPersonal = set_phones(it, F_PHONES_PERSONAL, NFIELDS(F_PHONES_PERSONAL));
		x->birthday = date_part(rd_tag(it, PR_BIRTHDAY));
	}
}

static void extra_free(SExtra *x)
{
	free(x->msgClass);
	free(x->subject);
	free(x->duration);
	free(x->first);
	free(x->last);
	free(x->company);
	free(x->taskStart);
	free(x->taskDue);
	free(x->emails);
	free(x->addresses);
	free(x->phonesPersonal);
	free(x->birthday);
}

void *Search_Create2(void *lpSession, const TComparyProps *lpProps, const TOriginalDefinition *od,
	int nCompareAlgorithm, int bUseCmpGroups, const int *lpExceptions, int cExceptions)
{
	SSearch *S;
	int i, nSel = 0;
	MapiObj *session = session_take(lpSession);
	if (!session) {
		log_err("Search_Create2: no session");
		return NULL;
	}
	S = (SSearch *)calloc(1, sizeof(SSearch));
	S->session = session;
	S->props = props_copy(lpProps, &S->nProps);
	S->origDef = od ? od->dwDefinition : OD_MOSTFILLED;
	S->algorithm = nCompareAlgorithm;
	S->useGroups = bUseCmpGroups != 0;
	for (i = 0; lpExceptions && i < cExceptions; i++)
		if (lpExceptions[i] > 0 && lpExceptions[i] < 10) {
			S->ex[lpExceptions[i]] = 1;
			S->anyEx = 1;
		}
	for (i = 0; i < S->nProps; i++)
		nSel += S->props[i].selected;
	log_info("Search_Create2: %d properties (%d selected), algorithm=%d, original=%d, groups=%d, exceptions=%d",
		S->nProps, nSel, S->algorithm, S->origDef, S->useGroups, cExceptions);
	return S;
}

static int subject_prop(const SProp *p)
{
	return p->tag == PR_SUBJECT || p->virt == VP_SUBJECT_DR;
}

static int prop_equal(const SSearch *S, const SProp *p, const char *a, const char *b)
{
	if (!a || !b)
		return a == b;
	if (prop_type(p) == PT_SYSTIME && (p->cmpMethod == CM_SYSTIME_APPROX24H || p->cmpMethod == CM_SYSTIME_APPROX10M)) {
		long long ta, tb, d;
		if (parse_time(a, &ta) && parse_time(b, &tb)) {
			d = ta > tb ? ta - tb : tb - ta;
			return d <= (p->cmpMethod == CM_SYSTIME_APPROX24H ? 86400 : 600);
		}
	}
	if (prop_is_set(p))
		return sets_share(a, b, p->virt >= VP_PHONE_PERSONALS && p->virt <= VP_PHONE_UNIVERSALS);
	(void)S;
	return strcmp(a, b) == 0;
}

/* Exceptions 1 and 9: when they apply, the subject is decided by the durations. */
static int subject_by_duration(const SSearch *S, const SItem *a, const SItem *b)
{
	if (S->ex[EX_APNT_SUBJECT] && item_is(a->x.msgClass, "IPM.Appointment") && item_is(b->x.msgClass, "IPM.Appointment")
		&& (!a->x.subject || !b->x.subject))
		return 1;
	if (S->ex[EX_JRNL_SUBJECT_EMPTY_BOTH] && item_is(a->x.msgClass, "IPM.Activity") && item_is(b->x.msgClass, "IPM.Activity")
		&& !a->x.subject && !b->x.subject && !a->x.hasBody && !b->x.hasBody)
		return 1;
	return 0;
}

static int subject_empty_vs_body(const SItem *a, const SItem *b)
{
	return (!a->x.subject && a->x.hasBody && b->x.subject) || (!b->x.subject && b->x.hasBody && a->x.subject);
}

/* The exceptions that forbid a pair (2-8). */
static int vetoed(const SSearch *S, const SItem *a, const SItem *b)
{
	const SExtra *x = &a->x, *y = &b->x;
	int contacts = item_is(x->msgClass, "IPM.Contact") && item_is(y->msgClass, "IPM.Contact");
	if (contacts) {
		int persA = x->first || x->last, persB = y->first || y->last;
		int compA = !persA && x->company, compB = !persB && y->company;
		if (S->ex[EX_CONT_COMPANY_CONTACT] && ((compA && persB) || (compB && persA)))
			return EX_CONT_COMPANY_CONTACT;
		if (S->ex[EX_CONT_FIRSTLAST_ON_DIFF_SIDES] &&
			((x->first && x->last && !y->first && y->last) || (y->first && y->last && !x->first && x->last)))
			return EX_CONT_FIRSTLAST_ON_DIFF_SIDES;
		/* persons whose first or last names differ are not the same contact (other groups aside) */
		if (S->ex[EX_CONT_FIRSTLAST] && ((x->first && y->first && strcmp(x->first, y->first) != 0) ||
			(x->last && y->last && strcmp(x->last, y->last) != 0)))
			return EX_CONT_FIRSTLAST;
	}
	if (S->ex[EX_TASK_SUBJECT_EMPTY_ONE_SIDE] && item_is(x->msgClass, "IPM.Task") && item_is(y->msgClass, "IPM.Task") &&
		subject_empty_vs_body(a, b))
		return EX_TASK_SUBJECT_EMPTY_ONE_SIDE;
	if (S->ex[EX_TASK_START_DUE_DIFF_SIDES] && item_is(x->msgClass, "IPM.Task") && item_is(y->msgClass, "IPM.Task") &&
		((x->taskStart && !x->taskDue && y->taskDue && !y->taskStart && !streq(x->taskStart, y->taskDue)) ||
		 (y->taskStart && !y->taskDue && x->taskDue && !x->taskStart && !streq(y->taskStart, x->taskDue))))
		return EX_TASK_START_DUE_DIFF_SIDES;
	if (S->ex[EX_MAIL_SUBJECT_EMPTY_ONE_SIDE] && item_is(x->msgClass, "IPM.Post") && item_is(y->msgClass, "IPM.Post") &&
		subject_empty_vs_body(a, b))
		return EX_MAIL_SUBJECT_EMPTY_ONE_SIDE;
	if (S->ex[EX_JRNL_SUBJECT_EMPTY_ONE_SIDE] && item_is(x->msgClass, "IPM.Activity") && item_is(y->msgClass, "IPM.Activity") &&
		subject_empty_vs_body(a, b))
		return EX_JRNL_SUBJECT_EMPTY_ONE_SIDE;
	return 0;
}

static int is_name_prop(const SProp *p)
{
	return p->tag == PR_GIVEN_NAME || p->tag == PR_SURNAME;
}

/* Exceptions 2 and 4 on the properties of one group that matched: a match by Company alone does not
 * count when one of the contacts is a person; a match by First or Last name counts, unless both
 * agree, only with one shared e-mail, address, personal phone or birthday. */
static int group_counts(const SSearch *S, const SItem *a, const SItem *b, int hasCompany, int hasName)
{
	const SExtra *x = &a->x, *y = &b->x;
	int persA, persB;
	if (!item_is(x->msgClass, "IPM.Contact") || !item_is(y->msgClass, "IPM.Contact"))
		return 1;
	persA = x->first || x->last;
	persB = y->first || y->last;
	if (S->ex[EX_CONT_COMPANY_CONTACT] && hasCompany && !hasName && (persA || persB))
		return 0;
	if (S->ex[EX_CONT_FIRSTLAST] && hasName && !(x->first && x->last && streq(x->first, y->first) && streq(x->last, y->last)))
		return sets_share(x->emails, y->emails, 0) || sets_share(x->addresses, y->addresses, 0) ||
			sets_share(x->phonesPersonal, y->phonesPersonal, 1) || (x->birthday && streq(x->birthday, y->birthday));
	return 1;
}

/* Without groups: every selected property equal, one of them non-empty. With groups: every selected
 * property of some group equal, one of them non-empty. Then the exceptions. */
static int items_match(const SSearch *S, const SItem *a, const SItem *b)
{
	int i, k, g, nGroupIds = 0, matched = 0;
	int groupIds[64];
	int byDuration = S->anyEx && subject_by_duration(S, a, b);
	int *eq = (int *)malloc(sizeof(int) * (size_t)(S->nProps + 1));
	int *ne = (int *)malloc(sizeof(int) * (size_t)(S->nProps + 1));
	for (i = 0, k = 0; i < S->nProps; i++) {
		const SProp *p = &S->props[i];
		if (!p->selected)
			continue;
		if (byDuration && subject_prop(p)) {
			eq[i] = streq(a->x.duration, b->x.duration);
			ne[i] = a->x.duration || b->x.duration;
		} else {
			eq[i] = prop_equal(S, p, a->val[k], b->val[k]);
			ne[i] = a->val[k] || b->val[k];
		}
		k++;
		if (S->useGroups) {
			for (g = 0; g < nGroupIds && groupIds[g] != p->group; g++)
				;
			if (g == nGroupIds && nGroupIds < 64)
				groupIds[nGroupIds++] = p->group;
		}
	}
	if (!S->useGroups)
		nGroupIds = 1;
	for (g = 0; g < nGroupIds && !matched; g++) {
		int all = 1, any = 0, hasCompany = 0, hasName = 0;
		for (i = 0; i < S->nProps; i++) {
			const SProp *p = &S->props[i];
			if (!p->selected || (S->useGroups && p->group != groupIds[g]))
				continue;
			all &= eq[i];
			any |= ne[i];
			hasCompany |= p->tag == PR_COMPANY_NAME;
			hasName |= is_name_prop(p);
		}
		matched = all && any && (!S->anyEx || group_counts(S, a, b, hasCompany, hasName));
	}
	free(eq);
	free(ne);
	if (matched && S->anyEx && vetoed(S, a, b))
		matched = 0;
	return matched;
}

/* Is item a a better original than item b (strictly)? */
static int better_original(const SSearch *S, const SItem *a, const SItem *b)
{
	switch (S->origDef) {
	case OD_OLDEST:
		if (!a->created || !b->created)
			return a->created && !b->created;
		return strcmp(a->created, b->created) < 0;
	case OD_LONGERVALUES:
		return a->totlen > b->totlen;
	case OD_LASTMODIFIED:
		if (!a->modified || !b->modified)
			return a->modified && !b->modified;
		return strcmp(a->modified, b->modified) > 0;
	case OD_LARGEST:
		return a->size > b->size;
	default:
		/* MostFilled, and the definitions with no rule of their own */
		return a->filled > b->filled;
	}
}

static void group_add_member(SGroup *g, int item)
{
	if (g->n == g->cap) {
		g->cap = g->cap ? g->cap * 2 : 4;
		g->members = (int *)realloc(g->members, sizeof(int) * (size_t)g->cap);
		g->dups = (int *)realloc(g->dups, sizeof(int) * (size_t)g->cap);
	}
	g->members[g->n++] = item;
}

/* Picks the original (first added wins a tie); keeps the reported order of the duplicates while the
 * original stays, otherwise lists them in the order they joined. */
static void group_settle(const SSearch *S, SGroup *g, int newItem)
{
	int i, best = g->members[0];
	for (i = 1; i < g->n; i++)
		if (better_original(S, &S->items[g->members[i]], &S->items[best]))
			best = g->members[i];
	if (best == g->orig && newItem >= 0) {
		g->dups[g->ndups++] = newItem;
		return;
	}
	g->orig = best;
	g->ndups = 0;
	for (i = 0; i < g->n; i++)
		if (g->members[i] != best)
			g->dups[g->ndups++] = g->members[i];
}

int Search_Add(void *hSearch, const char *lpszEntryID, const char *lpszStoreID, int *lpbDuplicate, int nPriority)
{
	SSearch *S = (SSearch *)hSearch;
	MapiObj *it;
	SItem *item;
	int i, k, idx;
	(void)nPriority;
	if (lpbDuplicate)
		*lpbDuplicate = 0;
	if (!S || !lpszEntryID)
		return 0;
	it = S->session->v->OpenItem(S->session, lpszEntryID, lpszStoreID);
	if (!it) {
		log_err("Search_Add: cannot open %s", lpszEntryID);
		return 0;
	}
	if (S->nItems == S->capItems) {
		S->capItems = S->capItems ? S->capItems * 2 : 64;
		S->items = (SItem *)realloc(S->items, sizeof(SItem) * (size_t)S->capItems);
	}
	idx = S->nItems;
	item = &S->items[idx];
	memset(item, 0, sizeof *item);
	item->eid = xstrdup(lpszEntryID);
	item->sid = xstrdup(lpszStoreID ? lpszStoreID : "");
	item->group = -1;
	item->val = (char **)calloc((size_t)(S->nProps + 1), sizeof(char *));
	for (i = 0, k = 0; i < S->nProps; i++) {
		const SProp *p = &S->props[i];
		char *raw = read_prop(it, p);
		if (raw) {
			item->filled++;
			if ((prop_type(p) & ~MV_FLAG) == PT_UNICODE)
				item->totlen += (long)strlen(raw);
		}
		if (p->selected)
			item->val[k++] = compare_value(S, p, raw);
		free(raw);
	}
	if (S->origDef == OD_OLDEST)
		item->created = rd_tag(it, PR_CREATION_TIME);
	else if (S->origDef == OD_LASTMODIFIED)
		item->modified = rd_tag(it, PR_LAST_MODIFICATION_TIME);
	else if (S->origDef == OD_LARGEST)
		item->size = rd_long(it, PR_MESSAGE_SIZE, NULL);
	if (S->anyEx)
		read_extra(it, &item->x);
	it->v->Release(it);
	S->nItems++;

	/* a group whose original matches, else an ungrouped item that matches */
	for (i = 0; i < S->nGroups; i++) {
		SGroup *g = &S->groups[i];
		if (g->n && items_match(S, &S->items[g->orig], item)) {
			group_add_member(g, idx);
			item->group = i;
			group_settle(S, g, idx);
			if (lpbDuplicate)
				*lpbDuplicate = 1;
			return 1;
		}
	}
	for (i = 0; i < idx; i++) {
		SItem *other = &S->items[i];
		if (other->group < 0 && items_match(S, other, item)) {
			SGroup *g;
			if (S->nGroups == S->capGroups) {
				S->capGroups = S->capGroups ? S->capGroups * 2 : 16;
				S->groups = (SGroup *)realloc(S->groups, sizeof(SGroup) * (size_t)S->capGroups);
			}
			g = &S->groups[S->nGroups];
			memset(g, 0, sizeof *g);
			g->orig = -1;
			g->pubOrig = -1;
			group_add_member(g, i);
			group_add_member(g, idx);
			other->group = item->group = S->nGroups++;
			group_settle(S, g, -1);
			if (lpbDuplicate)
				*lpbDuplicate = 1;
			return 1;
		}
	}
	return 1;
}

static void change_add(SSearch *S, int type, int orig, int dup, int index)
{
	SChange *c;
	if (S->nChanges == S->capChanges) {
		S->capChanges = S->capChanges ? S->capChanges * 2 : 16;
		S->changes = (SChange *)realloc(S->changes, sizeof(SChange) * (size_t)S->capChanges);
	}
	c = &S->changes[S->nChanges++];
	c->type = type;
	c->orig = orig;
	c->dup = dup;
	c->index = index;
}

/* The changes since the previous Build, in the order CFoundGroups.Update applies them: a new group
 * is OriginalAdd + its DuplicateAdds (ascending index); a new original is OriginalRemove(old) +
 * OriginalAdd(new) + a DuplicateAdd for every member; new duplicates of a kept original are
 * DuplicateAdds at the next indexes. */
int Search_Build(void *hSearch)
{
	SSearch *S = (SSearch *)hSearch;
	int i, j;
	if (!S)
		return 0;
	S->nChanges = 0;
	S->nListed = 0;
	free(S->listed);
	S->listed = (int *)malloc(sizeof(int) * (size_t)(S->nGroups + 1));
	for (i = 0; i < S->nGroups; i++) {
		SGroup *g = &S->groups[i];
		if (g->ndups == 0)
			continue;
		S->listed[S->nListed++] = i;
		if (g->pubOrig == g->orig) {
			for (j = g->pubCount; j < g->ndups; j++)
				change_add(S, SBC_DUPLICATE_ADD, g->orig, g->dups[j], j);
		} else {
			if (g->pubOrig >= 0)
				change_add(S, SBC_ORIGINAL_REMOVE, g->pubOrig, -1, 0);
			change_add(S, SBC_ORIGINAL_ADD, g->orig, -1, 0);
			for (j = 0; j < g->ndups; j++)
				change_add(S, SBC_DUPLICATE_ADD, g->orig, g->dups[j], j);
		}
		g->pubOrig = g->orig;
		g->pubCount = g->ndups;
	}
	log_info("Search_Build: %d items, %d groups, %d changes", S->nItems, S->nListed, S->nChanges);
	return S->nChanges;
}

int Search_GetBuildChange(void *hSearch, int index, int *nType, const char **ppOriginalEntryID,
	const char **ppOriginalStoreID, const char **ppDuplicateEntryID, const char **ppDuplicateStoreID,
	int *nDuplicateIndex)
{
	SSearch *S = (SSearch *)hSearch;
	const SChange *c;
	if (!S || index < 0 || index >= S->nChanges)
		return 0;
	c = &S->changes[index];
	*nType = c->type;
	*ppOriginalEntryID = S->items[c->orig].eid;
	*ppOriginalStoreID = S->items[c->orig].sid;
	*ppDuplicateEntryID = c->dup >= 0 ? S->items[c->dup].eid : NULL;
	*ppDuplicateStoreID = c->dup >= 0 ? S->items[c->dup].sid : NULL;
	*nDuplicateIndex = c->index;
	return 1;
}

static const SGroup *listed_group(const SSearch *S, int iOriginal)
{
	if (!S || !S->listed || iOriginal < 0 || iOriginal >= S->nListed)
		return NULL;
	return &S->groups[S->listed[iOriginal]];
}

int Search_GetOriginalCount(void *hSearch)
{
	SSearch *S = (SSearch *)hSearch;
	return S ? S->nListed : 0;
}

int Search_GetDuplicateCount(void *hSearch, int iOriginal)
{
	const SGroup *g = listed_group((SSearch *)hSearch, iOriginal);
	return g ? g->pubCount : 0;
}

/* Two-call protocol: with a NULL buffer only the size (NUL included) is given. */
static void give_ids(const SItem *it, char *lpEntryID, int *lpcbEntryID, char *lpStoreID, int *lpcbStoreID)
{
	int ne = it ? (int)strlen(it->eid) + 1 : 1, ns = it ? (int)strlen(it->sid) + 1 : 1;
	if (lpEntryID && lpcbEntryID && *lpcbEntryID >= ne)
		memcpy(lpEntryID, it ? it->eid : "", (size_t)ne);
	if (lpStoreID && lpcbStoreID && *lpcbStoreID >= ns)
		memcpy(lpStoreID, it ? it->sid : "", (size_t)ns);
	if (lpcbEntryID)
		*lpcbEntryID = ne;
	if (lpcbStoreID)
		*lpcbStoreID = ns;
}

void Search_GetOriginal(void *hSearch, int iOriginal, char *lpEntryID, int *lpcbEntryID, char *lpStoreID, int *lpcbStoreID)
{
	SSearch *S = (SSearch *)hSearch;
	const SGroup *g = listed_group(S, iOriginal);
	give_ids(g ? &S->items[g->pubOrig] : NULL, lpEntryID, lpcbEntryID, lpStoreID, lpcbStoreID);
}

void Search_GetDuplicate(void *hSearch, int iOriginal, int iDuplicate, char *lpEntryID, int *lpcbEntryID,
	char *lpStoreID, int *lpcbStoreID)
{
	SSearch *S = (SSearch *)hSearch;
	const SGroup *g = listed_group(S, iOriginal);
	const SItem *it = (g && iDuplicate >= 0 && iDuplicate < g->pubCount) ? &S->items[g->dups[iDuplicate]] : NULL;
	give_ids(it, lpEntryID, lpcbEntryID, lpStoreID, lpcbStoreID);
}

void Search_Delete(void *hSearch)
{
	SSearch *S = (SSearch *)hSearch;
	int i, k;
	if (!S)
		return;
	log_info("Search_Delete: %d items, %d groups", S->nItems, S->nListed);
	for (i = 0; i < S->nItems; i++) {
		SItem *it = &S->items[i];
		for (k = 0; k < S->nProps; k++)
			free(it->val[k]);
		free(it->val);
		free(it->eid);
		free(it->sid);
		free(it->created);
		free(it->modified);
		extra_free(&it->x);
	}
	for (i = 0; i < S->nGroups; i++) {
		free(S->groups[i].members);
		free(S->groups[i].dups);
	}
	free(S->items);
	free(S->groups);
	free(S->changes);
	free(S->listed);
	props_free(S->props, S->nProps);
	S->session->v->Release(S->session);
	free(S);
}

/* =====================================================================================
 * Attachment and photo matrix
 * ===================================================================================== */
typedef struct {
	int num, type, size, photo;
	char *display, *filename, *path, *digest;
} MAttach;

typedef struct {
	char *eid, *sid;
	MAttach *att;
	int nAtt;
} MRow;

typedef struct { int row, att; } MCell;

typedef struct {
	MCell *cells;  /* one per row at most, by ascending row */
	int n;
} MCol;

typedef struct {
	MapiObj *session;
	int flags;
	int nProps;
	MRow *rows;
	int nRows;
	MCol *cols, *photoCols;
	int nCols, nPhotoCols;
} MMatrix;

/* TAttachInfo_ of src/CCompareLib.cs */
typedef struct {
	const char *sOwnerEntryID;
	const char *sOwnerStoreID;
	int nNum;
	int nType;
	int nSize;
	const char *sDisplayName;
	const char *sFilename;
	const char *sPathName;
} TAttachInfo_;

void *CmpMatrix_CreateEx(void *lpSession, const TComparyProps *lpProps, int nFlags)
{
	MMatrix *M;
	MapiObj *session = session_take(lpSession);
	if (!session) {
		log_err("CmpMatrix_CreateEx: no session");
		return NULL;
	}
	M = (MMatrix *)calloc(1, sizeof(MMatrix));
	M->session = session;
	M->flags = nFlags;
	M->nProps = lpProps ? lpProps->cValues : 0;
	return M;
}

/* "number \t type \t size \t photo \t display \t file \t path \t digest" */
static int parse_attach(char *line, MAttach *a)
{
	char *f[8];
	int n = 0;
	char *p = line;
	memset(a, 0, sizeof *a);
	while (n < 8) {
		f[n++] = p;
		p = strchr(p, '\t');
		if (!p)
			break;
		*p++ = 0;
	}
	while (n < 8)
		f[n++] = "";
	a->num = atoi(f[0]);
	a->type = atoi(f[1]);
	a->size = atoi(f[2]);
	a->photo = atoi(f[3]) != 0;
	a->display = xstrdup(f[4]);
	a->filename = xstrdup(f[5]);
	a->path = xstrdup(f[6]);
	a->digest = xstrdup(f[7]);
	return a->num != 0;
}

int CmpMatrix_Add(void *hCmpMatrix, const char *lpEntryID, const char *lpStoreID)
{
	MMatrix *M = (MMatrix *)hCmpMatrix;
	MapiObj *it;
	MRow *r;
	int i, n;
	if (!M || !lpEntryID)
		return 0;
	it = M->session->v->OpenItem(M->session, lpEntryID, lpStoreID);
	if (!it)
		it = M->session->v->OpenItem(M->session, lpEntryID, NULL);
	if (!it) {
		log_err("CmpMatrix_Add: cannot open %s", lpEntryID);
		return 0;
	}
	M->rows = (MRow *)realloc(M->rows, sizeof(MRow) * (size_t)(M->nRows + 1));
	r = &M->rows[M->nRows++];
	r->eid = xstrdup(lpEntryID);
	r->sid = xstrdup(lpStoreID ? lpStoreID : "");
	n = it->v->GetAttachmentCount(it);
	r->att = (MAttach *)calloc((size_t)(n > 0 ? n : 1), sizeof(MAttach));
	r->nAtt = 0;
	for (i = 1; i <= n; i++) {
		char *line = it->v->GetAttachmentInfo(it, i);
		if (line && parse_attach(line, &r->att[r->nAtt]))
			r->nAtt++;
		free(line);
	}
	it->v->Release(it);
	return 1;
}

static int attach_equal(const MAttach *a, const MAttach *b)
{
	if (a->type != b->type || a->photo != b->photo)
		return 0;
	if (a->photo)
		return a->size == b->size && streq(a->digest, b->digest);
	switch (a->type) {
	case 4: /* olByReference */
		return strieq(a->path, b->path);
	case 5: /* olEmbeddeditem: compared by the digest of its subject */
		return streq(a->digest, b->digest);
	default:
		return strieq(a->filename, b->filename) && a->size == b->size && streq(a->digest, b->digest);
	}
}

static void matrix_free_cols(MCol *c, int n)
{
	int i;
	for (i = 0; i < n; i++)
		free(c[i].cells);
	free(c);
}

/* Each attachment joins the first equal column that has no cell of its row yet, else opens one. */
void CmpMatrix_BuildAttachMatrix(void *hCmpMatrix)
{
	MMatrix *M = (MMatrix *)hCmpMatrix;
	int r, a, c;
	if (!M)
		return;
	matrix_free_cols(M->cols, M->nCols);
	matrix_free_cols(M->photoCols, M->nPhotoCols);
	M->cols = M->photoCols = NULL;
	M->nCols = M->nPhotoCols = 0;
	for (r = 0; r < M->nRows; r++)
		for (a = 0; a < M->rows[r].nAtt; a++) {
			const MAttach *at = &M->rows[r].att[a];
			int photo = at->photo && (M->flags & ECM_INCLUDE_ITEM_PHOTO);
			MCol **cols = photo ? &M->photoCols : &M->cols;
			int *nCols = photo ? &M->nPhotoCols : &M->nCols;
			MCol *col = NULL;
			for (c = 0; c < *nCols && !col; c++) {
				MCol *k = &(*cols)[c];
				const MCell *first = &k->cells[0];
				if (k->cells[k->n - 1].row != r && attach_equal(&M->rows[first->row].att[first->att], at))
					col = k;
			}
			if (!col) {
				*cols = (MCol *)realloc(*cols, sizeof(MCol) * (size_t)(*nCols + 1));
				col = &(*cols)[(*nCols)++];
				col->cells = NULL;
				col->n = 0;
			}
			col->cells = (MCell *)realloc(col->cells, sizeof(MCell) * (size_t)(col->n + 1));
			col->cells[col->n].row = r;
			col->cells[col->n].att = a;
			col->n++;
		}
	log_info("CmpMatrix_BuildAttachMatrix: %d items, %d attachments, %d photos", M->nRows, M->nCols, M->nPhotoCols);
}

int CmpMatrix_AttachCount(void *hCmpMatrix)
{
	return hCmpMatrix ? ((MMatrix *)hCmpMatrix)->nCols : 0;
}

int CmpMatrix_PhotoAttachCount(void *hCmpMatrix)
{
	return hCmpMatrix ? ((MMatrix *)hCmpMatrix)->nPhotoCols : 0;
}

static int matrix_info(MMatrix *M, MCol *cols, int nCols, int nAttach, TAttachInfo_ *pInfo, int nEqualAttach)
{
	const MCol *col;
	const MRow *row;
	const MAttach *a;
	if (!M || !pInfo || nAttach < 0 || nAttach >= nCols)
		return 0;
	col = &cols[nAttach];
	if (nEqualAttach < 0 || nEqualAttach >= col->n)
		return 0;
	row = &M->rows[col->cells[nEqualAttach].row];
	a = &row->att[col->cells[nEqualAttach].att];
	pInfo->sOwnerEntryID = row->eid;
	pInfo->sOwnerStoreID = row->sid;
	pInfo->nNum = a->num;
	pInfo->nType = a->type;
	pInfo->nSize = a->size;
	pInfo->sDisplayName = a->display;
	pInfo->sFilename = a->filename;
	pInfo->sPathName = a->path;
	return 1;
}

int CmpMatrix_AttachInfo(void *hCmpMatrix, int nAttach, TAttachInfo_ *pInfo, int nEqualAttach)
{
	MMatrix *M = (MMatrix *)hCmpMatrix;
	return M ? matrix_info(M, M->cols, M->nCols, nAttach, pInfo, nEqualAttach) : 0;
}

int CmpMatrix_PhotoAttachInfo(void *hCmpMatrix, int nAttach, TAttachInfo_ *pInfo, int nEqualAttach)
{
	MMatrix *M = (MMatrix *)hCmpMatrix;
	return M ? matrix_info(M, M->photoCols, M->nPhotoCols, nAttach, pInfo, nEqualAttach) : 0;
}

static int matrix_value(const MCol *cols, int nCols, int nItem, int nAttach)
{
	int i;
	if (nAttach < 0 || nAttach >= nCols)
		return 0;
	for (i = 0; i < cols[nAttach].n; i++)
		if (cols[nAttach].cells[i].row == nItem)
			return 1;
	return 0;
}

int CmpMatrix_AttachValue(void *hCmpMatrix, int nItem, int nAttach)
{
	MMatrix *M = (MMatrix *)hCmpMatrix;
	return M ? matrix_value(M->cols, M->nCols, nItem, nAttach) : 0;
}

int CmpMatrix_PhotoAttachValue(void *hCmpMatrix, int nItem, int nAttach)
{
	MMatrix *M = (MMatrix *)hCmpMatrix;
	return M ? matrix_value(M->photoCols, M->nPhotoCols, nItem, nAttach) : 0;
}

void CmpMatrix_Delete(void *hCmpMatrix)
{
	MMatrix *M = (MMatrix *)hCmpMatrix;
	int r, a;
	if (!M)
		return;
	for (r = 0; r < M->nRows; r++) {
		for (a = 0; a < M->rows[r].nAtt; a++) {
			MAttach *at = &M->rows[r].att[a];
			free(at->display);
			free(at->filename);
			free(at->path);
			free(at->digest);
		}
		free(M->rows[r].att);
		free(M->rows[r].eid);
		free(M->rows[r].sid);
	}
	free(M->rows);
	matrix_free_cols(M->cols, M->nCols);
	matrix_free_cols(M->photoCols, M->nPhotoCols);
	M->session->v->Release(M->session);
	free(M);
}

/* =====================================================================================
 * Similar-contact search
 * ===================================================================================== */
typedef struct SContact {
	struct SContact *next;   /* hash chain */
	char *eid;
	char *display;           /* FullName as written, for the log */
	char *full, *first, *last, *company;
	char *emails, *phones, *addresses, *birthday;
	int filledAll, filledCmp;
} SContact;

#define SC_BUCKETS 4096

typedef struct {
	MapiObj *session;
	char *defStoreID;
	int flags;
	SContact *buckets[SC_BUCKETS];
	SContact *ref;           /* the search-by contact (own copy) */
	char *reasonLog, *reasonFields;
	int nChecked, nSimilar;
} SSimilar;

static unsigned hash_str(const char *s)
{
	unsigned h = 2166136261u;
	for (; *s; s++)
		h = (h ^ (unsigned char)*s) * 16777619u;
	return h % SC_BUCKETS;
}

static void contact_free(SContact *c)
{
	if (!c)
		return;
	free(c->eid);
	free(c->display);
	free(c->full);
	free(c->first);
	free(c->last);
	free(c->company);
	free(c->emails);
	free(c->phones);
	free(c->addresses);
	free(c->birthday);
	free(c);
}

static int count_set(const char *s)
{
	int n = 0;
	if (!s)
		return 0;
	for (n = 1; *s; s++)
		n += *s == '\n';
	return n;
}

/* Fields counted as filled besides names, company, e-mails, phones and addresses. */
static const int F_OTHER_TAGS[] = { PR_MIDDLE_NAME, PR_TITLE, PR_DEPARTMENT_NAME, PR_NICKNAME, PR_WEDDING_ANNIVERSARY,
	PR_PERSONAL_HOME_PAGE, PR_BUSINESS_HOME_PAGE, PR_BODY };
static const int F_OTHER_LIDS[] = { 0x802B /* WebPage */, 0x8062 /* IMAddress */ };

static SContact *contact_read(MapiObj *it)
{
	SContact *c = (SContact *)calloc(1, sizeof(SContact));
	char *s, *first, *last;
	int i;
	c->eid = nonempty(it->v->GetEntryID(it));
	if (!c->eid)
		c->eid = xstrdup("");
	c->display = rd_tag(it, PR_DISPLAY_NAME);
	first = rd_tag(it, PR_GIVEN_NAME);
	last = rd_tag(it, PR_SURNAME);
	c->first = norm_text(first);
	c->last = norm_text(last);
	c->full = norm_text(c->display);
	s = rd_tag(it, PR_COMPANY_NAME);
	c->company = norm_text(s);
	free(s);
	c->emails = set_emails(it);
	c->phones = set_phones(it, F_PHONES_ALL, NFIELDS(F_PHONES_ALL));
	c->addresses = set_addresses(it);
	c->birthday = date_part(rd_tag(it, PR_BIRTHDAY));
	c->filledCmp = (c->first != NULL) + (c->last != NULL) + (c->full != NULL && !c->first && !c->last) +
		(c->company != NULL) + count_set(c->emails) + count_set(c->phones);
	c->filledAll = (c->first != NULL) + (c->last != NULL) + (c->full != NULL) + (c->company != NULL) +
		count_set(c->emails) + count_set(c->phones) + count_set(c->addresses) + (c->birthday != NULL);
	for (i = 0; i < NFIELDS(F_OTHER_TAGS); i++) {
		s = rd_tag(it, F_OTHER_TAGS[i]);
		c->filledAll += s != NULL;
		free(s);
	}
	for (i = 0; i < NFIELDS(F_OTHER_LIDS); i++) {
		s = rd_addr(it, F_OTHER_LIDS[i], PT_UNICODE);
		c->filledAll += s != NULL;
		free(s);
	}
	free(first);
	free(last);
	return c;
}

static SContact *cache_find(SSimilar *H, const char *eid)
{
	SContact *c;
	for (c = H->buckets[hash_str(eid)]; c; c = c->next)
		if (strcmp(c->eid, eid) == 0)
			return c;
	return NULL;
}

static int cache_remove(SSimilar *H, const char *eid)
{
	SContact **pp;
	for (pp = &H->buckets[hash_str(eid)]; *pp; pp = &(*pp)->next)
		if (strcmp((*pp)->eid, eid) == 0) {
			SContact *c = *pp;
			*pp = c->next;
			contact_free(c);
			return 1;
		}
	return 0;
}

static SContact *cache_put(SSimilar *H, SContact *c)
{
	unsigned h = hash_str(c->eid);
	cache_remove(H, c->eid);
	c->next = H->buckets[h];
	H->buckets[h] = c;
	return c;
}

static SContact *contact_copy(const SContact *s)
{
	SContact *c = (SContact *)calloc(1, sizeof(SContact));
	c->eid = xstrdup(s->eid);
	c->display = xstrdup(s->display);
	c->full = xstrdup(s->full);
	c->first = xstrdup(s->first);
	c->last = xstrdup(s->last);
	c->company = xstrdup(s->company);
	c->emails = xstrdup(s->emails);
	c->phones = xstrdup(s->phones);
	c->addresses = xstrdup(s->addresses);
	c->birthday = xstrdup(s->birthday);
	c->filledAll = s->filledAll;
	c->filledCmp = s->filledCmp;
	return c;
}

void *SimilarSearch_Create(void *lpSession, const char *lpszDefStoreID, int nFlags)
{
	SSimilar *H;
	MapiObj *session = session_take(lpSession);
	if (!session) {
		log_err("SimilarSearch_Create: no session");
		return NULL;
	}
	H = (SSimilar *)calloc(1, sizeof(SSimilar));
	H->session = session;
	H->defStoreID = xstrdup(lpszDefStoreID);
	H->flags = nFlags;
	log_info("SimilarSearch_Create: flags=%d", nFlags);
	return H;
}

int SimilarSearch_SetSearchByItem(void *hSearch, void *lpItem, int *lpnFilledProps)
{
	SSimilar *H = (SSimilar *)hSearch;
	SContact *c;
	if (!H || !lpItem)
		return 0;
	c = cache_put(H, contact_read((MapiObj *)lpItem));
	contact_free(H->ref);
	H->ref = contact_copy(c);
	if (lpnFilledProps)
		*lpnFilledProps = (H->flags & (SSF_ALL_IF_STRICT | SSF_ALL_IF_SIMILAR)) ? c->filledAll : c->filledCmp;
	log_info("SimilarSearch: search by '%s'", c->display ? c->display : "");
	return 1;
}

void SimilarSearch_LogSearchByPos(void *hSearch)
{
	SSimilar *H = (SSimilar *)hSearch;
	if (H && H->ref)
		log_info("SimilarSearch: reached the search-by contact '%s'", H->ref->display ? H->ref->display : "");
}

static void reason(Buf *fields, Buf *lg, const char *field, const char *a, const char *b)
{
	if (fields->n)
		buf_str(fields, ", ");
	buf_str(fields, field);
	if (lg->n)
		buf_chr(lg, '\n');
	buf_str(lg, field);
	buf_str(lg, ": '");
	buf_str(lg, a);
	buf_str(lg, "' ~ '");
	buf_str(lg, b);
	buf_chr(lg, '\'');
}

/* First shared element of two "\n" sets (a pointer into a and its length), for the reasons. */
static char *shared_element(const char *a, const char *b, int phones)
{
	const char *p = a;
	while (p && *p) {
		const char *e = strchr(p, '\n');
		size_t n = e ? (size_t)(e - p) : strlen(p);
		char *one = (char *)malloc(n + 1);
		memcpy(one, p, n);
		one[n] = 0;
		if (sets_share(one, b, phones))
			return one;
		free(one);
		p = e ? e + 1 : NULL;
	}
	return NULL;
}

/* Strict: the same non-empty name (First+Last, else FullName), or company-only contacts with the same
 * company, and no conflicting e-mails. Similar: a shared e-mail, a shared phone number (5 digits or
 * more), first and last name swapped, or the same last name and first initial. */
static int contacts_similar(SSimilar *H, const SContact *a, const SContact *b)
{
	Buf fields = { 0 }, lg = { 0 };
	int type = ST_NOT_SIMILAR, strict = 0;
	int persA = a->first || a->last, persB = b->first || b->last;
	char *s;
	free(H->reasonLog);
	free(H->reasonFields);
	H->reasonLog = H->reasonFields = NULL;
	if (a->first && a->last && streq(a->first, b->first) && streq(a->last, b->last)) {
		strict = 1;
		reason(&fields, &lg, "Name", a->display ? a->display : "", b->display ? b->display : "");
	} else if (a->full && b->full && strcmp(a->full, b->full) == 0 && strchr(a->full, ' ')) {
		strict = 1;
		reason(&fields, &lg, "Full name", a->full, b->full);
	} else if (!persA && !persB && a->company && streq(a->company, b->company) &&
		(!a->full || !b->full || strcmp(a->full, b->full) == 0 || strcmp(a->full, a->company) == 0 ||
		 strcmp(b->full, b->company) == 0)) {
		strict = 1;
		reason(&fields, &lg, "Company", a->company, b->company);
	} else if (persA && persB && streq(a->first, b->first) && streq(a->last, b->last)) {
		type = ST_SIMILAR;
		reason(&fields, &lg, "Name", a->display ? a->display : "", b->display ? b->display : "");
	}
	if (strict && a->emails && b->emails && !sets_share(a->emails, b->emails, 0)) {
		strict = 0;
		if (lg.n)
			buf_chr(&lg, '\n');
		buf_str(&lg, "E-mail conflict: not strict");
	}
	if (!strict && a->first && a->last && streq(a->first, b->last) && streq(a->last, b->first)) {
		type = ST_SIMILAR;
		reason(&fields, &lg, "Name (swapped)", a->display ? a->display : "", b->display ? b->display : "");
	} else if (!strict && a->last && a->first && b->first && streq(a->last, b->last) && a->first[0] == b->first[0] &&
		!streq(a->first, b->first)) {
		type = ST_SIMILAR;
		reason(&fields, &lg, "Name (initial)", a->display ? a->display : "", b->display ? b->display : "");
	}
	if ((s = shared_element(a->emails, b->emails, 0)) != NULL) {
		type = ST_SIMILAR;
		reason(&fields, &lg, "E-mail", s, s);
		free(s);
	}
	s = shared_element(a->phones, b->phones, 1);
	if (s && strlen(s) >= 5) {
		type = ST_SIMILAR;
		reason(&fields, &lg, "Phone", s, s);
	}
	free(s);
	if (type != ST_NOT_SIMILAR || strict) {
		if ((s = shared_element(a->addresses, b->addresses, 0)) != NULL) {
			reason(&fields, &lg, "Address", s, s);
			free(s);
		}
		if (a->birthday && streq(a->birthday, b->birthday))
			reason(&fields, &lg, "Birthday", a->birthday, b->birthday);
	}
	if (strict)
		type = ST_STRICT;
	H->reasonFields = fields.p ? buf_take(&fields) : xstrdup("");
	H->reasonLog = lg.p ? buf_take(&lg) : xstrdup("");
	return type;
}

static int similar_check(SSimilar *H, const SContact *c, int *lpnSimilarType, int *lpnFilledProps,
	const char **lpszReasonLog, const char **lpszReasonFields)
{
	int type = ST_NOT_SIMILAR, all;
	if (!H->ref)
		return 0;
	if (strcmp(c->eid, H->ref->eid) != 0)
		type = contacts_similar(H, H->ref, c);
	else {
		free(H->reasonLog);
		free(H->reasonFields);
		H->reasonLog = xstrdup("");
		H->reasonFields = xstrdup("");
	}
	all = ((H->flags & SSF_ALL_IF_STRICT) && type == ST_STRICT) ||
		((H->flags & SSF_ALL_IF_SIMILAR) && type != ST_NOT_SIMILAR);
	H->nChecked++;
	if (type != ST_NOT_SIMILAR) {
		H->nSimilar++;
		log_info("SimilarSearch: '%s' %s: %s", c->display ? c->display : "", type == ST_STRICT ? "strict" : "similar",
			H->reasonFields);
	}
	if (lpnSimilarType)
		*lpnSimilarType = type;
	if (lpnFilledProps)
		*lpnFilledProps = all ? c->filledAll : c->filledCmp;
	if (lpszReasonLog)
		*lpszReasonLog = H->reasonLog;
	if (lpszReasonFields)
		*lpszReasonFields = H->reasonFields;
	return 1;
}

int SimilarSearch_CheckItem(void *hSearch, void *lpItem, int *lpnSimilarType, int *lpnFilledProps,
	const char **lpszReasonLog, const char **lpszReasonFields)
{
	SSimilar *H = (SSimilar *)hSearch;
	if (!H || !lpItem)
		return 0;
	return similar_check(H, cache_put(H, contact_read((MapiObj *)lpItem)), lpnSimilarType, lpnFilledProps,
		lpszReasonLog, lpszReasonFields);
}

int SimilarSearch_AddToCache(void *hSearch, void *lpItem)
{
	SSimilar *H = (SSimilar *)hSearch;
	if (!H || !lpItem)
		return 0;
	cache_put(H, contact_read((MapiObj *)lpItem));
	return 1;
}

int SimilarSearch_CheckItemFast(void *hSearch, const char *lpszEntryID, int *lpnSimilarType, int *lpnFilledProps,
	const char **lpszReasonLog, const char **lpszReasonFields)
{
	SSimilar *H = (SSimilar *)hSearch;
	SContact *c;
	if (!H || !lpszEntryID)
		return 0;
	c = cache_find(H, lpszEntryID);
	if (!c) {
		MapiObj *it = H->session->v->OpenItem(H->session, lpszEntryID, H->defStoreID);
		if (!it) {
			log_err("SimilarSearch_CheckItemFast: cannot open %s", lpszEntryID);
			return 0;
		}
		c = contact_read(it);
		it->v->Release(it);
		free(c->eid);
		c->eid = xstrdup(lpszEntryID);
		cache_put(H, c);
	}
	return similar_check(H, c, lpnSimilarType, lpnFilledProps, lpszReasonLog, lpszReasonFields);
}

int SimilarSearch_RemoveFromCache(void *hSearch, const char *lpszEntryID, int bSearchIsOver)
{
	SSimilar *H = (SSimilar *)hSearch;
	(void)bSearchIsOver;
	if (!H || !lpszEntryID)
		return 0;
	cache_remove(H, lpszEntryID);
	return 1;
}

void SimilarSearch_Delete(void *hSearch)
{
	SSimilar *H = (SSimilar *)hSearch;
	int i;
	if (!H)
		return;
	log_info("SimilarSearch_Delete: %d checks, %d similar", H->nChecked, H->nSimilar);
	for (i = 0; i < SC_BUCKETS; i++)
		while (H->buckets[i]) {
			SContact *c = H->buckets[i];
			H->buckets[i] = c->next;
			contact_free(c);
		}
	contact_free(H->ref);
	free(H->reasonLog);
	free(H->reasonFields);
	free(H->defStoreID);
	H->session->v->Release(H->session);
	free(H);
}
