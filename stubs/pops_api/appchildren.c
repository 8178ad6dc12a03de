/* appchildren.c -- part of the stand-in for the native pops_api library: the child apps of an app
   (POPS_AppGetChildren). They are the service's content: <data_dir>/children.tsv, lines
     parent app<TAB>appId<TAB>appType<TAB>owned (1, else not owned)
   An unknown parent has no children. */
#include "stub.h"
#include <stdlib.h>
#include <string.h>

typedef struct { POPS_GetAppChildrenCallback cb; void* ud; Tsv tsv; POPS_SAppEntry* e; int n; POPS_SAppGetChildrenResult r; } ChildrenJob;

static void children_run(void* ctx, void* d) { ChildrenJob* j = d; j->cb(ctx, j->ud, j->e, j->n, &j->r); }
static void children_free(void* d) { ChildrenJob* j = d; tsv_free(&j->tsv); free(j->e); free(j); }

void POPS_AppGetChildren(void* ctx, const char* game, void* userData, POPS_GetAppChildrenCallback cb)
{
    Ctx* c = ctx;
    if (!cb) return;
    ChildrenJob* j = calloc(1, sizeof *j);
    j->cb = cb; j->ud = userData;
    srv_lock();
    Tsv* t = &j->tsv;
    tsv_read(c, "children.tsv", t);
    srv_unlock();
    j->e = calloc(t->n + 1, sizeof *j->e);
    for (int i = 0; i < t->n; i++)
        if (!strcmp(tsv_at(t, i, 0), nz(game)))
            j->e[j->n++] = (POPS_SAppEntry){ tsv_at(t, i, 1), tsv_at(t, i, 2), !strcmp(tsv_at(t, i, 3), "1") };
    j->r.success = 1;
    queue_job(c, children_run, j, children_free);
}
