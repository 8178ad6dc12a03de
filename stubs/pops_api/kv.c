/* kv.c -- part of the stand-in for the native pops_api library: the key/value storage of each
   account (POPS_KVStorageWrite/Read/Delete), kept for the process. */
#define _GNU_SOURCE
#include "stub.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char guid[64], ts[32]; char *key, *value; } Kv;

static Kv* kv;
static int nkv;

static int kv_index(const char* guid, const char* key)
{
    for (int i = 0; i < nkv; i++)
        if (!strcmp(kv[i].guid, guid) && !strcmp(kv[i].key, key)) return i;
    return -1;
}

void POPS_KVStorageWrite(void* ctx, const POPS_SStorageEntry* e, int32_t n, void* ud, POPS_KVStorageCallback cb)
{
    const char* err = NULL;
    srv_lock();
    const char* g = session_user(ctx);
    if (!g) err = "POPSA_ERROR: not logged in";
    for (int i = 0; !err && i < n; i++)
        if (!e[i]._pKey || !*e[i]._pKey) err = "POPSA_ERROR: empty key";
    for (int i = 0; !err && i < n; i++) {   /* the namespace is always NULL and ignored */
        int k = kv_index(g, e[i]._pKey);
        if (k < 0) {
            kv = realloc(kv, (nkv + 1) * sizeof *kv);
            k = nkv++;
            snprintf(kv[k].guid, sizeof kv[k].guid, "%s", g);
            kv[k].key = strdup(e[i]._pKey);
        } else free(kv[k].value);
        kv[k].value = strdup(nz(e[i]._pValue));
        now_iso(kv[k].ts);
    }
    srv_unlock();
    queue_ms(ctx, cb, ud, !err, err);   /* queue_ms passes a malloc'd message, as §1.8.1 needs */
}

void POPS_KVStorageDelete(void* ctx, const char* key, void* ud, POPS_KVStorageCallback cb)
{
    const char* err = NULL;
    srv_lock();
    const char* g = session_user(ctx);
    int k = g ? kv_index(g, nz(key)) : -1;
    if (!g) err = "POPSA_ERROR: not logged in";
    else if (k < 0) err = "POPSA_ERROR: key not found";
    else {
        free(kv[k].key); free(kv[k].value);
        memmove(kv + k, kv + k + 1, (--nkv - k) * sizeof *kv);
    }
    srv_unlock();
    queue_ms(ctx, cb, ud, !err, err);
}

typedef struct { POPS_KVStorageReadCallback cb; void* ud; char* msg; int n; POPS_SKVStorageReadEntry* e; } ReadJob;

static void read_run(void* ctx, void* p)
{
    ReadJob* j = p;
    POPS_SKVStorageReadResult r = { j->msg, (uint8_t)!j->msg };
    POPS_SKVStorageReadList l = { j->n, j->e };
    j->cb(ctx, j->ud, &r, &l);
}

static void read_free(void* p)
{
    ReadJob* j = p;
    for (int i = 0; i < j->n; i++) { free((char*)j->e[i]._pKey); free((char*)j->e[i]._pValue); free((char*)j->e[i]._pTimestamp); }
    free(j->e); free(j->msg); free(j);
}

/* Entries whose key is path or lies under path + "/"; all entries for a NULL or empty path. */
void POPS_KVStorageRead(void* ctx, const char* path, void* ud, POPS_KVStorageReadCallback cb)
{
    size_t pl = strlen(nz(path));
    ReadJob* j = calloc(1, sizeof *j);
    j->cb = cb; j->ud = ud;
    srv_lock();
    const char* g = session_user(ctx);
    if (!g) j->msg = strdup("POPSA_ERROR: not logged in");
    else {
        j->e = calloc(nkv + 1, sizeof *j->e);
        for (int i = 0; i < nkv; i++) {
            const char* k = kv[i].key;
            if (strcmp(kv[i].guid, g) || (pl && (strncmp(k, path, pl) || (k[pl] && k[pl] != '/' && path[pl - 1] != '/'))))
                continue;
            j->e[j->n++] = (POPS_SKVStorageReadEntry){ strdup(k), strdup(kv[i].value), strdup(kv[i].ts) };
        }
    }
    srv_unlock();
    if (cb) queue_job(ctx, read_run, j, read_free); else read_free(j);
}
