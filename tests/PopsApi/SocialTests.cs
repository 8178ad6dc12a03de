/*
 * Tests social connection, friend requests, rooms and direct messages. Listeners are delegates
 * that return 1 to stay registered and 0 to be dropped. They push into ConcurrentQueues because
 * they run on the update timer's thread, and Until polls those queues. Several tests switch one
 * wrapper between two accounts with CreateAndLogin or BeginAccountLogin to play both sides of an
 * exchange.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using PopsApi;
using Xunit;
using W = PopsApi.PopsApiWrapper;

public class SocialTests
{
	// Listeners run from the update timer: wait until they have seen what the test expects.
	static void Until(Func<bool> done)
	{
		// Up to 200 polls of 50 ms each, so a listener gets about 10 seconds before the final
		// check fails the test.
		for (int i = 0; i < 200 && !done(); i++) Thread.Sleep(50);
		Assert.True(done(), "listener not called");
	}

	// Native code keeps the listeners' callbacks: a collection must not free them.
	static void Collect()
	{
		// Collect, run finalizers, then collect again so objects freed by finalizers are reclaimed
		// as well; tests call this after registering listeners so a callback would fail if only
		// native code held its delegate.
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
	}

	static string Room() { return "room-" + Guid.NewGuid().ToString("N"); }

	static ConcurrentQueue<W.SocialListenMessagesResult> ListenMessages(W api)
	{
		var got = new ConcurrentQueue<W.SocialListenMessagesResult>();
		// Returning 1 keeps the listener registered for later messages.
		api.SocialListenMessages(m => { got.Enqueue(m); return 1; });
		return got;
	}

	[Fact]
	public void ConnectAndDisconnectReachTheStatusListener()
	{
		using var s = new Support();
		var api = s.Api;
		var status = new ConcurrentQueue<W.SocialConnectionStatus>();
		api.SocialListenStatus(st => { status.Enqueue(st); return 1; });
		Collect();
		s.CreateAndLogin();
		Assert.True(Support.Wait(api.BeginSocialConnect(), api.EndSocialConnect));
		api.SocialDisconnect();
		// Waits for exactly two statuses, then checks that they arrived in order.
		Until(() => status.Count == 2);
		Assert.Equal(new[] { W.SocialConnectionStatus.Connect, W.SocialConnectionStatus.Disconnect }, status);
	}

	[Fact]
	public void ConnectWithoutSessionFails()
	{
		using var s = new Support();
		var api = s.Api;
		var status = new ConcurrentQueue<W.SocialConnectionStatus>();
		api.SocialListenStatus(st => { status.Enqueue(st); return 1; });
		Assert.Contains("not logged in", Support.Fails(api.BeginSocialConnect(), api.EndSocialConnect));
		// A failed connect also reaches the status listener as Fail.
		Until(() => status.Contains(W.SocialConnectionStatus.Fail));
	}

	[Fact]
	public void FriendRequestIsAnnouncedToTheRequestedAccount()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		string b = api.AccountGuidRetrieve();
		var updates = new ConcurrentQueue<W.SocialListenFriendListUpdatesResult>();
		api.SocialListenFriendListUpdates(u => { updates.Enqueue(u); return 1; });
		Support.Wait(api.BeginSocialConnect(), api.EndSocialConnect);   // this context stays connected as b
		s.CreateAndLogin();
		string a = api.AccountGuidRetrieve();
		Assert.True(Support.Wait(api.BeginSocialAddFriend(b), api.EndSocialAddFriend));
		// The listener was registered while logged in as b; it receives the request with Data
		// holding the sender's id a.
		Until(() => updates.Any(u => u.Type == W.SocialFriendListUpdatesType.FriendRequest && u.Data == a));
		// Seen from a's side, the same request is Outgoing.
		Assert.Equal(W.SocialFriendRequestType.Outgoing, Support.Wait(api.BeginGetOpenFriendRequests(), api.EndGetOpenFriendRequests).Single().Type);
	}

	[Fact]
	public void FriendCallsNeedASession()
	{
		using var s = new Support();
		Assert.Contains("not logged in", Support.Fails(s.Api.BeginSocialGetFriendsList(), s.Api.EndSocialGetFriendsList));
	}

	[Fact]
	public void RespondRemoveAndListFollowTheRequests()
	{
		using var s = new Support();
		var api = s.Api;
		string bMail = s.CreateAndLogin(), b = api.AccountGuidRetrieve();
		s.CreateAndLogin();
		string a = api.AccountGuidRetrieve();
		// The friend is named by email here and by account id below; both forms are accepted.
		Support.Wait(api.BeginSocialAddFriend(bMail), api.EndSocialAddFriend);
		// Withdrawing the request lets the next add go through again, and Single below shows only
		// one request is left open.
		Assert.True(Support.Wait(api.BeginSocialRemoveOutgoingFriendRequest(b), api.EndSocialRemoveOutgoingFriendRequest));
		Support.Wait(api.BeginSocialAddFriend(b), api.EndSocialAddFriend);
		// Switches back to b; "secret" is CreateAndLogin's default password.
		Support.Wait(api.BeginAccountLogin(bMail, "secret"), api.EndAccountLogin);
		var open = Support.Wait(api.BeginGetOpenFriendRequests(), api.EndGetOpenFriendRequests).Single();
		Assert.Equal((a, W.SocialFriendRequestType.Ingoing), (open.UserId, open.Type));
		Assert.True(Support.Wait(api.BeginSocialRespondToFriendRequest(a, true), api.EndSocialRespondToFriendRequest));
		Assert.Equal(a, Support.Wait(api.BeginSocialGetFriendsList(), api.EndSocialGetFriendsList).Single().UserId);
		Assert.Empty(Support.Wait(api.BeginGetOpenFriendRequests(), api.EndGetOpenFriendRequests));
		Assert.True(Support.Wait(api.BeginSocialRemoveFriend(a), api.EndSocialRemoveFriend));
		// Removing a friend who was already removed fails.
		Assert.Contains("not a friend", Support.Fails(api.BeginSocialRemoveFriend(a), api.EndSocialRemoveFriend));
	}

	[Fact]
	public void FriendRequestToUnknownAccountFails()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		// Uses the "acc-" prefix of real account ids but names no existing account.
		Assert.Contains("not found", Support.Fails(api.BeginSocialAddFriend("acc-nobody"), api.EndSocialAddFriend));
	}

	[Fact]
	public void RoomMessagesAndPresenceReachTheOccupants()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		string me = api.AccountGuidRetrieve(), room = Room();
		var messages = ListenMessages(api);
		var presence = new ConcurrentQueue<W.SocialListenPresenceResult>();
		api.SocialListenPresence(p => { presence.Enqueue(p); return 1; });
		Collect();
		Support.Wait(api.BeginSocialConnect(), api.EndSocialConnect);
		// Joining returns the room name; "ann" is the nickname used in this room.
		Assert.Equal(room, Support.Wait(api.BeginSocialJoinRoomConnect(room, "ann"), api.EndSocialJoinRoom));
		api.SocialSendMessageToRoom("hello", room);
		api.SocialSendPrivateMessageToRoom("psst", "ann", room);
		// The sender is the only occupant, so both the room message and the whisper to its own
		// nickname come back to it.
		Until(() => messages.Count == 2);
		var m = messages.ToArray();
		Assert.Equal((W.SocialMessageType.Room, me, "ann", "hello"), (m[0]._pType, m[0]._pFromGUID, m[0]._pFromNickname, m[0]._pMessage));
		Assert.Equal((W.SocialMessageType.Whisper, "psst"), (m[1]._pType, m[1]._pMessage));
		Assert.Equal(room, Support.Wait(api.BeginSocialLeaveRoomConnect(room), api.EndSocialLeaveRoom));
		// Presence reports Available on join and Unavailable on leave.
		Until(() => presence.Count == 2);
		Assert.Equal(new[] { W.SocialPresenceAvailability.Available, W.SocialPresenceAvailability.Unavailable }, presence.Select(p => p._eAvailability));
		// Leaving a room that was already left fails.
		Assert.Contains("not in that room", Support.Fails(api.BeginSocialLeaveRoomConnect(room), api.EndSocialLeaveRoom));
	}

	[Fact]
	public void JoiningNeedsAConnection()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		// Logged in but never connected, so the join is refused.
		Assert.Contains("not connected", Support.Fails(api.BeginSocialJoinRoomConnect(Room(), "ann"), api.EndSocialJoinRoom));
	}

	[Fact]
	public void DirectMessageWaitsUntilTheRecipientConnects()
	{
		using var s = new Support();
		var api = s.Api;
		string bMail = s.CreateAndLogin(), b = api.AccountGuidRetrieve();
		s.CreateAndLogin();
		string a = api.AccountGuidRetrieve();
		// The listener belongs to the wrapper, not the account, so it still fires after the switch
		// to b.
		var messages = ListenMessages(api);
		Support.Wait(api.BeginSocialConnect(), api.EndSocialConnect);
		// b is not connected when this is sent; the message is delivered only after b connects,
		// and a non-empty _pDelay marks that late delivery.
		api.SocialSendMessageToAccountID("hi b", b);
		Support.Wait(api.BeginAccountLogin(bMail, "secret"), api.EndAccountLogin);
		Support.Wait(api.BeginSocialConnect(), api.EndSocialConnect);
		Until(() => messages.Count == 1);
		messages.TryPeek(out var m);
		Assert.Equal((W.SocialMessageType.Normal, a, "hi b"), (m._pType, m._pFromGUID, m._pMessage));
		Assert.False(string.IsNullOrEmpty(m._pDelay));
	}

	[Fact]
	public void ListenerReturningZeroIsNotCalledAgain()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		string room = Room();
		int once = 0;
		// Returns 0, so it is dropped after the first message; the second listener returns 1 and
		// sees both.
		api.SocialListenMessages(m => { Interlocked.Increment(ref once); return 0; });
		var all = ListenMessages(api);
		Support.Wait(api.BeginSocialConnect(), api.EndSocialConnect);
		Support.Wait(api.BeginSocialJoinRoomConnect(room, "ann"), api.EndSocialJoinRoom);
		api.SocialSendMessageToRoom("one", room);
		api.SocialSendMessageToRoom("two", room);
		Until(() => all.Count == 2);
		Assert.Equal(1, once);
	}
}
