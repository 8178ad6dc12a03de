/* core.c -- part of the stand-in for the native pops_api library: lifecycle (POPS_Initialize,
   POPS_Shutdown, POPS_RunCallbacks, POPS_SetFileIO, POPS_SetRootPath), the callback queue, the
   server lock and the helpers declared in stub.h. */
#define _GNU_SOURCE
#include "stub.h"
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/random.h>
#include <sys/stat.h>
#include <time.h>

struct Job { JobFn run; void* data; void (*freeData)(void*); Job* next; };

static pthread_mutex_t srv = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static pthread_mutex_t iolock = PTHREAD_MUTEX_INITIALIZER;   /* the wrapper's hooks are not thread-safe */

void srv_lock(void) { pthread_mutex_lock(&srv); }
void srv_unlock(void) { pthread_mutex_unlock(&srv); }

/* ---- lifecycle ---- */

void* POPS_Initialize(const POPS_SConfig* conf)
{
    Ctx* c = calloc(1, sizeof *c);
    c->conf = *conf;
    pthread_mutex_init(&c->qlock, NULL);
    const char* env = getenv("POPS_API_ROOT");
    snprintf(c->root, sizeof c->root, "%s", env && *env ? env : ".");
    c->anonymous = conf->_AnonymousEnabled;
    snprintf(c->universe, sizeof c->universe, "%.*s", 255, conf->_Universe);
    snprintf(c->universeId, sizeof c->universeId, "%.*s", 255, conf->_UniverseID);
    stub_log(c, "pops_api stand-in: initialized for %.*s %.*s", 255, conf->_GameName, 255, conf->_GameVersion);
    return c;
}

void POPS_SetFileIO(void* ctx, const POPS_SFileIO* io)
{
    Ctx* c = ctx;
    if (io) c->io = *io; else memset(&c->io, 0, sizeof c->io);
}

void POPS_SetRootPath(void* ctx, const char* path)
{
    Ctx* c = ctx;
    srv_lock();
    snprintf(c->root, sizeof c->root, "%s", path && *path ? path : ".");
    srv_unlock();
}

static void free_jobs(Job* j)
{
    while (j) {
        Job* n = j->next;
        if (j->freeData) j->freeData(j->data);
        free(j);
        j = n;
    }
}

static void ctx_free(Ctx* c)
{
    for (int i = 0; i < AREA_COUNT; i++)
        if (c->area[i] && c->areaFree[i]) c->areaFree[i](c->area[i]);
    pthread_mutex_destroy(&c->qlock);
    free(c);
}

void POPS_Shutdown(void* ctx)
{
    Ctx* c = ctx;
    if (!c) return;
    pthread_mutex_lock(&c->qlock);
    Job* pending = c->head;
    c->head = c->tail = NULL;
    int running = c->running;
    c->dead = 1;
    pthread_mutex_unlock(&c->qlock);
    free_jobs(pending);                       /* dropped, never invoked */
    if (!running) ctx_free(c);                /* else the last POPS_RunCallbacks frees it */
}

void POPS_RunCallbacks(void* ctx)
{
    Ctx* c = ctx;
    pthread_mutex_lock(&c->qlock);
    if (c->dead) { pthread_mutex_unlock(&c->qlock); return; }
    Job* j = c->head;                         /* only what was queued at entry */
    c->head = c->tail = NULL;
    c->running++;
    pthread_mutex_unlock(&c->qlock);
    while (j) {
        Job* n = j->next;
        j->run(c, j->data);                   /* no lock held */
        if (j->freeData) j->freeData(j->data);
        free(j);
        j = n;
        pthread_mutex_lock(&c->qlock);
        int dead = c->dead;
        pthread_mutex_unlock(&c->qlock);
        if (dead) { free_jobs(j); j = NULL; }
    }
    pthread_mutex_lock(&c->qlock);
    int last = --c->running == 0 && c->dead;
    pthread_mutex_unlock(&c->qlock);
    if (last) ctx_free(c);
}

/* ---- queue ---- */

void queue_job(Ctx* c, JobFn run, void* data, void (*freeData)(void*))
{
    Job* j = calloc(1, sizeof *j);
    j->run = run; j->data = data; j->freeData = freeData;
    pthread_mutex_lock(&c->qlock);
    if (c->tail) c->tail->next = j; else c->head = j;
    c->tail = j;
    pthread_mutex_unlock(&c->qlock);
}

typedef struct { void (*cb)(void*, void*, POPS_SKVStorageResult*); void* ud; int ok; char* msg; } MsJob;

/* The message is a malloc'd copy and whatever the field holds after the callback is freed: this
   also suits POPS_SKVStorageResult, whose message the runtime frees and replaces (§1.8.1). */
