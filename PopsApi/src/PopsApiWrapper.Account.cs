using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using ptr = System.IntPtr;
using uptr = System.UIntPtr;
using u32 = System.UInt32;
using u16 = System.UInt16;
using u8 = System.Byte;
using i32 = System.Int32;
using i16 = System.Int16;
using i8 = System.SByte;
using f32 = System.Single;
using f64 = System.Double;


namespace PopsApi {

    public partial class PopsApiWrapper : IDisposable {

        // AccountCreate

        /// <summary>
        /// Creates a new account with email confirmation.
        /// Arguments email and password are mandatory, languageCode and countryCode are optional.
        /// If one of the parameters is not valid for the creation procedure, callback status is POPSA_ERROR
        /// Note that no data is provided see AccountCreateShadow endpoint for creating accounts only with device-id.
        /// </summary>
        /// <param name="email">valid email (max. 256 chars)</param>
        /// <param name="password">valid password (max. 64 chars)</param>
        /// <param name="languageCode">language code in ISO 639-2 format, e.g. "en-gb", "de-de", undefined in case of empty</param>
        /// <param name="countryCode">country code in ISO 3166-1 alpha-2 format, e.g. "GLOBAL", "DE", undefined in case of empty</param>
        /// <param name="dateOfBirth">date of birth, the current date is used if not provided</param>
        /// <param name="source">source of the account creation, can be e.g. steam, web, etc.</param>
        /// <param name="referer">domain where the account creation was initiated from</param>
        /// <param name="sourceService"> microservice where the account creation was initiated from (e.g. shop)</param>
        /// <param name="campaign">campaign from where the user arrived at where the account was created</param>
        /// <param name="medium">medium from where the user arrived at where the account was created</param>
        /// <param name="channel">channel from where the user arrived at where the account was created</param>        
        /// <param name="firstName"></param>
        /// <param name="lastName"></param>
        /// <param name="addressLine1"></param>
        /// <param name="addressLine2"></param>
        /// <param name="city"></param>
        /// <param name="state"></param>
        /// <param name="zipCode"></param>
        /// <param name="phone"></param>
        /// <param name="emailTemplate">the template email to use if user has to verify their email</param>
        /// <param name="landingUrl">the landing url the user will be redirected to after verification</param>        
        /// <param name="refererAccount">tracking account id to track referrers on account creations and logins</param>        
        /// <param name="marketingPermission">user consents to receive marketing emails from the partner the account is created for</param>
        /// <param name="newsletterGroups">IDs of specific newsletter groups a user may subscribe to. This Parameter may remain undefined.</param>
        /// <returns></returns>
        public IAsyncResult BeginAccountCreate(
            string email,
            string password,
            string languageCode = null,
            string countryCode = null,
            DateTime? dateOfBirth = null,
            string source = null,
            string referer = null,
            string sourceService = null,
            string campaign = null,
            string medium = null,
            string channel = null,
            string firstName = null,
            string lastName = null,
            string addressLine1 = null,
            string addressLine2 = null,
            string city = null,
            string state = null,
            string zipCode = null,
            string phone = null,
            string emailTemplate = null,
            string landingUrl = null,
            string refererAccount = null,
            bool marketingPermission = false,
            List<string> newsletterGroups = null
            ) {

            // Each Begin* call registers its async result under a task id before calling native
            // code, and the matching callback pops it by that id. The push must come first, since
            // a callback that completes synchronously still has to find the result.
            var _res = new PopsApiAsyncResult();

            var _taskId = PushTask(_res);

            POPS_SCreateAccountDesc _desc = new POPS_SCreateAccountDesc();

            _desc._Email = makeArray(email, POPS_MAX_NAME);
            _desc._Password = makeArray(password, POPS_MAX_NAME);
            _desc._Language = makeArray(languageCode, POPS_MAX_NAME);
            _desc._Country = makeArray(countryCode, POPS_MAX_NAME);
            // A missing date of birth falls back to the local current date, formatted as
            // year-month-day. For example, a call made on 5 March of year 2020 sends "2020-03-05".
            _desc._DateOfBirth = makeArray(dateOfBirth.GetValueOrDefault(DateTime.Now).ToString("yyyy-MM-dd"), POPS_MAX_NAME);
            _desc._Source = makeArray(source, POPS_MAX_NAME);
            _desc._Referer = makeArray(referer, POPS_MAX_NAME);
            _desc._SourceService = makeArray(sourceService, POPS_MAX_NAME);
            _desc._Campaign = makeArray(campaign, POPS_MAX_NAME);
            _desc._Medium = makeArray(medium, POPS_MAX_NAME);
            _desc._Channel = makeArray(channel, POPS_MAX_NAME);
            _desc._FirstName = makeArray(firstName, POPS_MAX_NAME);
            _desc._LastName = makeArray(lastName, POPS_MAX_NAME);
            _desc._AddressLine1 = makeArray(addressLine1, POPS_MAX_NAME);
            _desc._AddressLine2 = makeArray(addressLine2, POPS_MAX_NAME);
            _desc._City = makeArray(city, POPS_MAX_NAME);
            _desc._State = makeArray(state, POPS_MAX_NAME);
            _desc._ZipCode = makeArray(zipCode, POPS_MAX_NAME);
            _desc._Phone = makeArray(phone, POPS_MAX_NAME);
            _desc._EmailTemplate = makeArray(emailTemplate, POPS_MAX_NAME);
            _desc._LandingUrl = makeArray(landingUrl, POPS_MAX_NAME);
            _desc._RefererAccount = makeArray(refererAccount, POPS_MAX_NAME);

            var _a = new PopsAllocator();

            _desc._MarketingPermission = (byte)(marketingPermission ? 1 : 0);
            // Newsletter groups are only sent when marketing permission is granted. If the list is
            // null or permission is false, the count is zero and the pointer is null, even when
            // groups were passed.
            if (newsletterGroups == null || marketingPermission == false) {
                _desc._NewsletterGroupsCount = 0;
                _desc._NewsletterGroups = new ptr(0);
            } else {
                // This builds a native array of char pointers, one pointer-sized slot per group,
                // each slot pointing to an ANSI copy of that group's string. With 3 groups on a
                // 64-bit process, the block is 3 * 8 = 24 bytes, and slot i sits at base + i * 8.
                var _ggCount = newsletterGroups.Count;
                _desc._NewsletterGroupsCount = _ggCount;
                var _ptrSize = Marshal.SizeOf(typeof(ptr));
                var _ptrGG = _a.AllocHGlobal(_ggCount * _ptrSize);

                for (int i = 0; i < _ggCount; ++i) {
                    var _ggStr = _a.StringToHGlobalAnsi(newsletterGroups[i]);
                    var _ptrLocation = new ptr(_ptrGG.ToInt64() + (i * _ptrSize));
                    Marshal.WriteIntPtr(_ptrLocation, _ggStr);
                }

                _desc._NewsletterGroups = _ptrGG;
            }

            // The allocator's strings and pointer block only live until Free on the next line. The
            // native call therefore has to read or copy the newsletter data before it returns, and
            // cannot keep the pointers for the later callback.
            POPS_AccountCreate(ctx, ref _desc, _taskId, _AccountCreateCallback);
            _a.Free();
            return _res;
        }

