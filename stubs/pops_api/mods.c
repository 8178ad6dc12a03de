/* mods.c -- part of the stand-in for the native pops_api library: the mods service (publish, search,
   details, ratings, reports, installs, uploads, repository documents, downloads).
   Published mods, ratings, installs and uploads are process-wide state under the server lock; uploaded
   files are kept in <root>/mods-store/<uuid>/<kind>/<file name>.
   Repository documents are plain text files under <server-data>/mods/ (tab-separated, one record a line):
     <path>/repo.txt                 repo info:  docVersion / lastUpdated / version / sub / dep / patch lines
     <path>/manifest-<version>.txt   manifest:   name / hashType / file lines (contentPath line for download info)
     <modId>/manifest-<version>.txt  download info of a mod not published here (a catalogue mod)
   Paths given to these calls are relative to <server-data>/mods/, or absolute (file:// allowed). */
#define _GNU_SOURCE
#include "stub.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stddef.h>
#include <sys/stat.h>
#include <unistd.h>

/* ---- a queued reply: the result struct plus every block it points to ---- */
typedef struct Reply {
	void* cb; void* ud;
	void** blocks; int nblocks;
	union { max_align_t align; unsigned char b[256]; } res;   /* the largest result is 192 bytes */
} Reply;

static void* al(Reply* r, size_t n)
{
	void* p = calloc(1, n ? n : 1);
	r->blocks = realloc(r->blocks, sizeof(void*) * (r->nblocks + 1));
	r->blocks[r->nblocks++] = p;
	return p;
}
static char* as(Reply* r, const char* s) { return strcpy(al(r, strlen(nz(s)) + 1), nz(s)); }
static Reply* reply(void* cb, void* ud) { Reply* r = calloc(1, sizeof *r); r->cb = cb; r->ud = ud; return r; }
static void reply_free(void* d)
{
	Reply* r = d;
	for (int i = 0; i < r->nblocks; i++) free(r->blocks[i]);
	free(r->blocks); free(r);
}
static void reply_run(void* ctx, void* d)
{
	Reply* r = d;
	((void (*)(void*, void*, void*))r->cb)(ctx, r->ud, r->res.b);
}
/* Every mods result starts with {message, success}. */
typedef struct Head { const char* msg; uint8_t ok; } Head;
static void finish(Ctx* c, Reply* r, const char* failMsg)
{
	Head* h = (Head*)r->res.b;
	h->ok = failMsg ? 0 : 1;
	h->msg = as(r, failMsg ? failMsg : "");
	if (r->cb) queue_job(c, reply_run, r, reply_free); else reply_free(r);
}

/* ---- server state ---- */
typedef struct Mod {
	int id;
	char *name, *displayName, *shortDesc, *longDesc, *author, *game, *reqVersion, *thumbnail, *background;
	char *contentName, *contentPath, *released;   /* contentPath: the stored upload, or NULL */
	char** tags; int ntags;
	char** shots; int nshots;
	char **depType, **depValue; int ndeps;
} Mod;
typedef struct Rating { char* guid; int mod, rating; } Rating;
typedef struct Install { char* guid; int mod, enabled; } Install;
typedef struct Upload { char *uuid, *kind, *name, *path; } Upload;

static Mod** mods; static int nmods;
static Rating* ratings; static int nratings;
static Install* installs; static int ninstalls;
static Upload* uploads; static int nuploads;
static const char* VERSION = "1.0.0";

static char** copy_list(const char* const* src, int n)
{
	char** out = calloc(n > 0 ? n : 1, sizeof(char*));
	for (int i = 0; i < n; i++) out[i] = sdup(nz(src[i]));
	return out;
}
static const char* const* list_out(Reply* r, char** src, int n)
{
	char** out = al(r, sizeof(char*) * (n > 0 ? n : 1));
	for (int i = 0; i < n; i++) out[i] = as(r, src[i]);
	return (const char* const*)out;
}
static Mod* find_mod(int id) { return id >= 1 && id <= nmods ? mods[id - 1] : NULL; }
static void rating_of(int id, int* avg, int* total)
{
	int sum = 0; *total = 0;
	for (int i = 0; i < nratings; i++) if (ratings[i].mod == id) { sum += ratings[i].rating; (*total)++; }
	*avg = *total ? sum / *total : 0;
}
static Install* find_install(const char* guid, int id)
{
	for (int i = 0; i < ninstalls; i++) if (installs[i].mod == id && !strcmp(installs[i].guid, guid)) return &installs[i];
	return NULL;
}