static void ms_run(void* ctx, void* data)
{
    MsJob* j = data;
    POPS_SKVStorageResult r = { j->msg, (uint8_t)j->ok };
    j->msg = NULL;
    j->cb(ctx, j->ud, &r);
    free(r._pMessage);
}

static void ms_free(void* data) { free(((MsJob*)data)->msg); free(data); }

void queue_ms(Ctx* c, void* cb, void* userData, int success, const char* message)
{
    if (!cb) return;
    MsJob* j = calloc(1, sizeof *j);
    j->cb = (void (*)(void*, void*, POPS_SKVStorageResult*))cb;
    j->ud = userData; j->ok = success; j->msg = sdup(message);
    queue_job(c, ms_run, j, ms_free);
}

/* ---- helpers ---- */

void stub_log(Ctx* c, const char* fmt, ...)
{
    if (!c->conf.logger) return;
    char buf[1024];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(buf, sizeof buf, fmt, ap);
    va_end(ap);
    c->conf.logger(c->conf._pUserData, c, buf);
}

char* sdup(const char* s) { return s ? strdup(s) : NULL; }
const char* nz(const char* s) { return s ? s : ""; }
char* fixed(const char* field) { return strndup(field, 256); }

void now_iso(char out[32])
{
    time_t t = time(NULL);
    struct tm tm;
    gmtime_r(&t, &tm);
    strftime(out, 32, "%Y-%m-%dT%H:%M:%SZ", &tm);
}

void gen_hex(char* out, const char* prefix)
{
    unsigned char b[16];
    if (getrandom(b, sizeof b, 0) != sizeof b) memset(b, 0, sizeof b);
    int n = sprintf(out, "%s", prefix);
    for (int i = 0; i < 16; i++) n += sprintf(out + n, "%02x", b[i]);
}

const char* root_path(Ctx* c) { return c->root[0] ? c->root : "."; }

int mkdirs(const char* path)
{
    char p[2048];
    snprintf(p, sizeof p, "%s", path);
    for (char* s = p + 1; *s; s++)
        if (*s == '/') { *s = 0; if (mkdir(p, 0777) && errno != EEXIST) return -1; *s = '/'; }
    return mkdir(p, 0777) && errno != EEXIST ? -1 : 0;
}

unsigned char* file_read(const char* path, size_t* len)
{
    FILE* f = fopen(path, "rb");
    if (!f) return NULL;
    size_t cap = 4096, n = 0, k;
    unsigned char* b = malloc(cap + 1);
    while ((k = fread(b + n, 1, cap - n, f)) > 0) { n += k; if (n == cap) b = realloc(b, (cap *= 2) + 1); }
    fclose(f);
    b[n] = 0; *len = n;
    return b;
}

void hash_hex(const unsigned char* b, size_t n, char out[17])
{
    uint64_t h = 14695981039346656037ULL;
    for (size_t i = 0; i < n; i++) h = (h ^ b[i]) * 1099511628211ULL;
    sprintf(out, "%016llx", (unsigned long long)h);
}

void data_dir(Ctx* c, char* out, size_t n) { snprintf(out, n, "%s/server-data", root_path(c)); }

const char* session_user(Ctx* c) { return c->guid[0] ? account_find(c->guid) : NULL; }

unsigned char* local_read(Ctx* c, const char* path, size_t* len)
{
    if (!path || !*path) return NULL;
    if (!c->io._FileOpen) return file_read(path, len);
    size_t cap = 65536, n = 0;
    unsigned char* buf = malloc(cap);
    pthread_mutex_lock(&iolock);
    void* h = c->io._FileOpen(path, "rb");
    uint64_t got = 0;
    if (h) {
        /* the hook copies a whole chunk into the buffer, so always leave a chunk of room */
        while ((got = c->io._FileRead(buf + n, 1, 65536, h)) > 0)
            if ((n += got) + 65536 > cap) buf = realloc(buf, cap *= 2);
        c->io._FileClose(h);
    }
    pthread_mutex_unlock(&iolock);
    if (!h) { free(buf); return NULL; }
    *len = n;
    return buf;
}

int local_write(Ctx* c, const char* path, const unsigned char* data, size_t len)
{
    if (!path || !*path) return -1;
    int ok;
    if (c->io._FileOpen) {
        pthread_mutex_lock(&iolock);
        void* h = c->io._FileOpen(path, "wb");
        ok = h && (len == 0 || c->io._FileWrite(data, 1, len, h) == len);
        if (h) ok = c->io._FileClose(h) == 0 && ok;
        pthread_mutex_unlock(&iolock);
    } else {
        FILE* f = fopen(path, "wb");
        ok = f && fwrite(data, 1, len, f) == len;
        if (f) ok = fclose(f) == 0 && ok;
    }
    return ok ? 0 : -1;
}
