/* inventory.c -- part of the stand-in for the native pops_api library: the inventory of the
   logged-in account (items by category, owned products, licensed downloads, download URL).
   Ownership is the service's content, so with no data everything answers "not owned": empty lists
   and a failing download URL. The first field of each record is the account it belongs to (its
   email or guid, or * for every account):
     <data_dir>/inventory.tsv  account<TAB>item<TAB>id<TAB>name<TAB>namespace
                               account<TAB>bulk<TAB>name<TAB>amount<TAB>namespace
                               account<TAB>timed<TAB>id<TAB>name<TAB>start<TAB>expiration<TAB>timestamp<TAB>namespace
                               account<TAB>storage<TAB>key<TAB>value<TAB>namespace
     <data_dir>/products.tsv   account<TAB>productId<TAB>productType<TAB>sku<TAB>title<TAB>platform,platform,...
     <data_dir>/downloads.tsv  account<TAB>skuid<TAB>title<TAB>label<TAB>url
   Dates are ISO 8601 (a timed record with another date is left out, the wrapper cannot parse it);
   a download URL must be absolute. */
#include "stub.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Does the record belong to the account me? (caller holds srv_lock) */
static int mine(const char* who, const char* me)
{
    const char* g = strcmp(who, "*") ? account_find(who) : me;
    return g && !strcmp(g, me);
}

static int iso(const char* s)
{
    int y, mo, d;
    return sscanf(s, "%4d-%2d-%2d", &y, &mo, &d) == 3;
}

typedef struct {
    void* cb; void* ud; Tsv tsv;
    POPS_SInventoryResult r;
    POPS_SInventoryList list;
    POPS_SOwnedItem* owned; POPS_SBulkItem* bulk; POPS_STimedItem* timed; POPS_SStorageEntry* storage;
    POPS_SInventoryProduct* products; POPS_SInventoryPlatform* platforms; char* names; int nProducts;
    POPS_SInventoryDownloadsList downloads; POPS_SInventoryDownloadsEntry* entries;
    char* url;
} InvJob;

static void list_run(void* ctx, void* d) { InvJob* j = d; ((POPS_InventoryListCallback)j->cb)(ctx, j->ud, &j->r, &j->list); }
static void products_run(void* ctx, void* d) { InvJob* j = d; ((POPS_InventoryOwnedProductsCallback)j->cb)(ctx, j->ud, &j->r, j->products, j->nProducts); }
static void downloads_run(void* ctx, void* d) { InvJob* j = d; ((POPS_InventoryDownloadsCallback)j->cb)(ctx, j->ud, &j->r, &j->downloads); }

/* The wrapper's runtime frees the URL it is given and puts a malloc'd copy in its place (§1.8). */
static void url_run(void* ctx, void* d)
{
    InvJob* j = d;
    POPS_SInventoryDownloadUrl u = { j->url };
    j->url = NULL;
    ((POPS_InventoryGetDownloadUrlCallback)j->cb)(ctx, j->ud, &j->r, &u);
    free(u._pUrl);
}

static void inv_free(void* d)
{
    InvJob* j = d;
    tsv_free(&j->tsv);
    free(j->owned); free(j->bulk); free(j->timed); free(j->storage);
    free(j->products); free(j->platforms); free(j->names);
    free(j->entries);
    free(j->url);
    free(j);
}

/* A job with the records of file that belong to the session account, or failing "not logged in". */
static InvJob* job(Ctx* c, void* cb, void* ud, const char* file)
{
    InvJob* j = calloc(1, sizeof *j);
    j->cb = cb; j->ud = ud;
    srv_lock();
    const char* me = session_user(c);
    if (!me) { srv_unlock(); j->r._pMessage = "not logged in"; return j; }
    j->r._Success = 1;
    Tsv* t = &j->tsv;
    tsv_read(c, file, t);
    int k = 0;
    for (int i = 0; i < t->n; i++)
        if (mine(tsv_at(t, i, 0), me)) {   /* swap to the front, keeping the order */
            char** f = t->f[i]; int nf = t->nf[i];
            t->f[i] = t->f[k]; t->nf[i] = t->nf[k];
            t->f[k] = f; t->nf[k++] = nf;
        }
    srv_unlock();
    for (int i = k; i < t->n; i++) free(t->f[i]);
    t->n = k;
    return j;
}