/* ---- files ---- */
static void mods_path(Ctx* c, const char* p, char* out, size_t n)
{
	p = nz(p);
	if (!strncmp(p, "file://", 7)) p += 7;
	if (p[0] == '/') { snprintf(out, n, "%s", p); return; }
	char d[1024];
	data_dir(c, d, sizeof d);
	snprintf(out, n, "%s/mods/%s", d, p);
}
static const char* base_name(const char* p) { const char* s = strrchr(nz(p), '/'); return s ? s + 1 : nz(p); }

/* Splits a text document into lines of tab-separated fields (all kept in the reply). */
typedef struct Doc { char*** f; int* nf; int n; } Doc;
static int read_doc(Reply* r, const char* path, Doc* d)
{
	size_t len;
	char* t = (char*)file_read(path, &len);
	if (!t) return 0;
	char* text = as(r, t); free(t);
	d->n = 0;
	for (char* p = text; *p; p++) if (*p == '\n') d->n++;
	d->n++;
	d->f = al(r, sizeof(char**) * d->n); d->nf = al(r, sizeof(int) * d->n);
	int i = 0;
	for (char* line = strtok(text, "\r\n"); line; line = strtok(NULL, "\r\n"), i++) {
		int k = 1;
		for (char* p = line; *p; p++) if (*p == '\t') k++;
		d->f[i] = al(r, sizeof(char*) * k); d->nf[i] = k;
		for (int j = 0; j < k; j++) { d->f[i][j] = line; line = strchr(line, '\t'); if (line) *line++ = 0; }
	}
	d->n = i;
	return 1;
}
static const char* fld(Doc* d, int i, int j) { return j < d->nf[i] ? d->f[i][j] : ""; }
static int is(Doc* d, int i, const char* key) { return !strcmp(d->f[i][0], key); }
/* A comma-separated field as a list kept in the reply. */
static char** csv(Reply* r, const char* s, int* n)
{
	char* t = as(r, s);
	*n = 0;
	if (!*t) return al(r, sizeof(char*));
	int k = 1;
	for (char* p = t; *p; p++) if (*p == ',') k++;
	char** out = al(r, sizeof(char*) * k);
	for (char* p = t; p; (*n)++) { out[*n] = p; p = strchr(p, ','); if (p) *p++ = 0; }
	return out;
}

/* ---- publish, search, count, details ---- */
void POPS_ModsPublishMod(void* ctx, const POPS_SModsPublishModDesc* d, void* userData, POPS_ModsPublishModCallback cb)
{
	Ctx* c = ctx;
	Reply* r = reply(cb, userData);
	srv_lock();
	const char* user = session_user(c);
	const char* err = !user ? "not logged in" : !d->_ModName || !*d->_ModName ? "mod name missing" : NULL;
	if (!err) {
		Mod* m = calloc(1, sizeof *m);
		*GROW(mods, nmods) = m;
		m->id = nmods;
		m->name = sdup(d->_ModName); m->displayName = sdup(nz(d->_DisplayName));
		m->shortDesc = sdup(nz(d->_ShortDescription)); m->longDesc = sdup(nz(d->_LongDescription));
		m->author = sdup(user); m->game = fixed(c->conf._GameName);
		m->reqVersion = sdup(nz(d->_RecommendedGameVersion)); m->thumbnail = sdup(nz(d->_Thumbnail));
		m->background = sdup(nz(d->_BackgroundColor)); m->contentName = sdup(nz(d->_ContentFileName));
		for (int i = 0; i < nuploads; i++)
			if (!strcmp(uploads[i].kind, "content") && !strcmp(uploads[i].name, m->contentName)) m->contentPath = uploads[i].path;
		m->contentPath = sdup(m->contentPath);
		char now[32]; now_iso(now); m->released = sdup(now);
		m->tags = copy_list(d->_Tags, m->ntags = d->_TagCount);
		m->shots = copy_list(d->_ScreenshotNames, m->nshots = d->_ScreenshotNamesCount);
		m->ndeps = d->_DependenciesCount;
		m->depType = calloc(m->ndeps + 1, sizeof(char*)); m->depValue = calloc(m->ndeps + 1, sizeof(char*));
		for (int i = 0; i < m->ndeps; i++) { m->depType[i] = sdup(nz(d->_Dependencies[i]._Type)); m->depValue[i] = sdup(nz(d->_Dependencies[i]._Value)); }
		((POPS_SModsPublishModResult*)r->res.b)->_ModId = m->id;
	}
	srv_unlock();
	finish(c, r, err);
}

