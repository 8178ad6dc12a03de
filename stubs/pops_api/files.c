/* files.c -- part of the stand-in for the native pops_api library: the file storage of each
   account (POPS_FileStorageSave/Read/Get/Delete/List). The service keeps the files under
   <root>/server-store/<account guid>/<remote path>; the local side of a transfer goes through the
   wrapper's file hooks (local_read / local_write). */
#define _GNU_SOURCE
#include "stub.h"
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

static const char* NOSESSION = "POPSA_ERROR: not logged in";

/* <root>/server-store/<guid>[/<remote>]; -1 for an empty remote path or one with a ".." part. */
static int store_path(Ctx* c, const char* guid, const char* remote, char* out, size_t n)
{
    if (!remote) { snprintf(out, n, "%s/server-store/%s", root_path(c), guid); return 0; }
    while (*remote == '/') remote++;
    for (const char* p = remote; *p; p = strchr(p, '/') ? strchr(p, '/') + 1 : p + strlen(p))
        if (!strncmp(p, "..", 2) && (p[2] == '/' || !p[2])) return -1;
    snprintf(out, n, "%s/server-store/%s/%s", root_path(c), guid, remote);
    return *remote ? 0 : -1;
}

typedef struct { POPS_FileStorageSaveCallback cb; void* ud; char *msg, *etag; } FsJob;

static void fs_run(void* ctx, void* p)
{
    FsJob* j = p;
    POPS_SFileStorageResult r = { j->msg, (uint8_t)!j->msg, j->etag };
    j->cb(ctx, j->ud, &r);
}

static void fs_free(void* p) { FsJob* j = p; free(j->msg); free(j->etag); free(j); }

static void fs_queue(Ctx* c, void* cb, void* ud, const char* err, const char* etag)
{
    if (!cb) return;
    FsJob* j = calloc(1, sizeof *j);
    j->cb = cb; j->ud = ud; j->msg = sdup(err); j->etag = sdup(etag);
    queue_job(c, fs_run, j, fs_free);
}

void POPS_FileStorageSave(void* ctx, const char* localPath, const char* remotePath, void* ud, POPS_FileStorageSaveCallback cb)
{
    char path[4096], etag[17] = "", *slash;
    const char* err = NULL;
    size_t n = 0;
    unsigned char* data = local_read(ctx, localPath, &n);   /* through the hooks, no lock held */
    srv_lock();
    const char* g = session_user(ctx);
    if (!g) err = NOSESSION;
    else if (store_path(ctx, g, remotePath, path, sizeof path)) err = "POPSA_ERROR: invalid remote path";
    else if (!data) err = "POPSA_ERROR: cannot read the local file";
    else {
        FILE* f = NULL;
        if ((slash = strrchr(path, '/'))) { *slash = 0; mkdirs(path); *slash = '/'; }
        if (!(f = fopen(path, "wb")) || fwrite(data, 1, n, f) != n) err = "POPSA_ERROR: cannot store the file";
        if (f) fclose(f);
        hash_hex(data, n, etag);
    }
    srv_unlock();
    free(data);
    fs_queue(ctx, cb, ud, err, err ? NULL : etag);
}

/* Read (withEtag 0) and Get: write the stored file to localPath, unless ifNoneMatch is its etag. */
static void fetch(Ctx* c, const char* remotePath, const char* localPath, const char* ifNoneMatch, int withEtag, void* ud, void* cb)
{
    char path[4096], etag[17] = "";
    const char* err = NULL;
    size_t n = 0;
    unsigned char* data = NULL;
    srv_lock();
    const char* g = session_user(c);
    if (!g) err = NOSESSION;
    else if (store_path(c, g, remotePath, path, sizeof path) || !(data = file_read(path, &n))) err = "POPSA_ERROR: file not found";
    else hash_hex(data, n, etag);
    srv_unlock();
    if (!err && !(ifNoneMatch && !strcmp(ifNoneMatch, etag)) && local_write(c, localPath, data, n))
        err = "POPSA_ERROR: cannot write the local file";
    free(data);
    fs_queue(c, cb, ud, err, err || !withEtag ? NULL : etag);
}

