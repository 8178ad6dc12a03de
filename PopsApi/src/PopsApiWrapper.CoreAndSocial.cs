/*
 * Wraps a native POPS library behind managed methods, mostly in Begin/End pairs that return an
 * IAsyncResult. A Begin method creates a PopsApiAsyncResult, files it in the shared
 * outstandingTasks table under a numeric task id, and passes that id plus a cached delegate to a
 * native POPS_ function. When native code calls the matching *CallbackImpl with the id, the
 * handler removes the entry, stores either the converted payload or an ApplicationException, and
 * marks it complete. End methods then unwrap it through EndGenericAsyncCall. Listener
 * registrations such as SocialListenStatus use a separate id-to-delegate registry that stays in
 * place until the user delegate returns 0, and Update passes ctx to POPS_RunCallbacks, either from
 * a self-restarting 100 ms timer or from the caller.
 */
using System.Timers;
using System.Threading;
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
 
namespace PopsApi
{
    public partial class PopsApiWrapper : IDisposable
    {
        /// <summary>
        /// Guards updateTimer and runTimedUpdates so that starting, stopping and the timer tick
        /// never interleave; it is per instance, unlike syncRoot.
        /// </summary>
        private object updateLock = new object();

        /// <summary>
        /// Creates every native callback delegate first, then builds the config, initializes the
        /// native context into ctx, sets up file IO and, if runUpdateThread is true, starts the
        /// timer. With runUpdateThread false, nothing calls Update on its own, so the caller must
        /// call Update.
        /// </summary>
        public PopsApiWrapper(
            string gameName,
            string gameVersion,
            string userName = null,
            string password = null,
            string universe = "None",
            string universeId = "None",
            bool sandboxMode = false,
            bool sendTelemetry = true,
            bool runUpdateThread = true,
            LogCallback logFunction = null,
            int retryAttempts = 3,
            bool testModeEnabled = false,
            bool anonymousEnabled = false)
        {
            // Keeping a reference to each delegate in a field keeps it reachable after the
            // constructor returns, so the garbage collector does not reclaim a delegate whose
            // function pointer has been handed to native code.
            _FeedCallback = new FeedCallback(FeedCallbackImpl);
            _AccountCreateCallback = new AccountCreateCallback(AccountCreateCallbackImpl);
            _AccountLoginCallback = new AccountLoginCallback(AccountLoginCallbackImpl);
            _AccountIsOnlineCallback = new AccountIsOnlineCallback(AccountIsOnlineCallbackImpl);
            _AccountConnectCallback = new AccountConnectCallback(AccountConnectCallbackImpl);
            _AccountGetDetailsCallback = new AccountGetDetailsCallback(AccountGetDetailsImpl);
            _AccountResetPasswordCallback = new AccountResetPasswordCallback(AccountResetPasswordImpl);
            _AccountConnectionsCallback = new AccountConnectionsCallback(AccountConnectionsImpl);
            _InvalidateLoginTokenCallback = new InvalidateLoginTokenCallback(InvalidateLoginTokenCallbackImpl);
            _AchievementsSendCallback = new AchievementsSendCallback(AchievementsSendCallbackImpl);
            _AchievementsStoreToDiskCallback = new AchievementsStoreToDiskCallback(AchievementsStoreToDiskCallbackImpl);
            _AchievementsGetCallback = new AchievementsGetCallback(AchievementsGetCallbackImpl);
            _AchievementsListCallback = new AchievementsListCallback(AchievementsListCallbackImpl);
            _IndexingCreateCallback = new IndexingCreateCallback(IndexingCreateCallbackImpl);
            _IndexingUpdateCallback = new IndexingUpdateCallback(IndexingUpdateCallbackImpl);
            _IndexingDeleteCallback = new IndexingDeleteCallback(IndexingDeleteCallbackImpl);
            _LegalGetDocumentCallback = new LegalGetDocumentCallback(LegalGetDocumentImpl);
            _LegalGetDocumentsListCallback = new LegalGetDocumentsListCallback(LegalGetDocumentsListImpl);
            _LegalGetViewedCallback = new LegalGetViewedCallback(LegalGetViewedImpl);
            _LegalSetViewedCallback = new LegalSetViewedCallback(LegalSetViewedImpl);
            _FileStorageSaveCallback =
                new FileStorageSaveCallback(FileStorageSaveCallbackImpl);
            // The upload callback is declared with the FileStorageSaveCallback delegate type, so
            // its handler must have the save callback's signature.
            _FileStorageUploadCallback =
                new FileStorageSaveCallback(FileStorageUploadCallbackImpl);
            _FileStorageListCallback =
                new FileStorageListCallback(FileStorageListCallbackImpl);
            _FileStorageReadCallback =
                new FileStorageReadCallback(FileStorageReadCallbackImpl);
            _FileStorageDownloadCallback =
                new FileStorageReadCallback(FileStorageDownloadCallbackImpl);
            _FileStorageDeleteCallback =
                new FileStorageDeleteCallback(FileStorageDeleteCallbackImpl);
            _GameProfileRetrieveCallback =
                new GameProfileRetrieveCallback(GameProfileRetrieveCallbackImpl);
            // Game and social profile fields get separate delegates that both point to the same
            // handler methods.
            _SocialProfileRetrieveCallback =
                new GameProfileRetrieveCallback(GameProfileRetrieveCallbackImpl);
            _GameProfileCallback =
                new GameProfileCallback(GameProfileCallbackImpl);
            _SocialProfileCallback =
                new GameProfileCallback(GameProfileCallbackImpl);
            _InventoryListCallback =
                new InventoryListCallback(InventoryListCallbackImpl);
            _InventoryOwnedProductsCallback = 
                new InventoryOwnedProductsCallback(InventoryOwnedProductsCallbackImpl);
            _InventoryDownloadsCallback =
                new InventoryDownloadsCallback(InventoryDownloadsCallbackImpl);
            _InventoryGetDownloadUrlCallback =
                new InventoryGetDownloadUrlCallback(InventoryGetDownloadUrlCallbackImpl);
            _KVStorageCallback =
                new KVStorageCallback(KVStorageCallbackImpl);
            _KVStorageReadCallback =
                new KVStorageReadCallback(StorageReadCallbackImpl);
            _AppStatsCallback =
                new AppStatsCallback(AppStatsCallbackImpl);
            _AppStatsGetCallback =
                new AppStatsGetCallback(AppStatsGetCallbackImpl);
            _GetAppChildrenCallback =
                new GetAppChildrenCallback(GetAppChildrenCallbackImpl);
            _NewsletterCallback =
                new NewsletterCallback(NewsletterCallbackImpl);
            _AccountAddCredentialsCallback =
                new AccountAddCredentialsCallback(AccountAddCredentialsCallbackImpl);
            _AccountAddEmailCallback =
                new AccountAddEmailCallback(AccountAddEmailCallbackImpl);
            _AccountUpdateDetailsCallback =
                new AccountUpdateDetailsCallback(AccountUpdateDetailsCallbackImpl);
            _AccountMergeShadowCallback =
                new AccountMergeShadowCallback(AccountMergeShadowCallbackImpl);
            _AccountGetMergeStatusCallback =
                new AccountGetMergeStatusCallback(AccountGetMergeStatusCallbackImpl);
            _ModsCountCallback =
                new ModsCountCallback(ModsCountCallbackImpl);
            _ModsSearchCallback =
                new ModsSearchCallback(ModsSearchCallbackImpl);
            _ModsGetDetailsCallback =
                new ModsGetDetailsCallback(ModsGetDetailsCallbackImpl);
            _ModsGetInstalledCallback =
                new ModsGetInstalledCallback(ModsGetInstalledCallbackImpl);
            _ModsGetUserRatingCallback =
                new ModsGetUserRatingCallback(ModsGetUserRatingCallbackImpl);
            _ModsReportCallback =
                new ModsReportCallback(ModsReportCallbackImpl);
            _ModsUpdateUserRatingCallback =
                new ModsUpdateUserRatingCallback(ModsUpdateUserRatingCallbackImpl);
            _DownloadFileCallback =
                new DownloadFileCallback(DownloadFileCallbackImpl);
            _ModsGetContentPathCallback =
                new ModsGetContentPathCallback(ModsGetContentPathCallbackImpl);
            _ModsGetRepoInfoCallback =
                new ModsGetRepoInfoCallback(ModsGetRepoInfoCallbackImpl);
            _ModsGetManifestCallback =
                new ModsGetManifestCallback(ModsGetManifestCallbackImpl);
            _ModsGetDownloadInfoCallback =
                new ModsGetDownloadInfoCallback(ModsGetDownloadInfoCallbackImpl);
            _ModsDownloadModCallback =
                new ModsDownloadModCallback(ModsDownloadModCallbackImpl);
            _ModsInstallModCallback =
                new ModsInstallModCallback(ModsInstallModCallbackImpl);
            _ModsUninstallModCallback =
                new ModsUninstallModCallback(ModsUninstallModCallbackImpl);
            _ModsEnableModCallback =
                new ModsEnableModCallback(ModsEnableModCallbackImpl);
            _ModsDisableModCallback =
                new ModsDisableModCallback(ModsDisableModCallbackImpl);
            _ModsUploadFileCallback =
                new ModsUploadFileCallback(ModsUploadFileCallbackImpl);
            _ModsRemoveFileCallback =
                new ModsRemoveFileCallback(ModsRemoveFileCallbackImpl);
            _ModsPublishModCallback =
                new ModsPublishModCallback(ModsPublishModCallbackImpl);
            _SocialCallback =
                new SocialCallback(SocialCallbackImpl);
            _SocialAddFriendCallback =
                new SocialAddFriendCallback(SocialAddFriendCallbackImpl);
            _SocialRemoveFriendCallback =
                new SocialRemoveFriendCallback(SocialRemoveFriendCallbackImpl);
            _SocialRespondToFriendRequestCallback =
                new SocialRespondToFriendRequestCallback(SocialRespondToFriendRequestCallbackImpl);
            _SocialRemoveOutgoingFriendRequestCallback =
                new SocialRemoveOutgoingFriendRequestCallback(SocialRemoveOutgoingFriendRequestCallbackImpl);
            _SocialGetOpenFriendRequestsCallback =
                new SocialGetOpenFriendRequestsCallback(SocialGetOpenFriendRequestsCallbackImpl);
            _SocialGetFriendsListCallback =
                new SocialGetFriendsListCallback(SocialGetFriendsListCallbackImpl);
            _SocialJoinRoomCallback =
                new SocialJoinRoomCallback(SocialJoinRoomCallbackImpl);
            _SocialLeaveRoomCallback =
                new SocialLeaveRoomCallback(SocialLeaveRoomCallbackImpl);
            _SocialListenStatusCallback =
                new SocialListenStatusCallback(SocialListenStatusCallbackWrapper);
            _SocialListenMessagesCallback =
                new SocialListenMessagesCallback(SocialListenMessagesCallbackWrapper);
            _SocialListenPresenceCallback =
                new SocialListenPresenceCallback(SocialListenPresenceCallbackWrapper);
            _SocialListenFriendListUpdatesCallback =
                new SocialListenFriendListUpdatesCallback(SocialListenFriendListUpdatesCallbackWrapper);
            _FileOpenCallback =
                new FileOpen(FileOpenImpl);
            _FileReadCallback =
                new FileRead(FileReadImpl);
            _FileWriteCallback =
                new FileWrite(FileWriteImpl);
            _FileSeekCallback =
                new FileSeek(FileSeekImpl);
            _FileTellCallback =
                new FileTell(FileTellImpl);
            _FileCloseCallback =
                new FileClose(FileCloseImpl);

            // Every string goes through makeArray, so a null or empty argument reaches native code
            // as a null field rather than a zeroed buffer, and longer strings are cut to fit
            // POPS_MAX_NAME with a trailing zero byte.
            POPS_SConfig popsConf = new POPS_SConfig();
            popsConf._GameName = makeArray(gameName, POPS_MAX_NAME);
            popsConf._GameVersion = makeArray(gameVersion, POPS_MAX_NAME);
            popsConf._UserName = makeArray(userName, POPS_MAX_NAME);
            popsConf._Password = makeArray(password, POPS_MAX_NAME);
            popsConf._Universe = makeArray(universe, POPS_MAX_NAME);
            popsConf._UniverseID = makeArray(universeId, POPS_MAX_NAME);
            // The native logger is the static LogCallbackImpl, which forwards to extLogger.
            // extLogger is assigned here, before POPS_Initialize, so messages logged during
            // initialization already reach the caller's function.
            internalLogCallback = new InternalLogCallback(LogCallbackImpl);
            // extLogger is read from static methods, so it is shared by all instances;
            // constructing another wrapper replaces the logger for every one of them, including
            // with null.
            extLogger = logFunction;
            popsConf.logger = internalLogCallback;
            popsConf._pUserData = IntPtr.Zero;
            // Booleans are passed as single bytes, 1 for true and 0 for false, to match the byte
            // fields of POPS_SConfig.
            popsConf._SandboxEnabled = (byte) (sandboxMode ? 1 : 0);
            popsConf._TelemetryEnabled = (byte) (sendTelemetry ? 1 : 0);
            popsConf._TestmodeEnabled = (byte) (testModeEnabled ? 1 : 0);
            popsConf._AnonymousEnabled = (byte) (anonymousEnabled ? 1 : 0);
            popsConf._RetryAttempts = retryAttempts;

            // popsConf is passed by ref. ctx holds the returned handle, which every later native
            // call in this class takes.
            ctx = POPS_Initialize(ref popsConf);
            // Runs after POPS_Initialize, so file IO setup happens once ctx exists.
            InitFileIO();
            if (runUpdateThread)
            {
                // The timer's first tick comes 100 ms later, and OnTimeoutUpdate does nothing
                // until runTimedUpdates is true, which is set right after.
                StartTimer();
                runTimedUpdates = true;
            }

            Log("Init complete");
        }