        public bool EndAccountCreate(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }

        /// <summary>
        /// This runs on whatever thread the native library uses for callbacks. A success flag of 1
        /// completes the result with true. Any other value completes it with an exception built
        /// from the native message, which EndGenericAsyncCall presumably raises to the caller.
        /// </summary>
        static void AccountCreateCallbackImpl(ptr ctx, ptr taskId, ref POPS_SAccountCreateResult result) {

            // PopTask removes the pending entry, so each task id must be completed exactly once. A
            // second callback for the same id would have nothing to pop.
            var _res = (PopsApiAsyncResult)PopTask(taskId);

            if (result._Success == 1) {

                _res.Result = true;

            } else {

                var _str = Marshal.PtrToStringAnsi(result._pMessage);

                var _ex = new ApplicationException(_str);

                _res.Result = _ex;
            }

            _res.SetCompleted();
        }

        // AccountLogin

        /// <summary>
        /// Logs in with an account via emailaddress and password
        /// </summary>
        /// <param name="userName">registered email address (max. 256 chars)</param>
        /// <param name="password">valid password (max. 64 chars)</param>
        /// <returns></returns>
        public IAsyncResult BeginAccountLogin(
            string userName,
            string password
            ) {

            // Strings passed directly to the P/Invoke call are marshalled by the declaration of
            // POPS_AccountLogIn. Unlike the descriptor methods, they are not truncated to
            // POPS_MAX_NAME here.
            var _res = new PopsApiAsyncResult();
            ptr _taskId = PushTask(_res);
            POPS_AccountLogIn(ctx, userName, password, _taskId, _AccountLoginCallback);

            return _res;
        }

        public bool EndAccountLogin(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }

        /// <summary>
        /// Logs in with a temporary authToken retrieved by a previous session via AuthTokenRetrieve
        /// </summary>
        /// <param name="authToken"></param>
        /// <returns></returns>
        public IAsyncResult BeginAccountLoginWithAuthToken(
            string authToken
            ) {

            // This shares the password login callback, so the End method yields only true or an
            // error, and no token is returned.
            var _res = new PopsApiAsyncResult();
            ptr _taskId = PushTask(_res);
            POPS_AccountLogInWithAuthToken(ctx, authToken, _taskId, _AccountLoginCallback);

            return _res;
        }

        public bool EndAccountLoginWithAuthToken(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }

        // AccountIsOnline

        /// <summary>
        /// Connection check (for periodic checks between 5 and 30 mins recommended)
        /// </summary>
        /// <returns></returns>
        static void AccountIsOnlineCallbackImpl(ptr ctx, ptr taskId, ref POPS_SAccountIsOnlineResult result) {

            var _res = (PopsApiAsyncResult)PopTask(taskId);

            if (result._Success == 1) {

                _res.Result = true;

            } else {

                var _str = Marshal.PtrToStringAnsi(result._pMessage);

                var _ex = new ApplicationException(_str);

                _res.Result = _ex;
            }

            _res.SetCompleted();
        }

        public IAsyncResult BeginAccountIsOnline() {

            var _res = new PopsApiAsyncResult();
            ptr _taskId = PushTask(_res);
            POPS_AccountIsOnline(ctx, _taskId, _AccountIsOnlineCallback);
            return _res;
        }

        public bool EndAccountIsOnline(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }

        // AccountLoginSteamTicket

        /// <summary>
        /// Login with an already connected steam account with steam ticket as parameter
        /// </summary>
        /// <param name="appId">the whitelisted steam app id (known to the backend)</param>
        /// <param name="authTicket">a steam authentication ticket (retrieved by SteamGetAuthSessionTicket)</param>
        /// <returns></returns>
        public IAsyncResult BeginAccountLoginSteamTicket(
            string appId,
            string authTicket
            ) {

            // Steam ticket, Twitch and shadow logins all complete through the common login
            // callback.
            var _res = new PopsApiAsyncResult();

            var _taskId = PushTask(_res);

            POPS_AccountLogInSteamTicket(ctx, appId, authTicket, _taskId, _AccountLoginCallback);

            return _res;
        }

