/* Stand-in for Windows' Netapi32.dll and advapi32.dll, so that ElriDor's Users runs off Windows.
 * It keeps this machine's local users and local groups in memory, with the functions and the
 * parameter lists that src/Users.cs declares: Net* strings are UTF-16, LookupAccountName's UTF-8.
 * Users and groups share one namespace of names (compared without case, as on Windows); each
 * account has a RID that its SID carries, a group holds its member accounts, and an account holds
 * the rights granted to it. Every buffer handed out is one allocation, the entries first and their
 * strings behind them, so NetApiBufferFree is free(). Built by winapi.targets as libNetapi32.so,
 * with libadvapi32.so a link to it, so that both DLL names reach the same accounts. */
#include <ctype.h>
#include <iconv.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef unsigned short wch;

#define USER_NOT_FOUND 2221
#define USER_EXISTS 2224
#define GROUP_NOT_FOUND 2220
#define ALIAS_EXISTS 1379
#define MEMBER_IN_ALIAS 1378
#define NO_SUCH_MEMBER 1387
#define INVALID_PASSWORD 86
#define STATUS_OBJECT_NAME_NOT_FOUND 0xC0000034u

typedef struct { wch *name, *pass; int age, priv; wch *home, *comment; int flags; wch *script; } USER_INFO_1;
typedef struct { wch *name, *comment; } LOCALGROUP_INFO_1;
typedef struct { unsigned short Length, MaximumLength; wch *Buffer; } LSA_UNICODE_STRING;

struct list { void **v; int n; };
struct account { wch *name, *pass, *comment; int flags, priv, group; unsigned rid; struct list members, rights; };

static struct list accounts;
static unsigned next_rid = 1000;
static char hostname[256];
static wch *whost;

static void add(struct list *l, void *p)
{
	l->v = realloc(l->v, (l->n + 1) * sizeof *l->v);
	l->v[l->n++] = p;
}

static void drop(struct list *l, int i)
{
	memmove(l->v + i, l->v + i + 1, (--l->n - i) * sizeof *l->v);
}

static int at(struct list *l, void *p)
{
	for (int i = 0; i < l->n; i++)
		if (l->v[i] == p)
			return i;
	return -1;
}

static size_t wlen(const wch *s)
{
	size_t n = 0;
	while (s[n])
		n++;
	return n;
}

static size_t wsize(const wch *s) { return (wlen(s) + 1) * sizeof *s; }

static wch *wndup(const wch *s, size_t n)
{
	wch *r = calloc(n + 1, sizeof *r);
	memcpy(r, s, n * sizeof *r);
	return r;
}

static void replace(wch **field, const wch *s)
{
	static const wch empty[1];
	if (!s && *field)
		return;	/* a null string in a set call leaves the field as it is */
	free(*field);
	*field = s ? wndup(s, wlen(s)) : wndup(empty, 0);
}

static int lower(wch c) { return c < 128 ? tolower(c) : c; }

static int same(const wch *a, const wch *b)
{
	for (; *a && lower(*a) == lower(*b); a++, b++)
		;
	return lower(*a) == lower(*b);
}

/* UTF-8 to UTF-16, through glibc's iconv */
static wch *widen(const char *s)
{
	size_t in = strlen(s), out = (in + 1) * sizeof(wch);
	wch *w = calloc(in + 1, sizeof *w);
	char *ip = (char *)s, *op = (char *)w;
	iconv_t cd = iconv_open("UTF-16LE", "UTF-8");
	iconv(cd, &ip, &in, &op, &out);
	iconv_close(cd);
	return w;
}

__attribute__((constructor)) static void init_host(void)
{
	gethostname(hostname, sizeof hostname - 1);
	hostname[strcspn(hostname, ".")] = 0;
	whost = widen(hostname);
}

