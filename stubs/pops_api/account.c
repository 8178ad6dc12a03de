/* account.c -- part of the stand-in for the native pops_api library: the 26 account/auth functions
   over process-wide accounts (email, password, details, steam/twitch connections, shadow devices,
   newsletters), login tokens and merge tasks, plus the per-context session. */
#define _GNU_SOURCE
#include "stub.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Detail fields in the order of POPS_SAccountUpdateDetailsDesc and ...GetDetailsAccountDetails:
   FirstName, LastName, AddressLine1, AddressLine2, City, State, ZipCode, Country, Phone, Language,
   DateOfBirth. */
enum { DET = 11 };

typedef struct { int n; char** v; } List;

typedef struct Account {
    char guid[64], created[32];
    char *email, *password, *referer, *source, *det[DET];
    int shadow;
    List devices;   /* pairs: deviceId, idType */
    List conns;     /* groups of 4: universe, platform id, platform token, timestamp */
    List news;      /* newsletter names */
    struct Account* next;
} Account;

typedef struct Token { char tok[64], guid[64]; int valid; struct Token* next; } Token;
typedef struct Merge { char id[32]; char* message; struct Merge* next; } Merge;

static Account* accounts;
static Token* tokens;
static Merge* merges;
static int mergeCount;

static const char* NOSESSION = "POPSA_ERROR: not logged in";

static void l_add(List* l, const char* s)
{
    l->v = realloc(l->v, (l->n + 1) * sizeof *l->v);
    l->v[l->n++] = strdup(nz(s));
}

static void l_del(List* l, int at, int k)
{
    for (int i = at; i < at + k; i++) free(l->v[i]);
    if (l->n > at + k) memmove(l->v + at, l->v + at + k, (l->n - at - k) * sizeof *l->v);
    l->n -= k;
}

static void l_free(List* l) { l_del(l, 0, l->n); free(l->v); l->v = NULL; }

/* Index of the group of `stride` strings starting with a, b (and c, if not NULL), or -1. */
static int l_find(const List* l, int stride, const char* a, const char* b, const char* c)
{
    for (int i = 0; i + stride <= l->n; i += stride)
        if (!strcmp(l->v[i], nz(a)) && !strcmp(l->v[i + 1], nz(b)) && (!c || !strcmp(l->v[i + 2], c)))
            return i;
    return -1;
}

static Account* by_email(const char* email)
{
    for (Account* a = accounts; a; a = a->next)
        if (a->email && email && *email && !strcasecmp(a->email, email)) return a;
    return NULL;
}

static Account* by_guid(const char* guid)
{
    for (Account* a = accounts; a; a = a->next)
        if (guid && !strcmp(a->guid, guid)) return a;
    return NULL;
}

static Account* by_device(const char* dev, const char* type)
{
    for (Account* a = accounts; a; a = a->next)
        if (l_find(&a->devices, 2, dev, type, NULL) >= 0) return a;
    return NULL;
}

static Account* by_conn(const char* uni, const char* id, const char* tok)
{
    for (Account* a = accounts; a; a = a->next)
        if (l_find(&a->conns, 4, uni, id, nz(tok)) >= 0) return a;
    return NULL;
}

const char* account_find(const char* idOrEmail)
{
    Account* a = by_guid(idOrEmail);
    if (!a) a = by_email(idOrEmail);
    return a ? a->guid : NULL;
}

int account_newsletter(const char* guid, const char* name)
{
    Account* a = by_guid(guid);
    if (!a) return -1;
    if (!name) { l_del(&a->news, 0, a->news.n); return 0; }
    for (int i = 0; i < a->news.n; i++)
        if (!strcmp(a->news.v[i], name)) return 0;
    l_add(&a->news, name);
    return 0;
}

static Account* new_account(int shadow)
{
    Account* a = calloc(1, sizeof *a);
    gen_hex(a->guid, "acc-");
    now_iso(a->created);
    a->shadow = shadow;
    for (int i = 0; i < DET; i++) a->det[i] = strdup("");
    a->next = accounts;
    accounts = a;
    return a;
}

static void add_groups(Account* a, uint8_t marketing, const char* const* groups, int32_t n)
{
    for (int i = 0; marketing && groups && i < n; i++)
        if (groups[i] && *groups[i]) account_newsletter(a->guid, groups[i]);
}

static const char* check_email(const char* email, Account* self)
{
    if (!*email || !strchr(email, '@')) return "POPSA_ERROR: invalid email";
    Account* o = by_email(email);
    return o && o != self ? "POPSA_ERROR: email already registered" : NULL;
}

