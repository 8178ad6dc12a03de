/* stats.c -- part of the stand-in for the native pops_api library: app stats (increase,
   decrease, get). The counters belong to the game (the config's _GameName), not to a user; with
   bUseAuthentication set the request needs a session. A NULL callback (the wrapper's synchronous
   variants) does the work and reports nothing. */
#include "stub.h"
#include <stdlib.h>
#include <string.h>

typedef struct { char* game; char* key; int32_t value; } Stat;
static Stat* stats;
static int nStats;

static Stat* stat_of(Ctx* c, const char* key, int add)
{
    const char* game = c->conf._GameName;
    for (int i = 0; i < nStats; i++)
        if (!strncmp(stats[i].game, game, 256) && !strcmp(stats[i].key, key)) return &stats[i];
    if (!add) return NULL;
    stats = realloc(stats, (nStats + 1) * sizeof *stats);
    Stat* s = &stats[nStats++];
    s->game = fixed(game); s->key = strdup(key); s->value = 0;
    return s;
}

typedef struct {
    void* cb; void* ud; POPS_SAppStatsResult r;
    POPS_SAppStatsChangeResultEntry* change;
    POPS_SAppStatsGetResultEntry* get;
    int n;
} StatsJob;

static void change_run(void* ctx, void* d) { StatsJob* j = d; ((POPS_AppStatsCallback)j->cb)(ctx, j->ud, j->change, j->n, &j->r); }
static void get_run(void* ctx, void* d) { StatsJob* j = d; ((POPS_AppStatsGetCallback)j->cb)(ctx, j->ud, j->get, j->n, &j->r); }

static void stats_free(void* d)
{
    StatsJob* j = d;
    for (int i = 0; i < j->n; i++) free((void*)(j->change ? j->change[i].key : j->get[i].key));
    free(j->change);
    free(j->get);
    free(j);
}

static void change(Ctx* c, const POPS_SAppStatsEntry* entries, int32_t n, uint8_t auth, int sign, void* userData, POPS_AppStatsCallback cb)
{
    srv_lock();
    int ok = !auth || session_user(c);
    StatsJob* j = calloc(1, sizeof *j);
    j->change = calloc(n > 0 ? n : 1, sizeof *j->change);
    for (int i = 0; ok && i < n; i++) {
        Stat* s = stat_of(c, nz(entries[i].key), 1);
        s->value += sign * entries[i].value;
        j->change[j->n].success = 1;
        j->change[j->n++].key = strdup(s->key);
    }
    srv_unlock();
    if (!cb) { stats_free(j); return; }
    j->cb = cb; j->ud = userData;
    j->r.success = (uint8_t)ok;
    j->r.message = ok ? NULL : "not logged in";
    queue_job(c, change_run, j, stats_free);
}

void POPS_AppStatsIncrease(void* ctx, const POPS_SAppStatsEntry* pEntries, int32_t nEntriesCount, uint8_t bUseAuthentication, void* userData, POPS_AppStatsCallback cb)
{
    change(ctx, pEntries, nEntriesCount, bUseAuthentication, 1, userData, cb);
}

void POPS_AppStatsDecrease(void* ctx, const POPS_SAppStatsEntry* pEntries, int32_t nEntriesCount, uint8_t bUseAuthentication, void* userData, POPS_AppStatsCallback cb)
{
    change(ctx, pEntries, nEntriesCount, bUseAuthentication, -1, userData, cb);
}

void POPS_AppStatsGet(void* ctx, const char* const* pKeys, int32_t nEntriesCount, uint8_t bUseAuthentication, void* userData, POPS_AppStatsGetCallback cb)
{
    Ctx* c = ctx;
    if (!cb) return;
    srv_lock();
    int ok = !bUseAuthentication || session_user(c);
    StatsJob* j = calloc(1, sizeof *j);
    j->cb = cb; j->ud = userData;
    j->get = calloc(nEntriesCount > 0 ? nEntriesCount : 1, sizeof *j->get);
    for (int i = 0; ok && i < nEntriesCount; i++) {
        POPS_SAppStatsGetResultEntry* e = &j->get[j->n++];
        Stat* s = stat_of(c, nz(pKeys[i]), 0);
        e->key = strdup(nz(pKeys[i]));
        e->success = s != NULL;
        if (s) e->value = s->value;
        else { e->errorMessage = "stat not found"; e->errorCode = "not_found"; }
    }
    srv_unlock();
    j->r.success = (uint8_t)ok;
    j->r.message = ok ? NULL : "not logged in";
    queue_job(c, get_run, j, stats_free);
}
