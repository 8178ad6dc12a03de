/* achievements.c -- part of the stand-in for the native pops_api library: achievements (send,
   get, list, store to disk). The progress of each account is kept here; the catalogue is the
   service's content: <data_dir>/achievements.tsv, lines
     id<TAB>name<TAB>hidden (0/1)<TAB>image completed<TAB>image incomplete[<TAB>language<TAB>title<TAB>description]...
   (image fields name files inside data_dir, or are empty; one language triple per language).
   StoreToDisk writes the account's progress to <root>/achievements-<guid>.tsv, lines
     id<TAB>achieved<TAB>progress<TAB>dateAchieved<TAB>dateUpdated */
#include "stub.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char* user; char* id; int achieved; int32_t progress; char dateAchieved[32], dateUpdated[32]; } Ach;
static Ach* achs;
static int nAch;

static Ach* ach_of(const char* user, const char* id)
{
    for (int i = 0; i < nAch; i++)
        if (!strcmp(achs[i].user, user) && !strcmp(achs[i].id, id)) return &achs[i];
    return NULL;
}

static int cat_find(const Tsv* t, const char* id)
{
    for (int i = 0; i < t->n; i++)
        if (!strcmp(tsv_at(t, i, 0), id)) return i;
    return -1;
}

void POPS_AchievementsSend(void* ctx, const POPS_SAchievementsSendEntry* pEntries, int32_t nEntriesCount, void* userData, POPS_AchievementsSendCallback cb)
{
    Ctx* c = ctx;
    srv_lock();
    const char* me = session_user(c);
    if (me) {
        char now[32];
        now_iso(now);
        for (int i = 0; i < nEntriesCount; i++) {
            const char* id = nz(pEntries[i].id);
            Ach* a = ach_of(me, id);
            if (!a) {
                achs = realloc(achs, (nAch + 1) * sizeof *achs);
                a = memset(&achs[nAch++], 0, sizeof *achs);
                a->user = strdup(me); a->id = strdup(id);
            }
            a->progress = pEntries[i].progress;
            if (pEntries[i].achieved && !a->achieved) { a->achieved = 1; strcpy(a->dateAchieved, now); }
            strcpy(a->dateUpdated, now);
        }
    }
    srv_unlock();
    queue_ms(c, cb, userData, me != NULL, me ? NULL : "not logged in");
}

void POPS_AchievementsStoreToDisk(void* ctx, void* userData, POPS_AchievementsStoreToDiskCallback cb)
{
    Ctx* c = ctx;
    srv_lock();
    const char* me = session_user(c);
    const char* err = me ? NULL : "not logged in";
    if (me) {
        size_t cap = 256, len = 0;
        char* out = malloc(cap);
        for (int i = 0; i < nAch; i++) {
            if (strcmp(achs[i].user, me)) continue;
            size_t need = strlen(achs[i].id) + 96;
            if (len + need > cap) out = realloc(out, cap = 2 * (len + need));
            len += sprintf(out + len, "%s\t%d\t%d\t%s\t%s\n", achs[i].id, achs[i].achieved, achs[i].progress,
                achs[i].dateAchieved, achs[i].dateUpdated);
        }
        char path[1200];
        snprintf(path, sizeof path, "%s/achievements-%s.tsv", root_path(c), me);
        if (mkdirs(root_path(c)) || local_write(c, path, (unsigned char*)out, len)) err = "cannot write the achievements file";
        free(out);
    }
    srv_unlock();
    queue_ms(c, cb, userData, err == NULL, err);
}

/* ---- get ---- */

static const uint8_t noImage;   /* the wrapper copies from these pointers even for size 0 */

typedef struct {
    void* cb; void* ud; Tsv tsv;
    POPS_SAchievementsResult r;
    POPS_SAchievementsGetResultEntry* get;
    POPS_SAchievementsListResultEntry* list;
    int n;
} AchJob;

static void get_run(void* ctx, void* d) { AchJob* j = d; ((POPS_AchievementsGetCallback)j->cb)(ctx, j->get, j->n, j->ud, &j->r); }
static void list_run(void* ctx, void* d) { AchJob* j = d; ((POPS_AchievementsListCallback)j->cb)(ctx, j->list, j->n, j->ud, &j->r); }

static void ach_free(void* d)
{
    AchJob* j = d;
    for (int i = 0; j->get && i < j->n; i++) {
        POPS_SAchievementsGetResultEntry* e = &j->get[i];
        free((void*)e->languages); free((void*)e->titles); free((void*)e->descriptions);
        if (e->imageDataCompleted != &noImage) free((void*)e->imageDataCompleted);
        if (e->imageDataIncomplete != &noImage) free((void*)e->imageDataIncomplete);
    }
    free(j->get);
    free(j->list);
    tsv_free(&j->tsv);
    free(j);
}