void POPS_FileStorageRead(void* ctx, const char* remotePath, const char* localPath, void* ud, POPS_FileStorageReadCallback cb)
{
    fetch(ctx, remotePath, localPath, NULL, 0, ud, cb);
}

void POPS_FileStorageGet(void* ctx, const char* remotePath, const char* localPath, const char* ifNoneMatch, void* ud, POPS_FileStorageReadCallback cb)
{
    fetch(ctx, remotePath, localPath, ifNoneMatch, 1, ud, cb);
}

void POPS_FileStorageDelete(void* ctx, const char* remotePath, void* ud, POPS_FileStorageDeleteCallback cb)
{
    char path[4096];
    const char* err = NULL;
    srv_lock();
    const char* g = session_user(ctx);
    if (!g) err = NOSESSION;
    else if (store_path(ctx, g, remotePath, path, sizeof path) || unlink(path)) err = "POPSA_ERROR: file not found";
    srv_unlock();
    fs_queue(ctx, cb, ud, err, NULL);
}

typedef struct { POPS_FileStorageListCallback cb; void* ud; int n, cap; POPS_SFileEntry* e; } ListJob;

static void walk(const char* dir, const char* rel, ListJob* j)
{
    DIR* d = opendir(dir);
    struct dirent* de;
    while (d && (de = readdir(d))) {
        char full[4096], r[4096], etag[17], mod[32];
        struct stat st;
        if (!strcmp(de->d_name, ".") || !strcmp(de->d_name, "..")) continue;
        snprintf(full, sizeof full, "%s/%s", dir, de->d_name);
        snprintf(r, sizeof r, "%s%s%s", rel, *rel ? "/" : "", de->d_name);
        if (stat(full, &st)) continue;
        if (S_ISDIR(st.st_mode)) { walk(full, r, j); continue; }
        size_t n = 0;
        unsigned char* data = file_read(full, &n);
        if (!data) continue;
        hash_hex(data, n, etag);
        free(data);
        strftime(mod, sizeof mod, "%Y-%m-%dT%H:%M:%SZ", gmtime_r(&st.st_mtime, &(struct tm){0}));
        if (j->n == j->cap) j->e = realloc(j->e, (j->cap = j->cap * 2 + 8) * sizeof *j->e);
        j->e[j->n++] = (POPS_SFileEntry){ strdup(r), (uint64_t)n, strdup(mod), strdup(etag) };
    }
    if (d) closedir(d);
}

static int by_path(const void* a, const void* b) { return strcmp(((const POPS_SFileEntry*)a)->pPath, ((const POPS_SFileEntry*)b)->pPath); }

static void list_run(void* ctx, void* p) { ListJob* j = p; j->cb(ctx, j->ud, j->e, j->n); }

static void list_free(void* p)
{
    ListJob* j = p;
    for (int i = 0; i < j->n; i++) { free((char*)j->e[i].pPath); free((char*)j->e[i].pModified); free((char*)j->e[i].pEtag); }
    free(j->e); free(j);
}

/* No failure channel: without a session the list is empty. */
void POPS_FileStorageList(void* ctx, void* ud, POPS_FileStorageListCallback cb)
{
    char dir[4096];
    ListJob* j = calloc(1, sizeof *j);
    j->cb = cb; j->ud = ud;
    srv_lock();
    const char* g = session_user(ctx);
    if (g) { store_path(ctx, g, NULL, dir, sizeof dir); walk(dir, "", j); }
    srv_unlock();
    if (j->n) qsort(j->e, j->n, sizeof *j->e, by_path);
    if (cb) queue_job(ctx, list_run, j, list_free); else list_free(j);
}
