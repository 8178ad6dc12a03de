/* telemetry.c -- part of the stand-in for the native pops_api library: telemetry (recorded as JSON
   lines in <root>/telemetry.log while telemetry is enabled), the anonymous flag and universe, and
   the account's newsletter subscriptions. */
#define _GNU_SOURCE
#include "stub.h"
#include <stdio.h>
#include <string.h>

static void json_str(FILE* f, const char* s, size_t max)
{
    fputc('"', f);
    for (size_t i = 0; i < max && s[i]; i++) {
        unsigned char ch = (unsigned char)s[i];
        if (ch == '"' || ch == '\\') fprintf(f, "\\%c", ch);
        else if (ch < 0x20) fprintf(f, "\\u%04x", ch);
        else fputc(ch, f);
    }
    fputc('"', f);
}

/* Appends one event: {"time", "event", "user" (guid, or "anonymous"), "anonymous", "universe",
   "universeId", "data": {key: value, ...}}. Caller holds srv_lock. */
static void record(Ctx* c, FILE* f, const char* event, const POPS_STelemetryData* d, int32_t n)
{
    char now[32];
    now_iso(now);
    fprintf(f, "{\"time\":\"%s\",\"event\":", now);
    json_str(f, nz(event), (size_t)-1);
    fputs(",\"user\":", f);
    json_str(f, c->anonymous ? "anonymous" : nz(session_user(c)), (size_t)-1);
    fprintf(f, ",\"anonymous\":%d,\"universe\":", c->anonymous ? 1 : 0);
    json_str(f, c->universe, (size_t)-1);
    fputs(",\"universeId\":", f);
    json_str(f, c->universeId, (size_t)-1);
    fputs(",\"data\":{", f);
    for (int i = 0; d && i < n; i++) {
        if (i) fputc(',', f);
        json_str(f, d[i]._Key, POPS_TELEMETRY_KEYVALUE_SIZE);
        fputc(':', f);
        json_str(f, d[i]._Value, POPS_TELEMETRY_KEYVALUE_SIZE);
    }
    fputs("}}\n", f);
}

static FILE* open_log(Ctx* c)
{
    char path[2048];
    if (!c->conf._TelemetryEnabled) return NULL;   /* dropped */
    mkdirs(root_path(c));
    snprintf(path, sizeof path, "%s/telemetry.log", root_path(c));
    return fopen(path, "a");
}

void POPS_TelemetrySend(void* ctx, const char* eventName, const POPS_STelemetryData* pData, int32_t pDataCount)
{
    srv_lock();
    FILE* f = open_log(ctx);
    if (f) { record(ctx, f, eventName, pData, pDataCount); fclose(f); }
    srv_unlock();
}

void POPS_TelemetrySendMultiStructs(void* ctx, const POPS_STelemetryEntry* entries, int32_t eventCount)
{
    srv_lock();
    FILE* f = open_log(ctx);
    for (int i = 0; f && i < eventCount; i++) record(ctx, f, entries[i]._eventName, entries[i]._dataEntries, entries[i]._dataEntryCount);
    if (f) fclose(f);
    srv_unlock();
}

void POPS_SetAnonymous(void* ctx, uint8_t bAnonymous, const char* pUniverse, const char* pUniverseId)
{
    Ctx* c = ctx;
    srv_lock();
    c->anonymous = bAnonymous != 0;
    snprintf(c->universe, sizeof c->universe, "%s", nz(pUniverse));
    snprintf(c->universeId, sizeof c->universeId, "%s", nz(pUniverseId));
    srv_unlock();
}

void POPS_NewsletterSubscribe(void* ctx, const char* newsletterName, void* ud, POPS_NewsletterCallback cb)
{
    const char* err = NULL;
    srv_lock();
    const char* g = session_user(ctx);
    if (!g) err = "POPSA_ERROR: not logged in";
    else if (!newsletterName || !*newsletterName) err = "POPSA_ERROR: newsletter name required";
    else account_newsletter(g, newsletterName);
    srv_unlock();
    queue_ms(ctx, cb, ud, !err, err);
}

void POPS_NewsletterUnsubscribeAll(void* ctx, void* ud, POPS_NewsletterCallback cb)
{
    srv_lock();
    const char* g = session_user(ctx);
    if (g) account_newsletter(g, NULL);
    srv_unlock();
    queue_ms(ctx, cb, ud, g != NULL, g ? NULL : "POPSA_ERROR: not logged in");
}
