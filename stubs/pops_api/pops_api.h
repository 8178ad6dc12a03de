/* pops_api.h -- stand-in for the header of the native online-services library pops_api: the surface
   expected by PopsApi.PopsApiWrapper (LP64, cdecl). Implemented by the other files in this folder. */
#ifndef POPS_API_H
#define POPS_API_H
#include <stdint.h>

#define POPS_MAX_NAME 256
#define POPS_TELEMETRY_KEYVALUE_SIZE 128
#define POPS_TOKEN_BUFFER_SIZE 1024   /* size of the buffers given to POPS_AccountGetGuid / POPS_TokenRetrieveCurrent */

/* ---- enums: all passed as 32-bit ints ---- */
typedef int32_t POPS_EInventoryCategory;        /* 0 ALL, 1 ITEMS, 2 BULKITEMS, 3 STORAGE, 4 TIMEDITEMS */
typedef int32_t POPS_EFileOrigin;               /* 0 BEGINNING, 1 CURRENT, 2 END */
typedef int32_t POPS_ESocialXMPPLogLevel;       /* 0 None, 1 Debug, 2 Info, 3 Warning, 4 Error */
typedef int32_t POPS_ESocialPresenceAvailability; /* 0 Available, 1 Away, 2 Unavailable, 3 DoNotDisturb, 4 Offline */
typedef int32_t POPS_ESocialMessageType;        /* 0 Normal, 1 Room, 2 Whisper */
typedef int32_t POPS_ESocialFriendRequestType;  /* 0 Ingoing, 1 Outgoing */
typedef int32_t POPS_ESocialConnectionStatus;   /* 0 Connect, 1 Disconnect, 2 Fail */
typedef int32_t POPS_ESocialFriendListUpdatesType; /* 0 FriendRequest, 1 Reload */

/* ---- lifecycle ---- */
typedef void (*POPS_LogCallback)(void* userData, void* ctx, const char* message);
typedef struct POPS_SConfig {
    char     _GameName[256];      /*    0 */
    char     _GameVersion[256];   /*  256 */
    char     _UserName[256];      /*  512 */
    char     _Password[256];      /*  768 */
    char     _Universe[256];      /* 1024 */
    char     _UniverseID[256];    /* 1280 */
    POPS_LogCallback logger;      /* 1536 */
    void*    _pUserData;          /* 1544 */
    uint8_t  _SandboxEnabled;     /* 1552 */
    uint8_t  _TelemetryEnabled;   /* 1553 */
    int32_t  _RetryAttempts;      /* 1556 */
    uint8_t  _TestmodeEnabled;    /* 1560 */
    uint8_t  _AnonymousEnabled;   /* 1561 */
} POPS_SConfig;                   /* 1568 */

typedef void*    (*POPS_FileOpenFn)(const char* filename, const char* mode);
typedef uint64_t (*POPS_FileReadFn)(void* destBuf, uint64_t size, uint64_t count, void* file);
typedef uint64_t (*POPS_FileWriteFn)(const void* srcBuf, uint64_t size, uint64_t count, void* file);
typedef int32_t  (*POPS_FileSeekFn)(void* file, uint64_t offset, POPS_EFileOrigin origin);
typedef uint64_t (*POPS_FileTellFn)(void* file);
typedef int32_t  (*POPS_FileCloseFn)(void* file);
typedef struct POPS_SFileIO {
    POPS_FileOpenFn  _FileOpen;   /*  0 */
    POPS_FileReadFn  _FileRead;   /*  8 */
    POPS_FileWriteFn _FileWrite;  /* 16 */
    POPS_FileSeekFn  _FileSeek;   /* 24 */
    POPS_FileTellFn  _FileTell;   /* 32 */
    POPS_FileCloseFn _FileClose;  /* 40 */
} POPS_SFileIO;                   /* 48 */

/* The common result shape {message pointer, 1-byte success flag}: 16 bytes, _Success at +8. */
#define POPS_MS_RESULT(NAME) typedef struct NAME { const char* _pMessage; uint8_t _Success; } NAME
POPS_MS_RESULT(POPS_SAccountCreateResult);
POPS_MS_RESULT(POPS_SAccountLoginResult);          /* also used by every connect/disconnect callback */
POPS_MS_RESULT(POPS_SAccountConnectResult);        /* declared in C#, never used */
POPS_MS_RESULT(POPS_SAccountIsOnlineResult);
POPS_MS_RESULT(POPS_SInvalidateLoginTokenResult);
POPS_MS_RESULT(POPS_SAccountResetPasswordResult);
POPS_MS_RESULT(POPS_SAccountAddCredentialsResult);
POPS_MS_RESULT(POPS_SAccountAddEmailResult);
POPS_MS_RESULT(POPS_SAccountUpdateDetailsResult);
POPS_MS_RESULT(POPS_SLegalSetViewedResult);
POPS_MS_RESULT(POPS_SModsInstallModResult);
POPS_MS_RESULT(POPS_SModsUninstallModResult);
POPS_MS_RESULT(POPS_SModsEnableModResult);
POPS_MS_RESULT(POPS_SModsDisableModResult);
POPS_MS_RESULT(POPS_SModsRemoveFileResult);
POPS_MS_RESULT(POPS_SModsReportResult);
POPS_MS_RESULT(POPS_SGameProfileResult);
POPS_MS_RESULT(POPS_SIndexingDeletionResult);
POPS_MS_RESULT(POPS_SInventoryResult);
POPS_MS_RESULT(POPS_SKVStorageReadResult);
POPS_MS_RESULT(POPS_SNewsletterResult);
POPS_MS_RESULT(POPS_SSocialResult);
POPS_MS_RESULT(POPS_SSocialAddFriendResult);
POPS_MS_RESULT(POPS_SSocialRemoveFriendResult);
POPS_MS_RESULT(POPS_SSocialRespondToFriendRequestResult);
POPS_MS_RESULT(POPS_SSocialRemoveOutgoingFriendRequestResult);
POPS_MS_RESULT(POPS_SSocialGetOpenFriendRequestsResult);
POPS_MS_RESULT(POPS_SSocialGetFriendsListResult);
/* Same shape, lower-case field names in C#: */
typedef struct POPS_SAccountConnectionsResult { const char* message; uint8_t success; } POPS_SAccountConnectionsResult;
typedef struct POPS_SAchievementsResult { const char* message; uint8_t success; } POPS_SAchievementsResult;
typedef struct POPS_SAppStatsResult { const char* message; uint8_t success; } POPS_SAppStatsResult;
typedef struct POPS_SAppGetChildrenResult { const char* message; uint8_t success; } POPS_SAppGetChildrenResult;
/* Same shape but C# declares _pMessage as `string`: the runtime free()s this pointer after the
   callback and stores a fresh malloc'd copy -> must be malloc'd (or NULL), free the new value after. */
typedef struct POPS_SKVStorageResult { char* _pMessage; uint8_t _Success; } POPS_SKVStorageResult;

