/* social.c -- part of the stand-in for the native pops_api library: the social / chat service
   (connection, friends and friend requests, rooms, messages, presence, and the four listeners).
   Friendships, requests, room occupants and mailboxes are process-wide state under the server lock;
   each context keeps its connection (the account it connected as) and listeners. */
#include "stub.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { L_STATUS, L_MESSAGES, L_PRESENCE, L_FRIENDS };
typedef struct Listener { int kind, dead; void* cb; void* ud; struct Listener* next; } Listener;
/* Per-context client state (AREA_SOCIAL). */
typedef struct Soc {
	Ctx* c;
	int connected;
	char guid[64];              /* the account connected as */
	Listener* ls;
	struct Soc* next;
} Soc;
typedef struct Pair { char* a; char* b; } Pair;   /* friendship (unordered) or request (a asked b) */
typedef struct Occupant { Soc* s; char* room; char* nick; } Occupant;
typedef struct Mail { char* to; char* from; char* text; char when[32]; } Mail;

static Soc* socs;
static Pair* friends; static int nfriends;
static Pair* requests; static int nrequests;
static Occupant* occ; static int nocc;
static Mail* mails; static int nmails;

static void drop_occupant(int i) { free(occ[i].room); free(occ[i].nick); occ[i] = occ[--nocc]; }

static void soc_free(void* p)
{
	Soc* s = p;
	srv_lock();
	for (Soc** q = &socs; *q; q = &(*q)->next) if (*q == s) { *q = s->next; break; }
	for (int i = nocc - 1; i >= 0; i--) if (occ[i].s == s) drop_occupant(i);
	srv_unlock();
	while (s->ls) { Listener* l = s->ls; s->ls = l->next; free(l); }
	free(s);
}
/* The context's social state, made on first use (caller holds srv_lock). */
static Soc* soc(Ctx* c)
{
	if (!c->area[AREA_SOCIAL]) {
		Soc* s = calloc(1, sizeof *s);
		s->c = c; s->next = socs; socs = s;
		c->area[AREA_SOCIAL] = s; c->areaFree[AREA_SOCIAL] = soc_free;
	}
	return c->area[AREA_SOCIAL];
}
static const char* username(const char* guid) { return guid; }

/* ---- listener events: one job per event per listener, run from POPS_RunCallbacks ---- */
typedef struct Event { Listener* l; int32_t type; char* s[5]; } Event;
static void event_free(void* d) { Event* e = d; for (int i = 0; i < 5; i++) free(e->s[i]); free(e); }
static void event_run(void* ctx, void* d)
{
	Event* e = d;
	Listener* l = e->l;
	srv_lock();
	int dead = l->dead;
	srv_unlock();
	if (dead) return;
	int32_t keep = 1;
	if (l->kind == L_STATUS) {
		SocialListenStatusResult r = { e->type };
		keep = ((POPS_SocialListenStatusCallback)l->cb)(ctx, l->ud, &r);
	} else if (l->kind == L_MESSAGES) {
		POPS_SSocialListenMessagesResult r = { e->type, e->s[0], e->s[1], e->s[2], e->s[3], e->s[4] };
		keep = ((POPS_SocialListenMessagesCallback)l->cb)(ctx, l->ud, &r);
	} else if (l->kind == L_PRESENCE) {
		POPS_SSocialListenPresenceResult r = { e->s[0], e->s[1], e->s[2], e->type, e->s[3], e->s[4] };
		keep = ((POPS_SocialListenPresenceCallback)l->cb)(ctx, l->ud, &r);
	} else {
		POPS_SSocialListenFriendListUpdatesResult r = { e->type, e->s[0] };
		keep = ((POPS_SocialListenFriendListUpdatesCallback)l->cb)(ctx, l->ud, &r);
	}
	if (!keep) {   /* the wrapper has already dropped its registration: never call it again */
		srv_lock();
		l->dead = 1;
		srv_unlock();
	}
}
/* Queues the event to every live listener of that kind on the context; returns how many. */
static int emit(Soc* s, int kind, int32_t type, const char* s0, const char* s1, const char* s2, const char* s3, const char* s4)
{
	int n = 0;
	for (Listener* l = s->ls; l; l = l->next) {
		if (l->kind != kind || l->dead) continue;
		Event* e = calloc(1, sizeof *e);
		e->l = l; e->type = type;
		e->s[0] = sdup(nz(s0)); e->s[1] = sdup(nz(s1)); e->s[2] = sdup(nz(s2)); e->s[3] = sdup(nz(s3)); e->s[4] = sdup(nz(s4));
		queue_job(s->c, event_run, e, event_free);
		n++;
	}
	return n;
}
static void friend_event(const char* guid, int32_t type, const char* other)
{
	for (Soc* s = socs; s; s = s->next)
		if (s->connected && !strcmp(s->guid, guid)) emit(s, L_FRIENDS, type, other, NULL, NULL, NULL, NULL);
}
/* Hands the account's waiting mail to this context once it is connected and listens for messages. */
static void deliver_mail(Soc* s)
{
	for (int i = 0; s->connected && i < nmails; i++) {
		if (strcmp(mails[i].to, s->guid)) continue;
		if (!emit(s, L_MESSAGES, 0, mails[i].from, username(mails[i].from), "", mails[i].text, mails[i].when)) return;
		free(mails[i].to); free(mails[i].from); free(mails[i].text);
		mails[i--] = mails[--nmails];
	}
}