        public bool EndAccountLoginSteamTicket(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }

        /// <summary>
        /// This is the shared completion handler for every login variant: password, auth token,
        /// Steam ticket, Twitch and shadow.
        /// </summary>
        static void AccountLoginCallbackImpl(ptr ctx, ptr taskId, ref POPS_SAccountLoginResult result) {

            var _res = (PopsApiAsyncResult)PopTask(taskId);

            if (result._Success == 1) {

                _res.Result = true;

            } else {

                var _str = Marshal.PtrToStringAnsi(result._pMessage);

                var _ex = new ApplicationException(_str);

                _res.Result = _ex;
            }

            _res.SetCompleted();
        }

        /// <summary>
        /// Login with an already connected twitch account with twitch access token as parameter
        /// </summary>
        /// <param name="accessToken">twitch access token</param>
        /// <param name="clientId">client id of the game</param>
        /// <returns></returns>
        public IAsyncResult BeginAccountLoginTwitch(
            string accessToken,
            string clientId
            ) {

            var _res = new PopsApiAsyncResult();

            var _taskId = PushTask(_res);

            POPS_AccountLogInTwitch(ctx, accessToken, clientId, _taskId, _AccountLoginCallback);

            return _res;
        }

        public bool EndAccountLoginTwitch(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }

        /// <summary>
        /// Login with a shadow account (uses device id)
        /// </summary>
        /// <param name="deviceId">unique ID of the device</param>
        /// <param name="idType">type of device id, e.g. steam or android</param>
        /// <returns></returns>
        public IAsyncResult BeginAccountLoginShadow(
            string deviceId,
            string idType
            ) {

            var _res = new PopsApiAsyncResult();

            var _taskId = PushTask(_res);

            POPS_AccountLogInShadow(ctx, deviceId, idType, _taskId, _AccountLoginCallback);

            return _res;
        }

        public bool EndAccountLoginShadow(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }

        /// <summary>
        /// Connects an existing Steam account with the currently logged in account.
        /// </summary>
        /// <param name="appId">Steam application identifier</param>
        /// <param name="authTicket">account authentication ticket</param>
        /// <returns></returns>
        public IAsyncResult BeginAccountConnectAccountSteam(
            string appId,
            string authTicket
            ) {

            // Connect and disconnect operations for Steam and Twitch all complete through the
            // shared connect callback.
            var _res = new PopsApiAsyncResult();

            var _taskId = PushTask(_res);

            POPS_AccountConnectAccountSteam(ctx, appId, authTicket, _taskId, _AccountConnectCallback);

            return _res;
        }

        public bool EndAccountConnectAccountSteam(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }

        /// <summary>
        ///  Removes a connection between a connected account and the currrently logged in account.
        /// </summary>
        /// <returns></returns>
        public IAsyncResult BeginAccountDisconnectAccountSteam() {

            var _res = new PopsApiAsyncResult();

            var _taskId = PushTask(_res);

            POPS_AccountDisconnectAccountSteam(ctx, _taskId, _AccountConnectCallback);

            return _res;
        }

        public bool EndAccountDisconnectAccountSteam(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }

        /// <summary>
        ///  Removes a connection between a connected account and the currrently logged in account using STEAM authentication.
        /// </summary>
        /// <returns></returns>
        public IAsyncResult BeginAccountDisconnectAccountSteamTicket(string appId,
            string authTicket
            ) {

            var _res = new PopsApiAsyncResult();

            var _taskId = PushTask(_res);

            POPS_AccountDisconnectAccountSteamTicket(ctx, appId, authTicket, _taskId, _AccountConnectCallback);

            return _res;
        }

        public bool EndAccountDisconnectAccountSteamTicket(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }


        /// <summary>
        /// Connects an existing Twitch account with the currently logged in account.
        /// </summary>
        /// <param name="accessToken">twitch access token</param>
        /// <param name="clientId">client id of the game</param>
        /// <returns></returns>
        public IAsyncResult BeginAccountConnectAccountTwitch(
            string accessToken,
            string clientId
            ) {

            var _res = new PopsApiAsyncResult();

            var _taskId = PushTask(_res);

            POPS_AccountConnectAccountTwitch(ctx, accessToken, clientId, _taskId, _AccountConnectCallback);

            return _res;
        }

        public bool EndAccountConnectAccountTwitch(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }

        /// <summary>
        ///  Removes a connection between a connected account and the currrently logged in account.
        /// </summary>
        /// <returns></returns>
        public IAsyncResult BeginAccountDisconnectAccountTwitch(
            string accessToken,
            string clientId
            ) {

            var _res = new PopsApiAsyncResult();

            var _taskId = PushTask(_res);

            POPS_AccountDisconnectAccountTwitch(ctx, accessToken, clientId, _taskId, _AccountConnectCallback);

            return _res;
        }

        public bool EndAccountDisconnectAccountTwitch(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }


        /// <summary>
        /// This callback takes the login result struct layout for all connect and disconnect calls.
        /// Native code must hand over a structure with a compatible layout.
        /// </summary>
        static void AccountConnectCallbackImpl(ptr ctx, ptr taskId, ref POPS_SAccountLoginResult result) {

            var _res = (PopsApiAsyncResult)PopTask(taskId);

            if (result._Success == 1) {

                _res.Result = true;

            } else {

                var _str = Marshal.PtrToStringAnsi(result._pMessage);

                var _ex = new ApplicationException(_str);

                _res.Result = _ex;
            }

            _res.SetCompleted();
        }

        // TokenRetrieve

        /// <summary>
        /// Retrieves the account guid of the logged in session
        /// </summary>
        /// <returns></returns>
        public string AccountGuidRetrieve() {

            // The native getter writes a null-terminated ANSI string into a fixed 1024-byte
            // buffer. The string is copied into managed memory before the buffer is freed. An
            // empty string means there is no session, and that is turned into an exception.
            var _a = new PopsAllocator();
            ptr _ptr = _a.AllocHGlobal(1024); 
            POPS_AccountGetGuid(ctx, _ptr);
            string _str = Marshal.PtrToStringAnsi(_ptr);
            _a.Free();

            if (string.IsNullOrEmpty(_str)) {
                throw new ApplicationException("Guid retrieve failed. No valid session token available. User not logged in.");
            }

            return _str;
        }

        /// <summary>
        /// This follows the same pattern as the guid retrieval. The current session token is copied
        /// out of a 1024-byte native buffer, and an empty result throws, so callers must catch the
        /// exception when logged out.
        /// </summary>
        public string AuthTokenRetrieve() {

            var _a = new PopsAllocator();
            ptr _ptr = _a.AllocHGlobal(1024); 
            POPS_TokenRetrieveCurrent(ctx, _ptr);
            string _str = Marshal.PtrToStringAnsi(_ptr);
            _a.Free();

            if (string.IsNullOrEmpty(_str)) {
                throw new ApplicationException("Token retrieve failed. No valid session token available. User not logged in.");
            }

            return _str;
        }

        /// <summary>
        /// Retrieve the trust level of the internally stored session auth token. This is useful to validate if a session/account is viable to access sensitive informations 
        /// </summary>
        public int AuthTrustLevelRetrieve()
        {
            // This is a synchronous call that returns the native trust level unchanged. No range
            // is checked here.
            return POPS_TrustLevelRetrieveCurrent(ctx);
        }

        /// <summary>
        /// Removes the login token after successful logout
        /// </summary>
        public void AuthTokenRemove() {
            // This only clears the locally stored token, with no server round trip. Use
            // BeginAuthTokenInvalidate to invalidate the token server-side.
            POPS_RemoveLoginToken(ctx);
        }

        static void InvalidateLoginTokenCallbackImpl(ptr ctx, ptr taskId, ref POPS_SInvalidateLoginTokenResult result) {

            var _res = (PopsApiAsyncResult)PopTask(taskId);

            if (result._Success == 1) {

                _res.Result = true;

            } else {

                var _str = Marshal.PtrToStringAnsi(result._pMessage);

                var _ex = new ApplicationException(_str);

                _res.Result = _ex;
            }

            _res.SetCompleted();
        }

        public IAsyncResult BeginAuthTokenInvalidate() {

            var _res = new PopsApiAsyncResult();
            ptr _taskId = PushTask(_res);
            POPS_InvalidateLoginToken(ctx, _taskId, _InvalidateLoginTokenCallback);

            return _res;
        }

        public bool EndAuthTokenInvalidate(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }


        // Account details

        /// <summary>
        /// Retrieve account and account details 
        /// </summary>
        public IAsyncResult BeginAccountGetDetails() {

            var _res = new PopsApiAsyncResult();
            ptr _taskId = PushTask(_res);
            POPS_AccountGetDetails(ctx, _taskId, _AccountGetDetailsCallback);

            return _res;
        }

        public AccountGetDetailsResult EndAccountGetDetails(IAsyncResult res)
        {
            return EndGenericAsyncCall<AccountGetDetailsResult>(res);
        }

        // Event called when the library has retrieved account and account details
        static void AccountGetDetailsImpl(ptr ctx, ptr taskId, ref POPS_SAccountGetDetailsResult result) {

            // On success, the two native pointers are dereferenced into structs and every string
            // is copied out during the callback. The native memory is not touched after it
            // returns.
            var _res = (PopsApiAsyncResult)PopTask(taskId);

            if (result._Success == 1) { 

                // This relies on AccountGetDetailsResult creating its Account and AccountDetails
                // members. Otherwise the assignments below would throw inside the callback.
                AccountGetDetailsResult details = new AccountGetDetailsResult();

                POPS_SAccountGetDetailsAccount _account = (POPS_SAccountGetDetailsAccount)Marshal.PtrToStructure(result._pAccount, typeof(POPS_SAccountGetDetailsAccount));
                POPS_SAccountGetDetailsAccountDetails _accountDetails = (POPS_SAccountGetDetailsAccountDetails)Marshal.PtrToStructure(result._pAccountDetails, typeof(POPS_SAccountGetDetailsAccountDetails));

                details.Account.Email = Marshal.PtrToStringAnsi(_account._pEmail);
                // This is a byte flag, and only the value 1 counts as verified.
                details.Account.IsEmailVerified = _account._pIsEmailVerified == 1;
                details.Account.CreationDate = Marshal.PtrToStringAnsi(_account._pCreationDate);
                details.Account.Referer = Marshal.PtrToStringAnsi(_account._pReferer);
                details.Account.Source = Marshal.PtrToStringAnsi(_account._pSource);

                details.AccountDetails.FirstName = Marshal.PtrToStringAnsi(_accountDetails._pFirstName);
                details.AccountDetails.LastName = Marshal.PtrToStringAnsi(_accountDetails._pLastName);
                details.AccountDetails.AddressLine1 = Marshal.PtrToStringAnsi(_accountDetails._pAddressLine1);
                details.AccountDetails.AddressLine2 = Marshal.PtrToStringAnsi(_accountDetails._pAddressLine2);
                details.AccountDetails.City = Marshal.PtrToStringAnsi(_accountDetails._pCity);
                details.AccountDetails.State = Marshal.PtrToStringAnsi(_accountDetails._pState);
                details.AccountDetails.ZipCode = Marshal.PtrToStringAnsi(_accountDetails._pZipCode);
                details.AccountDetails.Country = Marshal.PtrToStringAnsi(_accountDetails._pCountry);
                details.AccountDetails.Phone = Marshal.PtrToStringAnsi(_accountDetails._pPhone);
                details.AccountDetails.Language = Marshal.PtrToStringAnsi(_accountDetails._pLanguage);
                details.AccountDetails.DateOfBirth = Marshal.PtrToStringAnsi(_accountDetails._pDateOfBirth);

                _res.Result = details;

            } else {

                // The error path differs from the other callbacks in building the exception
                // inline. The outcome is the same.
                _res.Result = new ApplicationException(Marshal.PtrToStringAnsi(result._pMessage));

            }

            _res.SetCompleted();
        }