        /// <summary>
        /// Stops the timer before shutting down, so no timed Update can start on ctx during or
        /// after POPS_Shutdown. It then blocks the calling thread for one second before logging
        /// completion.
        /// </summary>
        public void Dispose()
        {
            // StopTimer takes updateLock, so if a timed Update is running, Dispose waits for it to
            // finish before continuing.
            StopTimer();
            POPS_Shutdown(ctx);
            Thread.Sleep(1000);
            Log("Shutdown complete");
        }

        /// <summary>
        /// Gives each registered object a fresh id by incrementing the shared taskCounter under
        /// syncRoot. The counter value itself becomes the IntPtr handle that native code hands
        /// back, so the pointer is only a number and is never dereferenced. Begin methods call this
        /// before the native call, so the entry already exists whenever the completion handler
        /// looks it up.
        /// </summary>
        private IntPtr PushTask(object toPush)
        {
            lock (syncRoot)
            {
                taskCounter++;
                Log("Pushing task: " + taskCounter);
                IntPtr ptr = new IntPtr(taskCounter);
                outstandingTasks[ptr] = toPush;

                return ptr;
            }
        }

        /// <summary>
        /// Looks up and removes the entry in a single lock, so each task id is handed back once.
        /// The log line runs before the lock is taken, and ToInt32 reads the counter value back out
        /// of the handle.
        /// </summary>
        private static object PopTask(IntPtr ptr)
        {
            Log("Popping task: " + ptr.ToInt32());
            lock (syncRoot)
            {
                object o = outstandingTasks[ptr];
                outstandingTasks.Remove(ptr);

                return o;
            }
        }
        
