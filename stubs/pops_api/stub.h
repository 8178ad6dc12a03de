/* stub.h -- internals shared by the source files of the pops_api stand-in (a small working
   replacement of the native online-services library pops_api and of the service behind it).
   core.c implements what is declared here; each other .c file serves one area of the surface. */
#ifndef POPS_STUB_H
#define POPS_STUB_H
#include "pops_api.h"
#include <pthread.h>
#include <stddef.h>

/* Per-area client state hung on a context; freed by its destructor at POPS_Shutdown. */
enum { AREA_SOCIAL, AREA_MODS, AREA_PROFILE, AREA_MISC, AREA_COUNT };

typedef struct Job Job;
typedef void (*JobFn)(void* ctx, void* data);   /* runs from POPS_RunCallbacks, no lock held */

typedef struct Ctx {
    POPS_SConfig conf;            /* copy of the config given to POPS_Initialize */
    POPS_SFileIO io;              /* the wrapper's file hooks (zeroed until POPS_SetFileIO) */
    char root[1024];              /* root path for local files */
    pthread_mutex_t qlock;        /* guards the queue only */
    Job* head; Job* tail;
    int running, dead;            /* inside POPS_RunCallbacks; POPS_Shutdown asked while running */
    /* session, guarded by the server lock */
    char guid[64];                /* "" when no session */
    char token[64];
    int32_t trust;
    /* telemetry / anonymous state */
    int anonymous;
    char universe[256], universeId[256];
    void* area[AREA_COUNT];
    void (*areaFree[AREA_COUNT])(void*);
} Ctx;

/* The one lock over the process-wide "server" state (accounts, KV, files, ...). Recursive. */
void srv_lock(void);
void srv_unlock(void);

/* Queues run(ctx, data) for the next POPS_RunCallbacks; freeData(data) follows (may be NULL). */
void queue_job(Ctx* c, JobFn run, void* data, void (*freeData)(void*));
/* Queues the common result {message, success} for cb(ctx, userData, result*); NULL cb: nothing. */
void queue_ms(Ctx* c, void* cb, void* userData, int success, const char* message);

/* Logs through the config's logger (printf format). */
void stub_log(Ctx* c, const char* fmt, ...);

/* Helpers */
#define GROW(arr, n) ((arr) = realloc((arr), sizeof(*(arr)) * ((n) + 1)), &(arr)[(n)++])   /* appends a slot */
char* sdup(const char* s);                      /* NULL-safe strdup */
const char* nz(const char* s);                  /* NULL -> "" */
char* fixed(const char* field);                 /* copies a char[256] field (strnlen 256) */
void now_iso(char out[32]);                     /* current UTC time, YYYY-MM-DDThh:mm:ssZ */
void gen_hex(char* out, const char* prefix);    /* prefix + 32 hex digits (out >= 64 bytes) */
const char* root_path(Ctx* c);                  /* the root path, default "." */
int mkdirs(const char* path);                   /* mkdir -p; 0 on success */
unsigned char* file_read(const char* path, size_t* len);   /* whole file by stdio, NUL-terminated; NULL if unreadable */
void hash_hex(const unsigned char* b, size_t n, char out[17]);   /* 64-bit FNV-1a as 16 hex digits */
/* Path of the folder holding the service's own content: <root>/server-data. */
void data_dir(Ctx* c, char* out, size_t n);
/* Session check: returns the logged-in account's guid, or NULL (caller holds srv_lock). */
const char* session_user(Ctx* c);
/* Account lookup by guid or email (implemented in account.c; caller holds srv_lock):
   returns the account's guid or NULL. */
const char* account_find(const char* idOrEmail);
/* Newsletter set of an account (account.c; caller holds srv_lock): adds name, or clears the set
   when name is NULL. 0 on success, -1 when there is no such account. */
int account_newsletter(const char* guid, const char* name);

/* Reads a local file through the wrapper's file hooks when set, else stdio ("rb").
   Returns malloc'd bytes and sets *len, or NULL when it cannot be read. */
unsigned char* local_read(Ctx* c, const char* path, size_t* len);
/* Writes a local file (truncating) through the wrapper's file hooks ("wb") when set, else stdio.
   0 on success. */
int local_write(Ctx* c, const char* path, const unsigned char* data, size_t len);

/* The service's own content (achievements catalogue, feed, legal documents, inventory, app
   children), read from data_dir (implemented in feed.c). content_file reads <data_dir>/<name>
   (malloc'd, NUL-terminated, *len without the NUL) or gives NULL. tsv_read reads such a file as
   records, one per non-empty line, fields split at tabs; it returns the number of records (0 when
   the file is missing). tsv_at gives field j of record i ("" past its end). */
typedef struct Tsv { int n; int* nf; char*** f; char* text; } Tsv;
unsigned char* content_file(Ctx* c, const char* name, size_t* len);
int tsv_read(Ctx* c, const char* name, Tsv* t);
const char* tsv_at(const Tsv* t, int i, int j);
void tsv_free(Tsv* t);

#endif