        /// <summary>
        /// Sends a password reset email to the given account's email address if email exists
        /// Use /account/resetpassword_meta to check if reset can be sent for this account
        /// </summary>
        public IAsyncResult BeginAccountResetPassword(string email, string templateName) {
             
            var _res = new PopsApiAsyncResult();
            ptr _taskId = PushTask(_res);
            POPS_AccountResetPassword(ctx, email, templateName, _taskId, _AccountResetPasswordCallback);

            return _res;
        }

        public bool EndAccountResetPassword(IAsyncResult res)
        {
            return EndGenericAsyncCall<bool> (res);
        }

        // Event called when the library has finished the password reset request
        static void AccountResetPasswordImpl(ptr ctx, ptr taskId, ref POPS_SAccountResetPasswordResult result) {

            var _res = (PopsApiAsyncResult)PopTask(taskId);
    
            if (result._Success == 1) {

                _res.Result = true;

            } else {
                var _ex = new ApplicationException(Marshal.PtrToStringAnsi(result._pMessage));

                _res.Result = _ex;
            }

            _res.SetCompleted();
        }
        

        /// <summary>
        /// This completes with a collection of Connection objects copied from the native entry
        /// array.
        /// </summary>
        public IAsyncResult BeginAccountConnections() {
            var _res = new PopsApiAsyncResult();
            ptr _taskId = PushTask(_res);
            POPS_AccountConnections(ctx, _taskId, _AccountConnectionsCallback);

            return _res;
        }

        public ICollection<Connection> EndAccountConnections(IAsyncResult res) {
            return EndGenericAsyncCall<ICollection<Connection>>(res);
        }

        // Event called when the library has retrieved account connections
        static void AccountConnectionsImpl(ptr ctx, ptr taskId, ptr pEntries, int nEntriesCount, ref POPS_SAccountConnectionsResult result) {

            var _res = (PopsApiAsyncResult)PopTask(taskId);

            if (result.success == 1) {

                // Entries are copied while still inside the callback, because pEntries points into
                // native memory that belongs to the caller.
                _res.Result = IntPtrToConnectionList(pEntries, nEntriesCount);

            } else {

                Log("Account connections failed with message: " + Marshal.PtrToStringAnsi(result.message));

                ApplicationException _ex = new ApplicationException(Marshal.PtrToStringAnsi(result.message));

                _res.Result = _ex;

            }

            _res.SetCompleted();
        }

        /// <summary>
        /// This walks a contiguous native array of POPS_SConnectionEntry structs, using the
        /// marshalled struct size as the stride. For example, with a 48-byte entry, entry 2 sits at
        /// entries + 96. A count of zero or less yields an empty list without reading the pointer.
        /// </summary>
        static ICollection<Connection> IntPtrToConnectionList(ptr entries, int count) {
            List<Connection> _list = new List<Connection>();

            int _size = Marshal.SizeOf(typeof(POPS_SConnectionEntry));

            for (int i = 0; i < count; ++i) {
                var _ptr = new ptr(entries.ToInt64() + _size * i);
                var _entry = (POPS_SConnectionEntry)Marshal.PtrToStructure(_ptr, typeof(POPS_SConnectionEntry));

                Connection _connection = new Connection();
                // Null string pointers become null fields on the Connection object.
                _connection.AccountId = Marshal.PtrToStringAnsi(_entry._pAccountId);
                _connection.Universe = Marshal.PtrToStringAnsi(_entry._pUniverse);
                _connection.UserId = Marshal.PtrToStringAnsi(_entry._pUserId);
                _connection.Timestamp = Marshal.PtrToStringAnsi(_entry._pTimestamp);
                _connection.Token = Marshal.PtrToStringAnsi(_entry._pToken);
                _connection.TokenExpiration = Marshal.PtrToStringAnsi(_entry._pTokenExpiration);

                _list.Add(_connection);
            }

            return _list;
        }

        // AccountCreateShadow