static int matches(Mod* m, const char* q, const char* author, const char* reqVersion, const char* const* tags, int ntags)
{
	if (q && *q && !strcasestr(m->name, q) && !strcasestr(m->displayName, q) && !strcasestr(m->shortDesc, q)) return 0;
	if (author && *author && strcmp(m->author, author)) return 0;
	if (reqVersion && *reqVersion && strcmp(m->reqVersion, reqVersion)) return 0;
	for (int i = 0; i < ntags; i++) {
		int found = 0;
		for (int j = 0; j < m->ntags; j++) found |= !strcmp(m->tags[j], nz(tags[i]));
		if (!found) return 0;
	}
	return 1;
}

void POPS_ModsCount(void* ctx, const POPS_SModsCountDesc* d, void* userData, POPS_ModsCountCallback cb)
{
	Reply* r = reply(cb, userData);
	int n = 0;
	srv_lock();
	for (int i = 0; i < nmods; i++) n += matches(mods[i], d->_Query, d->_Author, d->_RequiredVersion, d->_Tags, d->_TagCount);
	srv_unlock();
	((POPS_SModsCountResult*)r->res.b)->_Count = n;
	finish(ctx, r, NULL);
}

static const char* sortKey;
static int sortDesc;
static int cmp_mods(const void* a, const void* b)
{
	Mod *x = *(Mod* const*)a, *y = *(Mod* const*)b;
	int d;
	if (!strcmp(sortKey, "name")) d = strcmp(x->name, y->name);
	else if (!strcmp(sortKey, "rating")) { int rx, ry, t; rating_of(x->id, &rx, &t); rating_of(y->id, &ry, &t); d = rx - ry; }
	else d = 0;
	if (!d) d = x->id - y->id;
	return sortDesc ? -d : d;
}

void POPS_ModsSearch(void* ctx, const POPS_SModsSearchDesc* d, void* userData, POPS_ModsSearchCallback cb)
{
	Reply* r = reply(cb, userData);
	POPS_SModsSearchResult* res = (POPS_SModsSearchResult*)r->res.b;
	srv_lock();
	Mod** hits = calloc(nmods + 1, sizeof(Mod*));
	int n = 0;
	for (int i = 0; i < nmods; i++)
		if (matches(mods[i], d->_Query, d->_Author, d->_RequiredVersion, d->_Tags, d->_TagCount)) hits[n++] = mods[i];
	sortKey = nz(d->_SortBy); sortDesc = d->_OrderBy && !strcasecmp(d->_OrderBy, "desc");
	qsort(hits, n, sizeof(Mod*), cmp_mods);
	int page = d->_Page > 0 ? d->_Page : 1, size = d->_PageSize > 0 ? d->_PageSize : n;
	int from = (page - 1) * size, to = from + size < n ? from + size : n;
	POPS_SModsSearchEntry* e = al(r, sizeof *e * (to > from ? to - from : 1));
	for (int i = from; i < to; i++, res->_EntryCount++) {
		Mod* m = hits[i];
		POPS_SModsSearchEntry* x = &e[i - from];
		x->_ModID = m->id; x->_Name = as(r, m->name); x->_DisplayName = as(r, m->displayName);
		x->_ShortDescription = as(r, m->shortDesc); x->_DisplayImagePath = as(r, m->thumbnail); x->_RepositoryPath = as(r, "");
		x->_Author = as(r, m->author); x->_RequiredVersion = as(r, m->reqVersion); x->_ModVersion = as(r, VERSION);
		x->_Tags = list_out(r, m->tags, x->_TagCount = m->ntags);
		rating_of(m->id, &x->_Rating, &x->_RatingsTotal);
	}
	srv_unlock();
	free(hits);
	res->_Entries = e;
	finish(ctx, r, NULL);
}

