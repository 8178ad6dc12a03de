/*
 * Exercises the account calls of the wrapper through their begin/end pairs. Each test builds its
 * own Support, whose Api holds the calls; Wait returns the End result, and Fails returns the error
 * text that the assertions search. Most tests start from CreateAndLogin, which registers a fresh
 * account, logs it in and returns its email, so the guid, token and trust level read back belong
 * to that account. Later tests log out, switch identities or merge accounts, then check which
 * logins still succeed.
 */
using System;
using System.Linq;
using Xunit;

public class AccountTests
{
	[Fact]
	public void LoginGivesSessionGuidTokenAndTrust()
	{
		using var s = new Support();
		var api = s.Api;
		// Before any login the guid call throws rather than returning an empty value, and the
		// trust level reads 0.
		Assert.Throws<ApplicationException>(() => api.AccountGuidRetrieve());
		Assert.Equal(0, api.AuthTrustLevelRetrieve());
		s.CreateAndLogin();
		Assert.StartsWith("acc-", api.AccountGuidRetrieve());
		Assert.StartsWith("tok-", api.AuthTokenRetrieve());
		// A password login gives trust level 3, against 1 for the device login of a shadow account
		// further down.
		Assert.Equal(3, api.AuthTrustLevelRetrieve());
		Assert.True(Support.Wait(api.BeginAccountIsOnline(), api.EndAccountIsOnline));
	}

	[Fact]
	public void LoginWithWrongPasswordFails()
	{
		using var s = new Support();
		// CreateAndLogin returns the email it registered, so only the password differs from a
		// login that would succeed.
		string email = s.CreateAndLogin();
		Assert.Contains("wrong password", Support.Fails(s.Api.BeginAccountLogin(email, "other"), s.Api.EndAccountLogin));
	}

	[Fact]
	public void LoginToUnknownAccountFails()
	{
		using var s = new Support();
		Assert.Contains("unknown account", Support.Fails(s.Api.BeginAccountLogin("nobody@example.com", "x"), s.Api.EndAccountLogin));
	}

	[Fact]
	public void CreateWithTakenEmailFailsWhateverItsCase()
	{
		using var s = new Support();
		string email = s.CreateAndLogin();
		// The upper-cased email still collides with the registered one, so registration compares
		// emails without regard to case.
		Assert.Contains("already registered", Support.Fails(s.Api.BeginAccountCreate(email.ToUpperInvariant(), "pw"), s.Api.EndAccountCreate));
	}

	[Fact]
	public void CallsNeedingASessionFailWithoutOne()
	{
		using var s = new Support();
		// Both calls fail with the same message before any login, each ended through its own End
		// method.
		Assert.Contains("not logged in", Support.Fails(s.Api.BeginAccountIsOnline(), s.Api.EndAccountIsOnline));
		Assert.Contains("not logged in", Support.Fails(s.Api.BeginAccountGetDetails(), s.Api.EndAccountGetDetails));
	}

	[Fact]
	public void DetailsComeFromCreateAndUpdateOverwritesThemAll()
	{
		using var s = new Support();
		var api = s.Api;
		// A fresh guid in the address keeps this email from colliding with accounts that other
		// tests leave in the process-wide state.
		string email = "d-" + Guid.NewGuid().ToString("N") + "@example.com";
		// The optional details are given only at creation, and no update is made before they are
		// read back.
		Support.Wait(api.BeginAccountCreate(email, "pw", countryCode: "DE", dateOfBirth: new DateTime(2000, 1, 2), source: "web", firstName: "Ada"), api.EndAccountCreate);
		Support.Wait(api.BeginAccountLogin(email, "pw"), api.EndAccountLogin);
		var d = Support.Wait(api.BeginAccountGetDetails(), api.EndAccountGetDetails);
		// The email counts as verified straight after creation, and the source is the one passed
		// to create.
		Assert.Equal((email, true, "web"), (d.Account.Email, d.Account.IsEmailVerified, d.Account.Source));
		// The birth date comes back as a zero-padded year-month-day string, not as a DateTime.
		Assert.Equal(("Ada", "DE", "2000-01-02"), (d.AccountDetails.FirstName, d.AccountDetails.Country, d.AccountDetails.DateOfBirth));
		// Parse throws on an unreadable value, so this line alone checks that the creation date is
		// a readable date.
		DateTime.Parse(d.Account.CreationDate);
		// Only lastName is passed, yet the read-back shows first name and country blanked, so an
		// update replaces every detail field with the given value or an empty one.
		Assert.True(Support.Wait(api.BeginAccountUpdateDetails(lastName: "King"), api.EndAccountUpdateDetails));
		d = Support.Wait(api.BeginAccountGetDetails(), api.EndAccountGetDetails);
		Assert.Equal(("", "King", ""), (d.AccountDetails.FirstName, d.AccountDetails.LastName, d.AccountDetails.Country));
	}