        /// <summary>
        /// Only passes ctx to POPS_RunCallbacks. It runs on the timer's thread when the update
        /// thread is enabled, and on the caller's thread otherwise.
        /// </summary>
        public void Update()
        {
        	POPS_RunCallbacks(ctx);
        }

        /// <summary>
        /// AutoReset is false, so the timer fires once per Start. OnTimeoutUpdate restarts it only
        /// after Update returns, which means updates never overlap, and the real interval is 100 ms
        /// plus however long Update takes.
        /// </summary>
        private void StartTimer () {
            lock (updateLock) {
                updateTimer = new System.Timers.Timer (100);
                updateTimer.Elapsed += OnTimeoutUpdate;
                // With AutoReset true, a slow Update could be followed by another Elapsed event on
                // a second pool thread, which would then block on updateLock.
                updateTimer.AutoReset = false;
                updateTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Clearing runTimedUpdates under the lock means any Elapsed event already queued will see
        /// false when it gets the lock, and it will not call Update or restart the timer.
        /// </summary>
        private void StopTimer () {
            lock (updateLock) {
                runTimedUpdates = false;
                // updateTimer stays null when the constructor was told not to run the update
                // thread.
                if (updateTimer != null) {
                    updateTimer.Stop ();
                    updateTimer.Dispose ();
                }
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread here, so native callbacks
        /// reached through Update run on that thread, not on the thread that called a Begin method.
        /// </summary>
        private void OnTimeoutUpdate (System.Object source, ElapsedEventArgs e) {
            lock (updateLock) {
                // Restarting only inside this check lets StopTimer end the loop by clearing the
                // flag alone.
                if (runTimedUpdates) {
                    Update ();
                    updateTimer.Start ();
                }
            }
        }

        /// <summary>
        /// Returns null for null or empty input. Otherwise it returns a zero-filled buffer of
        /// exactly len bytes holding the encoded string, cut to fit.
        /// </summary>
        private static byte[] makeArray(string s, int len = POPS_MAX_NAME)
        {
            if (s == null || s.Length == 0)
            {
                // C# marshaling defaults to passing nullptr rather than
                // an emtpy string for NULL arguments
                return null;
            }
            else
            {
                byte[] res = new byte[len];
                byte[] tmp = enc.GetBytes(s);
                // At most len - 1 bytes are copied, so the last byte stays zero as a terminator.
                // For example, with len 8 and a string that encodes to 10 bytes, 7 bytes are
                // copied and byte 7 is 0. A 3-byte string is copied whole and followed by five
                // zeros.
                int cpyLen = Math.Min(len - 1, tmp.Length);
                Array.Copy(tmp, res, cpyLen);
                return res;
            }
        }

        /// <summary>
        /// This is the function handed to native code as the logger. userData and returnCtx are
        /// ignored, and the message is sent to extLogger if one is set.
        /// </summary>
        private static void LogCallbackImpl(IntPtr userData, IntPtr returnCtx, string message)
        {
            if (extLogger != null)
                extLogger(message);
        }

        /// <summary>
        /// Messages are dropped silently when no logger was given to the constructor.
        /// </summary>
        private static void Log(string message)
        {
            if (extLogger != null)
                extLogger(message);
        }

        /// <summary>
        /// Does not wait: calling an End method before the native callback has run throws
        /// InvalidOperationException instead of blocking. The caller must wait on the IAsyncResult
        /// first.
        /// </summary>
        private T EndGenericAsyncCall<T>(IAsyncResult res)
        {
            PopsApiAsyncResult r = (PopsApiAsyncResult) res;
            if (!r.IsCompleted)
            {
                throw new InvalidOperationException("Async operation not yet finished.");
            }
            // Completion handlers store failures as an ApplicationException in Result instead of
            // throwing on the native thread, and the exception is thrown here on the caller's
            // thread.
            if (r.Result is ApplicationException)
            {
                throw (ApplicationException)r.Result;
            }
            // The cast must match what the handler stored. For example,
            // SocialAddFriendCallbackImpl stores true, which EndSocialAddFriend reads as bool, and
            // a mismatch throws InvalidCastException.
            return (T)r.Result;
        }

        /// <summary>
        /// Template for every Begin method: create the result, register it for a task id, start the
        /// native call with the id and the cached delegate, and return the result right away.
        /// </summary>
        public IAsyncResult BeginGetAppChildren(string appName)
        {
            PopsApiAsyncResult res = new PopsApiAsyncResult();
            IntPtr taskId = PushTask(res);
            POPS_AppGetChildren(ctx, appName, taskId, _GetAppChildrenCallback);
            return res;
        }

        public ICollection<App> EndGetAppChildren(IAsyncResult res)
        {
            return EndGenericAsyncCall<ICollection<App>>(res);
        }

        /// <summary>
        /// Only a success value of exactly 1 counts as success; 0 or any other value takes the
        /// failure branch, and the native message becomes the exception text.
        /// </summary>
        private static void GetAppChildrenCallbackImpl(IntPtr ctx,
            IntPtr taskId,
            IntPtr pEntries,
            int nEntriesCount,
            ref POPS_SAppGetChildrenResult result)
        {
            PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);
            // Either branch finishes with SetCompleted, so the waiter is released on failure as
            // well as success.
            if (result.success == 1)
            {
                res.Result = IntPtrToAppList(pEntries, nEntriesCount);
            }
            else
            {
                string msg = Marshal.PtrToStringAnsi(result.message);
                ApplicationException ex = new ApplicationException(msg);
                res.Result = ex;
            }
            res.SetCompleted();
        }

        /// <summary>
        /// Reads count structs laid out back to back from entries and copies their strings into
        /// managed App objects. A count of 0 or less returns an empty list.
        /// </summary>
        private static ICollection<App> IntPtrToAppList(IntPtr entries, int count)
        {
            List<App> rval = new List<App>();
            int appEntrySize = Marshal.SizeOf(typeof(POPS_SAppEntry));
            for (int i = 0; i < count; ++i)
            {
                // Advances by the marshaled struct size. If that size were 24, entry 2 would be
                // read at entries + 48. ToInt64 keeps the address arithmetic from being cut to 32
                // bits on 64-bit processes.
                IntPtr curEntry = new IntPtr(entries.ToInt64() + (appEntrySize * i));
                POPS_SAppEntry entry =
                    (POPS_SAppEntry)Marshal.PtrToStructure(curEntry, typeof(POPS_SAppEntry));
                App curApp = new App();
                curApp.id = Marshal.PtrToStringAnsi(entry.appId);
                curApp.type = Marshal.PtrToStringAnsi(entry.appType);
                // Any nonzero byte counts as owned, not only 1.
                curApp.owned = entry.owned != 0;
                rval.Add(curApp);
            }
            return rval;
        }

        /*** Social ***/

        // SetResourceSuffix
        public void SocialSetResourceSuffix(string resourceSuffix)
        {
            // Synchronous pass-through with no task registration and no completion callback, like
            // SocialDisconnect and SocialSetXMPPLogLevel below.
            POPS_SocialSetResourceSuffix(ctx, resourceSuffix);
        }

        // Connect
        public IAsyncResult BeginSocialConnect()
        {
            PopsApiAsyncResult res = new PopsApiAsyncResult();
            // Completion goes to _SocialCallback. EndSocialConnect reads the stored result as
            // bool, so that handler must store a bool on success.
            IntPtr taskId = PushTask(res);
            POPS_SocialConnect(ctx, taskId, _SocialCallback);
            return res;
        }

        public bool EndSocialConnect(IAsyncResult res)
        {
            return EndGenericAsyncCall<bool>(res);
        }

        // Disconnect
        public void SocialDisconnect()
        {
            POPS_SocialDisconnect(ctx);
        }

        // Set XMPP log level.
        public void SocialSetXMPPLogLevel(SocialXMPPLogLevel logLevel)
        {
            POPS_SocialSetXMPPLogLevel(ctx, logLevel);
        }

        // SocialListenStatus
        private static int SocialListenStatusCallbackWrapper
            (IntPtr context, IntPtr callbackId, ref SocialListenStatusResult result)
        {
            // Finds the user delegate registered under callbackId by SocialListenStatus and hands
            // it only the connection status.
            SocialListenStatusCallbackDelegate toInvoke = SocialListenStatusCallbacks.Get(callbackId);
            int invokeResult = toInvoke(result._eSocialConnectionStatus);
            // A return of 0 from the user delegate removes its registration, and the same value is
            // returned to native code. Any nonzero return keeps the delegate registered for the
            // next status event.
            if (invokeResult == 0)
            {
                SocialListenStatusCallbacks.Pop(callbackId);
            }
            return invokeResult;
        }

        public void SocialListenStatus(SocialListenStatusCallbackDelegate callback)
        {
            // Each call registers a separate id, so several status listeners can be active at
            // once, each removed on its own when it returns 0.
            IntPtr callbackId = SocialListenStatusCallbacks.Push(callback);
            POPS_SocialListenStatus(ctx, callbackId, _SocialListenStatusCallback);
        }
        
        // SocialAddFriend
        public IAsyncResult BeginSocialAddFriend(string friendId)
        {
            PopsApiAsyncResult res = new PopsApiAsyncResult();
            IntPtr taskId = PushTask(res);
            POPS_SocialAddFriend(ctx, friendId, taskId, _SocialAddFriendCallback);
            return res;
        }

        public bool EndSocialAddFriend(IAsyncResult res)
        {
            return EndGenericAsyncCall<bool>(res);
        }

        private static void SocialAddFriendCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SSocialAddFriendResult result)
        {
            // Friend add, remove, respond and outgoing-request removal all follow the same
            // pattern: a success value of exactly 1 stores true, and anything else stores an
            // ApplicationException with the native message.
            PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);
            if (result._Success == 1)
            {
                res.Result = true;
            }
            else
            {
                string msg = Marshal.PtrToStringAnsi(result._pMessage);
                ApplicationException ex = new ApplicationException(msg);
                res.Result = ex;
            }
            res.SetCompleted();
        }

        // SocialRemoveFriend
        public IAsyncResult BeginSocialRemoveFriend(string friendId)
        {
            PopsApiAsyncResult res = new PopsApiAsyncResult();
            IntPtr taskId = PushTask(res);
            POPS_SocialRemoveFriend(ctx, friendId, taskId, _SocialRemoveFriendCallback);
            return res;
        }

        public bool EndSocialRemoveFriend(IAsyncResult res)
        {
            return EndGenericAsyncCall<bool>(res);
        }

        private static void SocialRemoveFriendCallbackImpl(IntPtr ctx,
            IntPtr taskId,
            ref POPS_SSocialRemoveFriendResult result)
        {
            PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);
            if (result._Success == 1)
            {
                res.Result = true;
            }
            else
            {
                string msg = Marshal.PtrToStringAnsi(result._pMessage);
                ApplicationException ex = new ApplicationException(msg);
                res.Result = ex;
            }
            res.SetCompleted();
        }