/* ---- connection and settings ---- */
/* There is no XMPP resource or XMPP log here: these two settings change nothing. */
void POPS_SocialSetResourceSuffix(void* ctx, const char* resourceSuffix) { }
void POPS_SocialSetXMPPLogLevel(void* ctx, POPS_ESocialXMPPLogLevel eLogLevel) { }

void POPS_SocialConnect(void* ctx, void* userData, POPS_SocialCallback cb)
{
	srv_lock();
	Soc* s = soc(ctx);
	const char* user = session_user(ctx);
	if (user) {
		s->connected = 1;
		snprintf(s->guid, sizeof s->guid, "%s", user);
	}
	queue_ms(ctx, cb, userData, user != NULL, user ? "" : "not logged in");
	emit(s, L_STATUS, user ? 0 : 2, NULL, NULL, NULL, NULL, NULL);
	deliver_mail(s);
	srv_unlock();
}

static void presence_to_room(const char* room, Soc* from, const char* nick, int32_t availability)
{
	for (int i = 0; i < nocc; i++)
		if (!strcmp(occ[i].room, room)) emit(occ[i].s, L_PRESENCE, availability, from->guid, nick, room, "", "");
}

void POPS_SocialDisconnect(void* ctx)
{
	srv_lock();
	Soc* s = soc(ctx);
	if (s->connected) {
		for (int i = nocc - 1; i >= 0; i--) {
			if (occ[i].s != s) continue;
			char *room = occ[i].room, *nick = occ[i].nick;
			occ[i] = occ[--nocc];
			presence_to_room(room, s, nick, 2);
			free(room); free(nick);
		}
		s->connected = 0;
		emit(s, L_STATUS, 1, NULL, NULL, NULL, NULL, NULL);
	}
	srv_unlock();
}

static void add_listener(Ctx* c, int kind, void* userData, void* cb)
{
	srv_lock();
	Soc* s = soc(c);
	Listener* l = calloc(1, sizeof *l);
	l->kind = kind; l->cb = cb; l->ud = userData;
	Listener** end = &s->ls;
	while (*end) end = &(*end)->next;
	*end = l;
	if (kind == L_MESSAGES) deliver_mail(s);
	srv_unlock();
}
void POPS_SocialListenStatus(void* ctx, void* userData, POPS_SocialListenStatusCallback cb) { add_listener(ctx, L_STATUS, userData, cb); }
void POPS_SocialListenMessages(void* ctx, void* userData, POPS_SocialListenMessagesCallback cb) { add_listener(ctx, L_MESSAGES, userData, cb); }
void POPS_SocialListenPresence(void* ctx, void* pUserData, POPS_SocialListenPresenceCallback cb) { add_listener(ctx, L_PRESENCE, pUserData, cb); }
void POPS_SocialListenFriendListUpdates(void* ctx, void* userData, POPS_SocialListenFriendListUpdatesCallback cb) { add_listener(ctx, L_FRIENDS, userData, cb); }