static Account* session(Ctx* c) { return by_guid(session_user(c)); }

static void set_session(Ctx* c, Account* a, const char* tok, int trust)
{
    snprintf(c->guid, sizeof c->guid, "%s", a->guid);
    if (tok) snprintf(c->token, sizeof c->token, "%s", tok);
    else {
        Token* t = calloc(1, sizeof *t);
        gen_hex(t->tok, "tok-");
        snprintf(t->guid, sizeof t->guid, "%s", a->guid);
        t->valid = 1;
        t->next = tokens;
        tokens = t;
        snprintf(c->token, sizeof c->token, "%s", t->tok);
    }
    c->trust = trust;
}

static void clear_session(Ctx* c) { c->guid[0] = c->token[0] = 0; c->trust = 0; }

/* ---- result jobs carrying strings ---- */

typedef struct { void* cb; void* ud; int ok, flag, n; char* s[17]; char** v; } SJob;

static SJob* sjob(void* cb, void* ud, const char* err)
{
    SJob* j = calloc(1, sizeof *j);
    j->cb = cb; j->ud = ud; j->ok = !err; j->s[0] = sdup(err);
    return j;
}

static void sjob_free(void* p)
{
    SJob* j = p;
    for (int i = 0; i < 17; i++) free(j->s[i]);
    for (int i = 0; i < j->n * 6; i++) free(j->v[i]);
    free(j->v);
    free(j);
}

static void sjob_queue(Ctx* c, JobFn run, SJob* j)
{
    if (j->cb) queue_job(c, run, j, sjob_free); else sjob_free(j);
}

/* ---- create / login ---- */

void POPS_AccountCreate(void* ctx, const POPS_SCreateAccountDesc* d, void* ud, POPS_AccountCreateCallback cb)
{
    char *email = fixed(d->_Email), *pw = fixed(d->_Password);
    srv_lock();
    const char* err = check_email(email, NULL);
    if (!err && !*pw) err = "POPSA_ERROR: password required";
    if (!err) {
        Account* a = new_account(0);
        a->email = email; a->password = pw; email = pw = NULL;
        a->referer = fixed(d->_Referer); a->source = fixed(d->_Source);
        const char* det[DET] = { d->_FirstName, d->_LastName, d->_AddressLine1, d->_AddressLine2, d->_City, d->_State,
                                 d->_ZipCode, d->_Country, d->_Phone, d->_Language, d->_DateOfBirth };
        for (int i = 0; i < DET; i++) { free(a->det[i]); a->det[i] = fixed(det[i]); }
        add_groups(a, d->_MarketingPermission, d->_NewsletterGroups, d->_NewsletterGroupsCount);
    }
    srv_unlock();
    free(email); free(pw);
    queue_ms(ctx, cb, ud, !err, err);
}

void POPS_AccountCreateShadow(void* ctx, const POPS_SCreateShadowAccountDesc* d, void* ud, POPS_AccountCreateCallback cb)
{
    char *dev = fixed(d->_DeviceId), *type = fixed(d->_IdType);
    const char* err = NULL;
    srv_lock();
    if (!*dev) err = "POPSA_ERROR: device id required";
    else if (by_device(dev, type)) err = "POPSA_ERROR: device already registered";
    else {
        Account* a = new_account(1);
        l_add(&a->devices, dev); l_add(&a->devices, type);
    }
    srv_unlock();
    free(dev); free(type);
    queue_ms(ctx, cb, ud, !err, err);
}

void POPS_AccountLogIn(void* ctx, const char* userName, const char* password, void* ud, POPS_AccountLoginCallback cb)
{
    const char* err = NULL;
    srv_lock();
    Account* a = by_email(userName);
    if (!a || !a->password) err = "POPSA_ERROR: unknown account";
    else if (strcmp(a->password, nz(password))) err = "POPSA_ERROR: wrong password";
    else set_session(ctx, a, NULL, 3);
    srv_unlock();
    queue_ms(ctx, cb, ud, !err, err);
}

void POPS_AccountLogInWithAuthToken(void* ctx, const char* authToken, void* ud, POPS_AccountLoginCallback cb)
{
    srv_lock();
    Token* t = tokens;
    while (t && strcmp(t->tok, nz(authToken))) t = t->next;
    Account* a = t && t->valid ? by_guid(t->guid) : NULL;
    if (a) set_session(ctx, a, t->tok, 2);
    srv_unlock();
    queue_ms(ctx, cb, ud, a != NULL, a ? NULL : "POPSA_ERROR: invalid token");
}