        /// <summary>
        /// Creates a new Shadow Account with a Device as unique identifier, in contrast to creation by an account with email and password.
        /// If a device is already registered, this method will fail and return a state POPS_SAccountCreateResult = 0.
        /// If a device is not registered, a new account is created.
        /// Use the method AccountLoginShadow to login with a new or existing shadow account by using its device id.
        /// This endpoint is only supported with activated email verification! If verification is deactivated, requests will always return 
        /// a positive result and a fake account object (userId: '-1') so user enumeration is not possible.
        /// Test existence of account by logging in.
        /// </summary>
        /// <param name="deviceId">unique identifier of the device (max. 64 chars)</param>
        /// <param name="idType">type of identifier (e.g. android-id, device-id, ios-id, mac-address)</param>
        /// <param name="sourceService"> microservice where the account creation was initiated from (e.g. shop)</param>
        /// <returns></returns>
        public IAsyncResult BeginAccountCreateShadow(
            string deviceId,
            string idType,
            string sourceService = null
            ) {

            // The shadow account descriptor holds only fixed-size char arrays, so no allocator or
            // cleanup is needed. Creation completes through the same callback as a normal account
            // creation, and the result is true or an error.
            var _res = new PopsApiAsyncResult();

            var _taskId = PushTask(_res);

            POPS_SCreateShadowAccountDesc _desc = new POPS_SCreateShadowAccountDesc();

            _desc._DeviceId = makeArray(deviceId, POPS_MAX_NAME);
            _desc._IdType = makeArray(idType, POPS_MAX_NAME);
            _desc._SourceService = makeArray(sourceService, POPS_MAX_NAME);

            POPS_AccountCreateShadow(ctx, ref _desc, _taskId, _AccountCreateCallback);

            return _res;
        }

        public bool EndAccountCreateShadow(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }

        // AccountAddCredentials

        /// <summary>
        /// Adds email and password combination to an existing shadow account with device id as unique identifier.
        /// The email address will receive a verification link which needs to be used in order to activate the email/password combination.
        /// After this, the email and password combination can be used to login.
        /// With the device id used at registration, the account can no longer be accessed via the shadow account login.
        /// Login fails if email address is unverified.
        /// If email service is deactivated, no verification link will be sent and the email address will be immediately considered verified.
        /// This API is identity relevant so can just be used by originated host.
        /// Is only valid if session is logged in and the session is based by a shadow login session.
        /// </summary>
        /// <param name="email">valid email (max. 256 chars)</param>
        /// <param name="password">valid password (max. 64 chars)</param>
        /// <param name="emailTemplate">the template email to use if user has to verify their email</param>
        /// <param name="landingUrl">the landing url the user will be redirected to after verification</param>        
        /// <param name="marketingPermission">user consents to receive marketing emails from the partner the account is created for</param>
        /// <param name="newsletterGroups">IDs of specific newsletter groups a user may subscribe to. This Parameter may remain undefined.</param>
        /// <returns></returns>
        public IAsyncResult BeginAccountAddCredentials(
            string email,
            string password,
            string emailTemplate = null,
            string landingUrl = null,
            bool marketingPermission = false,
            List<string> newsletterGroups = null
            ) {

            var _res = new PopsApiAsyncResult();

            var _taskId = PushTask(_res);

            POPS_SAccountAddCredentialsDesc _desc = new POPS_SAccountAddCredentialsDesc();

            _desc._Email = makeArray(email, POPS_MAX_NAME);
            _desc._Password = makeArray(password, POPS_MAX_NAME);
            _desc._EmailTemplate = makeArray(emailTemplate, POPS_MAX_NAME);
            _desc._LandingUrl = makeArray(landingUrl, POPS_MAX_NAME);

            // The newsletter handling matches account creation. Groups are only sent with
            // marketing permission, and the native memory is freed right after the native call
            // returns.
            var _a = new PopsAllocator();

            // Convert.ToByte gives 1 for true and 0 for false, the same encoding as the explicit
            // ternary used in BeginAccountCreate.
            _desc._MarketingPermission = Convert.ToByte(marketingPermission);
            if (newsletterGroups == null || marketingPermission == false) {
                _desc._NewsletterGroupsCount = 0;
                _desc._NewsletterGroups = new ptr(0);
            } else {
                var _ggCount = newsletterGroups.Count;
                _desc._NewsletterGroupsCount = _ggCount;
                var _ptrSize = Marshal.SizeOf(typeof(ptr));
                var _ptrGG = _a.AllocHGlobal(_ggCount * _ptrSize);
                for (int i = 0; i < _ggCount; ++i) {
                    var _ggStr = _a.StringToHGlobalAnsi(newsletterGroups[i]);
                    var _ptrLocation = new ptr(_ptrGG.ToInt64() + (i * _ptrSize));
                    Marshal.WriteIntPtr(_ptrLocation, _ggStr);
                }
                _desc._NewsletterGroups = _ptrGG;
            }

            // The native side must consume the newsletter pointers during this call, because Free
            // runs immediately afterwards.
            POPS_AccountAddCredentials(ctx, ref _desc, _taskId, _AccountAddCredentialsCallback);
            _a.Free();

            return _res;
        }

        public bool EndAccountAddCredentials(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }

        static void AccountAddCredentialsCallbackImpl(ptr ctx, ptr taskId, ref POPS_SAccountAddCredentialsResult result) {

            var _res = (PopsApiAsyncResult)PopTask(taskId);

            if (result._Success == 1) {

                _res.Result = true;

            } else {

                var _str = Marshal.PtrToStringAnsi(result._pMessage);

                var _ex = new ApplicationException(_str);

                _res.Result = _ex;
            }

            _res.SetCompleted();
        }