/* an account by "name" or "DOMAIN\name", where DOMAIN is this machine */
static struct account *find(const wch *name)
{
	const wch *s = name, *h = whost;
	while (*s && *s != '\\')
		s++;
	if (*s) {
		for (; *h && lower(*h) == lower(*name); h++, name++)
			;
		if (*h || name != s)
			return NULL;
		name = s + 1;
	}
	for (int i = 0; i < accounts.n; i++)
		if (same(((struct account *)accounts.v[i])->name, name))
			return accounts.v[i];
	return NULL;
}

static struct account *find_as(const wch *name, int group)
{
	struct account *a = find(name);
	return a && a->group == group ? a : NULL;
}

static int taken(const wch *name, struct account *self)
{
	struct account *a = find(name);
	return !a || a == self ? 0 : a->group ? ALIAS_EXISTS : USER_EXISTS;
}

static struct account *create(int group)
{
	struct account *a = calloc(1, sizeof *a);
	a->group = group;
	a->rid = next_rid++;
	add(&accounts, a);
	return a;
}

static void set_user(struct account *a, const USER_INFO_1 *u)
{
	replace(&a->name, u->name);
	replace(&a->pass, u->pass);
	replace(&a->comment, u->comment);
	a->priv = u->priv;
	a->flags = u->flags;
}

static void set_group(struct account *a, const LOCALGROUP_INFO_1 *g)
{
	replace(&a->name, g->name);
	replace(&a->comment, g->comment);
}

static void clear_rights(struct account *a)
{
	for (int i = 0; i < a->rights.n; i++)
		free(a->rights.v[i]);
	a->rights.n = 0;
}

static int remove_account(const wch *name, int group)
{
	struct account *a = find_as(name, group);
	if (!a)
		return group ? GROUP_NOT_FOUND : USER_NOT_FOUND;
	for (int i = 0; i < accounts.n; i++) {
		struct account *g = accounts.v[i];
		int k = at(&g->members, a);
		if (k >= 0)
			drop(&g->members, k);
	}
	drop(&accounts, at(&accounts, a));
	clear_rights(a);
	free(a->rights.v);
	free(a->members.v);
	free(a->name);
	free(a->pass);
	free(a->comment);
	free(a);
	return 0;
}

/* the users (group 0) or groups (group 1), only those holding member when it is given */
static int pick(struct account **out, int group, struct account *member)
{
	int n = 0;
	for (int i = 0; i < accounts.n; i++) {
		struct account *a = accounts.v[i];
		if (a->group == group && (!member || at(&a->members, member) >= 0))
			out[n++] = a;
	}
	return n;
}

static wch *put(char **tail, const wch *s)
{
	wch *r = memcpy(*tail, s, wsize(s));
	*tail += wsize(s);
	return r;
}

/* one allocation for n entries of the given size, with room behind them for names and comments */
static void *block(struct account **list, int n, size_t size, char **tail)
{
	size_t total = n * size;
	for (int i = 0; i < n; i++)
		total += wsize(list[i]->name) + wsize(list[i]->comment);
	char *buf = malloc(total);
	*tail = buf + n * size;
	return buf;
}

/* USER_INFO_1 entries; the password stays NULL, as on Windows */
static void *user_entries(struct account **list, int n)
{
	char *tail;
	USER_INFO_1 *u = block(list, n, sizeof *u, &tail);
	for (int i = 0; i < n; i++)
		u[i] = (USER_INFO_1){ put(&tail, list[i]->name), NULL, 0, list[i]->priv, NULL,
			put(&tail, list[i]->comment), list[i]->flags, NULL };
	return u;
}

/* entries of k pointers each: the name (level 0), then the comment (level 1) */
static void *name_entries(struct account **list, int n, int k)
{
	char *tail;
	wch **e = block(list, n, k * sizeof *e, &tail);
	for (int i = 0; i < n; i++) {
		e[i * k] = put(&tail, list[i]->name);
		if (k == 2)
			e[i * k + 1] = put(&tail, list[i]->comment);
	}
	return e;
}