void POPS_ModsGetDetails(void* ctx, int32_t modId, void* userData, POPS_ModsGetDetailsCallback cb)
{
	Reply* r = reply(cb, userData);
	POPS_SModsGetDetailsResult* x = (POPS_SModsGetDetailsResult*)r->res.b;
	srv_lock();
	Mod* m = find_mod(modId);
	if (m) {
		x->_ModID = m->id; x->_Name = as(r, m->name); x->_Game = as(r, m->game); x->_DisplayName = as(r, m->displayName);
		x->_ShortDescription = as(r, m->shortDesc); x->_LongDescription = as(r, m->longDesc);
		x->_DisplayImagePath = as(r, m->thumbnail); x->_RepositoryPath = as(r, ""); x->_Author = as(r, m->author);
		x->_RequiredVersion = as(r, m->reqVersion); x->_ModVersion = as(r, VERSION);
		x->_Tags = list_out(r, m->tags, x->_TagCount = m->ntags);
		x->_Background = as(r, m->background);
		rating_of(m->id, &x->_Rating, &x->_RatingsTotal);
		POPS_SModsChangeLogEntry* log = al(r, sizeof *log);
		log->_ModVersion = as(r, VERSION); log->_Released = as(r, m->released); log->_Details = as(r, "Initial release");
		x->_ChangeLog.Entries = log; x->_ChangeLog._EntryCount = 1;
		POPS_SModsRequirement* req = al(r, sizeof *req * (m->ndeps + 1));
		for (int i = 0; i < m->ndeps; i++) {
			Mod* dep = !strcmp(m->depType[i], "mod") ? find_mod(atoi(m->depValue[i])) : NULL;
			req[i]._ModID = dep ? dep->id : 0;
			req[i]._ProductType = as(r, m->depType[i]);
			req[i]._Name = as(r, dep ? dep->name : m->depValue[i]);
		}
		x->_Requirements = req; x->_RequirementCount = m->ndeps;
		POPS_SModsScreenshot* s = al(r, sizeof *s * (m->nshots + 1));
		for (int i = 0; i < m->nshots; i++) s[i]._Image = s[i]._Thumbnail = as(r, m->shots[i]);
		x->_Screenshots = s; x->_ScreenshotCount = m->nshots;
	}
	srv_unlock();
	finish(ctx, r, m ? NULL : "mod not found");
}

/* ---- ratings and reports ---- */
void POPS_ModsGetUserRating(void* ctx, int32_t modId, void* userData, POPS_ModsGetUserRatingCallback cb)
{
	Reply* r = reply(cb, userData);
	srv_lock();
	const char* user = session_user(ctx);
	const char* err = !user ? "not logged in" : !find_mod(modId) ? "mod not found" : NULL;
	for (int i = 0; !err && i < nratings; i++)
		if (ratings[i].mod == modId && !strcmp(ratings[i].guid, user)) ((POPS_SModsGetUserRatingResult*)r->res.b)->_Rating = ratings[i].rating;
	srv_unlock();
	finish(ctx, r, err);
}

void POPS_ModsUpdateUserRating(void* ctx, const POPS_SModsUpdateUserRatingDesc* d, void* userData, POPS_ModsUpdateUserRatingCallback cb)
{
	Reply* r = reply(cb, userData);
	srv_lock();
	const char* user = session_user(ctx);
	const char* err = !user ? "not logged in" : !find_mod(d->_ModID) ? "mod not found" : NULL;
	if (!err) {
		Rating* x = NULL;
		for (int i = 0; i < nratings; i++) if (ratings[i].mod == d->_ModID && !strcmp(ratings[i].guid, user)) x = &ratings[i];
		if (!x) { x = GROW(ratings, nratings); x->guid = sdup(user); x->mod = d->_ModID; }
		x->rating = d->_Rating;
		((POPS_SModsUpdateUserRatingResult*)r->res.b)->_Rating = d->_Rating;
	}
	srv_unlock();
	finish(ctx, r, err);
}

void POPS_ModsReport(void* ctx, const POPS_SModsReportDesc* d, void* userData, POPS_ModsReportCallback cb)
{
	Reply* r = reply(cb, userData);
	srv_lock();
	const char* user = session_user(ctx);
	const char* err = !user ? "not logged in" : !find_mod(d->_ModID) ? "mod not found" : NULL;
	if (!err) stub_log(ctx, "mod %d reported by %s (%s): %s: %s", d->_ModID, user, nz(d->_Reporter), nz(d->_Reason), nz(d->_Description));
	srv_unlock();
	finish(ctx, r, err);
}