        // AccountAddEmail

        /// <summary>
        /// Adds an email address to an existing shadow account with device id as unique identifier.
        /// The email address will receive a verification link which needs to be used in order to activate the email address.
        /// After this, the owner is able to change the password and use the email address for registration or password reset.
        /// Identity relevant so can just be used by originated host.
        /// Valid only if session is logged in and the session is based by a shadow login session.
        /// </summary>
        /// <param name="email">valid email (max. 256 chars)</param>
        /// <param name="emailTemplate">the template email to use if user has to verify their email</param>
        /// <param name="landingUrl">the landing url the user will be redirected to after verification</param>        
        /// <param name="marketingPermission">user consents to receive marketing emails from the partner the account is created for</param>
        /// <param name="newsletterGroups">IDs of specific newsletter groups a user may subscribe to. This Parameter may remain undefined.</param>
        /// <returns></returns>
        public IAsyncResult BeginAccountAddEmail(
            string email,
            string emailTemplate = null,
            string landingUrl = null,
            bool marketingPermission = false,
            List<string> newsletterGroups = null
            ) {

            var _res = new PopsApiAsyncResult();

            var _taskId = PushTask(_res);

            POPS_SAccountAddEmailDesc _desc = new POPS_SAccountAddEmailDesc();

            _desc._Email = makeArray(email, POPS_MAX_NAME);
            _desc._EmailTemplate = makeArray(emailTemplate, POPS_MAX_NAME);
            _desc._LandingUrl = makeArray(landingUrl, POPS_MAX_NAME);

            var _a = new PopsAllocator();

            // This follows the same rules as in the add-credentials method: zero groups and a null
            // pointer unless permission is granted and a list is given.
            _desc._MarketingPermission = Convert.ToByte(marketingPermission);
            if (newsletterGroups == null || marketingPermission == false) {
                _desc._NewsletterGroupsCount = 0;
                _desc._NewsletterGroups = new ptr(0);
            } else {
                var _ggCount = newsletterGroups.Count;
                _desc._NewsletterGroupsCount = _ggCount;
                var _ptrSize = Marshal.SizeOf(typeof(ptr));
                var _ptrGG = _a.AllocHGlobal(_ggCount * _ptrSize);
                for (int i = 0; i < _ggCount; ++i) {
                    var _ggStr = _a.StringToHGlobalAnsi(newsletterGroups[i]);
                    var _ptrLocation = new ptr(_ptrGG.ToInt64() + (i * _ptrSize));
                    Marshal.WriteIntPtr(_ptrLocation, _ggStr);
                }
                _desc._NewsletterGroups = _ptrGG;
            }

            // The native data allocated above is released right after this call returns.
            POPS_AccountAddEmail(ctx, ref _desc, _taskId, _AccountAddEmailCallback);
            _a.Free();

            return _res;
        }

        public bool EndAccountAddEmail(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }

        static void AccountAddEmailCallbackImpl(ptr ctx, ptr taskId, ref POPS_SAccountAddEmailResult result) {

            var _res = (PopsApiAsyncResult)PopTask(taskId);

            if (result._Success == 1) {

                _res.Result = true;

            } else {

                var _str = Marshal.PtrToStringAnsi(result._pMessage);

                var _ex = new ApplicationException(_str);

                _res.Result = _ex;
            }

            _res.SetCompleted();
        }


        // AccountMergeShadow

        static void AccountMergeShadowCallbackImpl(ptr ctx, ptr taskId, ref POPS_SAccountMergeShadowResult result) {
            var _res = (PopsApiAsyncResult)PopTask(taskId);

            if (result._Success == 1) {                
                // On success, this completes with the merge task id string, which is later passed
                // to BeginAccountGetMergeStatus. It does not complete with true.
                _res.Result = Marshal.PtrToStringAnsi(result._pTaskId);
            } else {
                var _str = Marshal.PtrToStringAnsi(result._pMessage);
                var _ex = new ApplicationException(_str);
                _res.Result = _ex;
            }

            _res.SetCompleted();
        }

        /// <summary>
        /// Merges a given shadow account by delivering its DeviceId and DeviceIdType
        /// Requires a shadow account session logged in, which will vanish after merging.
        /// Existing and logged in account will continue to exist ans stay active.
        /// Use AccountPerformMerge in a secondary step to start the merge process, this will submit state to processing at the backend. Use AccountMergeShadow and provide shadow login information
        /// </summary>
        /// <param name="shadowDeviceId">device id of the shadow account</param>
        /// <param name="shadowIdType">device id type of the shadow account</param>
        /// <returns></returns>
        public IAsyncResult BeginAccountMergeShadow(string shadowDeviceId, string shadowIdType) {
            var _res = new PopsApiAsyncResult();

            var _taskId = PushTask(_res);

            // The shadow credentials are copied into fixed-length arrays inside the struct that is
            // passed by reference, so no native allocation outlives the call.
            POPS_SAccountShadowCredentials _desc = new POPS_SAccountShadowCredentials();
            _desc._pDeviceId = makeArray(shadowDeviceId, POPS_MAX_NAME);
            _desc._pIdType = makeArray(shadowIdType, POPS_MAX_NAME);

            POPS_AccountMergeShadow(ctx, ref _desc, _taskId, _AccountMergeShadowCallback);

            return _res;
        }

        public string EndAccountMergeShadow(IAsyncResult res) {
            return EndGenericAsyncCall<string>(res);
        }


        // AccountGetMergeStatus