/* ---- friends ---- */
static int find_pair(Pair* p, int n, const char* a, const char* b, int unordered)
{
	for (int i = 0; i < n; i++)
		if ((!strcmp(p[i].a, a) && !strcmp(p[i].b, b)) || (unordered && !strcmp(p[i].a, b) && !strcmp(p[i].b, a))) return i;
	return -1;
}
static void drop_pair(Pair* p, int* n, int i) { free(p[i].a); free(p[i].b); p[i] = p[--*n]; }
static void add_pair(Pair** p, int* n, const char* a, const char* b) { Pair* x = GROW(*p, *n); x->a = sdup(a); x->b = sdup(b); }

enum { ADD, RESPOND_YES, RESPOND_NO, REMOVE_OUTGOING, REMOVE };
static void friend_op(Ctx* c, int op, const char* friendId, void* userData, void* cb)
{
	srv_lock();
	const char* me = session_user(c);
	const char* other = me ? account_find(nz(friendId)) : NULL;
	const char* err = !me ? "not logged in" : !other ? "account not found" : !strcmp(me, other) ? "that is yourself" : NULL;
	if (!err && op == ADD) {
		if (find_pair(friends, nfriends, me, other, 1) >= 0) err = "already friends";
		else if (find_pair(requests, nrequests, me, other, 1) >= 0) err = "request already open";
		else {
			add_pair(&requests, &nrequests, me, other);
			friend_event(other, 0, me);
			friend_event(me, 1, other);
		}
	} else if (!err) {
		int i = op == REMOVE ? find_pair(friends, nfriends, me, other, 1)
			: op == REMOVE_OUTGOING ? find_pair(requests, nrequests, me, other, 0) : find_pair(requests, nrequests, other, me, 0);
		if (i < 0) err = op == REMOVE ? "not a friend" : "no such friend request";
		else {
			if (op == REMOVE) drop_pair(friends, &nfriends, i); else drop_pair(requests, &nrequests, i);
			if (op == RESPOND_YES) add_pair(&friends, &nfriends, me, other);
			friend_event(me, 1, other);
			friend_event(other, 1, me);
		}
	}
	queue_ms(c, cb, userData, err == NULL, err ? err : "");
	srv_unlock();
}
void POPS_SocialAddFriend(void* ctx, const char* friendId, void* userData, POPS_SocialAddFriendCallback cb) { friend_op(ctx, ADD, friendId, userData, cb); }
void POPS_SocialRemoveFriend(void* ctx, const char* friendId, void* userData, POPS_SocialRemoveFriendCallback cb) { friend_op(ctx, REMOVE, friendId, userData, cb); }
void POPS_SocialRespondToFriendRequest(void* ctx, const char* friendId, int32_t confirm, void* userData, POPS_SocialRespondToFriendRequestCallback cb)
{
	friend_op(ctx, confirm ? RESPOND_YES : RESPOND_NO, friendId, userData, cb);
}
void POPS_SocialRemoveOutgoingFriendRequest(void* ctx, const char* friendId, void* userData, POPS_SocialRemoveOutgoingFriendRequestCallback cb)
{
	friend_op(ctx, REMOVE_OUTGOING, friendId, userData, cb);
}