static void login_conn(Ctx* c, const char* uni, const char* id, const char* tok, void* ud, void* cb)
{
    srv_lock();
    Account* a = by_conn(uni, id, tok);
    if (a) set_session(c, a, NULL, 2);
    srv_unlock();
    queue_ms(c, cb, ud, a != NULL, a ? NULL : "POPSA_ERROR: no account connected with these credentials");
}

void POPS_AccountLogInSteamTicket(void* ctx, const char* appId, const char* authTicket, void* ud, POPS_AccountLoginCallback cb)
{
    login_conn(ctx, "steam", appId, authTicket, ud, cb);
}

void POPS_AccountLogInTwitch(void* ctx, const char* accessToken, const char* clientId, void* ud, POPS_AccountLoginCallback cb)
{
    login_conn(ctx, "twitch", clientId, accessToken, ud, cb);
}

void POPS_AccountLogInShadow(void* ctx, const char* deviceId, const char* idType, void* ud, POPS_AccountLoginCallback cb)
{
    srv_lock();
    Account* a = by_device(deviceId, idType);
    if (a && !a->shadow) a = NULL;
    if (a) set_session(ctx, a, NULL, 1);
    srv_unlock();
    queue_ms(ctx, cb, ud, a != NULL, a ? NULL : "POPSA_ERROR: unknown device");
}

void POPS_AccountIsOnline(void* ctx, void* ud, POPS_AccountIsOnlineCallback cb)
{
    srv_lock();
    int on = session_user(ctx) != NULL;
    srv_unlock();
    queue_ms(ctx, cb, ud, on, on ? NULL : NOSESSION);
}

/* ---- steam / twitch connections ---- */

static void connect_to(Ctx* c, const char* uni, const char* id, const char* tok, void* ud, void* cb)
{
    const char* err = NULL;
    srv_lock();
    Account* a = session(c);
    Account* o = by_conn(uni, id, tok);
    if (!a) err = NOSESSION;
    else if (!id || !*id || !tok || !*tok) err = "POPSA_ERROR: invalid credentials";
    else if (o && o != a) err = "POPSA_ERROR: already connected to another account";
    else if (!o) {
        char ts[32];
        now_iso(ts);
        l_add(&a->conns, uni); l_add(&a->conns, id); l_add(&a->conns, tok); l_add(&a->conns, ts);
    }
    srv_unlock();
    queue_ms(c, cb, ud, !err, err);
}

/* Removes the link (id, tok) of the universe, or all its links when id is NULL. */
static void disconnect(Ctx* c, const char* uni, const char* id, const char* tok, void* ud, void* cb)
{
    const char* err = NULL;
    int removed = 0;
    srv_lock();
    Account* a = session(c);
    if (!a) err = NOSESSION;
    else if (id) {
        int i = l_find(&a->conns, 4, uni, id, nz(tok));
        if (i >= 0) l_del(&a->conns, i, 4), removed++;
    } else
        for (int i = 0; i + 4 <= a->conns.n;)
            if (!strcmp(a->conns.v[i], uni)) l_del(&a->conns, i, 4), removed++;
            else i += 4;
    if (a && !removed) err = "POPSA_ERROR: not connected";
    srv_unlock();
    queue_ms(c, cb, ud, !err, err);
}

void POPS_AccountConnectAccountSteam(void* ctx, const char* appId, const char* authTicket, void* ud, POPS_AccountConnectCallback cb)
{
    connect_to(ctx, "steam", appId, authTicket, ud, cb);
}

void POPS_AccountDisconnectAccountSteam(void* ctx, void* ud, POPS_AccountConnectCallback cb)
{
    disconnect(ctx, "steam", NULL, NULL, ud, cb);
}

void POPS_AccountDisconnectAccountSteamTicket(void* ctx, const char* appId, const char* authTicket, void* ud, POPS_AccountConnectCallback cb)
{
    disconnect(ctx, "steam", nz(appId), authTicket, ud, cb);
}

void POPS_AccountConnectAccountTwitch(void* ctx, const char* accessToken, const char* clientId, void* ud, POPS_AccountConnectCallback cb)
{
    connect_to(ctx, "twitch", clientId, accessToken, ud, cb);
}

void POPS_AccountDisconnectAccountTwitch(void* ctx, const char* accessToken, const char* clientId, void* ud, POPS_AccountConnectCallback cb)
{
    disconnect(ctx, "twitch", nz(clientId), accessToken, ud, cb);
}