        static void AccountGetMergeStatusCallbackImpl(ptr ctx, ptr taskId, ref POPS_SAccountGetMergeStatusResult result) {
            PopsApiAsyncResult _res = (PopsApiAsyncResult)PopTask(taskId);

            if (result._Success == 1) {
                // Status and message are returned as the raw strings from the service, and they
                // are not parsed here.
                AccountGetMergeStatusResult state = new AccountGetMergeStatusResult();

                state.Status = Marshal.PtrToStringAnsi(result._pStatus);
                state.StatusMessage = Marshal.PtrToStringAnsi(result._pStatusMessage);                

                _res.Result = state;
            } else {
                string _str = Marshal.PtrToStringAnsi(result._pMessage);
                var _ex = new ApplicationException(_str);
                _res.Result = _ex;
            }

            _res.SetCompleted();
        }

        /// <summary>
        /// This endpoint gets the current state of a tracked MergeTask.
        /// An outstanding merge needs to be submitted by using the AccountPerformMerge endpoint.
        /// </summary>
        /// <param name="mergeTaskId">id of the merge process to check</param>
        public IAsyncResult BeginAccountGetMergeStatus( string mergeTaskId ) {
            PopsApiAsyncResult _res = new PopsApiAsyncResult();

            var _taskId = PushTask(_res);

            // The mergeTaskId is the string returned by EndAccountMergeShadow.
            POPS_AccountGetMergeStatus(ctx, mergeTaskId, _taskId, _AccountGetMergeStatusCallback);

            return _res;
        }

        public AccountGetMergeStatusResult EndAccountGetMergeStatus( IAsyncResult res ) {
            return EndGenericAsyncCall<AccountGetMergeStatusResult>(res);
        }

        // AccountUpdateDetails

        static void AccountUpdateDetailsCallbackImpl(ptr ctx, ptr taskId, ref POPS_SAccountUpdateDetailsResult result) {

            var _res = (PopsApiAsyncResult)PopTask(taskId);

            if (result._Success == 1) {

                _res.Result = true;

            } else {
                var _str = Marshal.PtrToStringAnsi(result._pMessage);

                var _ex = new ApplicationException(_str);

                _res.Result = _ex;
            }

            _res.SetCompleted();
        }


        /// <summary>
        /// Updates the current account details. At least 1 detail should be provided and all details are updated. It is recommended to send the full set of details including the previously retrieved data.
        /// This API is identity relevant so can just be used by originated host.
        /// </summary>
        public IAsyncResult BeginAccountUpdateDetails(
            string firstName    = null,
            string lastName     = null,
            string addressLine1 = null,
            string addressLine2 = null,
            string city         = null,
            string state        = null,
            string zipCode      = null,
            string country      = null,
            string phone        = null,
            string language     = null,
            string dateOfBirth  = null
            ) {

            var _res = new PopsApiAsyncResult();            

            // A task id is pushed even when validation fails below. In that case the entry is
            // popped there, because no native call is made.
            var _taskId = PushTask(_res);

            // At least one field must be non-null. An empty string counts as provided. The service
            // updates all details, so any field left null is sent as an empty array, which may
            // overwrite stored data.
            if(firstName == null && lastName == null && addressLine1 == null && addressLine2 == null && city == null && state == null && zipCode == null
                && country == null && phone == null && language == null && dateOfBirth == null) {
                    // This fails synchronously by completing the result with an exception at once,
                    // so End* raises it just as it does for server errors.
                    PopTask(_taskId);
                    _res.Result = new ApplicationException("No values set, at least one detail must be provided to update");
                    _res.SetCompleted();

                    return _res;

            }

            POPS_SAccountUpdateDetailsDesc _desc = new POPS_SAccountUpdateDetailsDesc();
            _desc._pFirstName    = makeArray(firstName,    POPS_MAX_NAME);
            _desc._pLastName     = makeArray(lastName,     POPS_MAX_NAME);
            _desc._pAddressLine1 = makeArray(addressLine1, POPS_MAX_NAME);
            _desc._pAddressLine2 = makeArray(addressLine2, POPS_MAX_NAME);
            _desc._pCity         = makeArray(city,         POPS_MAX_NAME);
            _desc._pState        = makeArray(state,        POPS_MAX_NAME);
            _desc._pZipCode      = makeArray(zipCode,      POPS_MAX_NAME);
            _desc._pCountry      = makeArray(country,      POPS_MAX_NAME);
            _desc._pPhone        = makeArray(phone,        POPS_MAX_NAME);
            _desc._pLanguage     = makeArray(language,     POPS_MAX_NAME);
            _desc._pDateOfBirth  = makeArray(dateOfBirth,  POPS_MAX_NAME);

            POPS_AccountUpdateDetails(ctx, ref _desc, _taskId, _AccountUpdateDetailsCallback);

            return _res;
        }

        public bool EndAccountUpdateDetails(IAsyncResult res) {
            return EndGenericAsyncCall<bool>(res);
        }

        // AchievementsSend

        static void AchievementsSendCallbackImpl(ptr ctx, ptr taskId, ref POPS_SAchievementsResult result) {
            var _res = (PopsApiAsyncResult)PopTask(taskId);

            // The achievements result uses lowercase success and message fields, a different
            // layout from the account result structs.
            if (result.success == 1) {
                _res.Result = true;
            } else {
                string _str = Marshal.PtrToStringAnsi(result.message);

                ApplicationException _ex = new ApplicationException(_str);

                _res.Result = _ex;
            }

            _res.SetCompleted();
        }
    }
}