/* A friend list or request list reply: entries are POPS_SFriendRequest (516 B) or POPS_SFriendsListEntry (512 B). */
typedef struct ListReply { void* cb; void* ud; int requests; void* entries; int32_t n; char* msg; } ListReply;
static void list_free(void* d) { ListReply* r = d; free(r->entries); free(r->msg); free(r); }
static void list_run(void* ctx, void* d)
{
	ListReply* r = d;
	POPS_SSocialGetFriendsListResult res = { r->msg, r->msg[0] == 0 };
	if (r->requests) ((POPS_SocialGetOpenFriendRequestsCallback)r->cb)(ctx, r->ud, (POPS_SSocialGetOpenFriendRequestsResult*)&res, r->entries, r->n);
	else ((POPS_SocialGetFriendsListCallback)r->cb)(ctx, r->ud, r->entries, r->n, &res);
}
static void list_op(Ctx* c, int wantRequests, void* userData, void* cb)
{
	ListReply* r = calloc(1, sizeof *r);
	r->cb = cb; r->ud = userData; r->requests = wantRequests;
	srv_lock();
	const char* me = session_user(c);
	r->msg = sdup(me ? "" : "not logged in");
	Pair* p = wantRequests ? requests : friends;
	int n = wantRequests ? nrequests : nfriends;
	r->entries = calloc(n + 1, wantRequests ? sizeof(POPS_SFriendRequest) : sizeof(POPS_SFriendsListEntry));
	for (int i = 0; me && i < n; i++) {
		const char* other = !strcmp(p[i].a, me) ? p[i].b : !strcmp(p[i].b, me) ? p[i].a : NULL;
		if (!other) continue;
		if (wantRequests) {
			POPS_SFriendRequest* e = (POPS_SFriendRequest*)r->entries + r->n++;
			snprintf(e->_UserId, sizeof e->_UserId, "%s", other);
			snprintf(e->_Username, sizeof e->_Username, "%s", username(other));
			e->Type = other == p[i].b;   /* 1 Outgoing: asked by me */
		} else {
			POPS_SFriendsListEntry* e = (POPS_SFriendsListEntry*)r->entries + r->n++;
			snprintf(e->_UserId, sizeof e->_UserId, "%s", other);
			snprintf(e->_Username, sizeof e->_Username, "%s", username(other));
		}
	}
	srv_unlock();
	if (cb) queue_job(c, list_run, r, list_free); else list_free(r);
}
void POPS_SocialGetOpenFriendRequests(void* ctx, void* userData, POPS_SocialGetOpenFriendRequestsCallback cb) { list_op(ctx, 1, userData, cb); }
void POPS_SocialGetFriendsList(void* ctx, void* userData, POPS_SocialGetFriendsListCallback cb) { list_op(ctx, 0, userData, cb); }

/* ---- rooms ---- */
typedef struct RoomReply { void* cb; void* ud; char* msg; char* room; } RoomReply;
static void room_free(void* d) { RoomReply* r = d; free(r->msg); free(r->room); free(r); }
static void room_run(void* ctx, void* d)
{
	RoomReply* r = d;
	POPS_SSocialJoinRoomResult res = { r->msg, r->room, r->msg[0] == 0 };   /* the leave result has the same layout */
	((POPS_SocialJoinRoomCallback)r->cb)(ctx, r->ud, &res);
}
static void room_reply(Ctx* c, void* cb, void* userData, const char* err, const char* room)
{
	if (!cb) return;
	RoomReply* r = calloc(1, sizeof *r);
	r->cb = cb; r->ud = userData; r->msg = sdup(nz(err)); r->room = sdup(nz(room));
	queue_job(c, room_run, r, room_free);
}
static int find_occupant(Soc* s, const char* room)
{
	for (int i = 0; i < nocc; i++) if (occ[i].s == s && !strcmp(occ[i].room, room)) return i;
	return -1;
}
static int find_nick(const char* room, const char* nick)
{
	for (int i = 0; i < nocc; i++) if (!strcmp(occ[i].room, room) && !strcmp(occ[i].nick, nick)) return i;
	return -1;
}

void POPS_SocialJoinRoom(void* ctx, const char* roomName, const char* nickName, void* userData, POPS_SocialJoinRoomCallback cb)
{
	srv_lock();
	Soc* s = soc(ctx);
	const char *room = nz(roomName), *nick = nickName && *nickName ? nickName : s->guid;
	int i = find_nick(room, nick);
	const char* err = !s->connected ? "not connected" : !*room ? "room name missing" : i >= 0 && occ[i].s != s ? "nickname in use" : NULL;
	if (!err) {
		if ((i = find_occupant(s, room)) < 0) { Occupant* o = GROW(occ, nocc); o->s = s; o->room = sdup(room); o->nick = NULL; i = nocc - 1; }
		free(occ[i].nick);
		occ[i].nick = sdup(nick);
		presence_to_room(room, s, nick, 0);
	}
	room_reply(ctx, cb, userData, err, room);
	srv_unlock();
}

