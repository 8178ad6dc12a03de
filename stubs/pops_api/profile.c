/* profile.c -- part of the stand-in for the native pops_api library: the game profile of an
   account (one per game, the config's _GameName being the franchise) and its social profile (one
   per account, names unique across accounts so that a query by name finds one). */
#include "stub.h"
#include <stdlib.h>
#include <string.h>

typedef struct { char* user; char* game; char* name; } Profile;   /* game NULL: social profile */
static Profile* profiles;
static int nProfiles;

static Profile* profile_of(const char* user, const char* game)
{
    for (int i = 0; i < nProfiles; i++) {
        Profile* p = &profiles[i];
        if (!strcmp(p->user, user) && (game ? p->game && !strncmp(p->game, game, 256) : !p->game)) return p;
    }
    return NULL;
}

static Profile* social_named(const char* name)
{
    for (int i = 0; i < nProfiles; i++)
        if (!profiles[i].game && !strcmp(profiles[i].name, name)) return &profiles[i];
    return NULL;
}

static void rename_to(Profile* p, const char* name) { free(p->name); p->name = strdup(name); }

typedef struct { POPS_GameProfileRetrieveCallback cb; void* ud; POPS_SGameProfileResult r; POPS_SGameProfileEntry e; char* s[3]; } RetrieveJob;

static void retrieve_run(void* ctx, void* d) { RetrieveJob* j = d; j->cb(ctx, j->ud, &j->r, &j->e); }
static void retrieve_free(void* d) { RetrieveJob* j = d; for (int i = 0; i < 3; i++) free(j->s[i]); free(j); }

/* queues the retrieve answer: the profile, or err (caller holds srv_lock) */
static void answer(Ctx* c, void* userData, POPS_GameProfileRetrieveCallback cb, const Profile* p, const char* err)
{
    if (!cb) return;
    RetrieveJob* j = calloc(1, sizeof *j);
    j->cb = cb; j->ud = userData;
    if (p) {
        j->r._Success = 1;
        j->e._pUserId = j->s[0] = strdup(p->user);
        j->e._pFranchise = j->s[1] = strdup(p->game ? p->game : "");
        j->e._pProfileName = j->s[2] = strdup(p->name);
    } else {
        j->r._pMessage = err;
    }
    queue_job(c, retrieve_run, j, retrieve_free);
}

/* ---- game profile ---- */

void POPS_GameProfileCreate(void* ctx, const char* profileName, void* userData, POPS_GameProfileCallback cb)
{
    Ctx* c = ctx;
    srv_lock();
    const char* me = session_user(c);
    const char* err = !me ? "not logged in" : !profileName || !*profileName ? "profile name missing"
        : profile_of(me, c->conf._GameName) ? "game profile already exists" : NULL;
    if (!err) {
        profiles = realloc(profiles, (nProfiles + 1) * sizeof *profiles);
        profiles[nProfiles++] = (Profile){ strdup(me), fixed(c->conf._GameName), strdup(profileName) };
    }
    srv_unlock();
    queue_ms(c, cb, userData, !err, err);
}

void POPS_GameProfileRetrieve(void* ctx, void* userData, POPS_GameProfileRetrieveCallback cb)
{
    Ctx* c = ctx;
    srv_lock();
    const char* me = session_user(c);
    Profile* p = me ? profile_of(me, c->conf._GameName) : NULL;
    answer(c, userData, cb, p, me ? "no game profile" : "not logged in");
    srv_unlock();
}

void POPS_GameProfileUpdate(void* ctx, const char* profileName, void* userData, POPS_GameProfileCallback cb)
{
    Ctx* c = ctx;
    srv_lock();
    const char* me = session_user(c);
    Profile* p = me ? profile_of(me, c->conf._GameName) : NULL;
    const char* err = !me ? "not logged in" : !p ? "no game profile" : !profileName || !*profileName ? "profile name missing" : NULL;
    if (!err) rename_to(p, profileName);
    srv_unlock();
    queue_ms(c, cb, userData, !err, err);
}

void POPS_GameProfileDelete(void* ctx, void* userData, POPS_GameProfileCallback cb)
{
    Ctx* c = ctx;
    srv_lock();
    const char* me = session_user(c);
    Profile* p = me ? profile_of(me, c->conf._GameName) : NULL;
    if (p) {
        free(p->user); free(p->game); free(p->name);
        *p = profiles[--nProfiles];
    }
    srv_unlock();
    queue_ms(c, cb, userData, p != NULL, !me ? "not logged in" : p ? NULL : "no game profile");
}

/* ---- social profile ---- */

static const char* social_set(Ctx* c, const char* profileName, int create)
{
    const char* me = session_user(c);
    Profile* p = me ? profile_of(me, NULL) : NULL;
    Profile* other = profileName ? social_named(profileName) : NULL;
    if (!me) return "not logged in";
    if (!p && !create) return "no social profile";
    if (!profileName || !*profileName) return "profile name missing";
    if (other && other != p) return "profile name taken";
    if (p) rename_to(p, profileName);
    else {
        profiles = realloc(profiles, (nProfiles + 1) * sizeof *profiles);
        profiles[nProfiles++] = (Profile){ strdup(me), NULL, strdup(profileName) };
    }
    return NULL;
}

void POPS_SocialProfileCreate(void* ctx, const char* profileName, void* userData, POPS_GameProfileCallback cb)
{
    srv_lock();
    const char* err = social_set(ctx, profileName, 1);
    srv_unlock();
    queue_ms(ctx, cb, userData, !err, err);
}

void POPS_SocialProfileUpdate(void* ctx, const char* profileName, void* userData, POPS_GameProfileCallback cb)
{
    srv_lock();
    const char* err = social_set(ctx, profileName, 0);
    srv_unlock();
    queue_ms(ctx, cb, userData, !err, err);
}

void POPS_SocialProfileRetrieve(void* ctx, void* userData, POPS_GameProfileRetrieveCallback cb)
{
    Ctx* c = ctx;
    srv_lock();
    const char* me = session_user(c);
    answer(c, userData, cb, me ? profile_of(me, NULL) : NULL, me ? "no social profile" : "not logged in");
    srv_unlock();
}

void POPS_SocialProfileQuery(void* ctx, const char* profileName, void* userData, POPS_GameProfileRetrieveCallback cb)
{
    Ctx* c = ctx;
    srv_lock();
    const char* me = session_user(c);
    answer(c, userData, cb, me ? social_named(nz(profileName)) : NULL, me ? "profile not found" : "not logged in");
    srv_unlock();
}