/* ---- installs (kept per account) ---- */
enum { INSTALL, UNINSTALL, ENABLE, DISABLE };
static void install_op(Ctx* c, int op, int32_t modId, void* userData, void* cb)
{
	Reply* r = reply(cb, userData);
	srv_lock();
	const char* user = session_user(c);
	Install* in = user ? find_install(user, modId) : NULL;
	const char* err = !user ? "not logged in" : !find_mod(modId) ? "mod not found" : op != INSTALL && !in ? "mod not installed" : NULL;
	if (!err && op == INSTALL) {
		if (!in) { in = GROW(installs, ninstalls); in->guid = sdup(user); in->mod = modId; }
		in->enabled = 1;
	} else if (!err && op == UNINSTALL) {
		free(in->guid);
		*in = installs[--ninstalls];
	} else if (!err) in->enabled = op == ENABLE;
	srv_unlock();
	finish(c, r, err);
}
void POPS_ModsInstallMod(void* ctx, int32_t modId, void* userData, POPS_ModsInstallModCallback cb) { install_op(ctx, INSTALL, modId, userData, cb); }
void POPS_ModsUninstallMod(void* ctx, int32_t modId, void* userData, POPS_ModsUninstallModCallback cb) { install_op(ctx, UNINSTALL, modId, userData, cb); }
void POPS_ModsEnableMod(void* ctx, int32_t modId, void* userData, POPS_ModsEnableModCallback cb) { install_op(ctx, ENABLE, modId, userData, cb); }
void POPS_ModsDisableMod(void* ctx, int32_t modId, void* userData, POPS_ModsDisableModCallback cb) { install_op(ctx, DISABLE, modId, userData, cb); }

void POPS_ModsGetInstalled(void* ctx, void* userData, POPS_ModsGetInstalledCallback cb)
{
	Reply* r = reply(cb, userData);
	POPS_SModsGetInstalledResult* res = (POPS_SModsGetInstalledResult*)r->res.b;
	srv_lock();
	const char* user = session_user(ctx);
	POPS_SModsGetInstalledEntry* e = al(r, sizeof *e * (ninstalls + 1));
	for (int i = 0; user && i < ninstalls; i++) {
		if (strcmp(installs[i].guid, user)) continue;
		POPS_SModsGetInstalledEntry* x = &e[res->_EntryCount++];
		x->_ModID = installs[i].mod; x->_Enabled = installs[i].enabled;
		x->_Installed = as(r, VERSION); x->_LatestVersion = as(r, VERSION);
		x->_DisplayName = as(r, find_mod(installs[i].mod)->displayName);
	}
	res->_Entries = e;
	srv_unlock();
	finish(ctx, r, user ? NULL : "not logged in");
}

/* ---- uploads: stored as <root>/mods-store/<uuid>/<kind>/<file name> ---- */
static Upload* find_upload(const char* uuid, const char* kind, const char* name)
{
	for (int i = 0; i < nuploads; i++)
		if (!strcmp(uploads[i].uuid, uuid) && !strcmp(uploads[i].kind, kind) && !strcmp(uploads[i].name, name)) return &uploads[i];
	return NULL;
}
static void upload(Ctx* c, const char* kind, const char* uuid, const char* localPath, void* userData, void* cb)
{
	Reply* r = reply(cb, userData);
	srv_lock();
	int logged = session_user(c) != NULL;
	srv_unlock();
	size_t len = 0;
	unsigned char* data = logged ? local_read(c, nz(localPath), &len) : NULL;
	const char* err = !logged ? "not logged in" : !data ? "cannot read local file" : NULL;
	const char* name = base_name(localPath);
	char dir[1200], path[1500];
	snprintf(dir, sizeof dir, "%s/mods-store/%s/%s", root_path(c), nz(uuid), kind);
	snprintf(path, sizeof path, "%s/%s", dir, name);
	FILE* f = err || mkdirs(dir) ? NULL : fopen(path, "wb");
	if (!err && (!f || fwrite(data, 1, len, f) != len)) err = "cannot store file";
	if (f) fclose(f);
	free(data);
	if (!err) {
		srv_lock();
		Upload* u = find_upload(nz(uuid), kind, name);
		if (!u) { u = GROW(uploads, nuploads); u->uuid = sdup(nz(uuid)); u->kind = sdup(kind); u->name = sdup(name); u->path = sdup(path); }
		srv_unlock();
		((POPS_SModsUploadFileResult*)r->res.b)->_pEtag = as(r, name);
	}
	finish(c, r, err);
}
void POPS_ModsUploadThumbnail(void* ctx, const char* uuid, const char* localPath, void* userData, POPS_ModsUploadFileCallback cb) { upload(ctx, "thumbnail", uuid, localPath, userData, cb); }
void POPS_ModsUploadScreenshot(void* ctx, const char* uuid, const char* localPath, void* userData, POPS_ModsUploadFileCallback cb) { upload(ctx, "screenshot", uuid, localPath, userData, cb); }
void POPS_ModsUploadDescriptionImage(void* ctx, const char* uuid, const char* localPath, void* userData, POPS_ModsUploadFileCallback cb) { upload(ctx, "description-image", uuid, localPath, userData, cb); }
void POPS_ModsUploadContent(void* ctx, const char* uuid, const char* localPath, void* userData, POPS_ModsUploadFileCallback cb) { upload(ctx, "content", uuid, localPath, userData, cb); }