/* ---- account ---- */
typedef struct POPS_SCreateAccountDesc {
    char _Email[256]; char _Password[256]; char _Source[256]; char _Referer[256];          /*    0,  256,  512,  768 */
    char _SourceService[256]; char _Campaign[256]; char _Medium[256]; char _Channel[256];  /* 1024, 1280, 1536, 1792 */
    char _Language[256]; char _Country[256]; char _DateOfBirth[256]; char _FirstName[256]; /* 2048, 2304, 2560, 2816 */
    char _LastName[256]; char _AddressLine1[256]; char _AddressLine2[256]; char _City[256];/* 3072, 3328, 3584, 3840 */
    char _State[256]; char _ZipCode[256]; char _Phone[256]; char _EmailTemplate[256];     /* 4096, 4352, 4608, 4864 */
    char _LandingUrl[256]; char _RefererAccount[256];                                     /* 5120, 5376 */
    uint8_t            _MarketingPermission;    /* 5632 */
    const char* const* _NewsletterGroups;       /* 5640  array of char*, or NULL */
    int32_t            _NewsletterGroupsCount;  /* 5648 */
} POPS_SCreateAccountDesc;                      /* 5656 */
typedef struct POPS_SCreateShadowAccountDesc { char _DeviceId[256]; char _IdType[256]; char _SourceService[256]; } POPS_SCreateShadowAccountDesc; /* 768 */
typedef struct POPS_SAccountAddCredentialsDesc {
    char _Email[256]; char _Password[256]; char _EmailTemplate[256]; char _LandingUrl[256];
    uint8_t _MarketingPermission;               /* 1024 */
    const char* const* _NewsletterGroups;       /* 1032 */
    int32_t _NewsletterGroupsCount;             /* 1040 */
} POPS_SAccountAddCredentialsDesc;              /* 1048 */
typedef struct POPS_SAccountAddEmailDesc {
    char _Email[256]; char _EmailTemplate[256]; char _LandingUrl[256];
    uint8_t _MarketingPermission;               /* 768 */
    const char* const* _NewsletterGroups;       /* 776 */
    int32_t _NewsletterGroupsCount;             /* 784 */
} POPS_SAccountAddEmailDesc;                    /* 792 */
typedef struct POPS_SAccountShadowCredentials { char _pDeviceId[256]; char _pIdType[256]; } POPS_SAccountShadowCredentials; /* 512 */
typedef struct POPS_SAccountUpdateDetailsDesc {
    char _pFirstName[256]; char _pLastName[256]; char _pAddressLine1[256]; char _pAddressLine2[256];
    char _pCity[256]; char _pState[256]; char _pZipCode[256]; char _pCountry[256];
    char _pPhone[256]; char _pLanguage[256]; char _pDateOfBirth[256];
} POPS_SAccountUpdateDetailsDesc;               /* 2816 */
typedef struct POPS_SAccountGetDetailsAccount {
    const char* _pEmail; uint8_t _pIsEmailVerified; /* +8, a byte despite the name */
    const char* _pCreationDate; const char* _pReferer; const char* _pSource;
} POPS_SAccountGetDetailsAccount;               /* 40 */
typedef struct POPS_SAccountGetDetailsAccountDetails {
    const char* _pFirstName; const char* _pLastName; const char* _pAddressLine1; const char* _pAddressLine2;
    const char* _pCity; const char* _pState; const char* _pZipCode; const char* _pCountry;
    const char* _pPhone; const char* _pLanguage; const char* _pDateOfBirth;
} POPS_SAccountGetDetailsAccountDetails;        /* 88 */
typedef struct POPS_SAccountGetDetailsResult {
    const char* _pMessage; uint8_t _Success;
    const POPS_SAccountGetDetailsAccount* _pAccount;               /* 16, must be non-NULL on success */
    const POPS_SAccountGetDetailsAccountDetails* _pAccountDetails; /* 24, must be non-NULL on success */
} POPS_SAccountGetDetailsResult;                /* 32 */
typedef struct POPS_SAccountGetMergeStatusResult { const char* _pStatus; const char* _pStatusMessage; const char* _pMessage; uint8_t _Success; } POPS_SAccountGetMergeStatusResult; /* 32, _Success at 24 */
typedef struct POPS_SAccountMergeShadowResult { const char* _pTaskId; const char* _pMessage; uint8_t _Success; } POPS_SAccountMergeShadowResult; /* 24, _Success at 16 */
typedef struct POPS_SConnectionEntry {
    const char* _pAccountId; const char* _pUniverse; const char* _pUserId;
    const char* _pTimestamp; const char* _pToken; const char* _pTokenExpiration;
} POPS_SConnectionEntry;                        /* 48 */

typedef void (*POPS_AccountCreateCallback)(void* ctx, void* userData, POPS_SAccountCreateResult* result);
typedef void (*POPS_AccountLoginCallback)(void* ctx, void* userData, POPS_SAccountLoginResult* result);
typedef void (*POPS_AccountConnectCallback)(void* ctx, void* userData, POPS_SAccountLoginResult* result);
typedef void (*POPS_AccountIsOnlineCallback)(void* ctx, void* userData, POPS_SAccountIsOnlineResult* result);
typedef void (*POPS_InvalidateLoginTokenCallback)(void* ctx, void* userData, POPS_SInvalidateLoginTokenResult* result);
typedef void (*POPS_AccountGetDetailsCallback)(void* ctx, void* userData, POPS_SAccountGetDetailsResult* result);
typedef void (*POPS_AccountResetPasswordCallback)(void* ctx, void* userData, POPS_SAccountResetPasswordResult* result);
typedef void (*POPS_AccountConnectionsCallback)(void* ctx, void* userData, const POPS_SConnectionEntry* pEntries, int32_t nEntriesCount, POPS_SAccountConnectionsResult* result);
typedef void (*POPS_AccountAddCredentialsCallback)(void* ctx, void* userData, POPS_SAccountAddCredentialsResult* result);
typedef void (*POPS_AccountAddEmailCallback)(void* ctx, void* userData, POPS_SAccountAddEmailResult* result);
typedef void (*POPS_AccountMergeShadowCallback)(void* ctx, void* userData, POPS_SAccountMergeShadowResult* result);
typedef void (*POPS_AccountGetMergeStatusCallback)(void* ctx, void* userData, POPS_SAccountGetMergeStatusResult* result);
typedef void (*POPS_AccountUpdateDetailsCallback)(void* ctx, void* userData, POPS_SAccountUpdateDetailsResult* result);

/* ---- achievements ---- */
typedef struct POPS_SAchievementsSendEntry { const char* id; int32_t progress; uint8_t achieved; } POPS_SAchievementsSendEntry; /* 16: id 0, progress 8, achieved 12 */
typedef struct POPS_SAchievementsGetResultEntry {
    uint8_t  success;                 /*    0 */
    char     guid[256];               /*    1 */
    char     name[256];               /*  257 */
    const char* const* languages;     /*  520  parallel arrays of languageCount char* */
    const char* const* descriptions;  /*  528 */
    const char* const* titles;        /*  536 */
    uint32_t languageCount;           /*  544 */
    uint8_t  hidden;                  /*  548 */
    const uint8_t* imageDataCompleted;/*  552  NEVER NULL, even when size is 0 */
    uint64_t imageDataCompletedSize;  /*  560 */
    const uint8_t* imageDataIncomplete;/* 568  NEVER NULL, even when size is 0 */
    uint64_t imageDataIncompleteSize; /*  576 */
    uint8_t  achieved;                /*  584 */
    int32_t  progress;                /*  588 */
    char     dateAchieved[256];       /*  592 */
    char     dateUpdated[256];        /*  848 */
} POPS_SAchievementsGetResultEntry;   /* 1104 */
typedef struct POPS_SAchievementsListResultEntry { char guid[256]; char name[256]; } POPS_SAchievementsListResultEntry; /* 512 */
typedef void (*POPS_AchievementsSendCallback)(void* ctx, void* userData, POPS_SAchievementsResult* result);
typedef void (*POPS_AchievementsStoreToDiskCallback)(void* ctx, void* userData, POPS_SAchievementsResult* result);
/* NOTE the argument order: entries and count come BEFORE userData. */
typedef void (*POPS_AchievementsGetCallback)(void* ctx, const POPS_SAchievementsGetResultEntry* pEntries, int32_t nEntriesCount, void* userData, POPS_SAchievementsResult* result);
typedef void (*POPS_AchievementsListCallback)(void* ctx, const POPS_SAchievementsListResultEntry* pEntries, int32_t nEntriesCount, void* userData, POPS_SAchievementsResult* result);

