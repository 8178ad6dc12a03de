/*
 * Declares the managed side of a native bridge: private P/Invoke entry points into the pops_api
 * library, plus fields that hold the delegates handed to it. Every import except POPS_Initialize
 * takes a native context pointer as its first argument. POPS_Initialize is the only one that
 * returns an IntPtr, and POPS_Shutdown takes the same handle. Most operations return void and take
 * a user-data pointer and a callback delegate as their last two arguments, so their outcome can
 * only come back through that delegate. Related calls often share one delegate type, and the
 * private delegate fields give those callbacks a place to stay referenced.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;
using System.Threading;

namespace PopsApi
{
	public partial class PopsApiWrapper : IDisposable
	{
		/// <summary>
		/// Library name shared by every DllImport below. The runtime resolves it with its usual
		/// platform probing (a .dll on Windows, a lib-prefixed .so on Linux), so renaming the
		/// native binary means changing only this constant.
		/// </summary>
		private const string POPS_API_DLL = "pops_api";
		/// <summary>
		/// Fixed sizes that none of the imports below use. Any managed buffer or fixed-length
		/// marshalled field sized from them has to agree with the native definitions, since nothing
		/// on this side checks the length.
		/// </summary>
		private const int POPS_MAX_NAME   = 256;
		private const int POPS_TELEMETRY_KEYVALUE_SIZE = 128;

		/// <summary>
		/// Log delegate held in a field so it stays reachable. A function pointer the marshaller
		/// makes for a delegate stops being valid once that delegate is collected, so any delegate
		/// native code may call later needs a live reference like this one.
		/// </summary>
		private InternalLogCallback internalLogCallback;
		/// <summary>
		/// Native context handle. It is readonly, so it can only be assigned in a constructor or
		/// initializer. Every import except POPS_Initialize takes it (named ctx or ctxt) as its
		/// first argument.
		/// </summary>
		private readonly IntPtr ctx;
		private int taskCounter;
		/// <summary>
		/// Fully qualified because both System.Timers and System.Threading are imported and each
		/// declares a Timer type, so the bare name would be ambiguous and fail to compile.
		/// </summary>
		private System.Timers.Timer updateTimer;
		private bool runTimedUpdates;

		/// <summary>
		/// Per-operation callback slots. Each keeps the delegate last stored in it alive for native
		/// code. Storing a new delegate in a slot drops the reference to the previous one, which
		/// may then be collected even if a native call given it has not yet reported back.
		/// </summary>
		private FeedCallback _FeedCallback;
		private AccountCreateCallback _AccountCreateCallback;
		private AccountLoginCallback _AccountLoginCallback;
		private AccountIsOnlineCallback _AccountIsOnlineCallback;
		private AccountConnectCallback _AccountConnectCallback;
		private AccountGetDetailsCallback _AccountGetDetailsCallback;
		private AccountResetPasswordCallback _AccountResetPasswordCallback;
		private AccountConnectionsCallback _AccountConnectionsCallback;
		private InvalidateLoginTokenCallback _InvalidateLoginTokenCallback;
		private AchievementsSendCallback _AchievementsSendCallback;
		private AchievementsStoreToDiskCallback _AchievementsStoreToDiskCallback;
		private AchievementsGetCallback _AchievementsGetCallback;
		private AchievementsListCallback _AchievementsListCallback;
		private IndexingCreateCallback _IndexingCreateCallback;
		private IndexingUpdateCallback _IndexingUpdateCallback;
		private IndexingDeleteCallback _IndexingDeleteCallback;
		private LegalGetDocumentCallback _LegalGetDocumentCallback;
		private LegalGetDocumentsListCallback _LegalGetDocumentsListCallback;
		private LegalGetViewedCallback _LegalGetViewedCallback;
		private LegalSetViewedCallback _LegalSetViewedCallback;
		private FileStorageSaveCallback _FileStorageSaveCallback;
		/// <summary>
		/// Typed with the save callback rather than a separate upload type, so uploads report
		/// through the same signature as POPS_FileStorageSave. The two slots still hold separate
		/// delegates.
		/// </summary>
		private FileStorageSaveCallback _FileStorageUploadCallback;
		private FileStorageListCallback _FileStorageListCallback;
		private FileStorageReadCallback _FileStorageReadCallback;
		/// <summary>
		/// Download reuses FileStorageReadCallback, the same type that POPS_FileStorageRead and
		/// POPS_FileStorageGet take.
		/// </summary>
		private FileStorageReadCallback _FileStorageDownloadCallback;
		private FileStorageDeleteCallback _FileStorageDeleteCallback;
		private GameProfileRetrieveCallback _GameProfileRetrieveCallback;
		/// <summary>
		/// The social profile slots reuse the game profile delegate types.
		/// POPS_SocialProfileRetrieve and POPS_SocialProfileQuery take GameProfileRetrieveCallback,
		/// and the social create and update imports take GameProfileCallback.
		/// </summary>
		private GameProfileRetrieveCallback _SocialProfileRetrieveCallback;
		private GameProfileCallback _GameProfileCallback;
		private GameProfileCallback _SocialProfileCallback;
		private InventoryListCallback _InventoryListCallback;
		private InventoryOwnedProductsCallback _InventoryOwnedProductsCallback;
		private InventoryDownloadsCallback _InventoryDownloadsCallback;
		private InventoryGetDownloadUrlCallback _InventoryGetDownloadUrlCallback;
		private KVStorageCallback _KVStorageCallback;
		private KVStorageReadCallback _KVStorageReadCallback;
		private AppStatsCallback _AppStatsCallback;
		private AppStatsGetCallback _AppStatsGetCallback;
		private GetAppChildrenCallback _GetAppChildrenCallback;
		private NewsletterCallback _NewsletterCallback;
		private AccountAddCredentialsCallback _AccountAddCredentialsCallback;
		private AccountAddEmailCallback _AccountAddEmailCallback;
		private AccountUpdateDetailsCallback _AccountUpdateDetailsCallback;
		private AccountMergeShadowCallback _AccountMergeShadowCallback;
		private AccountGetMergeStatusCallback _AccountGetMergeStatusCallback;
		private ModsCountCallback _ModsCountCallback;
		private ModsSearchCallback _ModsSearchCallback;
		private ModsGetDetailsCallback _ModsGetDetailsCallback;
		private ModsGetInstalledCallback _ModsGetInstalledCallback;
		private ModsGetUserRatingCallback _ModsGetUserRatingCallback;
		private ModsReportCallback _ModsReportCallback;
		private ModsUpdateUserRatingCallback _ModsUpdateUserRatingCallback;
		private DownloadFileCallback _DownloadFileCallback;
		private ModsGetContentPathCallback _ModsGetContentPathCallback;
		private ModsGetRepoInfoCallback _ModsGetRepoInfoCallback;
		private ModsGetManifestCallback _ModsGetManifestCallback;
		private ModsGetDownloadInfoCallback _ModsGetDownloadInfoCallback;
		private ModsDownloadModCallback _ModsDownloadModCallback;
		private ModsInstallModCallback _ModsInstallModCallback;
		private ModsUninstallModCallback _ModsUninstallModCallback;
		private ModsEnableModCallback _ModsEnableModCallback;
		private ModsDisableModCallback _ModsDisableModCallback;
		/// <summary>
		/// One ModsUploadFileCallback slot serves four imports (thumbnail, screenshot, description
		/// image, content), and the next slot serves their four remove counterparts. Overlapping
		/// calls within one group therefore share a slot.
		/// </summary>
		private ModsUploadFileCallback _ModsUploadFileCallback;
		private ModsRemoveFileCallback _ModsRemoveFileCallback;
		private ModsPublishModCallback _ModsPublishModCallback;
		private SocialCallback _SocialCallback;
		private SocialAddFriendCallback _SocialAddFriendCallback;
		private SocialRemoveFriendCallback _SocialRemoveFriendCallback;
		private SocialRespondToFriendRequestCallback _SocialRespondToFriendRequestCallback;
		private SocialRemoveOutgoingFriendRequestCallback _SocialRemoveOutgoingFriendRequestCallback;
		private SocialGetOpenFriendRequestsCallback _SocialGetOpenFriendRequestsCallback;
		private SocialGetFriendsListCallback _SocialGetFriendsListCallback;
		private SocialJoinRoomCallback _SocialJoinRoomCallback;
		private SocialLeaveRoomCallback _SocialLeaveRoomCallback;
		private SocialListenStatusCallback _SocialListenStatusCallback;
		private SocialListenMessagesCallback _SocialListenMessagesCallback;
		private SocialListenPresenceCallback _SocialListenPresenceCallback;
		private SocialListenFriendListUpdatesCallback _SocialListenFriendListUpdatesCallback;
		/// <summary>
		/// File I/O hooks for open, read, write, seek, tell and close. If pointers to these
		/// delegates go into the POPS_SFileIO handed to POPS_SetFileIO, these fields are what keeps
		/// them alive after that call returns, because the struct itself is only marshalled for the
		/// call.
		/// </summary>
		private FileOpen _FileOpenCallback;
		private FileRead _FileReadCallback;
		private FileWrite _FileWriteCallback;
		private FileSeek _FileSeekCallback;
		private FileTell _FileTellCallback;
		private FileClose _FileCloseCallback;

		/// <summary>
		/// The descriptor goes by ref, so native code receives a pointer to the struct as
		/// marshalled for this call. That pointer is valid until the call returns, not until the
		/// callback fires. POPS_AccountCreateShadow reuses the same callback type.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountCreate(IntPtr ctx, ref POPS_SCreateAccountDesc pDesc,
	                                               IntPtr pUserData, AccountCreateCallback ResultFn);

		/// <summary>
		/// Strings marked LPStr are copied into null-terminated narrow buffers that live only for
		/// the call. Five login variants (password, auth token, Steam ticket, Twitch, shadow
		/// device) all report through AccountLoginCallback, so one delegate signature handles every
		/// login result.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountLogIn(IntPtr ctx, [MarshalAs(UnmanagedType.LPStr)] string userName,
													[MarshalAs(UnmanagedType.LPStr)] string password, IntPtr userData,
													AccountLoginCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountLogInWithAuthToken(IntPtr ctx, [MarshalAs(UnmanagedType.LPStr)] string authToken,
													IntPtr userData, AccountLoginCallback callback);

		/// <summary>
		/// Takes nothing beyond the context, user data and callback. With a void return, the online
		/// state can only arrive through the callback.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountIsOnline(IntPtr ctx, IntPtr userData, AccountIsOnlineCallback callback);

		/// <summary>
		/// appId is passed as a string, not a number, so any numeric id has to be formatted by the
		/// caller before the call.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountLogInSteamTicket(IntPtr ctx, [MarshalAs(UnmanagedType.LPStr)] string appId,
													[MarshalAs(UnmanagedType.LPStr)] string authTicket, IntPtr userData,
													AccountLoginCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountLogInTwitch(IntPtr ctx, [MarshalAs(UnmanagedType.LPStr)] string accessToken,
													[MarshalAs(UnmanagedType.LPStr)] string clientId, IntPtr userData,
													AccountLoginCallback callback);

		/// <summary>
		/// idType is free-form text here. The marshaller passes whatever the caller gives without
		/// checking it against any set of values.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountLogInShadow(IntPtr ctx, [MarshalAs(UnmanagedType.LPStr)] string deviceId,
													[MarshalAs(UnmanagedType.LPStr)] string idType,
													IntPtr userData, AccountLoginCallback callback);

		/// <summary>
		/// Connect and disconnect for Steam and Twitch all share AccountConnectCallback, so a
		/// handler stored for one of them receives results of the same shape as the others.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountConnectAccountSteam(IntPtr ctx, [MarshalAs(UnmanagedType.LPStr)] string appId,
													[MarshalAs(UnmanagedType.LPStr)] string authTicket, IntPtr userData,
													AccountConnectCallback callback);

		/// <summary>
		/// Unlike the ticket variant that follows, this disconnect carries only the context, user
		/// data and callback, with no app id or ticket.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountDisconnectAccountSteam(IntPtr ctx, IntPtr userData, AccountConnectCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountDisconnectAccountSteamTicket(IntPtr ctx, [MarshalAs(UnmanagedType.LPStr)] string appId,
													[MarshalAs(UnmanagedType.LPStr)] string authTicket,
										IntPtr userData, AccountConnectCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountConnectAccountTwitch(IntPtr ctx, [MarshalAs(UnmanagedType.LPStr)] string accessToken,
													[MarshalAs(UnmanagedType.LPStr)] string clientId, IntPtr userData,
													AccountConnectCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountDisconnectAccountTwitch(IntPtr ctx, [MarshalAs(UnmanagedType.LPStr)] string accessToken,
													[MarshalAs(UnmanagedType.LPStr)] string clientId, IntPtr userData,
													AccountConnectCallback callback);

		/// <summary>
		/// Writes into a caller-owned unmanaged buffer. No length is passed, so the caller must
		/// allocate enough space for what the library writes and free it afterwards.
		/// POPS_TokenRetrieveCurrent below follows the same pattern.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountGetGuid(IntPtr ctx, IntPtr tokenBufferOut);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_TokenRetrieveCurrent(IntPtr ctx, IntPtr tokenBufferOut);

		/// <summary>
		/// Synchronous: the trust level comes back as the return value, a C int marshalled as a
		/// 32-bit Int32, with no callback involved.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern int POPS_TrustLevelRetrieveCurrent(IntPtr ctx);

		/// <summary>
		/// Has no callback and no return value, so nothing reports its outcome. The invalidate
		/// import below is the one that takes user data and a callback.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_RemoveLoginToken(IntPtr ctx);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_InvalidateLoginToken(IntPtr ctx, IntPtr userData, InvalidateLoginTokenCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountGetDetails(IntPtr ctx, IntPtr pUserData, AccountGetDetailsCallback ResultFn);

		/// <summary>
		/// email and templateName carry no MarshalAs. With the DllImport default CharSet of Ansi,
		/// they marshal the same way as the explicit LPStr strings elsewhere, as narrow
		/// null-terminated copies.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountResetPassword(IntPtr ctx, string email, string templateName, IntPtr pUserData, AccountResetPasswordCallback ResultFn);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountConnections(IntPtr ctx, IntPtr pUserData, AccountConnectionsCallback ResultFn);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountCreateShadow(IntPtr ctx, ref POPS_SCreateShadowAccountDesc pDesc,
										IntPtr pUserData, AccountCreateCallback ResultFn);

		/// <summary>
		/// Adding credentials and adding an email each take their own descriptor struct by ref and
		/// their own callback type, so neither can be routed through the other's handler.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountAddCredentials(IntPtr ctx, ref POPS_SAccountAddCredentialsDesc pDesc,
										IntPtr pUserData, AccountAddCredentialsCallback ResultFn);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountAddEmail(IntPtr ctx, ref POPS_SAccountAddEmailDesc desc,
										IntPtr pUserData, AccountAddEmailCallback ResultFn);

		/// <summary>
		/// ctxt is the same native context as ctx elsewhere. Only the parameter name differs, and
		/// P/Invoke binds arguments by position, not by name.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountMergeShadow(IntPtr ctxt, ref POPS_SAccountShadowCredentials pCred,
										IntPtr pUserData, AccountMergeShadowCallback ResultFn);

		/// <summary>
		/// The merge status query is keyed by a task id string, so the caller must already hold
		/// that id before asking.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountGetMergeStatus(IntPtr ctxt, [MarshalAs(UnmanagedType.LPStr)] string pTaskId,
										IntPtr pUserData, AccountGetMergeStatusCallback ResultFn);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AccountUpdateDetails(IntPtr ctxt, ref POPS_SAccountUpdateDetailsDesc pDesc,
										IntPtr pUserData, AccountUpdateDetailsCallback ResultFn);

		/// <summary>
		/// Entry arrays travel as a raw pointer plus a count. The caller lays the entries out
		/// contiguously in unmanaged memory, and nothing here checks that nEntriesCount matches.
		/// For 3 entries, the pointer must address 3 consecutive structs and the count must be 3.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AchievementsSend(IntPtr ctx, IntPtr pEntries, int nEntriesCount, IntPtr pUserData, AchievementsSendCallback ResultFn);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AchievementsStoreToDisk(IntPtr ctx, IntPtr pUserData, AchievementsStoreToDiskCallback ResultFn);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AchievementsGet(IntPtr ctx, IntPtr pEntries, int nEntriesCount, IntPtr pUserData, AchievementsGetCallback ResultFn);

		/// <summary>
		/// Listing takes no entries at all, unlike Send and Get above, which both take a pointer
		/// and count.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AchievementsList(IntPtr ctx, IntPtr pUserData, AchievementsListCallback ResultFn);

		/// <summary>
		/// bUseAuthentication is a byte, so it crosses as exactly one byte; a bool parameter would
		/// marshal by default as a four-byte Win32 BOOL. Increase and decrease share
		/// AppStatsCallback, while Get has its own callback type.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AppStatsIncrease(IntPtr ctx, IntPtr pEntries, int nEntriesCount,
			byte bUseAuthentication, IntPtr pUserData, AppStatsCallback ResultFn);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AppStatsDecrease(IntPtr ctx, IntPtr pEntries, int nEntriesCount,
			byte bUseAuthentication, IntPtr pUserData, AppStatsCallback ResultFn);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AppStatsGet(IntPtr ctx, IntPtr pEntries, int nEntriesCount,
			byte bUseAuthentication, IntPtr pUserData, AppStatsGetCallback ResultFn);

		/// <summary>
		/// The feed request takes nothing but the context and reports only through its callback.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_FeedRequest64(IntPtr ctx, IntPtr userData, FeedCallback callback);

		/// <summary>
		/// The file I/O table goes by ref like the descriptor structs. Native code is only
		/// guaranteed the struct copy made for this call, so anything it uses later has to be kept
		/// alive on the managed side.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SetFileIO(IntPtr ctx, ref POPS_SFileIO fileIO);

		/// <summary>
		/// Sets the root path synchronously, with no callback to report the result.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SetRootPath(IntPtr ctx, [MarshalAs(UnmanagedType.LPStr)] string path);

		/// <summary>
		/// File storage paths use default Ansi string marshalling. Save takes the local path then
		/// the remote one, while Read and Get take the remote path first, so argument order flips
		/// between the two directions.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_FileStorageSave(IntPtr ctx, string localPath, string remotePath, IntPtr userData,
			FileStorageSaveCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_FileStorageRead(IntPtr ctx, string remotePath, string localPath,
			IntPtr userData, FileStorageReadCallback callback);

		/// <summary>
		/// Get differs from Read only by the ifNoneMatch string, and both report through
		/// FileStorageReadCallback.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_FileStorageGet(IntPtr ctx, string remotePath, string localPath, string ifNoneMatch,
			IntPtr userData, FileStorageReadCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_FileStorageDelete(IntPtr ctx, string remotePath, IntPtr userData, FileStorageDeleteCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_FileStorageList (IntPtr ctx, IntPtr userData, FileStorageListCallback callback);

		/// <summary>
		/// Type, title and language are three separate strings in that order. Because all three are
		/// strings, swapping two of them would still compile.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_LegalGetDocument(IntPtr ctx, string type, string title, string language, IntPtr userData, LegalGetDocumentCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_LegalGetDocumentsList(IntPtr ctx, IntPtr userData, LegalGetDocumentsListCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_LegalGetViewed(IntPtr ctx, IntPtr userData, LegalGetViewedCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_LegalSetViewed(IntPtr ctx, string name, IntPtr userData, LegalSetViewedCallback callback);

		/// <summary>
		/// Mods calls with several inputs pass a descriptor struct by ref (count, search, report,
		/// rating update, publish). The single-mod calls pass the id as a plain 32-bit int.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsCount(IntPtr ctx, ref POPS_SModsCountDesc pDesc, IntPtr userData, ModsCountCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsSearch(IntPtr ctx, ref POPS_SModsSearchDesc pDesc, IntPtr userData, ModsSearchCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsGetDetails(IntPtr ctx, int modId, IntPtr userData, ModsGetDetailsCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsGetInstalled(IntPtr ctx, IntPtr userData, ModsGetInstalledCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsGetUserRating(IntPtr ctx, int modId, IntPtr userData, ModsGetUserRatingCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsReport(IntPtr ctx, ref POPS_SModsReportDesc pDesc, IntPtr userData, ModsReportCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsUpdateUserRating(IntPtr ctx, ref POPS_SModsUpdateUserRatingDesc pDesc, IntPtr userData, ModsUpdateUserRatingCallback callback);

		/// <summary>
		/// DownloadFile has no Mods prefix but, like the file storage read calls, takes the remote
		/// path before the local one.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_DownloadFile(IntPtr ctx, string remotePath, string localPath, IntPtr userData, DownloadFileCallback callback);

		/// <summary>
		/// The content path, repo info and manifest calls work from string paths and versions.
		/// Download info and download take the int id plus a version string instead.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsGetContentPath(IntPtr ctx, string modsRepoPath, IntPtr userData, ModsGetContentPathCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsGetRepoInfo(IntPtr ctx, string modsContentPath, IntPtr userData, ModsGetRepoInfoCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsGetManifest(IntPtr ctx, string modsContentPath, string modsVersion, IntPtr userData, ModsGetManifestCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsGetDownloadInfo(IntPtr ctx, int modsId, string modsVersion, IntPtr userData, ModsGetDownloadInfoCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsDownloadMod(IntPtr ctx, int modsId, string modsVersion, string localPath, IntPtr userData, ModsDownloadModCallback callback);

		/// <summary>
		/// Install, uninstall, enable and disable differ only in name and callback type; each takes
		/// just the int mod id.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsInstallMod(IntPtr ctx, int modId, IntPtr userData, ModsInstallModCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsUninstallMod(IntPtr ctx, int modId, IntPtr userData, ModsUninstallModCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsEnableMod(IntPtr ctx, int modId, IntPtr userData, ModsEnableModCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsDisableMod(IntPtr ctx, int modId, IntPtr userData, ModsDisableModCallback callback);

		/// <summary>
		/// The upload and remove calls identify their target by a uuid string, not the int mod id
		/// used by the other mods calls.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsUploadThumbnail(IntPtr ctx, string uuid, string localPath, IntPtr userData, ModsUploadFileCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsUploadScreenshot(IntPtr ctx, string uuid, string localPath, IntPtr userData, ModsUploadFileCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsUploadDescriptionImage(IntPtr ctx, string uuid, string localPath, IntPtr userData, ModsUploadFileCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsUploadContent(IntPtr ctx, string uuid, string localPath, IntPtr userData, ModsUploadFileCallback callback);

		/// <summary>
		/// The remove calls take a file name rather than a local path, pairing with the four
		/// uploads above.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsRemoveThumbnail(IntPtr ctx, string uuid, string pFilename, IntPtr userData, ModsRemoveFileCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsRemoveScreenshot(IntPtr ctx, string uuid, string filename, IntPtr userData, ModsRemoveFileCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsRemoveDescriptionImage(IntPtr ctx, string uuid, string filename, IntPtr userData, ModsRemoveFileCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsRemoveContent(IntPtr ctx, string uuid, string filename, IntPtr userData, ModsRemoveFileCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_ModsPublishMod(IntPtr ctx, ref POPS_SModsPublishModDesc pDesc, IntPtr userData, ModsPublishModCallback callback);

		/// <summary>
		/// Query takes a profile name but reuses the retrieve callback type, so query and retrieve
		/// results arrive in the same shape.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialProfileQuery(IntPtr ctx, string profileName, IntPtr userData, GameProfileRetrieveCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_GameProfileCreate(IntPtr ctx, string profileName, IntPtr userData, GameProfileCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialProfileCreate(IntPtr ctx, string profileName, IntPtr userData, GameProfileCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_GameProfileRetrieve(IntPtr ctx, IntPtr userData, GameProfileRetrieveCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialProfileRetrieve(IntPtr ctx, IntPtr userData, GameProfileRetrieveCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_GameProfileUpdate(IntPtr ctx, string profileName, IntPtr userData, GameProfileCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialProfileUpdate(IntPtr ctx, string profileName, IntPtr userData, GameProfileCallback callback);

		/// <summary>
		/// Of the two profile kinds, only the game profile has a delete import here.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_GameProfileDelete(IntPtr ctx, IntPtr userData, GameProfileCallback callback);

		/// <summary>
		/// Create passes the document struct by ref and Update passes an update struct by ref.
		/// Delete instead identifies the document by its id and doctype strings.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_IndexingCreate64(IntPtr ctx, string indexName, ref POPS_SIndexingDocument doc,
											  IntPtr userData, IndexingCreateCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_IndexingUpdate(IntPtr ctxt, string pIndexName, ref POPS_SIndexingDocumentUpdate pUpdate,
									 IntPtr pUserData, IndexingUpdateCallback ResultFn);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_IndexingDelete(IntPtr ctxt, string pIndexName, string documentId,
									 string doctype, IntPtr pUserData, IndexingDeleteCallback ResultFn);

		/// <summary>
		/// The category filter is an enum passed by value. It marshals as the enum's underlying
		/// integer type, which must have the same width as the native parameter.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_InventoryList(IntPtr ctx, POPS_EInventoryCategory filter, IntPtr userData, InventoryListCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_InventoryOwnedProducts(IntPtr ctx, IntPtr userData, InventoryOwnedProductsCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_InventoryDownloads(IntPtr ctx, IntPtr userData, InventoryDownloadsCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_InventoryGetDownloadUrl(IntPtr ctx, string skuid, string label, IntPtr userData, InventoryGetDownloadUrlCallback callback);

		/// <summary>
		/// Write takes a raw pointer and count like the other entry arrays, while Delete and Read
		/// each take a single key or path string. Write and Delete share KVStorageCallback.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_KVStorageWrite(IntPtr ctx, IntPtr entries, int entriesCount, IntPtr userData, KVStorageCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_KVStorageDelete(IntPtr ctx, string key, IntPtr userData, KVStorageCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_KVStorageRead(IntPtr ctx, string Path, IntPtr userData, KVStorageReadCallback callback);

		/// <summary>
		/// The only import that returns an IntPtr and takes no context. The config struct goes by
		/// ref for the call, and the returned pointer is the kind of handle every other import
		/// expects first.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr POPS_Initialize(ref POPS_SConfig conf);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_Shutdown(IntPtr ctx);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_RunCallbacks(IntPtr ctx);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_AppGetChildren(IntPtr ctx, string game, IntPtr userData, GetAppChildrenCallback callback);

		/// <summary>
		/// The resource suffix is set synchronously, with no callback.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialSetResourceSuffix(IntPtr ctx, string resourceSuffix);

		/// <summary>
		/// Connect reports through SocialCallback, while POPS_SocialDisconnect below takes no
		/// callback at all.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialConnect(IntPtr ctx, IntPtr userData, SocialCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialDisconnect(IntPtr ctx);

		/// <summary>
		/// The XMPP log level is an enum passed by value and marshalled as its underlying integral
		/// type.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialSetXMPPLogLevel(IntPtr ctx, SocialXMPPLogLevel eLogLevel);

		/// <summary>
		/// Each Listen import (status, messages, presence, friend-list updates) has its own
		/// callback type and a matching slot among the fields above.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialListenStatus(IntPtr ctx, IntPtr userData, SocialListenStatusCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialAddFriend(IntPtr ctx, string friendId, IntPtr userData, SocialAddFriendCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialRemoveFriend(IntPtr ctx, string friendId, IntPtr userData, SocialRemoveFriendCallback callback);

		/// <summary>
		/// confirm is a plain bool with no MarshalAs, so it marshals as a four-byte Win32 BOOL,
		/// unlike the one-byte flags taken by the POPS_AppStats imports and POPS_SetAnonymous.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialRespondToFriendRequest(IntPtr ctx, string friendId, bool confirm, IntPtr userData,
			SocialRespondToFriendRequestCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialRemoveOutgoingFriendRequest(IntPtr ctx, string friendId, IntPtr userData,
			SocialRemoveOutgoingFriendRequestCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialGetOpenFriendRequests(IntPtr ctx, IntPtr userData,
			SocialGetOpenFriendRequestsCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialGetFriendsList(IntPtr ctx, IntPtr userData, SocialGetFriendsListCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialJoinRoom(IntPtr ctx, string roomName, string nickName, IntPtr userData, SocialJoinRoomCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialLeaveRoom(IntPtr ctx, string roomName, IntPtr userData, SocialLeaveRoomCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialListenMessages(IntPtr ctx, IntPtr userData, SocialListenMessagesCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialListenPresence(IntPtr ctx, IntPtr pUserData, SocialListenPresenceCallback callback);

		/// <summary>
		/// Setting presence is synchronous and takes an enum. The room variant adds a room name
		/// before the same enum.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialSetPresence(IntPtr ctx, SocialPresenceAvailability availability);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialSetPresenceRoom(IntPtr ctx, string roomName, SocialPresenceAvailability availability);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialListenFriendListUpdates(IntPtr ctx, IntPtr userData,
										 SocialListenFriendListUpdatesCallback callback);

		/// <summary>
		/// The three send-message imports take user data but no callback, so there is no delegate
		/// through which they report.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialSendMessageToRoom(IntPtr ctx, string message,
																string roomName, IntPtr userData);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialSendPrivateMessageToRoom(IntPtr ctx, string message,
										  string nickName, string roomName, IntPtr userData);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SocialSendMessageToAccountID(IntPtr ctx, string message,
											 string accountID, IntPtr userData);

		/// <summary>
		/// SizeParamIndex = 3 points at pDataCount (ctx is 0, eventName 1, pData 2). The marshaller
		/// copies the managed array for the call, so callers should pass pData.Length; for a
		/// 4-element array, pass 4, so the count native code reads matches the copy.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_TelemetrySend(IntPtr ctx, string eventName,[MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] POPS_STelemetryData[] pData, int pDataCount);

		/// <summary>
		/// The multi-event form takes a raw pointer and count instead of a managed array, so the
		/// caller builds and frees the unmanaged block.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_TelemetrySendMultiStructs(IntPtr ctx, IntPtr entries, int eventCount);

		/// <summary>
		/// bAnonymous is a one-byte flag, and the two universe strings use default Ansi
		/// marshalling.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_SetAnonymous(IntPtr ctx, byte bAnonymous, string pUniverse, string pUniverseId);

		/// <summary>
		/// Subscribe and unsubscribe-all share NewsletterCallback, so both results reach a handler
		/// of the same shape.
		/// </summary>
		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_NewsletterSubscribe(IntPtr ctx, string newsletterName, IntPtr userData, NewsletterCallback callback);

		[DllImport(POPS_API_DLL, CallingConvention = CallingConvention.Cdecl)]
		private static extern void POPS_NewsletterUnsubscribeAll(IntPtr ctx, IntPtr userData, NewsletterCallback callback);
	}
}