static void remove_upload(Ctx* c, const char* kind, const char* uuid, const char* filename, void* userData, void* cb)
{
	Reply* r = reply(cb, userData);
	srv_lock();
	Upload* u = session_user(c) ? find_upload(nz(uuid), kind, nz(filename)) : NULL;
	const char* err = !session_user(c) ? "not logged in" : !u ? "file not found" : NULL;
	if (u) {
		unlink(u->path);
		free(u->uuid); free(u->kind); free(u->name); free(u->path);
		*u = uploads[--nuploads];
	}
	srv_unlock();
	finish(c, r, err);
}
void POPS_ModsRemoveThumbnail(void* ctx, const char* uuid, const char* pFilename, void* userData, POPS_ModsRemoveFileCallback cb) { remove_upload(ctx, "thumbnail", uuid, pFilename, userData, cb); }
void POPS_ModsRemoveScreenshot(void* ctx, const char* uuid, const char* filename, void* userData, POPS_ModsRemoveFileCallback cb) { remove_upload(ctx, "screenshot", uuid, filename, userData, cb); }
void POPS_ModsRemoveDescriptionImage(void* ctx, const char* uuid, const char* filename, void* userData, POPS_ModsRemoveFileCallback cb) { remove_upload(ctx, "description-image", uuid, filename, userData, cb); }
void POPS_ModsRemoveContent(void* ctx, const char* uuid, const char* filename, void* userData, POPS_ModsRemoveFileCallback cb) { remove_upload(ctx, "content", uuid, filename, userData, cb); }

/* ---- repository documents and downloads ---- */
void POPS_ModsGetContentPath(void* ctx, const char* modsRepoPath, void* userData, POPS_ModsGetContentPathCallback cb)
{
	Reply* r = reply(cb, userData);
	POPS_SModsGetContentPathResult* x = (POPS_SModsGetContentPathResult*)r->res.b;
	char path[1500], base[1500];
	struct stat st;
	mods_path(ctx, modsRepoPath, path, sizeof path);
	mods_path(ctx, "", base, sizeof base);
	x->_pPrepend = as(r, base); x->_pAppend = as(r, ""); x->_Ttl = 3600;
	finish(ctx, r, stat(path, &st) ? "not found" : NULL);
}