	[Fact]
	public void ResetPasswordNeedsAKnownEmail()
	{
		using var s = new Support();
		string email = s.CreateAndLogin();
		// The template argument is passed through, and the reset succeeds only for an email that
		// has an account.
		Assert.True(Support.Wait(s.Api.BeginAccountResetPassword(email, "tpl"), s.Api.EndAccountResetPassword));
		Assert.Contains("not found", Support.Fails(s.Api.BeginAccountResetPassword("nobody@example.com", "tpl"), s.Api.EndAccountResetPassword));
	}

	[Fact]
	public void TokenLoginWorksAfterRemoveButNotAfterInvalidate()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		string token = api.AuthTokenRetrieve();
		// AuthTokenRemove drops only the token held by the wrapper: retrieval then throws, but the
		// service still accepts the token for login.
		api.AuthTokenRemove();
		Assert.Throws<ApplicationException>(() => api.AuthTokenRetrieve());
		Assert.True(Support.Wait(api.BeginAccountLoginWithAuthToken(token), api.EndAccountLoginWithAuthToken));
		Assert.Equal(token, api.AuthTokenRetrieve());
		// Invalidate also ends the session, hence the guid call throws, and the same token is
		// refused on the next login.
		Assert.True(Support.Wait(api.BeginAuthTokenInvalidate(), api.EndAuthTokenInvalidate));
		Assert.Throws<ApplicationException>(() => api.AccountGuidRetrieve());
		Assert.Contains("invalid token", Support.Fails(api.BeginAccountLoginWithAuthToken(token), api.EndAccountLoginWithAuthToken));
	}

	[Fact]
	public void ConnectedSteamAndTwitchLogInUntilDisconnected()
	{
		using var s = new Support();
		var api = s.Api;
		s.CreateAndLogin();
		string guid = api.AccountGuidRetrieve();
		// Steam is connected with an app and a ticket, Twitch with an access token and a client
		// id.
		Assert.True(Support.Wait(api.BeginAccountConnectAccountSteam("app", "ticket"), api.EndAccountConnectAccountSteam));
		Assert.True(Support.Wait(api.BeginAccountConnectAccountTwitch("access", "client"), api.EndAccountConnectAccountTwitch));
		// Sorting by universe makes the check independent of the returned order. For Twitch the
		// client id becomes the user id and the access token the token, the reverse of the
		// argument order.
		var c = Support.Wait(api.BeginAccountConnections(), api.EndAccountConnections).OrderBy(x => x.Universe).ToList();
		Assert.Equal(new[] { "steam:app:ticket", "twitch:client:access" }, c.Select(x => x.Universe + ":" + x.UserId + ":" + x.Token));
		Assert.All(c, x => Assert.Equal(guid, x.AccountId));
		// The stored token is dropped first, so the two logins below succeed by the connected
		// identities alone and must land on the same guid.
		api.AuthTokenRemove();
		Assert.True(Support.Wait(api.BeginAccountLoginSteamTicket("app", "ticket"), api.EndAccountLoginSteamTicket));
		Assert.True(Support.Wait(api.BeginAccountLoginTwitch("access", "client"), api.EndAccountLoginTwitch));
		Assert.Equal(guid, api.AccountGuidRetrieve());
		Assert.True(Support.Wait(api.BeginAccountDisconnectAccountSteam(), api.EndAccountDisconnectAccountSteam));
		Assert.True(Support.Wait(api.BeginAccountDisconnectAccountTwitch("access", "client"), api.EndAccountDisconnectAccountTwitch));
		// Once Steam is disconnected, the ticket-based disconnect and the Steam login both fail;
		// their error text is not checked.
		Support.Fails(api.BeginAccountDisconnectAccountSteamTicket("app", "ticket"), api.EndAccountDisconnectAccountSteamTicket);
		Support.Fails(api.BeginAccountLoginSteamTicket("app", "ticket"), api.EndAccountLoginSteamTicket);
	}

	[Fact]
	public void SteamTicketOfAnotherAccountCannotBeConnected()
	{
		using var s = new Support();
		s.CreateAndLogin();
		Support.Wait(s.Api.BeginAccountConnectAccountSteam("app", "shared"), s.Api.EndAccountConnectAccountSteam);
		// The second CreateAndLogin moves the session to a new account, which then tries the
		// ticket already bound to the first one.
		s.CreateAndLogin();
		Assert.Contains("another account", Support.Fails(s.Api.BeginAccountConnectAccountSteam("app", "shared"), s.Api.EndAccountConnectAccountSteam));
	}

	[Fact]
	public void ShadowAccountLogsInByDeviceUntilCredentialsAreAdded()
	{
		using var s = new Support();
		var api = s.Api;
		// The device id also serves as the local part of the email added later, so both are unique
		// in each run.
		string dev = Guid.NewGuid().ToString("N"), email = dev + "@example.com";
		Assert.True(Support.Wait(api.BeginAccountCreateShadow(dev, "device-id"), api.EndAccountCreateShadow));
		Assert.Contains("already registered", Support.Fails(api.BeginAccountCreateShadow(dev, "device-id"), api.EndAccountCreateShadow));
		Assert.True(Support.Wait(api.BeginAccountLoginShadow(dev, "device-id"), api.EndAccountLoginShadow));
		Assert.Equal(1, api.AuthTrustLevelRetrieve());
		// The email comes first, then the credentials. After that the device login is refused and
		// the email and password work.
		Assert.True(Support.Wait(api.BeginAccountAddEmail(email), api.EndAccountAddEmail));
		Assert.True(Support.Wait(api.BeginAccountAddCredentials(email, "pw"), api.EndAccountAddCredentials));
		Support.Fails(api.BeginAccountLoginShadow(dev, "device-id"), api.EndAccountLoginShadow);
		Assert.True(Support.Wait(api.BeginAccountLogin(email, "pw"), api.EndAccountLogin));
		// A further email is refused because, once credentials are set, the account no longer
		// counts as a shadow account.
		Assert.Contains("not a shadow account", Support.Fails(api.BeginAccountAddEmail("x" + email), api.EndAccountAddEmail));
	}

	[Fact]
	public void MergeShadowRemovesTheShadowAccountAndReportsCompleted()
	{
		using var s = new Support();
		var api = s.Api;
		string dev = Guid.NewGuid().ToString("N");
		// The shadow account is created without logging it in; the merge runs from the regular
		// account logged in next.
		Support.Wait(api.BeginAccountCreateShadow(dev, "device-id"), api.EndAccountCreateShadow);
		s.CreateAndLogin();
		// The merge returns a task id whose status already reads completed when it is queried
		// right afterwards.
		string task = Support.Wait(api.BeginAccountMergeShadow(dev, "device-id"), api.EndAccountMergeShadow);
		Assert.Equal("completed", Support.Wait(api.BeginAccountGetMergeStatus(task), api.EndAccountGetMergeStatus).Status);
		// A second merge and a device login both fail, showing the shadow account is gone; a
		// status query for an id that no merge returned fails as well.
		Assert.Contains("unknown shadow account", Support.Fails(api.BeginAccountMergeShadow(dev, "device-id"), api.EndAccountMergeShadow));
		Support.Fails(api.BeginAccountLoginShadow(dev, "device-id"), api.EndAccountLoginShadow);
		Support.Fails(api.BeginAccountGetMergeStatus("merge-0"), api.EndAccountGetMergeStatus);
	}
}