static void connections_run(void* ctx, void* p)
{
    SJob* j = p;
    POPS_SConnectionEntry* e = calloc(j->n + 1, sizeof *e);
    for (int i = 0; i < j->n; i++) memcpy(&e[i], j->v + i * 6, sizeof *e);   /* six char* in field order */
    POPS_SAccountConnectionsResult r = { j->s[0], (uint8_t)j->ok };
    ((POPS_AccountConnectionsCallback)j->cb)(ctx, j->ud, e, j->n, &r);
    free(e);
}

void POPS_AccountConnections(void* ctx, void* ud, POPS_AccountConnectionsCallback cb)
{
    srv_lock();
    Account* a = session(ctx);
    SJob* j = sjob(cb, ud, a ? NULL : NOSESSION);
    if (a) {
        j->n = a->conns.n / 4;
        j->v = calloc(j->n * 6 + 1, sizeof *j->v);
        for (int i = 0; i < j->n; i++) {
            char** s = a->conns.v + i * 4;
            const char* f[6] = { a->guid, s[0], s[1], s[3], s[2], "" };   /* accountId, universe, userId, timestamp, token, expiration */
            for (int k = 0; k < 6; k++) j->v[i * 6 + k] = strdup(f[k]);
        }
    }
    srv_unlock();
    sjob_queue(ctx, connections_run, j);
}

/* ---- session ---- */

void POPS_AccountGetGuid(void* ctx, char* out)
{
    srv_lock();
    snprintf(out, POPS_TOKEN_BUFFER_SIZE, "%s", nz(session_user(ctx)));
    srv_unlock();
}

void POPS_TokenRetrieveCurrent(void* ctx, char* out)
{
    srv_lock();
    snprintf(out, POPS_TOKEN_BUFFER_SIZE, "%s", session_user(ctx) ? ((Ctx*)ctx)->token : "");
    srv_unlock();
}

int32_t POPS_TrustLevelRetrieveCurrent(void* ctx)
{
    srv_lock();
    int32_t t = session_user(ctx) ? ((Ctx*)ctx)->trust : 0;
    srv_unlock();
    return t;
}

void POPS_RemoveLoginToken(void* ctx)
{
    srv_lock();
    clear_session(ctx);
    srv_unlock();
}

void POPS_InvalidateLoginToken(void* ctx, void* ud, POPS_InvalidateLoginTokenCallback cb)
{
    Ctx* c = ctx;
    srv_lock();
    int on = session_user(c) != NULL;
    for (Token* t = tokens; on && t; t = t->next)
        if (!strcmp(t->tok, c->token)) t->valid = 0;
    if (on) clear_session(c);
    srv_unlock();
    queue_ms(ctx, cb, ud, on, on ? NULL : NOSESSION);
}

/* ---- details ---- */

static void details_run(void* ctx, void* p)
{
    SJob* j = p;
    POPS_SAccountGetDetailsAccount a = { j->s[1], (uint8_t)j->flag, j->s[2], j->s[3], j->s[4] };
    POPS_SAccountGetDetailsAccountDetails d;
    memcpy(&d, j->s + 5, sizeof d);   /* eleven char* in DET order */
    POPS_SAccountGetDetailsResult r = { j->s[0], (uint8_t)j->ok, &a, &d };
    ((POPS_AccountGetDetailsCallback)j->cb)(ctx, j->ud, &r);
}

void POPS_AccountGetDetails(void* ctx, void* ud, POPS_AccountGetDetailsCallback cb)
{
    srv_lock();
    Account* a = session(ctx);
    SJob* j = sjob(cb, ud, a ? NULL : NOSESSION);
    if (a) {
        j->flag = a->email != NULL;   /* no mail service: an email is verified at once */
        j->s[1] = sdup(a->email); j->s[2] = sdup(a->created); j->s[3] = sdup(a->referer); j->s[4] = sdup(a->source);
        for (int i = 0; i < DET; i++) j->s[5 + i] = sdup(a->det[i]);
    }
    srv_unlock();
    sjob_queue(ctx, details_run, j);
}

void POPS_AccountUpdateDetails(void* ctx, const POPS_SAccountUpdateDetailsDesc* d, void* ud, POPS_AccountUpdateDetailsCallback cb)
{
    srv_lock();
    Account* a = session(ctx);
    const char (*f)[256] = (const char (*)[256])d;   /* eleven char[256] in DET order */
    for (int i = 0; a && i < DET; i++) { free(a->det[i]); a->det[i] = fixed(f[i]); }
    srv_unlock();
    queue_ms(ctx, cb, ud, a != NULL, a ? NULL : NOSESSION);
}

void POPS_AccountResetPassword(void* ctx, const char* email, const char* templateName, void* ud, POPS_AccountResetPasswordCallback cb)
{
    srv_lock();
    int found = by_email(email) != NULL;   /* nothing is sent */
    srv_unlock();
    queue_ms(ctx, cb, ud, found, found ? NULL : "POPSA_ERROR: account not found");
}