void POPS_ModsGetRepoInfo(void* ctx, const char* modsContentPath, void* userData, POPS_ModsGetRepoInfoCallback cb)
{
	Reply* r = reply(cb, userData);
	POPS_SModsGetRepoInfoResult* x = (POPS_SModsGetRepoInfoResult*)r->res.b;
	char dir[1500], path[1600];
	mods_path(ctx, modsContentPath, dir, sizeof dir);
	snprintf(path, sizeof path, "%s/repo.txt", dir);
	Doc d;
	if (!read_doc(r, path, &d)) { finish(ctx, r, "not found"); return; }
	int nv = 0;
	for (int i = 0; i < d.n; i++) nv += is(&d, i, "version");
	POPS_SModsRepoKeyVersion* v = al(r, sizeof *v * (nv + 1));
	const char** order = al(r, sizeof(char*) * (nv + 1));
	x->_pDocVersion = x->_pLastUpdated = "";
	for (int i = 0, k = -1; i < d.n; i++) {
		if (is(&d, i, "docVersion")) x->_pDocVersion = fld(&d, i, 1);
		else if (is(&d, i, "lastUpdated")) x->_pLastUpdated = fld(&d, i, 1);
		else if (is(&d, i, "version")) {
			POPS_SModsRepoVersionEntry* e = &v[++k]._Version;
			v[k]._Key = order[k] = fld(&d, i, 1);
			e->_CompleteSize = fld(&d, i, 2); e->_ExePath = fld(&d, i, 3);
			int ns = 0, nd = 0, np = 0;   /* the sub/dep/patch lines up to the next version line belong to it */
			for (int j = i + 1; j < d.n && !is(&d, j, "version"); j++) { ns += is(&d, j, "sub"); nd += is(&d, j, "dep"); np += is(&d, j, "patch"); }
			POPS_SModsRepoSubRepositoryEntry* s = al(r, sizeof *s * (ns + 1));
			POPS_SModsRepoKeyDependency* dp = al(r, sizeof *dp * (nd + 1));
			POPS_SModsRepoKeyPatch* p = al(r, sizeof *p * (np + 1));
			e->_SubRepositories = s; e->_Dependencies = dp; e->_Patches = p;
			for (int j = i + 1; j < d.n && !is(&d, j, "version"); j++) {
				if (is(&d, j, "sub")) {
					POPS_SModsRepoSubRepositoryEntry* y = &s[e->_SubRepositoriesCount++];
					y->_RepositoryName = fld(&d, j, 1); y->_RelativePath = fld(&d, j, 2);
					y->_CompatibleVersions = (const char* const*)csv(r, fld(&d, j, 3), &y->_CompatibleVersionsCount);
				} else if (is(&d, j, "dep")) {
					POPS_SModsRepoKeyDependency* y = &dp[e->_DependenciesCount++];
					y->_Key = fld(&d, j, 1); y->_Dependency._DependencySize = fld(&d, j, 2);
					y->_Dependency._Path = fld(&d, j, 3); y->_Dependency._ExePath = fld(&d, j, 4);
					y->_Dependency._Parameters = (const char* const*)csv(r, fld(&d, j, 5), &y->_Dependency._ParametersCount);
					int nc;
					char** codes = csv(r, fld(&d, j, 6), &nc);
					int64_t* ac = al(r, sizeof(int64_t) * (nc + 1));   /* 8-byte slots: the wrapper reads this stride (S4) */
					for (int q = 0; q < nc; q++) ac[q] = atoi(codes[q]);
					y->_Dependency._AcceptedCodes = ac; y->_Dependency._AcceptedCodesCount = nc;
				} else if (is(&d, j, "patch")) {
					POPS_SModsRepoKeyPatch* y = &p[e->_PatchesCount++];
					y->_Key = fld(&d, j, 1); y->_Patch._Timestamp = fld(&d, j, 2);
					y->_Patch._SizePacked = fld(&d, j, 3); y->_Patch._SizeUnpacked = fld(&d, j, 4);
				}
			}
		}
	}
	x->_pVersions = v; x->_VersionsCount = nv;
	x->_pVersionOrder = order; x->_VersionOrderCount = nv;
	finish(ctx, r, NULL);
}

/* Reads a manifest document into the common fields of the manifest and download-info results. */
typedef struct Manifest { const char *name, *hashType, *contentPath; POPS_SModsManifestContentEntry* content; int n; } Manifest;
static int read_manifest(Ctx* c, Reply* r, const char* dir, const char* version, Manifest* m)
{
	char path[1600];
	snprintf(path, sizeof path, "%s/manifest-%s.txt", dir, nz(version));
	Doc d;
	if (!read_doc(r, path, &d)) return 0;
	m->name = m->hashType = ""; m->contentPath = as(r, dir); m->n = 0;
	m->content = al(r, sizeof *m->content * (d.n + 1));
	for (int i = 0; i < d.n; i++) {
		if (is(&d, i, "name")) m->name = fld(&d, i, 1);
		else if (is(&d, i, "hashType")) m->hashType = fld(&d, i, 1);
		else if (is(&d, i, "contentPath")) { mods_path(c, fld(&d, i, 1), path, sizeof path); m->contentPath = as(r, path); }
		else if (is(&d, i, "file")) {
			POPS_SModsManifestContentEntry* e = &m->content[m->n++];
			e->_pFilePath = fld(&d, i, 1); e->_FileSize = strtoull(fld(&d, i, 2), NULL, 10);
			e->_pHash = fld(&d, i, 3); e->_pFlags = fld(&d, i, 4);
			e->_UncompressedFileSize = strtoull(fld(&d, i, 5), NULL, 10); e->_pCompressAlgo = fld(&d, i, 6);
		}
	}
	return 1;
}