void POPS_InventoryList(void* ctx, POPS_EInventoryCategory filter, void* userData, POPS_InventoryListCallback cb)
{
    Ctx* c = ctx;
    if (!cb) return;
    InvJob* j = job(c, cb, userData, "inventory.tsv");
    Tsv* t = &j->tsv;
    int n = t->n + 1;
    j->owned = calloc(n, sizeof *j->owned); j->bulk = calloc(n, sizeof *j->bulk);
    j->timed = calloc(n, sizeof *j->timed); j->storage = calloc(n, sizeof *j->storage);
    POPS_SInventoryList* l = &j->list;
    l->_pOwnedItems = j->owned; l->_pBulkItems = j->bulk; l->_pTimedItems = j->timed; l->_pStorageEntries = j->storage;
    for (int i = 0; i < t->n; i++) {
        const char* kind = tsv_at(t, i, 1);
#define F(k) tsv_at(t, i, 2 + (k))
        if (!strcmp(kind, "item") && (filter == 0 || filter == 1))
            j->owned[l->_nOwnedItemsCount++] = (POPS_SOwnedItem){ F(0), F(1), F(2) };
        else if (!strcmp(kind, "bulk") && (filter == 0 || filter == 2))
            j->bulk[l->_nBulkItemsCount++] = (POPS_SBulkItem){ F(0), strtod(F(1), NULL), F(2) };
        else if (!strcmp(kind, "storage") && (filter == 0 || filter == 3))
            j->storage[l->_nStorageEntriesCount++] = (POPS_SStorageEntry){ F(0), F(1), F(2) };
        else if (!strcmp(kind, "timed") && (filter == 0 || filter == 4) && iso(F(2)) && iso(F(3)) && iso(F(4)))
            j->timed[l->_nTimedItemsCount++] = (POPS_STimedItem){ F(0), F(1), F(2), F(3), F(4), F(5) };
#undef F
    }
    queue_job(c, list_run, j, inv_free);
}

void POPS_InventoryOwnedProducts(void* ctx, void* userData, POPS_InventoryOwnedProductsCallback cb)
{
    Ctx* c = ctx;
    if (!cb) return;
    InvJob* j = job(c, cb, userData, "products.tsv");
    Tsv* t = &j->tsv;
    size_t np = 0, len = 0;
    for (int i = 0; i < t->n; i++) {
        const char* p = tsv_at(t, i, 5);
        len += strlen(p) + 1;
        np += *p != 0;
        for (; *p; p++) np += *p == ',';
    }
    j->products = calloc(t->n + 1, sizeof *j->products);
    j->platforms = calloc(np + 1, sizeof *j->platforms);
    char* s = j->names = malloc(len + 1);    /* the platform names, each NUL-terminated */
    POPS_SInventoryPlatform* pl = j->platforms;
    for (int i = 0; i < t->n; i++) {
        POPS_SInventoryProduct* p = &j->products[j->nProducts++];
        *p = (POPS_SInventoryProduct){ tsv_at(t, i, 1), tsv_at(t, i, 2), tsv_at(t, i, 3), tsv_at(t, i, 4), 0, pl };
        for (const char* q = tsv_at(t, i, 5); *q; ) {
            size_t n = strcspn(q, ",");
            memcpy(s, q, n); s[n] = 0;
            pl[p->_pPlatformsCount++]._pName = s;
            s += n + 1;
            q += n + (q[n] == ',');
        }
        pl += p->_pPlatformsCount;
    }
    queue_job(c, products_run, j, inv_free);
}

void POPS_InventoryDownloads(void* ctx, void* userData, POPS_InventoryDownloadsCallback cb)
{
    Ctx* c = ctx;
    if (!cb) return;
    InvJob* j = job(c, cb, userData, "downloads.tsv");
    Tsv* t = &j->tsv;
    j->entries = calloc(t->n + 1, sizeof *j->entries);
    for (int i = 0; i < t->n; i++)
        j->entries[i] = (POPS_SInventoryDownloadsEntry){ tsv_at(t, i, 1), tsv_at(t, i, 2), tsv_at(t, i, 3) };
    j->downloads._nDownloadsCount = t->n;
    j->downloads._pDownloads = j->entries;
    queue_job(c, downloads_run, j, inv_free);
}

void POPS_InventoryGetDownloadUrl(void* ctx, const char* skuid, const char* label, void* userData, POPS_InventoryGetDownloadUrlCallback cb)
{
    Ctx* c = ctx;
    if (!cb) return;
    InvJob* j = job(c, cb, userData, "downloads.tsv");
    Tsv* t = &j->tsv;
    for (int i = 0; j->r._Success && !j->url && i < t->n; i++) {
        const char* url = tsv_at(t, i, 4);
        const char* colon = strstr(url, "://");
        if (!strcmp(tsv_at(t, i, 1), nz(skuid)) && !strcmp(tsv_at(t, i, 3), nz(label)) && colon && colon > url)
            j->url = strdup(url);
    }
    if (j->r._Success && !j->url) { j->r._Success = 0; j->r._pMessage = "not owned"; }
    queue_job(c, url_run, j, inv_free);
}