/* ---- app stats ---- */
typedef struct POPS_SAppStatsEntry { const char* key; int32_t value; } POPS_SAppStatsEntry; /* 16 */
typedef struct POPS_SAppStatsChangeResultEntry { int32_t success; /* 4-byte BOOL */ const char* key; const char* errorMessage; const char* errorCode; } POPS_SAppStatsChangeResultEntry; /* 32 */
typedef struct POPS_SAppStatsGetResultEntry { int32_t success; /* 4-byte BOOL */ const char* key; int32_t value; const char* errorMessage; const char* errorCode; } POPS_SAppStatsGetResultEntry; /* 40: key 8, value 16, errorMessage 24, errorCode 32 */
typedef void (*POPS_AppStatsCallback)(void* ctx, void* userData, const POPS_SAppStatsChangeResultEntry* pEntries, int32_t nEntriesCount, POPS_SAppStatsResult* result);
typedef void (*POPS_AppStatsGetCallback)(void* ctx, void* userData, const POPS_SAppStatsGetResultEntry* pEntries, int32_t nEntriesCount, POPS_SAppStatsResult* result);

/* ---- feed ---- */
typedef struct POPS_SFeedItem64 { const char* _pKey; int32_t _Type; /* 0 text, else number */ const char* _pString; double _nNumber; } POPS_SFeedItem64; /* 32 */
typedef struct POPS_SFeedEntry64 { int32_t _nItemCount; const POPS_SFeedItem64* _pItems; } POPS_SFeedEntry64; /* 16 */
typedef void (*POPS_FeedCallback)(void* ctx, void* userData, const POPS_SFeedEntry64* feedEntries, int32_t noOfEntries);

/* ---- file storage ---- */
typedef struct POPS_SFileStorageResult { const char* _pMessage; uint8_t _Success; const char* _pEtag; } POPS_SFileStorageResult; /* 24 */
typedef struct POPS_SFileEntry { const char* pPath; uint64_t nSize; const char* pModified; const char* pEtag; } POPS_SFileEntry; /* 32 */
typedef void (*POPS_FileStorageSaveCallback)(void* ctx, void* userData, POPS_SFileStorageResult* result);
typedef void (*POPS_FileStorageReadCallback)(void* ctx, void* userData, POPS_SFileStorageResult* result);
typedef void (*POPS_FileStorageDeleteCallback)(void* ctx, void* userData, POPS_SFileStorageResult* result);
typedef void (*POPS_FileStorageListCallback)(void* ctx, void* userData, const POPS_SFileEntry* entries, int32_t nEntries);

/* ---- legal ---- */
typedef struct POPS_SLegalGetDocumentResult { const char* _pMessage; uint8_t _Success; const char* _pTitle; const char* _pType; const char* _pRaw; const char* _pLanguage; const char* _pUrl; } POPS_SLegalGetDocumentResult; /* 56 */
typedef struct POPS_SLegalGetDocumentsListEntry { const char* _pTitle; const char* _pType; } POPS_SLegalGetDocumentsListEntry; /* 16 */
typedef struct POPS_SLegalGetDocumentsListResult { const char* _pMessage; uint8_t _Success; const POPS_SLegalGetDocumentsListEntry* _pEntries; int32_t _nEntriesCount; } POPS_SLegalGetDocumentsListResult; /* 32 */
typedef struct POPS_SLegalGetViewedResult { const char* _pMessage; uint8_t _Success; const char* const* _pDocumentsViewed; int32_t _nDocumentsViewedCount; } POPS_SLegalGetViewedResult; /* 32 */
typedef void (*POPS_LegalGetDocumentCallback)(void* ctx, void* userData, POPS_SLegalGetDocumentResult* result);
typedef void (*POPS_LegalGetDocumentsListCallback)(void* ctx, void* userData, POPS_SLegalGetDocumentsListResult* result);
typedef void (*POPS_LegalGetViewedCallback)(void* ctx, void* userData, POPS_SLegalGetViewedResult* result);
typedef void (*POPS_LegalSetViewedCallback)(void* ctx, void* userData, POPS_SLegalSetViewedResult* result);