void POPS_ModsGetManifest(void* ctx, const char* modsContentPath, const char* modsVersion, void* userData, POPS_ModsGetManifestCallback cb)
{
	Reply* r = reply(cb, userData);
	POPS_SModsGetManifestResult* x = (POPS_SModsGetManifestResult*)r->res.b;
	char dir[1500];
	mods_path(ctx, modsContentPath, dir, sizeof dir);
	Manifest m;
	int ok = read_manifest(ctx, r, dir, modsVersion, &m);
	if (ok) { x->_pName = m.name; x->_pHashType = m.hashType; x->_pContent = m.content; x->_ContentCount = m.n; }
	finish(ctx, r, ok ? NULL : "not found");
}

/* Download info of a published mod (its uploaded content file) or of a catalogue mod (server data). */
static const char* download_info(Ctx* c, Reply* r, int32_t modId, const char* version, Manifest* m)
{
	srv_lock();
	Mod* mod = find_mod(modId);
	char *name = mod ? sdup(mod->name) : NULL, *content = mod ? sdup(mod->contentPath) : NULL;
	srv_unlock();
	if (!mod) {
		char dir[1500], id[16];
		snprintf(id, sizeof id, "%d", modId);
		mods_path(c, id, dir, sizeof dir);
		return read_manifest(c, r, dir, version, m) ? NULL : "mod not found";
	}
	const char* err = version && *version && strcmp(version, VERSION) ? "version not found" : !content ? "mod has no content" : NULL;
	size_t len;
	unsigned char* data = err ? NULL : file_read(content, &len);
	if (!err && !data) err = "content missing";
	if (!err) {
		char hash[17];
		hash_hex(data, len, hash);
		m->name = as(r, name); m->hashType = "fnv1a64";
		m->contentPath = as(r, content);
		*strrchr((char*)m->contentPath, '/') = 0;
		m->content = al(r, sizeof *m->content); m->n = 1;
		m->content->_pFilePath = as(r, base_name(content)); m->content->_FileSize = m->content->_UncompressedFileSize = len;
		m->content->_pHash = as(r, hash); m->content->_pFlags = ""; m->content->_pCompressAlgo = "none";
	}
	free(data); free(name); free(content);
	return err;
}
static void download_reply(Reply* r, Manifest* m)
{
	POPS_SModsGetDownloadInfoResult* x = (POPS_SModsGetDownloadInfoResult*)r->res.b;
	x->_pName = m->name; x->_pHashType = m->hashType; x->_pContentPath = m->contentPath;
	x->_pContent = m->content; x->_ContentCount = m->n;
}

void POPS_ModsGetDownloadInfo(void* ctx, int32_t modsId, const char* modsVersion, void* userData, POPS_ModsGetDownloadInfoCallback cb)
{
	Reply* r = reply(cb, userData);
	Manifest m;
	const char* err = download_info(ctx, r, modsId, modsVersion, &m);
	if (!err) download_reply(r, &m);
	finish(ctx, r, err);
}

static const char* copy_file(Ctx* c, const char* from, const char* to)
{
	size_t len;
	unsigned char* data = file_read(from, &len);
	char dir[2100];
	snprintf(dir, sizeof dir, "%s", to);
	if (strrchr(dir, '/')) *strrchr(dir, '/') = 0;
	const char* err = !data ? "not found" : strchr(to, '/') && mkdirs(dir) ? "cannot create local folder"
		: local_write(c, to, data, len) ? "cannot write local file" : NULL;
	free(data);
	return err;
}

void POPS_ModsDownloadMod(void* ctx, int32_t modsId, const char* modsVersion, const char* localPath, void* userData, POPS_ModsDownloadModCallback cb)
{
	Reply* r = reply(cb, userData);
	Manifest m;
	const char* err = download_info(ctx, r, modsId, modsVersion, &m);
	for (int i = 0; !err && i < m.n; i++) {
		char from[2100], to[2100];
		snprintf(from, sizeof from, "%s/%s", m.contentPath, m.content[i]._pFilePath);
		snprintf(to, sizeof to, "%s/%s", nz(localPath), m.content[i]._pFilePath);
		err = copy_file(ctx, from, to);
	}
	if (!err) download_reply(r, &m);
	finish(ctx, r, err);
}

void POPS_DownloadFile(void* ctx, const char* remotePath, const char* localPath, void* userData, POPS_DownloadFileCallback cb)
{
	Reply* r = reply(cb, userData);
	char from[1500];
	mods_path(ctx, remotePath, from, sizeof from);
	finish(ctx, r, copy_file(ctx, from, nz(localPath)));
}