int NetUserAdd(const wch *server, int level, USER_INFO_1 *buf, int parm_err)
{
	int error = taken(buf->name, NULL);
	if (!error)
		set_user(create(0), buf);
	return error;
}

int NetUserDel(const wch *server, const wch *user)
{
	return remove_account(user, 0);
}

int NetUserGetInfo(const wch *server, const wch *user, int level, void **buf)
{
	struct account *a = find_as(user, 0);
	if (!a)
		return USER_NOT_FOUND;
	*buf = user_entries(&a, 1);
	return 0;
}

int NetUserSetInfo(const wch *server, const wch *user, int level, USER_INFO_1 *buf, int parm_err)
{
	struct account *a = find_as(user, 0);
	int error = a ? taken(buf->name, a) : USER_NOT_FOUND;
	if (!error)
		set_user(a, buf);
	return error;
}

int NetUserEnum(const wch *server, int level, int filter, void **buf, int prefmaxlen, int *read, int *total, int *resume)
{
	struct account *list[accounts.n + 1];
	*read = *total = pick(list, 0, NULL);
	*resume = 0;
	*buf = user_entries(list, *read);
	return 0;
}

int NetUserChangePassword(const wch *server, const wch *user, const wch *oldpassword, const wch *newpassword)
{
	struct account *a = find_as(user, 0);
	if (!a)
		return USER_NOT_FOUND;
	if (wlen(a->pass) != wlen(oldpassword) || memcmp(a->pass, oldpassword, wsize(oldpassword)))
		return INVALID_PASSWORD;
	replace(&a->pass, newpassword);
	return 0;
}

int NetUserGetLocalGroups(const wch *server, const wch *user, int level, int flags, void **buf, int prefmaxlen, int *read, int *total)
{
	struct account *a = find_as(user, 0), *list[accounts.n + 1];
	if (!a)
		return USER_NOT_FOUND;
	*read = *total = pick(list, 1, a);
	*buf = name_entries(list, *read, 1);
	return 0;
}

int NetLocalGroupAdd(const wch *server, int level, LOCALGROUP_INFO_1 *buf, int parm_err)
{
	int error = taken(buf->name, NULL);
	if (!error)
		set_group(create(1), buf);
	return error;
}

int NetLocalGroupDel(const wch *server, const wch *group)
{
	return remove_account(group, 1);
}

int NetLocalGroupGetInfo(const wch *server, const wch *group, int level, void **buf)
{
	struct account *a = find_as(group, 1);
	if (!a)
		return GROUP_NOT_FOUND;
	*buf = name_entries(&a, 1, 2);
	return 0;
}

int NetLocalGroupSetInfo(const wch *server, const wch *group, int level, LOCALGROUP_INFO_1 *buf, int parm_err)
{
	struct account *a = find_as(group, 1);
	int error = a ? taken(buf->name, a) : GROUP_NOT_FOUND;
	if (!error)
		set_group(a, buf);
	return error;
}

int NetLocalGroupEnum(const wch *server, int level, void **buf, int prefmaxlen, int *read, int *total, int *resume)
{
	struct account *list[accounts.n + 1];
	*read = *total = pick(list, 1, NULL);
	*resume = 0;
	*buf = name_entries(list, *read, 2);
	return 0;
}

/* level 3: each entry is one pointer, to "name" or "DOMAIN\name" */
int NetLocalGroupAddMembers(const wch *server, const wch *group, int level, wch **buf, int totalentries)
{
	struct account *g = find_as(group, 1);
	if (!g)
		return GROUP_NOT_FOUND;
	for (int i = 0; i < totalentries; i++) {
		struct account *m = find(buf[i]);
		if (!m)
			return NO_SUCH_MEMBER;
		if (at(&g->members, m) >= 0)
			return MEMBER_IN_ALIAS;
		add(&g->members, m);
	}
	return 0;
}

int NetApiBufferFree(void *buf)
{
	free(buf);
	return 0;
}

