/* legal.c -- part of the stand-in for the native pops_api library: legal documents (list, one
   document by type/title/language) and the names of the documents an account has viewed.
   Documents: <data_dir>/legal.tsv, lines  type<TAB>title<TAB>language<TAB>url<TAB>body file ;
   the body file (a name inside data_dir) holds the raw text; with none the text is "". */
#include "stub.h"
#include <stdlib.h>
#include <string.h>

/* per account, the viewed names in the order first set */
typedef struct { char* user; char** names; int n; } Viewed;
static Viewed* viewed;
static int nViewed;

static Viewed* viewed_of(const char* user, int add)
{
    for (int i = 0; i < nViewed; i++)
        if (!strcmp(viewed[i].user, user)) return &viewed[i];
    if (!add) return NULL;
    viewed = realloc(viewed, (nViewed + 1) * sizeof *viewed);
    Viewed* v = &viewed[nViewed++];
    v->user = strdup(user); v->names = NULL; v->n = 0;
    return v;
}

/* ---- documents ---- */

typedef struct {
    void* cb; void* ud; Tsv tsv;
    POPS_SLegalGetDocumentResult doc; char* raw;
    POPS_SLegalGetDocumentsListResult list; POPS_SLegalGetDocumentsListEntry* entries;
    POPS_SLegalGetViewedResult seen; char** names;
} LegalJob;

static void doc_run(void* ctx, void* d) { LegalJob* j = d; ((POPS_LegalGetDocumentCallback)j->cb)(ctx, j->ud, &j->doc); }
static void list_run(void* ctx, void* d) { LegalJob* j = d; ((POPS_LegalGetDocumentsListCallback)j->cb)(ctx, j->ud, &j->list); }
static void seen_run(void* ctx, void* d) { LegalJob* j = d; ((POPS_LegalGetViewedCallback)j->cb)(ctx, j->ud, &j->seen); }

static void legal_free(void* d)
{
    LegalJob* j = d;
    tsv_free(&j->tsv);
    free(j->raw);
    free(j->entries);
    for (int i = 0; i < j->seen._nDocumentsViewedCount; i++) free(j->names[i]);
    free(j->names);
    free(j);
}

static LegalJob* job(Ctx* c, void* cb, void* ud, int readDocs)
{
    LegalJob* j = calloc(1, sizeof *j);
    j->cb = cb; j->ud = ud;
    if (readDocs) tsv_read(c, "legal.tsv", &j->tsv);
    return j;
}

void POPS_LegalGetDocumentsList(void* ctx, void* userData, POPS_LegalGetDocumentsListCallback cb)
{
    Ctx* c = ctx;
    if (!cb) return;
    srv_lock();
    LegalJob* j = job(c, cb, userData, 1);
    srv_unlock();
    Tsv* t = &j->tsv;
    j->entries = calloc(t->n ? t->n : 1, sizeof *j->entries);
    for (int i = 0; i < t->n; i++) {
        j->entries[i]._pTitle = tsv_at(t, i, 1);
        j->entries[i]._pType = tsv_at(t, i, 0);
    }
    j->list._Success = 1;
    j->list._pEntries = j->entries;
    j->list._nEntriesCount = t->n;
    queue_job(c, list_run, j, legal_free);
}

void POPS_LegalGetDocument(void* ctx, const char* type, const char* title, const char* language, void* userData, POPS_LegalGetDocumentCallback cb)
{
    Ctx* c = ctx;
    if (!cb) return;
    srv_lock();
    LegalJob* j = job(c, cb, userData, 1);
    Tsv* t = &j->tsv;
    int found = -1;
    for (int i = 0; i < t->n; i++) {
        if (strcmp(tsv_at(t, i, 0), nz(type)) || strcmp(tsv_at(t, i, 1), nz(title))) continue;
        if (found < 0 || !strcmp(tsv_at(t, i, 2), nz(language))) found = i;
        if (!strcmp(tsv_at(t, i, 2), nz(language))) break;
    }
    if (found >= 0) {
        size_t len;
        j->raw = *tsv_at(t, found, 4) ? (char*)content_file(c, tsv_at(t, found, 4), &len) : NULL;
        j->doc._Success = 1;
        j->doc._pType = tsv_at(t, found, 0);
        j->doc._pTitle = tsv_at(t, found, 1);
        j->doc._pLanguage = tsv_at(t, found, 2);
        j->doc._pUrl = tsv_at(t, found, 3);
        j->doc._pRaw = j->raw ? j->raw : "";
    } else {
        j->doc._pMessage = "document not found";
    }
    srv_unlock();
    queue_job(c, doc_run, j, legal_free);
}

/* ---- viewed ---- */

void POPS_LegalGetViewed(void* ctx, void* userData, POPS_LegalGetViewedCallback cb)
{
    Ctx* c = ctx;
    if (!cb) return;
    LegalJob* j = job(c, cb, userData, 0);
    srv_lock();
    const char* me = session_user(c);
    Viewed* v = me ? viewed_of(me, 0) : NULL;
    int n = v ? v->n : 0;
    j->names = calloc(n ? n : 1, sizeof *j->names);
    for (int i = 0; i < n; i++) j->names[i] = strdup(v->names[i]);
    srv_unlock();
    if (me) {
        j->seen._Success = 1;
        j->seen._pDocumentsViewed = (const char* const*)j->names;
        j->seen._nDocumentsViewedCount = n;
    } else {
        j->seen._pMessage = "not logged in";
    }
    queue_job(c, seen_run, j, legal_free);
}

void POPS_LegalSetViewed(void* ctx, const char* name, void* userData, POPS_LegalSetViewedCallback cb)
{
    Ctx* c = ctx;
    srv_lock();
    const char* me = session_user(c);
    const char* err = !me ? "not logged in" : !name || !*name ? "document name missing" : NULL;
    if (!err) {
        Viewed* v = viewed_of(me, 1);
        int i = 0;
        while (i < v->n && strcmp(v->names[i], name)) i++;
        if (i == v->n) {
            v->names = realloc(v->names, (v->n + 1) * sizeof *v->names);
            v->names[v->n++] = strdup(name);
        }
    }
    srv_unlock();
    queue_ms(c, cb, userData, !err, err);
}