static const uint8_t* image(Ctx* c, const char* name, uint64_t* size)
{
    size_t len = 0;
    unsigned char* b = *name ? content_file(c, name, &len) : NULL;
    *size = b ? len : 0;
    return b ? b : &noImage;
}

/* Get (pIds given) and List: the entries for the session account with the catalogue. */
static void fill_get(Ctx* c, AchJob* j, const char* me, const char* const* pIds, int32_t nEntriesCount)
{
    Tsv* t = &j->tsv;
    j->n = nEntriesCount;
    j->get = calloc(j->n ? j->n : 1, sizeof *j->get);
    for (int i = 0; i < j->n; i++) {
        POPS_SAchievementsGetResultEntry* e = &j->get[i];
        const char* id = nz(pIds[i]);
        int k = cat_find(t, id);
        Ach* a = ach_of(me, id);
        e->imageDataCompleted = e->imageDataIncomplete = &noImage;
        if (k < 0 && !a) continue;
        e->success = 1;
        snprintf(e->guid, sizeof e->guid, "%s", id);
        snprintf(e->name, sizeof e->name, "%s", k >= 0 ? tsv_at(t, k, 1) : id);
        if (k >= 0) {
            uint32_t nl = t->nf[k] > 5 ? (t->nf[k] - 5) / 3 : 0;
            const char** lang = calloc(nl + 1, sizeof *lang);
            const char** title = calloc(nl + 1, sizeof *title);
            const char** desc = calloc(nl + 1, sizeof *desc);
            for (uint32_t l = 0; l < nl; l++) {
                lang[l] = tsv_at(t, k, 5 + 3 * l);
                title[l] = tsv_at(t, k, 6 + 3 * l);
                desc[l] = tsv_at(t, k, 7 + 3 * l);
            }
            e->languages = lang; e->titles = title; e->descriptions = desc;
            e->languageCount = nl;
            e->hidden = !strcmp(tsv_at(t, k, 2), "1");
            e->imageDataCompleted = image(c, tsv_at(t, k, 3), &e->imageDataCompletedSize);
            e->imageDataIncomplete = image(c, tsv_at(t, k, 4), &e->imageDataIncompleteSize);
        }
        if (a) {
            e->achieved = (uint8_t)a->achieved;
            e->progress = a->progress;
            strcpy(e->dateAchieved, a->dateAchieved);
            strcpy(e->dateUpdated, a->dateUpdated);
        }
    }
}

static void fill_list(AchJob* j, const char* me)
{
    Tsv* t = &j->tsv;
    j->list = calloc(t->n + nAch + 1, sizeof *j->list);
    for (int i = 0; i < t->n; i++) {
        snprintf(j->list[j->n].guid, 256, "%s", tsv_at(t, i, 0));
        snprintf(j->list[j->n++].name, 256, "%s", tsv_at(t, i, 1));
    }
    for (int i = 0; i < nAch; i++) {
        if (strcmp(achs[i].user, me) || cat_find(t, achs[i].id) >= 0) continue;
        snprintf(j->list[j->n].guid, 256, "%s", achs[i].id);
        snprintf(j->list[j->n++].name, 256, "%s", achs[i].id);
    }
}

static void query(Ctx* c, const char* const* pIds, int32_t nEntriesCount, void* userData, void* cb, JobFn run)
{
    if (!cb) return;
    AchJob* j = calloc(1, sizeof *j);
    j->cb = cb; j->ud = userData;
    srv_lock();
    const char* me = session_user(c);
    if (me) {
        tsv_read(c, "achievements.tsv", &j->tsv);
        if (run == get_run) fill_get(c, j, me, pIds, nEntriesCount); else fill_list(j, me);
        j->r.success = 1;
    } else {
        j->r.message = "not logged in";
    }
    srv_unlock();
    queue_job(c, run, j, ach_free);
}

void POPS_AchievementsGet(void* ctx, const char* const* pIds, int32_t nEntriesCount, void* userData, POPS_AchievementsGetCallback cb)
{
    query(ctx, pIds, nEntriesCount, userData, cb, get_run);
}

void POPS_AchievementsList(void* ctx, void* userData, POPS_AchievementsListCallback cb)
{
    query(ctx, NULL, 0, userData, cb, list_run);
}