/* SID: revision 1, two subauthorities under authority 5 (NT): 21, then the account's RID */
int LookupAccountName(const char *system, const char *name, unsigned char *sid, int *cbsid, char *domain, int *cchdomain, int *use)
{
	static const unsigned char head[] = { 1, 2, 0, 0, 0, 0, 0, 5, 21, 0, 0, 0 };
	wch *w = widen(name);
	struct account *a = find(w);
	int len = strlen(hostname);
	free(w);
	if (!a)
		return 0;
	if (*cbsid < (int)sizeof head + 4 || *cchdomain <= len) {
		*cbsid = sizeof head + 4;
		*cchdomain = len + 1;
		return 0;
	}
	memcpy(sid, head, sizeof head);
	memcpy(sid + sizeof head, &a->rid, 4);
	*cbsid = sizeof head + 4;
	strcpy(domain, hostname);
	*cchdomain = len;
	*use = a->group ? 4 : 1;
	return 1;
}

void FreeSid(void *sid)
{
	free(sid);
}

static struct account *by_sid(const unsigned char *sid)
{
	unsigned rid;
	memcpy(&rid, sid + 4 + 4 * sid[1], 4);
	for (int i = 0; i < accounts.n; i++)
		if (((struct account *)accounts.v[i])->rid == rid)
			return accounts.v[i];
	return NULL;
}

static int holds(struct account *a, const LSA_UNICODE_STRING *right)
{
	wch *r = wndup(right->Buffer, right->Length / sizeof(wch));
	int k = -1;
	for (int i = 0; i < a->rights.n && k < 0; i++)
		if (same(a->rights.v[i], r))
			k = i;
	free(r);
	return k;
}

unsigned LsaOpenPolicy(LSA_UNICODE_STRING *system, void *attributes, int access, void **policy)
{
	static int handle;
	*policy = &handle;
	return 0;
}

unsigned LsaClose(void *policy)
{
	return 0;
}

int LsaNtStatusToWinError(unsigned status)
{
	return status == 0 ? 0 : status == STATUS_OBJECT_NAME_NOT_FOUND ? 2 : 317;
}

unsigned LsaEnumerateAccountRights(void *policy, unsigned char *sid, LSA_UNICODE_STRING **rights, int *count)
{
	struct account *a = by_sid(sid);
	if (!a || !a->rights.n)
		return STATUS_OBJECT_NAME_NOT_FOUND;
	int n = a->rights.n;
	size_t total = n * sizeof **rights;
	for (int i = 0; i < n; i++)
		total += wsize(a->rights.v[i]);
	LSA_UNICODE_STRING *r = malloc(total);
	char *tail = (char *)(r + n);
	for (int i = 0; i < n; i++) {
		r[i].Length = wlen(a->rights.v[i]) * sizeof(wch);
		r[i].MaximumLength = r[i].Length + sizeof(wch);
		r[i].Buffer = put(&tail, a->rights.v[i]);
	}
	*rights = r;
	*count = n;
	return 0;
}

unsigned LsaAddAccountRights(void *policy, unsigned char *sid, LSA_UNICODE_STRING *rights, int count)
{
	struct account *a = by_sid(sid);
	if (!a)
		return STATUS_OBJECT_NAME_NOT_FOUND;
	for (int i = 0; i < count; i++)
		if (holds(a, &rights[i]) < 0)
			add(&a->rights, wndup(rights[i].Buffer, rights[i].Length / sizeof(wch)));
	return 0;
}

unsigned LsaRemoveAccountRights(void *policy, unsigned char *sid, int allrights, LSA_UNICODE_STRING *rights, int count)
{
	struct account *a = by_sid(sid);
	if (!a)
		return STATUS_OBJECT_NAME_NOT_FOUND;
	if (allrights) {
		clear_rights(a);
		return 0;
	}
	for (int i = 0; i < count; i++) {
		int k = holds(a, &rights[i]);
		if (k < 0)
			return STATUS_OBJECT_NAME_NOT_FOUND;
		free(a->rights.v[k]);
		drop(&a->rights, k);
	}
	return 0;
}