        // SocialRespondToFriendRequest
        public IAsyncResult BeginSocialRespondToFriendRequest(string friendId, bool confirm)
        {
            PopsApiAsyncResult res = new PopsApiAsyncResult();
            IntPtr taskId = PushTask(res);
            POPS_SocialRespondToFriendRequest(ctx, friendId, confirm, taskId, _SocialRespondToFriendRequestCallback);
            return res;
        }

        public bool EndSocialRespondToFriendRequest(IAsyncResult res)
        {
            return EndGenericAsyncCall<bool>(res);
        }

        private static void SocialRespondToFriendRequestCallbackImpl(IntPtr ctx,
            IntPtr taskId,
            ref POPS_SSocialRespondToFriendRequestResult result)
        {
            PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);
            if (result._Success == 1)
            {
                res.Result = true;
            }
            else
            {
                string msg = Marshal.PtrToStringAnsi(result._pMessage);
                ApplicationException ex = new ApplicationException(msg);
                res.Result = ex;
            }
            res.SetCompleted();
        }

        // SocialRemoveOutgoingFriendRequest
        private void SocialRemoveOutgoingFriendRequestCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SSocialRemoveOutgoingFriendRequestResult result)
        {
            // Unlike the other handlers, this one is an instance method, so the delegate created
            // in the constructor is bound to this wrapper object.
            PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);
            if (result._Success == 1)
            {
                res.Result = true;
            }
            else
            {
                string msg = Marshal.PtrToStringAnsi(result._pMessage);
                ApplicationException ex = new ApplicationException(msg);
                res.Result = ex;
            }
            res.SetCompleted();
        }

        public IAsyncResult BeginSocialRemoveOutgoingFriendRequest(string friendId)
        {
            PopsApiAsyncResult res = new PopsApiAsyncResult();
            IntPtr taskId = PushTask(res);
            POPS_SocialRemoveOutgoingFriendRequest(ctx, friendId, taskId,
                                                        _SocialRemoveOutgoingFriendRequestCallback);
            return res;
        }

        public bool EndSocialRemoveOutgoingFriendRequest(IAsyncResult res)
        {
            return EndGenericAsyncCall<bool>(res);
        }

        // Get/process open friend requests
        private static FriendRequest IntToExtFriendRequest(POPS_SFriendRequest toConvert)
        {
            // Turns a native friend request with fixed-size byte buffers into a managed
            // FriendRequest, with each string decoded only up to its first zero byte.
            FriendRequest retVal = new FriendRequest();

            int nameIndex = 0;
            int emailIndex = 0;

            // Stops at the first zero byte or at POPS_MAX_NAME. For example, a buffer starting
            // with bytes for "ab" followed by 0 gives a length of 2; a buffer with no zero byte is
            // decoded whole.
            while (nameIndex < POPS_MAX_NAME && toConvert._UserId[nameIndex] != '\0')
            {
                ++nameIndex;
            }

            // Measures _Username the same way, independently of _UserId.
            while (emailIndex < POPS_MAX_NAME && toConvert._Username[emailIndex] != '\0')
            {
                ++emailIndex;
            }

            // enc.GetString decodes only the counted bytes, so the zero padding after the
            // terminator is never part of the string.
            retVal.UserId = enc.GetString(toConvert._UserId, 0, nameIndex);
            retVal.Username = enc.GetString(toConvert._Username, 0, emailIndex);
            retVal.Type = toConvert.Type;

            return retVal;
        }

        public IAsyncResult BeginGetOpenFriendRequests()
        {
            PopsApiAsyncResult res = new PopsApiAsyncResult();
            IntPtr taskId = PushTask(res);
            POPS_SocialGetOpenFriendRequests(ctx, taskId, _SocialGetOpenFriendRequestsCallback);
            return res;
        }

        public ICollection<FriendRequest> EndGetOpenFriendRequests(IAsyncResult res)
        {
            return EndGenericAsyncCall<ICollection<FriendRequest>>(res);
        }

        /// <summary>
        /// The parameter order, with result before the entries, must match the
        /// SocialGetOpenFriendRequestsCallback delegate signature that native code calls; the
        /// friends-list handler takes its parameters in a different order.
        /// </summary>
        private static void SocialGetOpenFriendRequestsCallbackImpl(IntPtr ctx, IntPtr taskId,
                                                                   ref POPS_SSocialGetOpenFriendRequestsResult result,
                                                                   IntPtr pEntries, int nEntriesCount)
        {
            PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);
            if (result._Success == 1)
            {
                // The native array is copied into managed structs first and then mapped one by one
                // through IntToExtFriendRequest. The array is stored as Result and read as
                // ICollection<FriendRequest>, which arrays implement.
                POPS_SFriendRequest[] friendRequests = PtrToArrayOfStructs<POPS_SFriendRequest>
                    (pEntries, nEntriesCount);
                FriendRequest[] convertedRequests =
                            Map< POPS_SFriendRequest, FriendRequest >(friendRequests, IntToExtFriendRequest);

                res.Result = convertedRequests;
            }
            else
            {
                res.Result = new ApplicationException(Marshal.PtrToStringAnsi(result._pMessage));
            }
            res.SetCompleted();
        }

        // GetFriendsList
        private static FriendsListEntry IntToExtFriendsListEntry(POPS_SFriendsListEntry toConvert)
        {
            // Same conversion as IntToExtFriendRequest, but without a Type field: each buffer is
            // decoded up to its first zero byte or POPS_MAX_NAME bytes.
            FriendsListEntry retVal = new FriendsListEntry();

            int nameIndex = 0;
            int emailIndex = 0;
            
            while (nameIndex < POPS_MAX_NAME && toConvert._UserId[nameIndex] != '\0')
            {
                ++nameIndex;
            }

            while (emailIndex < POPS_MAX_NAME && toConvert._Username[emailIndex] != '\0')
            {
                ++emailIndex;
            }

            retVal.UserId = enc.GetString(toConvert._UserId, 0, nameIndex);
            retVal.Username = enc.GetString(toConvert._Username, 0, emailIndex);

            return retVal;
        }

        public IAsyncResult BeginSocialGetFriendsList()
        {
            PopsApiAsyncResult res = new PopsApiAsyncResult();
            IntPtr taskId = PushTask(res);
            POPS_SocialGetFriendsList(ctx, taskId, _SocialGetFriendsListCallback);
            return res;
        }

        public ICollection<FriendsListEntry> EndSocialGetFriendsList(IAsyncResult res)
        {
            return EndGenericAsyncCall<ICollection<FriendsListEntry>>(res);
        }

        /// <summary>
        /// Here the entries come before result, matching the SocialGetFriendsListCallback
        /// signature; the converted entries become an array that EndSocialGetFriendsList returns as
        /// an ICollection.
        /// </summary>
        private static void SocialGetFriendsListCallbackImpl(IntPtr ctx, IntPtr taskId,
                                                            IntPtr pEntries, int nEntriesCount,
                                                            ref POPS_SSocialGetFriendsListResult result)
        {
            PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);
            if (result._Success == 1)
            {
                POPS_SFriendsListEntry[] friendEntries =
                        PtrToArrayOfStructs<POPS_SFriendsListEntry>
                            (pEntries, nEntriesCount);
                FriendsListEntry[] convertedFriendEntries =
                        Map< POPS_SFriendsListEntry, FriendsListEntry >
                            (friendEntries, IntToExtFriendsListEntry);

                res.Result = convertedFriendEntries;
            }
            else
            {
                res.Result = new ApplicationException(Marshal.PtrToStringAnsi(result._pMessage));
            }
            res.SetCompleted();
        }

        // SocialJoinRoom
        private static void SocialJoinRoomCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SSocialJoinRoomResult result)
        {
            PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);
            if (result._Success == 1)
            {
                // On success the stored Result is the room name from the native result, copied
                // into a managed string, and EndSocialJoinRoom returns it as a string.
                res.Result = Marshal.PtrToStringAnsi(result._pRoomName);
            }
            else
            {
                string msg = Marshal.PtrToStringAnsi(result._pMessage);
                ApplicationException ex = new ApplicationException(msg);
                res.Result = ex;
            }
            res.SetCompleted();
        }

        /// <summary>
        /// Pairs with EndSocialJoinRoom, even though the names differ.
        /// </summary>
        public IAsyncResult BeginSocialJoinRoomConnect(string roomName, string nickName)
        {
            PopsApiAsyncResult res = new PopsApiAsyncResult();
            IntPtr taskId = PushTask(res);
            POPS_SocialJoinRoom(ctx, roomName, nickName, taskId, _SocialJoinRoomCallback);
            return res;
        }

        public string EndSocialJoinRoom(IAsyncResult res)
        {
            return EndGenericAsyncCall<string>(res);
        }

        // SocialLeaveRoom
        private static void SocialLeaveRoomCallbackImpl
            (IntPtr ctx, IntPtr taskId, ref POPS_SSocialLeaveRoomResult result)
        {
            PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);
            if (result._Success == 1)
            {
                // Leaving works like joining: the room name from the native result is the success
                // value that EndSocialLeaveRoom reads.
                res.Result = Marshal.PtrToStringAnsi(result._pRoomName);
            }
            else
            {
                string msg = Marshal.PtrToStringAnsi(result._pMessage);
                ApplicationException ex = new ApplicationException(msg);
                res.Result = ex;
            }
            res.SetCompleted();
        }


        public IAsyncResult BeginSocialLeaveRoomConnect(string roomName)
        {
            PopsApiAsyncResult res = new PopsApiAsyncResult();
            IntPtr taskId = PushTask(res);
            POPS_SocialLeaveRoom(ctx, roomName, taskId, _SocialLeaveRoomCallback);
            return res;
        }

        public string EndSocialLeaveRoom(IAsyncResult res)
        {
            return EndGenericAsyncCall<string>(res);
        }

        // Receive Messages
        private static int SocialListenMessagesCallbackWrapper(IntPtr context,IntPtr callbackId, ref POPS_SSocialListenMessagesResult result)
        {
            // Every string field is copied into managed strings before the user delegate runs, so
            // the delegate gets plain strings rather than native pointers; _pType is copied as it
            // is.
            SocialListenMessagesResult toPass = new SocialListenMessagesResult();
            toPass._pType = result._pType;
            toPass._pFromGUID = Marshal.PtrToStringAnsi(result._pFromGUID);
            toPass._pFromNickname = Marshal.PtrToStringAnsi(result._pFromNickname);
            toPass._pRoomName = Marshal.PtrToStringAnsi(result._pRoomName);
            toPass._pMessage = Marshal.PtrToStringAnsi(result._pMessage);
            toPass._pDelay= Marshal.PtrToStringAnsi(result._pDelay);

            // The lookup and the rule that 0 removes the registration work as in
            // SocialListenStatusCallbackWrapper, but each message listener has its own id from
            // SocialListenMessagesCallbacks.
            SocialListenMessagesCallbackDelegate toInvoke = SocialListenMessagesCallbacks.Get(callbackId);
            int invokeResult = toInvoke(toPass);
            if (invokeResult == 0)
            {
                SocialListenMessagesCallbacks.Pop(callbackId);
            }
            return invokeResult;
        }

        public void SocialListenMessages(SocialListenMessagesCallbackDelegate callback)
        {
            // The callbackId comes back in every message callback, which is how the wrapper finds
            // this delegate among several registered listeners.
            IntPtr callbackId = SocialListenMessagesCallbacks.Push(callback);
            POPS_SocialListenMessages(ctx, callbackId, _SocialListenMessagesCallback);
        }
    }
}