/* ---- shadow accounts ---- */

static const char* shadow_session(Ctx* c, Account** out)
{
    *out = session(c);
    return !*out ? NOSESSION : !(*out)->shadow ? "POPSA_ERROR: the session is not a shadow account" : NULL;
}

void POPS_AccountAddCredentials(void* ctx, const POPS_SAccountAddCredentialsDesc* d, void* ud, POPS_AccountAddCredentialsCallback cb)
{
    Account* a;
    char *email = fixed(d->_Email), *pw = fixed(d->_Password);
    srv_lock();
    const char* err = shadow_session(ctx, &a);
    if (!err) err = check_email(email, a);
    if (!err && !*pw) err = "POPSA_ERROR: password required";
    if (!err) {
        free(a->email); free(a->password);
        a->email = email; a->password = pw; email = pw = NULL;
        a->shadow = 0;
        add_groups(a, d->_MarketingPermission, d->_NewsletterGroups, d->_NewsletterGroupsCount);
    }
    srv_unlock();
    free(email); free(pw);
    queue_ms(ctx, cb, ud, !err, err);
}

void POPS_AccountAddEmail(void* ctx, const POPS_SAccountAddEmailDesc* d, void* ud, POPS_AccountAddEmailCallback cb)
{
    Account* a;
    char* email = fixed(d->_Email);
    srv_lock();
    const char* err = shadow_session(ctx, &a);
    if (!err) err = check_email(email, a);
    if (!err) {
        free(a->email);
        a->email = email; email = NULL;
        add_groups(a, d->_MarketingPermission, d->_NewsletterGroups, d->_NewsletterGroupsCount);
    }
    srv_unlock();
    free(email);
    queue_ms(ctx, cb, ud, !err, err);
}

static void merge_run(void* ctx, void* p)
{
    SJob* j = p;
    POPS_SAccountMergeShadowResult r = { j->s[1], j->s[0], (uint8_t)j->ok };
    ((POPS_AccountMergeShadowCallback)j->cb)(ctx, j->ud, &r);
}

void POPS_AccountMergeShadow(void* ctx, const POPS_SAccountShadowCredentials* cr, void* ud, POPS_AccountMergeShadowCallback cb)
{
    char *dev = fixed(cr->_pDeviceId), *type = fixed(cr->_pIdType);
    const char* err = NULL;
    srv_lock();
    Account* a = session(ctx);
    Account* s = by_device(dev, type);
    if (!a) err = NOSESSION;
    else if (a->shadow) err = "POPSA_ERROR: merging needs a session of a full account";
    else if (!s || !s->shadow) err = "POPSA_ERROR: unknown shadow account";
    SJob* j = sjob(cb, ud, err);
    if (!err) {
        Merge* m = calloc(1, sizeof *m);
        snprintf(m->id, sizeof m->id, "merge-%d", ++mergeCount);
        asprintf(&m->message, "shadow account %s merged into %s", s->guid, a->guid);
        m->next = merges; merges = m;
        j->s[1] = strdup(m->id);
        for (Account** p = &accounts; *p; p = &(*p)->next)
            if (*p == s) { *p = s->next; break; }
        for (Token* t = tokens; t; t = t->next)
            if (!strcmp(t->guid, s->guid)) t->valid = 0;
        free(s->email); free(s->password); free(s->referer); free(s->source);
        for (int i = 0; i < DET; i++) free(s->det[i]);
        l_free(&s->devices); l_free(&s->conns); l_free(&s->news);
        free(s);
    }
    srv_unlock();
    free(dev); free(type);
    sjob_queue(ctx, merge_run, j);
}

static void status_run(void* ctx, void* p)
{
    SJob* j = p;
    POPS_SAccountGetMergeStatusResult r = { j->s[1], j->s[2], j->s[0], (uint8_t)j->ok };
    ((POPS_AccountGetMergeStatusCallback)j->cb)(ctx, j->ud, &r);
}

void POPS_AccountGetMergeStatus(void* ctx, const char* pTaskId, void* ud, POPS_AccountGetMergeStatusCallback cb)
{
    srv_lock();
    Merge* m = merges;
    while (m && strcmp(m->id, nz(pTaskId))) m = m->next;
    SJob* j = sjob(cb, ud, m ? NULL : "POPSA_ERROR: unknown merge task");
    if (m) { j->s[1] = strdup("completed"); j->s[2] = strdup(m->message); }
    srv_unlock();
    sjob_queue(ctx, status_run, j);
}