void POPS_SocialLeaveRoom(void* ctx, const char* roomName, void* userData, POPS_SocialLeaveRoomCallback cb)
{
	srv_lock();
	Soc* s = soc(ctx);
	int i = find_occupant(s, nz(roomName));
	if (i >= 0) {
		char* nick = sdup(occ[i].nick);
		presence_to_room(occ[i].room, s, nick, 2);   /* the remaining occupants and self */
		drop_occupant(i);
		free(nick);
	}
	room_reply(ctx, cb, userData, i < 0 ? "not in that room" : NULL, roomName);
	srv_unlock();
}

void POPS_SocialSendMessageToRoom(void* ctx, const char* message, const char* roomName, void* userData)
{
	srv_lock();
	Soc* s = soc(ctx);
	int me = find_occupant(s, nz(roomName));
	for (int i = 0; me >= 0 && i < nocc; i++)
		if (!strcmp(occ[i].room, roomName)) emit(occ[i].s, L_MESSAGES, 1, s->guid, occ[me].nick, roomName, message, "");
	if (me < 0) stub_log(ctx, "message to room %s dropped: not in that room", nz(roomName));
	srv_unlock();
}

void POPS_SocialSendPrivateMessageToRoom(void* ctx, const char* message, const char* nickName, const char* roomName, void* userData)
{
	srv_lock();
	Soc* s = soc(ctx);
	int me = find_occupant(s, nz(roomName)), to = find_nick(nz(roomName), nz(nickName));
	if (me >= 0 && to >= 0) emit(occ[to].s, L_MESSAGES, 2, s->guid, occ[me].nick, roomName, message, "");
	else stub_log(ctx, "private message in room %s dropped: %s", nz(roomName), me < 0 ? "not in that room" : "no such nickname");
	srv_unlock();
}

void POPS_SocialSendMessageToAccountID(void* ctx, const char* message, const char* accountID, void* userData)
{
	srv_lock();
	Soc* s = soc(ctx);
	const char* to = s->connected ? account_find(nz(accountID)) : NULL;
	int n = 0;
	for (Soc* t = socs; to && t; t = t->next)
		if (t->connected && !strcmp(t->guid, to)) n += emit(t, L_MESSAGES, 0, s->guid, username(s->guid), "", message, "");
	if (to && !n) {   /* nobody of that account listens: keep it in the mailbox */
		Mail* m = GROW(mails, nmails);
		m->to = sdup(to); m->from = sdup(s->guid); m->text = sdup(nz(message)); now_iso(m->when);
	}
	if (!to) stub_log(ctx, "message to %s dropped: %s", nz(accountID), s->connected ? "no such account" : "not connected");
	srv_unlock();
}

/* ---- presence ---- */
void POPS_SocialSetPresence(void* ctx, POPS_ESocialPresenceAvailability availability)
{
	srv_lock();
	Soc* s = soc(ctx);
	for (Soc* t = socs; s->connected && t; t = t->next)
		if (t == s || (t->connected && find_pair(friends, nfriends, s->guid, t->guid, 1) >= 0))
			emit(t, L_PRESENCE, availability, s->guid, username(s->guid), "", "", "");
	srv_unlock();
}

void POPS_SocialSetPresenceRoom(void* ctx, const char* roomName, POPS_ESocialPresenceAvailability availability)
{
	srv_lock();
	Soc* s = soc(ctx);
	int i = find_occupant(s, nz(roomName));
	if (i >= 0) presence_to_room(occ[i].room, s, occ[i].nick, availability);
	else stub_log(ctx, "room presence for %s dropped: not in that room", nz(roomName));
	srv_unlock();
}