/* ---- mods ---- */
typedef struct POPS_SModsMetaDataValue { const char* _String; int32_t _Integer; int32_t _Type; /* 0 string, else integer */ } POPS_SModsMetaDataValue; /* 16 (a struct, not a union) */
typedef struct POPS_SModsKeyValue { const char* _Key; POPS_SModsMetaDataValue _Value; } POPS_SModsKeyValue; /* 24 */
typedef struct POPS_SModsCountDesc { const char* _Query; const char* _Author; const char* _RequiredVersion; const char* const* _Tags; int32_t _TagCount; } POPS_SModsCountDesc; /* 40 */
typedef struct POPS_SModsCountResult { const char* _pMessage; uint8_t _Success; int32_t _Count; } POPS_SModsCountResult; /* 16, _Count at 12 */
typedef struct POPS_SModsSearchDesc { const char* _Query; const char* _Author; const char* _RequiredVersion; const char* _SortBy; const char* _OrderBy; const char* const* _Tags; int32_t _TagCount; int32_t _Page; int32_t _PageSize; } POPS_SModsSearchDesc; /* 64: tags 40, count 48, page 52, pageSize 56 */
typedef struct POPS_SModsSearchEntry {
    int32_t _ModID;                 /*   0 */
    const char* _Name;              /*   8 */
    const char* _DisplayName;       /*  16 */
    const char* _ShortDescription;  /*  24 */
    const char* _DisplayImagePath;  /*  32 */
    const char* _RepositoryPath;    /*  40 */
    const char* _Author;            /*  48 */
    const char* _RequiredVersion;   /*  56 */
    const char* _ModVersion;        /*  64 */
    const char* const* _Tags;       /*  72 */
    int32_t _TagCount;              /*  80 */
    int32_t _Rating;                /*  84 */
    int32_t _RatingsTotal;          /*  88 */
    const POPS_SModsKeyValue* _MetaData; /* 96 */
    int32_t _MetaDataCount;         /* 104 */
} POPS_SModsSearchEntry;            /* 112 */
typedef struct POPS_SModsSearchResult { const char* _pMessage; uint8_t _Success; const POPS_SModsSearchEntry* _Entries; int32_t _EntryCount; } POPS_SModsSearchResult; /* 32 */
typedef struct POPS_SModsChangeLogEntry { const char* _ModVersion; const char* _Released; const char* _Details; } POPS_SModsChangeLogEntry; /* 24 */
typedef struct POPS_SModsChangeLog { const POPS_SModsChangeLogEntry* Entries; int32_t _EntryCount; } POPS_SModsChangeLog; /* 16 */
typedef struct POPS_SModsRequirement { int32_t _ModID; const char* _ProductType; const char* _Name; } POPS_SModsRequirement; /* 24 */
typedef struct POPS_SModsScreenshot { const char* _Image; const char* _Thumbnail; } POPS_SModsScreenshot; /* 16 */
typedef struct POPS_SModsGetDetailsResult {
    const char* _pMessage;          /*   0 */
    uint8_t _Success;               /*   8 */
    int32_t _ModID;                 /*  12 */
    const char* _Name;              /*  16 */
    const char* _Game;              /*  24 */
    const char* _DisplayName;       /*  32 */
    const char* _ShortDescription;  /*  40 */
    const char* _LongDescription;   /*  48 */
    const char* _DisplayImagePath;  /*  56 */
    const char* _RepositoryPath;    /*  64 */
    const char* _Author;            /*  72 */
    const char* _RequiredVersion;   /*  80 */
    const char* _ModVersion;        /*  88 */
    const char* const* _Tags;       /*  96 */
    int32_t _TagCount;              /* 104 */
    const char* _Background;        /* 112 */
    int32_t _Rating;                /* 120 */
    int32_t _RatingsTotal;          /* 124 */
    POPS_SModsChangeLog _ChangeLog; /* 128 (embedded) */
    const POPS_SModsRequirement* _Requirements; /* 144 */
    int32_t _RequirementCount;      /* 152 */
    const POPS_SModsScreenshot* _Screenshots;   /* 160 */
    int32_t _ScreenshotCount;       /* 168 */
    const POPS_SModsKeyValue* _MetaData;        /* 176 */
    int32_t _MetaDataCount;         /* 184 */
} POPS_SModsGetDetailsResult;       /* 192 */
typedef struct POPS_SModsGetInstalledEntry { int32_t _ModID; uint8_t _Enabled; const char* _Installed; const char* _DisplayName; const char* _LatestVersion; const POPS_SModsKeyValue* _MetaData; int32_t _MetaDataCount; } POPS_SModsGetInstalledEntry; /* 48: enabled 4, installed 8 */
typedef struct POPS_SModsGetInstalledResult { const char* _pMessage; uint8_t _Success; const POPS_SModsGetInstalledEntry* _Entries; int32_t _EntryCount; } POPS_SModsGetInstalledResult; /* 32 */
typedef struct POPS_SModsGetUserRatingResult { const char* _pMessage; uint8_t _Success; int32_t _Rating; } POPS_SModsGetUserRatingResult; /* 16 */
typedef struct POPS_SModsReportDesc { int32_t _ModID; const char* _Reason; const char* _Description; const char* _Reporter; } POPS_SModsReportDesc; /* 32 */
typedef struct POPS_SModsUpdateUserRatingDesc { int32_t _ModID; int32_t _Rating; } POPS_SModsUpdateUserRatingDesc; /* 8 */
typedef struct POPS_SModsUpdateUserRatingResult { const char* _pMessage; uint8_t _Success; int32_t _Rating; } POPS_SModsUpdateUserRatingResult; /* 16 */
typedef struct POPS_SDownloadFileResult { const char* _pMessage; uint8_t _Success; const char* _pEtag; } POPS_SDownloadFileResult; /* 24 */
typedef struct POPS_SModsGetContentPathResult { const char* _pMessage; uint8_t _Success; const char* _pAppend; const char* _pPrepend; int32_t _Ttl; } POPS_SModsGetContentPathResult; /* 40 */
typedef struct POPS_SModsRepoPatchEntry { const char* _Timestamp; const char* _SizePacked; const char* _SizeUnpacked; } POPS_SModsRepoPatchEntry; /* 24 */
typedef struct POPS_SModsRepoKeyPatch { const char* _Key; POPS_SModsRepoPatchEntry _Patch; } POPS_SModsRepoKeyPatch; /* 32 */
typedef struct POPS_SModsRepoDependencyEntry {
    const char* _DependencySize; const char* _Path; const char* _ExePath;
    const char* const* _Parameters; int32_t _ParametersCount;   /* 24, 32 */
    const int64_t* _AcceptedCodes;  /* 40: read as int32 at an 8-byte stride -> use 8-byte slots (see slips) */
    int32_t _AcceptedCodesCount;    /* 48 */
} POPS_SModsRepoDependencyEntry;    /* 56 */
typedef struct POPS_SModsRepoKeyDependency { const char* _Key; POPS_SModsRepoDependencyEntry _Dependency; } POPS_SModsRepoKeyDependency; /* 64 */
typedef struct POPS_SModsRepoSubRepositoryEntry { const char* _RepositoryName; const char* const* _CompatibleVersions; int32_t _CompatibleVersionsCount; const char* _RelativePath; } POPS_SModsRepoSubRepositoryEntry; /* 32 */
typedef struct POPS_SModsRepoVersionEntry {
    const char* _CompleteSize; const char* _ExePath;
    const POPS_SModsRepoSubRepositoryEntry* _SubRepositories; int32_t _SubRepositoriesCount; /* 16, 24 */
    const POPS_SModsRepoKeyDependency* _Dependencies; int32_t _DependenciesCount;             /* 32, 40 */
    const POPS_SModsRepoKeyPatch* _Patches; int32_t _PatchesCount;                            /* 48, 56 */
} POPS_SModsRepoVersionEntry;       /* 64 */
typedef struct POPS_SModsRepoKeyVersion { const char* _Key; POPS_SModsRepoVersionEntry _Version; } POPS_SModsRepoKeyVersion; /* 72 */
typedef struct POPS_SModsGetRepoInfoResult { const char* _pMessage; uint8_t _Success; const char* _pDocVersion; const char* _pLastUpdated; const POPS_SModsRepoKeyVersion* _pVersions; int32_t _VersionsCount; const char* const* _pVersionOrder; int32_t _VersionOrderCount; } POPS_SModsGetRepoInfoResult; /* 64 */
typedef struct POPS_SModsManifestContentEntry { const char* _pFilePath; uint64_t _FileSize; const char* _pHash; const char* _pFlags; uint64_t _UncompressedFileSize; const char* _pCompressAlgo; } POPS_SModsManifestContentEntry; /* 48 */
typedef struct POPS_SModsGetManifestResult { const char* _pMessage; uint8_t _Success; const char* _pName; const char* _pHashType; const POPS_SModsManifestContentEntry* _pContent; int32_t _ContentCount; } POPS_SModsGetManifestResult; /* 48 */
typedef struct POPS_SModsGetDownloadInfoResult { const char* _pMessage; uint8_t _Success; const char* _pName; const char* _pHashType; const char* _pContentPath; const POPS_SModsManifestContentEntry* _pContent; int32_t _ContentCount; } POPS_SModsGetDownloadInfoResult; /* 56 */
typedef struct POPS_SModsUploadFileResult { const char* _pMessage; uint8_t _Success; const char* _pEtag; } POPS_SModsUploadFileResult; /* 24 */
typedef struct POPS_SModsPublishDependencyEntry { const char* _Type; const char* _Value; } POPS_SModsPublishDependencyEntry; /* 16 */
typedef struct POPS_SModsPublishModDesc {
    const char* _ModName; const char* _DisplayName; const char* _RecommendedGameVersion;       /*  0,  8, 16 */
    const char* _ShortDescription; const char* _LongDescription; const char* _ContentFileName; /* 24, 32, 40 */
    const char* const* _Tags; int32_t _TagCount;                                            /* 48, 56 */
    const char* _Thumbnail;                                                                 /* 64 */
    const char* const* _ScreenshotNames; int32_t _ScreenshotNamesCount;                     /* 72, 80 */
    const char* const* _DescriptionImageNames; int32_t _DescriptionImageNamesCount;         /* 88, 96 */
    const char* _BackgroundColor;                                                           /* 104 */
    const POPS_SModsPublishDependencyEntry* _Dependencies; int32_t _DependenciesCount;      /* 112, 120 */
} POPS_SModsPublishModDesc;         /* 128 */
typedef struct POPS_SModsPublishModResult { const char* _pMessage; uint8_t _Success; int32_t _ModId; } POPS_SModsPublishModResult; /* 16 */
typedef void (*POPS_ModsCountCallback)(void* ctx, void* userData, POPS_SModsCountResult* result);
typedef void (*POPS_ModsSearchCallback)(void* ctx, void* userData, POPS_SModsSearchResult* result);
typedef void (*POPS_ModsGetDetailsCallback)(void* ctx, void* userData, POPS_SModsGetDetailsResult* result);
typedef void (*POPS_ModsGetInstalledCallback)(void* ctx, void* userData, POPS_SModsGetInstalledResult* result);
typedef void (*POPS_ModsGetUserRatingCallback)(void* ctx, void* userData, POPS_SModsGetUserRatingResult* result);
typedef void (*POPS_ModsReportCallback)(void* ctx, void* userData, POPS_SModsReportResult* result);
typedef void (*POPS_ModsUpdateUserRatingCallback)(void* ctx, void* userData, POPS_SModsUpdateUserRatingResult* result);
typedef void (*POPS_DownloadFileCallback)(void* ctx, void* userData, POPS_SDownloadFileResult* result);
typedef void (*POPS_ModsGetContentPathCallback)(void* ctx, void* userData, POPS_SModsGetContentPathResult* result);
typedef void (*POPS_ModsGetRepoInfoCallback)(void* ctx, void* userData, POPS_SModsGetRepoInfoResult* result);
typedef void (*POPS_ModsGetManifestCallback)(void* ctx, void* userData, POPS_SModsGetManifestResult* result);
typedef void (*POPS_ModsGetDownloadInfoCallback)(void* ctx, void* userData, POPS_SModsGetDownloadInfoResult* result);
typedef void (*POPS_ModsDownloadModCallback)(void* ctx, void* userData, POPS_SModsGetDownloadInfoResult* result);
typedef void (*POPS_ModsInstallModCallback)(void* ctx, void* userData, POPS_SModsInstallModResult* result);
typedef void (*POPS_ModsUninstallModCallback)(void* ctx, void* userData, POPS_SModsUninstallModResult* result);
typedef void (*POPS_ModsEnableModCallback)(void* ctx, void* userData, POPS_SModsEnableModResult* result);
typedef void (*POPS_ModsDisableModCallback)(void* ctx, void* userData, POPS_SModsDisableModResult* result);
typedef void (*POPS_ModsUploadFileCallback)(void* ctx, void* userData, POPS_SModsUploadFileResult* result);
typedef void (*POPS_ModsRemoveFileCallback)(void* ctx, void* userData, POPS_SModsRemoveFileResult* result);
typedef void (*POPS_ModsPublishModCallback)(void* ctx, void* userData, POPS_SModsPublishModResult* result);

