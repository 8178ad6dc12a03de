/* indexing.c -- part of the stand-in for the native pops_api library: documents of the search
   index (create, update, delete), keyed by index, document type and id ("doc-N"). A document keeps
   its typed meta and body properties and a version: 1 at creation, one more per update. Updates
   act on the body: SET replaces; ADD adds a number to a number, else appends the value;
   ADD_DISTINCT appends a value not yet there; SUBTRACT subtracts a number from a number. */
#include "stub.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { ADD, ADD_DISTINCT, SUBTRACT, SET };
enum { STR, NUM, BOOL };

typedef struct { int32_t type; char* s; double num; uint8_t b; } Val;
typedef struct { char* key; Val* v; int n; } Prop;        /* a property holds one value or a list */
typedef struct { int n; Prop* p; } Props;
typedef struct { char* index; char* type; char* id; Props meta, body; int32_t version; } Doc;

static Doc* docs;
static int nDocs, lastId;

static Val val(const POPS_SIndexingKeyValuePair64* kv)
{
    return (Val){ kv->Type, kv->Type == STR ? strdup(nz(kv->pString)) : NULL, kv->nNumber, kv->nBool };
}

static int same(const Val* a, const Val* b)
{
    return a->type == b->type && (a->type == STR ? !strcmp(a->s, b->s) : a->type == NUM ? a->num == b->num : a->b == b->b);
}

static void props_free(Props* ps)
{
    for (int i = 0; i < ps->n; i++) {
        for (int k = 0; k < ps->p[i].n; k++) free(ps->p[i].v[k].s);
        free(ps->p[i].v);
        free(ps->p[i].key);
    }
    free(ps->p);
    ps->n = 0; ps->p = NULL;
}

static Props props_copy(const Props* ps)
{
    Props r = { ps->n, calloc(ps->n + 1, sizeof(Prop)) };
    for (int i = 0; i < ps->n; i++) {
        Prop* d = &r.p[i];
        d->key = strdup(ps->p[i].key);
        d->n = ps->p[i].n;
        d->v = calloc(d->n + 1, sizeof(Val));
        for (int k = 0; k < d->n; k++) {
            d->v[k] = ps->p[i].v[k];
            d->v[k].s = sdup(d->v[k].s);
        }
    }
    return r;
}

static Prop* prop(Props* ps, const char* key)
{
    for (int i = 0; i < ps->n; i++)
        if (!strcmp(ps->p[i].key, key)) return &ps->p[i];
    ps->p = realloc(ps->p, (ps->n + 1) * sizeof *ps->p);
    Prop* p = &ps->p[ps->n++];
    *p = (Prop){ strdup(key), NULL, 0 };
    return p;
}

static void append(Prop* p, Val v)
{
    p->v = realloc(p->v, (p->n + 1) * sizeof *p->v);
    p->v[p->n++] = v;
}

static void set(Prop* p, Val v)
{
    for (int k = 0; k < p->n; k++) free(p->v[k].s);
    p->n = 0;
    append(p, v);
}

/* applies one update; 0 on success */
static int apply(Props* body, int32_t action, const POPS_SIndexingKeyValuePair64* kv)
{
    Prop* p = prop(body, nz(kv->pKey));
    Val v = val(kv);
    int number = v.type == NUM && (p->n == 0 || (p->n == 1 && p->v[0].type == NUM));
    if (action == SET) set(p, v);
    else if ((action == ADD || action == SUBTRACT) && number) {
        v.num = (p->n ? p->v[0].num : 0) + (action == ADD ? v.num : -v.num);
        set(p, v);
    }
    else if (action == ADD) append(p, v);
    else if (action == ADD_DISTINCT) {
        int k = 0;
        while (k < p->n && !same(&p->v[k], &v)) k++;
        if (k == p->n) append(p, v); else free(v.s);
    }
    else { free(v.s); return -1; }
    return 0;
}

static Doc* doc_of(const char* index, const char* type, const char* id)
{
    for (int i = 0; i < nDocs; i++)
        if (!strcmp(docs[i].index, nz(index)) && !strcmp(docs[i].type, nz(type)) && !strcmp(docs[i].id, nz(id))) return &docs[i];
    return NULL;
}

typedef struct { POPS_IndexingCreateCallback cb; void* ud; POPS_SIndexingResult r; char* id; } IndexJob;

static void index_run(void* ctx, void* d) { IndexJob* j = d; j->cb(ctx, j->ud, &j->r); }
static void index_free(void* d) { IndexJob* j = d; free(j->id); free(j); }

static void answer(Ctx* c, void* cb, void* userData, const Doc* doc, const char* err)
{
    if (!cb) return;
    IndexJob* j = calloc(1, sizeof *j);
    j->cb = (POPS_IndexingCreateCallback)cb; j->ud = userData;
    if (doc) {
        j->r._Success = 1;
        j->r._pDocumentID = j->id = strdup(doc->id);
        j->r._nVersion = doc->version;
    } else {
        j->r._pMessage = err;
    }
    queue_job(c, index_run, j, index_free);
}

void POPS_IndexingCreate64(void* ctx, const char* indexName, const POPS_SIndexingDocument* doc, void* userData, POPS_IndexingCreateCallback cb)
{
    srv_lock();
    docs = realloc(docs, (nDocs + 1) * sizeof *docs);
    Doc* d = memset(&docs[nDocs++], 0, sizeof *docs);
    char id[32];
    snprintf(id, sizeof id, "doc-%d", ++lastId);
    d->index = strdup(nz(indexName)); d->type = strdup(nz(doc->pDocumentType)); d->id = strdup(id);
    d->version = 1;
    for (int i = 0; doc->pMeta && i < doc->pMeta->nPairsCount; i++) apply(&d->meta, SET, &doc->pMeta->pPairs[i]);
    for (int i = 0; doc->pBody && i < doc->pBody->nPairsCount; i++) apply(&d->body, SET, &doc->pBody->pPairs[i]);
    answer(ctx, cb, userData, d, NULL);
    srv_unlock();
}

void POPS_IndexingUpdate(void* ctx, const char* pIndexName, const POPS_SIndexingDocumentUpdate* pUpdate, void* userData, POPS_IndexingUpdateCallback cb)
{
    srv_lock();
    Doc* d = doc_of(pIndexName, pUpdate->pDocumentType, pUpdate->pDocumentId);
    const char* err = d ? NULL : "document not found";
    if (d) {
        Props body = props_copy(&d->body);   /* all updates apply, or none */
        for (int i = 0; !err && i < pUpdate->nUpdateCount; i++)
            if (apply(&body, pUpdate->pUpdates[i].Action, pUpdate->pUpdates[i].pPair)) err = "cannot subtract from that property";
        if (err) props_free(&body);
        else { props_free(&d->body); d->body = body; d->version++; }
    }
    answer(ctx, cb, userData, err ? NULL : d, err);
    srv_unlock();
}

void POPS_IndexingDelete(void* ctx, const char* pIndexName, const char* documentId, const char* doctype, void* userData, POPS_IndexingDeleteCallback cb)
{
    srv_lock();
    Doc* d = doc_of(pIndexName, doctype, documentId);
    if (d) {
        props_free(&d->meta); props_free(&d->body);
        free(d->index); free(d->type); free(d->id);
        *d = docs[--nDocs];
    }
    srv_unlock();
    queue_ms(ctx, cb, userData, d != NULL, d ? NULL : "document not found");
}
