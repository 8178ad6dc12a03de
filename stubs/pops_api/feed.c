/* feed.c -- part of the stand-in for the native pops_api library: the news feed
   (POPS_FeedRequest64), and the reader of the service's content files in the data folder that the
   other content areas share (content_file, tsv_*).
   Feed content: <data_dir>/feed.tsv, lines  entryNo<TAB>key<TAB>text|number<TAB>value ; the items
   of one entryNo form one feed entry, entries in the order they first appear. */
#include "stub.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

unsigned char* content_file(Ctx* c, const char* name, size_t* len)
{
    char dir[1200], path[1500];
    data_dir(c, dir, sizeof dir);
    snprintf(path, sizeof path, "%s/%s", dir, name);
    unsigned char* b = local_read(c, path, len);
    if (!b) return NULL;
    b = realloc(b, *len + 1);
    b[*len] = 0;
    return b;
}

int tsv_read(Ctx* c, const char* name, Tsv* t)
{
    memset(t, 0, sizeof *t);
    size_t len;
    char* s = (char*)content_file(c, name, &len);
    if (!s) return 0;
    t->text = s;
    int cap = 1;
    for (size_t i = 0; i < len; i++) cap += s[i] == '\n';
    t->f = calloc(cap, sizeof *t->f);
    t->nf = calloc(cap, sizeof *t->nf);
    for (char* line = s; line; ) {
        char* nl = strchr(line, '\n');
        if (nl) *nl = 0;
        size_t n = strlen(line);
        if (n && line[n - 1] == '\r') line[--n] = 0;
        if (n) {
            int nf = 1;
            for (char* p = line; *p; p++) nf += *p == '\t';
            char** f = malloc(nf * sizeof *f);
            int k = 0;
            f[k++] = line;
            for (char* p = line; *p; p++)
                if (*p == '\t') { *p = 0; f[k++] = p + 1; }
            t->f[t->n] = f;
            t->nf[t->n++] = nf;
        }
        line = nl ? nl + 1 : NULL;
    }
    return t->n;
}

const char* tsv_at(const Tsv* t, int i, int j) { return j < t->nf[i] ? t->f[i][j] : ""; }

void tsv_free(Tsv* t)
{
    for (int i = 0; i < t->n; i++) free(t->f[i]);
    free(t->f);
    free(t->nf);
    free(t->text);
}

/* ---- feed ---- */

typedef struct {
    POPS_FeedCallback cb; void* ud;
    Tsv tsv;                       /* the item strings point into it */
    POPS_SFeedEntry64* entries; int n;
    POPS_SFeedItem64* items;
} FeedJob;

static void feed_run(void* ctx, void* data)
{
    FeedJob* j = data;
    j->cb(ctx, j->ud, j->entries, j->n);
}

static void feed_free(void* data)
{
    FeedJob* j = data;
    tsv_free(&j->tsv);
    free(j->entries);
    free(j->items);
    free(j);
}

void POPS_FeedRequest64(void* ctx, void* userData, POPS_FeedCallback cb)
{
    Ctx* c = ctx;
    if (!cb) return;
    FeedJob* j = calloc(1, sizeof *j);
    j->cb = cb; j->ud = userData;
    srv_lock();
    int n = tsv_read(c, "feed.tsv", &j->tsv);
    srv_unlock();
    Tsv* t = &j->tsv;
    j->entries = calloc(n ? n : 1, sizeof *j->entries);
    j->items = calloc(n ? n : 1, sizeof *j->items);
    /* items sorted by entry, entries in order of first appearance */
    const char** no = calloc(n ? n : 1, sizeof *no);
    int k = 0;
    for (int i = 0; i < n; i++) {
        int e = 0;
        while (e < j->n && strcmp(no[e], tsv_at(t, i, 0))) e++;
        if (e < j->n) continue;
        no[j->n++] = tsv_at(t, i, 0);
        j->entries[e]._pItems = j->items + k;
        for (int r = i; r < n; r++) {
            if (strcmp(tsv_at(t, r, 0), no[e])) continue;
            POPS_SFeedItem64* it = &j->items[k++];
            it->_pKey = tsv_at(t, r, 1);
            it->_Type = strcmp(tsv_at(t, r, 2), "text") ? 1 : 0;
            if (it->_Type == 0) it->_pString = tsv_at(t, r, 3);
            else it->_nNumber = strtod(tsv_at(t, r, 3), NULL);
            j->entries[e]._nItemCount++;
        }
    }
    free(no);
    queue_job(c, feed_run, j, feed_free);
}