/* ---- game / social profile ---- */
typedef struct POPS_SGameProfileEntry { const char* _pUserId; const char* _pFranchise; const char* _pProfileName; uint8_t _IsBanned; uint8_t _IsDeveloper; } POPS_SGameProfileEntry; /* 32: banned 24, developer 25 */
typedef void (*POPS_GameProfileCallback)(void* ctx, void* userData, POPS_SGameProfileResult* result);
typedef void (*POPS_GameProfileRetrieveCallback)(void* ctx, void* userData, POPS_SGameProfileResult* result, POPS_SGameProfileEntry* entry);

/* ---- indexing ---- */
typedef struct POPS_SIndexingKeyValuePair64 { const char* pKey; int32_t Type; /* 0 string, 1 number, 2 bool */ const char* pString; double nNumber; uint8_t nBool; } POPS_SIndexingKeyValuePair64; /* 40: pString 16, nNumber 24, nBool 32 */
typedef struct POPS_SIndexingBlock { int32_t nPairsCount; const POPS_SIndexingKeyValuePair64* pPairs; } POPS_SIndexingBlock; /* 16 */
typedef struct POPS_SIndexingDocument { const char* pDocumentType; const POPS_SIndexingBlock* pMeta; const POPS_SIndexingBlock* pBody; } POPS_SIndexingDocument; /* 24 */
typedef struct POPS_IndexingPropertyUpdate { int32_t Action; /* 0 ADD, 1 ADD_DISTINCT, 2 SUBTRACT, 3 SET */ const POPS_SIndexingKeyValuePair64* pPair; } POPS_IndexingPropertyUpdate; /* 16 */
typedef struct POPS_SIndexingDocumentUpdate { const char* pDocumentId; const char* pDocumentType; int32_t nUpdateCount; const POPS_IndexingPropertyUpdate* pUpdates; } POPS_SIndexingDocumentUpdate; /* 32 */
typedef struct POPS_SIndexingResult { const char* _pMessage; uint8_t _Success; const char* _pDocumentID; int32_t _nVersion; } POPS_SIndexingResult; /* 32 */
typedef void (*POPS_IndexingCreateCallback)(void* ctx, void* userData, POPS_SIndexingResult* result);
typedef void (*POPS_IndexingUpdateCallback)(void* ctx, void* userData, POPS_SIndexingResult* result);
typedef void (*POPS_IndexingDeleteCallback)(void* ctx, void* userData, POPS_SIndexingDeletionResult* result);

/* ---- inventory ---- */
typedef struct POPS_SOwnedItem { const char* _pId; const char* _pName; const char* _pNameSpace; } POPS_SOwnedItem; /* 24 */
typedef struct POPS_SBulkItem { const char* _pName; double _nAmount; const char* _pNameSpace; } POPS_SBulkItem; /* 24 */
typedef struct POPS_STimedItem { const char* _pId; const char* _pName; const char* _pStartTime; const char* _pExpirationTime; const char* _pTimestamp; const char* _pNameSpace; } POPS_STimedItem; /* 48 */
typedef struct POPS_SStorageEntry { const char* _pKey; const char* _pValue; const char* _pNamespace; } POPS_SStorageEntry; /* 24 (also the KV write input) */
typedef struct POPS_SInventoryList {
    int32_t _nOwnedItemsCount; const POPS_SOwnedItem* _pOwnedItems;          /*  0,  8 */
    int32_t _nBulkItemsCount; const POPS_SBulkItem* _pBulkItems;             /* 16, 24 */
    int32_t _nTimedItemsCount; const POPS_STimedItem* _pTimedItems;          /* 32, 40 */
    int32_t _nStorageEntriesCount; const POPS_SStorageEntry* _pStorageEntries; /* 48, 56 */
} POPS_SInventoryList;              /* 64 */
typedef struct POPS_SInventoryPlatform { const char* _pName; } POPS_SInventoryPlatform; /* 8 */
typedef struct POPS_SInventoryProduct { const char* _pProductId; const char* _pProductType; const char* _pSku; const char* _pTitle; int32_t _pPlatformsCount; const POPS_SInventoryPlatform* _pPlatforms; } POPS_SInventoryProduct; /* 48 */
typedef struct POPS_SInventoryDownloadsEntry { const char* _pSkuid; const char* _pTitle; const char* _pLabel; } POPS_SInventoryDownloadsEntry; /* 24 */
typedef struct POPS_SInventoryDownloadsList { int32_t _nDownloadsCount; const POPS_SInventoryDownloadsEntry* _pDownloads; } POPS_SInventoryDownloadsList; /* 16 */
/* C# declares _pUrl as `string`: the runtime free()s it after the callback and stores a new malloc'd copy. */
typedef struct POPS_SInventoryDownloadUrl { char* _pUrl; } POPS_SInventoryDownloadUrl; /* 8 */
typedef void (*POPS_InventoryListCallback)(void* ctx, void* userData, POPS_SInventoryResult* result, POPS_SInventoryList* itemList);
typedef void (*POPS_InventoryOwnedProductsCallback)(void* ctx, void* userData, POPS_SInventoryResult* result, const POPS_SInventoryProduct* products, int32_t productsCount);
typedef void (*POPS_InventoryDownloadsCallback)(void* ctx, void* userData, POPS_SInventoryResult* result, POPS_SInventoryDownloadsList* downloadList);
typedef void (*POPS_InventoryGetDownloadUrlCallback)(void* ctx, void* userData, POPS_SInventoryResult* result, POPS_SInventoryDownloadUrl* downloadUrl);

/* ---- KV storage ---- */
typedef struct POPS_SKVStorageReadEntry { const char* _pKey; const char* _pValue; const char* _pTimestamp; } POPS_SKVStorageReadEntry; /* 24 */
typedef struct POPS_SKVStorageReadList { int32_t _nStorageEntriesCount; const POPS_SKVStorageReadEntry* _pStorageEntries; } POPS_SKVStorageReadList; /* 16 */
typedef void (*POPS_KVStorageCallback)(void* ctx, void* userData, POPS_SKVStorageResult* result);
typedef void (*POPS_KVStorageReadCallback)(void* ctx, void* userData, POPS_SKVStorageReadResult* result, POPS_SKVStorageReadList* storageList);

/* ---- app children ---- */
typedef struct POPS_SAppEntry { const char* appId; const char* appType; uint8_t owned; } POPS_SAppEntry; /* 24 */
typedef void (*POPS_GetAppChildrenCallback)(void* ctx, void* userData, const POPS_SAppEntry* pEntries, int32_t nEntriesCount, POPS_SAppGetChildrenResult* result);

/* ---- social ---- */
typedef struct POPS_SSocialJoinRoomResult { const char* _pMessage; const char* _pRoomName; uint8_t _Success; } POPS_SSocialJoinRoomResult;   /* 24, _Success at 16 */
typedef struct POPS_SSocialLeaveRoomResult { const char* _pMessage; const char* _pRoomName; uint8_t _Success; } POPS_SSocialLeaveRoomResult; /* 24, _Success at 16 */
typedef struct POPS_SFriendRequest { char _UserId[256]; char _Username[256]; POPS_ESocialFriendRequestType Type; } POPS_SFriendRequest; /* 516 (stride 516) */
typedef struct POPS_SFriendsListEntry { char _UserId[256]; char _Username[256]; } POPS_SFriendsListEntry; /* 512 */
typedef struct SocialListenStatusResult { POPS_ESocialConnectionStatus _eSocialConnectionStatus; } SocialListenStatusResult; /* 4 */
typedef struct POPS_SSocialListenMessagesResult { POPS_ESocialMessageType _pType; const char* _pFromGUID; const char* _pFromNickname; const char* _pRoomName; const char* _pMessage; const char* _pDelay; } POPS_SSocialListenMessagesResult; /* 48 */
typedef struct POPS_SSocialListenPresenceResult { const char* _pFromGUID; const char* _pFromNickname; const char* _pRoomName; POPS_ESocialPresenceAvailability _eAvailability; const char* _pStatus; const char* _pDelay; } POPS_SSocialListenPresenceResult; /* 48: availability 24 */
typedef struct POPS_SSocialListenFriendListUpdatesResult { POPS_ESocialFriendListUpdatesType _eType; const char* _pData; } POPS_SSocialListenFriendListUpdatesResult; /* 16 */
typedef void (*POPS_SocialCallback)(void* ctx, void* userData, POPS_SSocialResult* result);
typedef void (*POPS_SocialAddFriendCallback)(void* ctx, void* userData, POPS_SSocialAddFriendResult* result);
typedef void (*POPS_SocialRemoveFriendCallback)(void* ctx, void* userData, POPS_SSocialRemoveFriendResult* result);
typedef void (*POPS_SocialRespondToFriendRequestCallback)(void* ctx, void* userData, POPS_SSocialRespondToFriendRequestResult* result);
typedef void (*POPS_SocialRemoveOutgoingFriendRequestCallback)(void* ctx, void* userData, POPS_SSocialRemoveOutgoingFriendRequestResult* result);
/* NOTE the two different argument orders: */
typedef void (*POPS_SocialGetOpenFriendRequestsCallback)(void* ctx, void* userData, POPS_SSocialGetOpenFriendRequestsResult* result, const POPS_SFriendRequest* pEntries, int32_t nEntriesCount);
typedef void (*POPS_SocialGetFriendsListCallback)(void* ctx, void* userData, const POPS_SFriendsListEntry* pEntries, int32_t nEntriesCount, POPS_SSocialGetFriendsListResult* result);
typedef void (*POPS_SocialJoinRoomCallback)(void* ctx, void* userData, POPS_SSocialJoinRoomResult* result);
typedef void (*POPS_SocialLeaveRoomCallback)(void* ctx, void* userData, POPS_SSocialLeaveRoomResult* result);
/* Listeners: persistent; return nonzero to stay subscribed, 0 to unsubscribe. */
typedef int32_t (*POPS_SocialListenStatusCallback)(void* ctx, void* userData, SocialListenStatusResult* result);
typedef int32_t (*POPS_SocialListenMessagesCallback)(void* ctx, void* userData, POPS_SSocialListenMessagesResult* result);
typedef int32_t (*POPS_SocialListenPresenceCallback)(void* ctx, void* userData, POPS_SSocialListenPresenceResult* result);
typedef int32_t (*POPS_SocialListenFriendListUpdatesCallback)(void* ctx, void* userData, POPS_SSocialListenFriendListUpdatesResult* result);

/* ---- telemetry ---- */
typedef struct POPS_STelemetryData { char _Key[128]; char _Value[128]; } POPS_STelemetryData; /* 256 */
typedef struct POPS_STelemetryEntry { const char* _eventName; const POPS_STelemetryData* _dataEntries; int32_t _dataEntryCount; } POPS_STelemetryEntry; /* 24 */

/* ---- newsletter ---- */
typedef void (*POPS_NewsletterCallback)(void* ctx, void* userData, POPS_SNewsletterResult* result);

/* ======================= exported functions (119) ======================= */
#ifndef POPS_EXPORT
#define POPS_EXPORT __attribute__((visibility("default")))
#endif
/* lifecycle */
POPS_EXPORT void* POPS_Initialize(const POPS_SConfig* conf);
POPS_EXPORT void  POPS_Shutdown(void* ctx);
POPS_EXPORT void  POPS_RunCallbacks(void* ctx);
POPS_EXPORT void  POPS_SetFileIO(void* ctx, const POPS_SFileIO* fileIO);
POPS_EXPORT void  POPS_SetRootPath(void* ctx, const char* path);
/* account / auth */
POPS_EXPORT void POPS_AccountCreate(void* ctx, const POPS_SCreateAccountDesc* pDesc, void* userData, POPS_AccountCreateCallback cb);
POPS_EXPORT void POPS_AccountCreateShadow(void* ctx, const POPS_SCreateShadowAccountDesc* pDesc, void* userData, POPS_AccountCreateCallback cb);
POPS_EXPORT void POPS_AccountLogIn(void* ctx, const char* userName, const char* password, void* userData, POPS_AccountLoginCallback cb);
POPS_EXPORT void POPS_AccountLogInWithAuthToken(void* ctx, const char* authToken, void* userData, POPS_AccountLoginCallback cb);
POPS_EXPORT void POPS_AccountLogInSteamTicket(void* ctx, const char* appId, const char* authTicket, void* userData, POPS_AccountLoginCallback cb);
POPS_EXPORT void POPS_AccountLogInTwitch(void* ctx, const char* accessToken, const char* clientId, void* userData, POPS_AccountLoginCallback cb);
POPS_EXPORT void POPS_AccountLogInShadow(void* ctx, const char* deviceId, const char* idType, void* userData, POPS_AccountLoginCallback cb);
POPS_EXPORT void POPS_AccountIsOnline(void* ctx, void* userData, POPS_AccountIsOnlineCallback cb);
POPS_EXPORT void POPS_AccountConnectAccountSteam(void* ctx, const char* appId, const char* authTicket, void* userData, POPS_AccountConnectCallback cb);
POPS_EXPORT void POPS_AccountDisconnectAccountSteam(void* ctx, void* userData, POPS_AccountConnectCallback cb);
POPS_EXPORT void POPS_AccountDisconnectAccountSteamTicket(void* ctx, const char* appId, const char* authTicket, void* userData, POPS_AccountConnectCallback cb);
POPS_EXPORT void POPS_AccountConnectAccountTwitch(void* ctx, const char* accessToken, const char* clientId, void* userData, POPS_AccountConnectCallback cb);
POPS_EXPORT void POPS_AccountDisconnectAccountTwitch(void* ctx, const char* accessToken, const char* clientId, void* userData, POPS_AccountConnectCallback cb);
POPS_EXPORT void POPS_AccountGetGuid(void* ctx, char* tokenBufferOut /* 1024 bytes */);
POPS_EXPORT void POPS_TokenRetrieveCurrent(void* ctx, char* tokenBufferOut /* 1024 bytes */);
POPS_EXPORT int32_t POPS_TrustLevelRetrieveCurrent(void* ctx);
POPS_EXPORT void POPS_RemoveLoginToken(void* ctx);
POPS_EXPORT void POPS_InvalidateLoginToken(void* ctx, void* userData, POPS_InvalidateLoginTokenCallback cb);
POPS_EXPORT void POPS_AccountGetDetails(void* ctx, void* userData, POPS_AccountGetDetailsCallback cb);
POPS_EXPORT void POPS_AccountResetPassword(void* ctx, const char* email, const char* templateName, void* userData, POPS_AccountResetPasswordCallback cb);
POPS_EXPORT void POPS_AccountConnections(void* ctx, void* userData, POPS_AccountConnectionsCallback cb);
POPS_EXPORT void POPS_AccountAddCredentials(void* ctx, const POPS_SAccountAddCredentialsDesc* pDesc, void* userData, POPS_AccountAddCredentialsCallback cb);
POPS_EXPORT void POPS_AccountAddEmail(void* ctx, const POPS_SAccountAddEmailDesc* desc, void* userData, POPS_AccountAddEmailCallback cb);
POPS_EXPORT void POPS_AccountMergeShadow(void* ctx, const POPS_SAccountShadowCredentials* pCred, void* userData, POPS_AccountMergeShadowCallback cb);
POPS_EXPORT void POPS_AccountGetMergeStatus(void* ctx, const char* pTaskId, void* userData, POPS_AccountGetMergeStatusCallback cb);
POPS_EXPORT void POPS_AccountUpdateDetails(void* ctx, const POPS_SAccountUpdateDetailsDesc* pDesc, void* userData, POPS_AccountUpdateDetailsCallback cb);
/* achievements */
POPS_EXPORT void POPS_AchievementsSend(void* ctx, const POPS_SAchievementsSendEntry* pEntries, int32_t nEntriesCount, void* userData, POPS_AchievementsSendCallback cb);
POPS_EXPORT void POPS_AchievementsStoreToDisk(void* ctx, void* userData, POPS_AchievementsStoreToDiskCallback cb);
POPS_EXPORT void POPS_AchievementsGet(void* ctx, const char* const* pIds, int32_t nEntriesCount, void* userData, POPS_AchievementsGetCallback cb);
POPS_EXPORT void POPS_AchievementsList(void* ctx, void* userData, POPS_AchievementsListCallback cb);
/* app stats (cb may be NULL with userData 0: synchronous variants) */
POPS_EXPORT void POPS_AppStatsIncrease(void* ctx, const POPS_SAppStatsEntry* pEntries, int32_t nEntriesCount, uint8_t bUseAuthentication, void* userData, POPS_AppStatsCallback cb);
POPS_EXPORT void POPS_AppStatsDecrease(void* ctx, const POPS_SAppStatsEntry* pEntries, int32_t nEntriesCount, uint8_t bUseAuthentication, void* userData, POPS_AppStatsCallback cb);
POPS_EXPORT void POPS_AppStatsGet(void* ctx, const char* const* pKeys, int32_t nEntriesCount, uint8_t bUseAuthentication, void* userData, POPS_AppStatsGetCallback cb);
/* feed */
POPS_EXPORT void POPS_FeedRequest64(void* ctx, void* userData, POPS_FeedCallback cb);
/* file storage */
POPS_EXPORT void POPS_FileStorageSave(void* ctx, const char* localPath, const char* remotePath, void* userData, POPS_FileStorageSaveCallback cb);
POPS_EXPORT void POPS_FileStorageRead(void* ctx, const char* remotePath, const char* localPath, void* userData, POPS_FileStorageReadCallback cb);
POPS_EXPORT void POPS_FileStorageGet(void* ctx, const char* remotePath, const char* localPath, const char* ifNoneMatch, void* userData, POPS_FileStorageReadCallback cb);
POPS_EXPORT void POPS_FileStorageDelete(void* ctx, const char* remotePath, void* userData, POPS_FileStorageDeleteCallback cb);
POPS_EXPORT void POPS_FileStorageList(void* ctx, void* userData, POPS_FileStorageListCallback cb);
/* legal */
POPS_EXPORT void POPS_LegalGetDocument(void* ctx, const char* type, const char* title, const char* language, void* userData, POPS_LegalGetDocumentCallback cb);
POPS_EXPORT void POPS_LegalGetDocumentsList(void* ctx, void* userData, POPS_LegalGetDocumentsListCallback cb);
POPS_EXPORT void POPS_LegalGetViewed(void* ctx, void* userData, POPS_LegalGetViewedCallback cb);
POPS_EXPORT void POPS_LegalSetViewed(void* ctx, const char* name, void* userData, POPS_LegalSetViewedCallback cb);
/* mods */
POPS_EXPORT void POPS_ModsCount(void* ctx, const POPS_SModsCountDesc* pDesc, void* userData, POPS_ModsCountCallback cb);
POPS_EXPORT void POPS_ModsSearch(void* ctx, const POPS_SModsSearchDesc* pDesc, void* userData, POPS_ModsSearchCallback cb);
POPS_EXPORT void POPS_ModsGetDetails(void* ctx, int32_t modId, void* userData, POPS_ModsGetDetailsCallback cb);
POPS_EXPORT void POPS_ModsGetInstalled(void* ctx, void* userData, POPS_ModsGetInstalledCallback cb);
POPS_EXPORT void POPS_ModsGetUserRating(void* ctx, int32_t modId, void* userData, POPS_ModsGetUserRatingCallback cb);
POPS_EXPORT void POPS_ModsReport(void* ctx, const POPS_SModsReportDesc* pDesc, void* userData, POPS_ModsReportCallback cb);
POPS_EXPORT void POPS_ModsUpdateUserRating(void* ctx, const POPS_SModsUpdateUserRatingDesc* pDesc, void* userData, POPS_ModsUpdateUserRatingCallback cb);
POPS_EXPORT void POPS_DownloadFile(void* ctx, const char* remotePath, const char* localPath, void* userData, POPS_DownloadFileCallback cb);
POPS_EXPORT void POPS_ModsGetContentPath(void* ctx, const char* modsRepoPath, void* userData, POPS_ModsGetContentPathCallback cb);
POPS_EXPORT void POPS_ModsGetRepoInfo(void* ctx, const char* modsContentPath, void* userData, POPS_ModsGetRepoInfoCallback cb);
POPS_EXPORT void POPS_ModsGetManifest(void* ctx, const char* modsContentPath, const char* modsVersion, void* userData, POPS_ModsGetManifestCallback cb);
POPS_EXPORT void POPS_ModsGetDownloadInfo(void* ctx, int32_t modsId, const char* modsVersion, void* userData, POPS_ModsGetDownloadInfoCallback cb);
POPS_EXPORT void POPS_ModsDownloadMod(void* ctx, int32_t modsId, const char* modsVersion, const char* localPath, void* userData, POPS_ModsDownloadModCallback cb);
POPS_EXPORT void POPS_ModsInstallMod(void* ctx, int32_t modId, void* userData, POPS_ModsInstallModCallback cb);
POPS_EXPORT void POPS_ModsUninstallMod(void* ctx, int32_t modId, void* userData, POPS_ModsUninstallModCallback cb);
POPS_EXPORT void POPS_ModsEnableMod(void* ctx, int32_t modId, void* userData, POPS_ModsEnableModCallback cb);
POPS_EXPORT void POPS_ModsDisableMod(void* ctx, int32_t modId, void* userData, POPS_ModsDisableModCallback cb);
POPS_EXPORT void POPS_ModsUploadThumbnail(void* ctx, const char* uuid, const char* localPath, void* userData, POPS_ModsUploadFileCallback cb);
POPS_EXPORT void POPS_ModsUploadScreenshot(void* ctx, const char* uuid, const char* localPath, void* userData, POPS_ModsUploadFileCallback cb);
POPS_EXPORT void POPS_ModsUploadDescriptionImage(void* ctx, const char* uuid, const char* localPath, void* userData, POPS_ModsUploadFileCallback cb);
POPS_EXPORT void POPS_ModsUploadContent(void* ctx, const char* uuid, const char* localPath, void* userData, POPS_ModsUploadFileCallback cb);
POPS_EXPORT void POPS_ModsRemoveThumbnail(void* ctx, const char* uuid, const char* pFilename, void* userData, POPS_ModsRemoveFileCallback cb);
POPS_EXPORT void POPS_ModsRemoveScreenshot(void* ctx, const char* uuid, const char* filename, void* userData, POPS_ModsRemoveFileCallback cb);
POPS_EXPORT void POPS_ModsRemoveDescriptionImage(void* ctx, const char* uuid, const char* filename, void* userData, POPS_ModsRemoveFileCallback cb);
POPS_EXPORT void POPS_ModsRemoveContent(void* ctx, const char* uuid, const char* filename, void* userData, POPS_ModsRemoveFileCallback cb);
POPS_EXPORT void POPS_ModsPublishMod(void* ctx, const POPS_SModsPublishModDesc* pDesc, void* userData, POPS_ModsPublishModCallback cb);
/* game / social profile */
POPS_EXPORT void POPS_GameProfileCreate(void* ctx, const char* profileName, void* userData, POPS_GameProfileCallback cb);
POPS_EXPORT void POPS_GameProfileRetrieve(void* ctx, void* userData, POPS_GameProfileRetrieveCallback cb);
POPS_EXPORT void POPS_GameProfileUpdate(void* ctx, const char* profileName, void* userData, POPS_GameProfileCallback cb);
POPS_EXPORT void POPS_GameProfileDelete(void* ctx, void* userData, POPS_GameProfileCallback cb);
POPS_EXPORT void POPS_SocialProfileCreate(void* ctx, const char* profileName, void* userData, POPS_GameProfileCallback cb);
POPS_EXPORT void POPS_SocialProfileRetrieve(void* ctx, void* userData, POPS_GameProfileRetrieveCallback cb);
POPS_EXPORT void POPS_SocialProfileUpdate(void* ctx, const char* profileName, void* userData, POPS_GameProfileCallback cb);
POPS_EXPORT void POPS_SocialProfileQuery(void* ctx, const char* profileName, void* userData, POPS_GameProfileRetrieveCallback cb);
/* indexing */
POPS_EXPORT void POPS_IndexingCreate64(void* ctx, const char* indexName, const POPS_SIndexingDocument* doc, void* userData, POPS_IndexingCreateCallback cb);
POPS_EXPORT void POPS_IndexingUpdate(void* ctx, const char* pIndexName, const POPS_SIndexingDocumentUpdate* pUpdate, void* userData, POPS_IndexingUpdateCallback cb);
POPS_EXPORT void POPS_IndexingDelete(void* ctx, const char* pIndexName, const char* documentId, const char* doctype, void* userData, POPS_IndexingDeleteCallback cb);
/* inventory */
POPS_EXPORT void POPS_InventoryList(void* ctx, POPS_EInventoryCategory filter, void* userData, POPS_InventoryListCallback cb);
POPS_EXPORT void POPS_InventoryOwnedProducts(void* ctx, void* userData, POPS_InventoryOwnedProductsCallback cb);
POPS_EXPORT void POPS_InventoryDownloads(void* ctx, void* userData, POPS_InventoryDownloadsCallback cb);
POPS_EXPORT void POPS_InventoryGetDownloadUrl(void* ctx, const char* skuid, const char* label, void* userData, POPS_InventoryGetDownloadUrlCallback cb);
/* KV storage */
POPS_EXPORT void POPS_KVStorageWrite(void* ctx, const POPS_SStorageEntry* entries, int32_t entriesCount, void* userData, POPS_KVStorageCallback cb);
POPS_EXPORT void POPS_KVStorageDelete(void* ctx, const char* key, void* userData, POPS_KVStorageCallback cb);
POPS_EXPORT void POPS_KVStorageRead(void* ctx, const char* path, void* userData, POPS_KVStorageReadCallback cb);
/* app children */
POPS_EXPORT void POPS_AppGetChildren(void* ctx, const char* game, void* userData, POPS_GetAppChildrenCallback cb);
/* social / chat */
POPS_EXPORT void POPS_SocialSetResourceSuffix(void* ctx, const char* resourceSuffix);
POPS_EXPORT void POPS_SocialConnect(void* ctx, void* userData, POPS_SocialCallback cb);
POPS_EXPORT void POPS_SocialDisconnect(void* ctx);
POPS_EXPORT void POPS_SocialSetXMPPLogLevel(void* ctx, POPS_ESocialXMPPLogLevel eLogLevel);
POPS_EXPORT void POPS_SocialListenStatus(void* ctx, void* userData, POPS_SocialListenStatusCallback cb);
POPS_EXPORT void POPS_SocialListenMessages(void* ctx, void* userData, POPS_SocialListenMessagesCallback cb);
POPS_EXPORT void POPS_SocialListenPresence(void* ctx, void* pUserData, POPS_SocialListenPresenceCallback cb);
POPS_EXPORT void POPS_SocialListenFriendListUpdates(void* ctx, void* userData, POPS_SocialListenFriendListUpdatesCallback cb);
POPS_EXPORT void POPS_SocialAddFriend(void* ctx, const char* friendId, void* userData, POPS_SocialAddFriendCallback cb);
POPS_EXPORT void POPS_SocialRemoveFriend(void* ctx, const char* friendId, void* userData, POPS_SocialRemoveFriendCallback cb);
POPS_EXPORT void POPS_SocialRespondToFriendRequest(void* ctx, const char* friendId, int32_t confirm /* C# bool = 4-byte BOOL */, void* userData, POPS_SocialRespondToFriendRequestCallback cb);
POPS_EXPORT void POPS_SocialRemoveOutgoingFriendRequest(void* ctx, const char* friendId, void* userData, POPS_SocialRemoveOutgoingFriendRequestCallback cb);
POPS_EXPORT void POPS_SocialGetOpenFriendRequests(void* ctx, void* userData, POPS_SocialGetOpenFriendRequestsCallback cb);
POPS_EXPORT void POPS_SocialGetFriendsList(void* ctx, void* userData, POPS_SocialGetFriendsListCallback cb);
POPS_EXPORT void POPS_SocialJoinRoom(void* ctx, const char* roomName, const char* nickName, void* userData, POPS_SocialJoinRoomCallback cb);
POPS_EXPORT void POPS_SocialLeaveRoom(void* ctx, const char* roomName, void* userData, POPS_SocialLeaveRoomCallback cb);
POPS_EXPORT void POPS_SocialSetPresence(void* ctx, POPS_ESocialPresenceAvailability availability);
POPS_EXPORT void POPS_SocialSetPresenceRoom(void* ctx, const char* roomName, POPS_ESocialPresenceAvailability availability);
POPS_EXPORT void POPS_SocialSendMessageToRoom(void* ctx, const char* message, const char* roomName, void* userData);
POPS_EXPORT void POPS_SocialSendPrivateMessageToRoom(void* ctx, const char* message, const char* nickName, const char* roomName, void* userData);
POPS_EXPORT void POPS_SocialSendMessageToAccountID(void* ctx, const char* message, const char* accountID, void* userData);
/* telemetry / anonymous / newsletter */
POPS_EXPORT void POPS_TelemetrySend(void* ctx, const char* eventName, const POPS_STelemetryData* pData, int32_t pDataCount);
POPS_EXPORT void POPS_TelemetrySendMultiStructs(void* ctx, const POPS_STelemetryEntry* entries, int32_t eventCount);
POPS_EXPORT void POPS_SetAnonymous(void* ctx, uint8_t bAnonymous, const char* pUniverse, const char* pUniverseId);
POPS_EXPORT void POPS_NewsletterSubscribe(void* ctx, const char* newsletterName, void* userData, POPS_NewsletterCallback cb);
POPS_EXPORT void POPS_NewsletterUnsubscribeAll(void* ctx, void* userData, POPS_NewsletterCallback cb);
#endif
