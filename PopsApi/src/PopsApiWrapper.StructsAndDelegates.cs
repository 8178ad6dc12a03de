/*
 * Declares the interop layer of PopsApiWrapper. It has three kinds of type: private structs laid
 * out to match native descriptor and result records, public structs that give callers managed-side
 * shapes for legal and mod data, and delegate types for calls coming back from native code.
 * Descriptor structs carry input as fixed-width byte buffers, and result structs carry native
 * addresses as IntPtr plus a one-byte success flag. Each callback delegate receives a context
 * pointer, a user-data or task pointer and one or more records by reference. The private structs
 * use default sequential layout, so field order and widths here must match the native declarations
 * exactly.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PopsApi
{
	public partial class PopsApiWrapper : IDisposable
	{
		/// <summary>
		/// Backed by int so the value crosses to native code as a four-byte integer; native code
		/// sees only the numbers, so renumbering an entry changes its meaning on the other side.
		/// </summary>
		private enum POPS_EInventoryCategory : int
		{
			POPS_INV_ALL = 0,         // ALL
			POPS_INV_ITEMS = 1,       // ITEMS
			POPS_INV_BULKITEMS = 2,   // BULKITEMS
			POPS_INV_STORAGE = 3,     // STORAGE
			POPS_INV_TIMEDITEMS = 4,  // TIMEDITEMS
		}

		/// <summary>
		/// Input record for adding credentials; each Byte[] field is marshaled inline as exactly
		/// POPS_MAX_NAME bytes, so the whole struct is one contiguous block and text must be
		/// encoded into a buffer of that length before the call.
		/// </summary>
		struct POPS_SAccountAddCredentialsDesc
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Email;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Password;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _EmailTemplate;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _LandingUrl;
			/// <summary>
			/// Kept as Byte rather than bool so it stays one byte wide, because a plain bool field
			/// marshals as a four-byte value by default.
			/// </summary>
			public Byte _MarketingPermission;
			/// <summary>
			/// Raw address paired with _NewsletterGroupsCount on the next line; the pointer carries
			/// no length of its own, so the two must describe the same block.
			/// </summary>
			public IntPtr _NewsletterGroups;
			public Int32 _NewsletterGroupsCount;
		}

		/// <summary>
		/// Pairs an IntPtr message with a Byte success flag; the IntPtr holds only an address in
		/// native memory, so the text has to be read from it with a Marshal call rather than used
		/// as a string.
		/// </summary>
		struct POPS_SAccountAddCredentialsResult
		{
			public IntPtr _pMessage;
			public Byte _Success;
		};

		struct POPS_SAccountAddEmailDesc
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Email;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _EmailTemplate;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _LandingUrl;
			public Byte _MarketingPermission;
			public IntPtr _NewsletterGroups;
			public Int32 _NewsletterGroupsCount;
		}

		struct POPS_SAccountAddEmailResult
		{
			public IntPtr _pMessage;
			public Byte _Success;
		}

		struct POPS_SAccountConnectResult
		{
			public IntPtr _pMessage;
			public Byte _Success;
		};
		/// <summary>
		/// Same pointer-then-flag shape as the other results, with lowercase names; marshaling
		/// depends only on field order and type, not on names.
		/// </summary>
		struct POPS_SAccountConnectionsResult
		{
			public IntPtr message;
			public Byte success;
		};

		struct POPS_SAccountCreateResult
		{
			public IntPtr _pMessage;
			public Byte _Success;
		}

		/// <summary>
		/// With sequential layout, the Byte between two IntPtr fields is followed by padding up to
		/// pointer alignment, so inserting or reordering a field shifts every later offset.
		/// </summary>
		struct POPS_SAccountGetDetailsAccount
		{
			public IntPtr _pEmail;
			public Byte _pIsEmailVerified;
			public IntPtr _pCreationDate;
			public IntPtr _pReferer;
			public IntPtr _pSource;
		}

		struct POPS_SAccountGetDetailsAccountDetails
		{
			public IntPtr _pFirstName;
			public IntPtr _pLastName;
			public IntPtr _pAddressLine1;
			public IntPtr _pAddressLine2;
			public IntPtr _pCity;
			public IntPtr _pState;
			public IntPtr _pZipCode;
			public IntPtr _pCountry;
			public IntPtr _pPhone;
			public IntPtr _pLanguage;
			public IntPtr _pDateOfBirth;
		}

		/// <summary>
		/// _pAccount and _pAccountDetails are raw addresses of further native records; nothing
		/// converts them automatically, and each needs its own explicit marshaling read.
		/// </summary>
		struct POPS_SAccountGetDetailsResult
		{
			public IntPtr _pMessage;
			public Byte _Success;
			public IntPtr _pAccount;
			public IntPtr _pAccountDetails;
		}

		/// <summary>
		/// Three native string addresses come before the flag, so _Success lies at a later offset
		/// than in the two-field results; structs with matching field names are still not
		/// interchangeable.
		/// </summary>
		struct POPS_SAccountGetMergeStatusResult
		{
			public IntPtr _pStatus;
			public IntPtr _pStatusMessage;
			public IntPtr _pMessage;
			public Byte _Success;
		}

		struct POPS_SAccountIsOnlineResult
		{
			public IntPtr _pMessage;
			public Byte _Success;
		}

		struct POPS_SAccountLoginResult
		{
			public IntPtr _pMessage;
			public Byte _Success;
		}

		/// <summary>
		/// _pTaskId comes ahead of the message here, unlike the two-field result records.
		/// </summary>
		struct POPS_SAccountMergeShadowResult
		{
			public IntPtr _pTaskId;
			public IntPtr _pMessage;
			public Byte _Success;
		}

		struct POPS_SAccountResetPasswordResult
		{
			public IntPtr _pMessage;
			public Byte _Success;
		}

		/// <summary>
		/// Despite the _p prefix, both fields are inline byte buffers of POPS_MAX_NAME bytes, not
		/// pointers.
		/// </summary>
		struct POPS_SAccountShadowCredentials
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _pDeviceId;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _pIdType;
		}

		/// <summary>
		/// Sends the account details inline as POPS_MAX_NAME-byte arrays, while
		/// POPS_SAccountGetDetailsAccountDetails receives the same fields as pointers; the _p
		/// prefix here does not mean an address.
		/// </summary>
		struct POPS_SAccountUpdateDetailsDesc
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _pFirstName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _pLastName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _pAddressLine1;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _pAddressLine2;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _pCity;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _pState;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _pZipCode;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _pCountry;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _pPhone;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _pLanguage;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _pDateOfBirth;
		}

		struct POPS_SAccountUpdateDetailsResult
		{
			public IntPtr _pMessage;
			public Byte _Success;
		}

		/// <summary>
		/// ByValTStr fields are inline character buffers of POPS_MAX_NAME characters including the
		/// terminating null, so a string longer than POPS_MAX_NAME minus one characters is cut when
		/// marshaled.
		/// </summary>
		struct POPS_SAchievementsGetResultEntry
		{
			public Byte success;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = POPS_MAX_NAME)]
			public string guid;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = POPS_MAX_NAME)]
			public string name;
			/// <summary>
			/// languages, descriptions and titles are addresses with no length of their own;
			/// languageCount is the only count stored beside them.
			/// </summary>
			public IntPtr languages;
			public IntPtr descriptions;
			public IntPtr titles;
			public UInt32 languageCount;
			public Byte hidden;
			/// <summary>
			/// Each image address is followed by a ulong size, giving the number of bytes that
			/// belong to that image.
			/// </summary>
			public IntPtr imageDataCompleted;
			public ulong imageDataCompletedSize;
			public IntPtr imageDataIncomplete;
			public ulong imageDataIncompleteSize;
			public Byte achieved;
			public int progress;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = POPS_MAX_NAME)]
			public string dateAchieved;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = POPS_MAX_NAME)]
			public string dateUpdated;
		};

		struct POPS_SAchievementsListResultEntry
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = POPS_MAX_NAME)]
			public string guid;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = POPS_MAX_NAME)]
			public string name;
		};

		struct POPS_SAchievementsResult
		{
			public IntPtr message;
			public Byte success;
		};

		/// <summary>
		/// Unlike the ByValTStr strings above, a string field without MarshalAs is marshaled as a
		/// pointer to a separate native copy, not as inline text.
		/// </summary>
		struct POPS_SAchievementsSendEntry
		{
			public string id;
			public int progress;
			public Byte achieved;
		};

		struct POPS_SAppEntry
		{
			public IntPtr appId;
			public IntPtr appType;
			public Byte owned;
		};

		struct POPS_SAppGetChildrenResult
		{
			public IntPtr message;
			public Byte success;
		};

		/// <summary>
		/// success is a bool, which the marshaler converts as a four-byte value by default, so this
		/// flag is wider than the Byte flags in neighbouring result types.
		/// </summary>
		struct POPS_SAppStatsChangeResultEntry
		{
			public bool success;
			public IntPtr key;
			public IntPtr errorMessage;
			public IntPtr errorCode;
		};

		/// <summary>
		/// key is marshaled as a string pointer and value as a four-byte int.
		/// </summary>
		struct POPS_SAppStatsEntry
		{
			public string key;
			public int value;
		};

		/// <summary>
		/// The int value sits between two pointers, so padding after it keeps errorMessage
		/// pointer-aligned.
		/// </summary>
		struct POPS_SAppStatsGetResultEntry
		{
			public bool success;
			public IntPtr key;
			public int value;
			public IntPtr errorMessage;
			public IntPtr errorCode;
		};

		struct POPS_SAppStatsResult
		{
			public IntPtr message;
			public Byte success;
		};

		/// <summary>
		/// _nAmount is a double between two string pointers, so it is aligned to eight bytes inside
		/// the struct.
		/// </summary>
		struct POPS_SBulkItem
		{
			public string _pName;
			public double _nAmount;
			public string _pNameSpace;
		};

		/// <summary>
		/// Setup record; logger is a delegate field marshaled as a native function pointer, so the
		/// delegate object must stay referenced on the managed side for as long as native code may
		/// call it, or the garbage collector can reclaim it.
		/// </summary>
		struct POPS_SConfig
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _GameName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _GameVersion;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _UserName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Password;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Universe;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _UniverseID;
			public InternalLogCallback logger;
			public IntPtr _pUserData;
			/// <summary>
			/// Byte switches are mixed with an int retry count, which forces padding around the
			/// int, so the order of these fields must match the native record exactly.
			/// </summary>
			public Byte _SandboxEnabled;
			public Byte _TelemetryEnabled;
			public int _RetryAttempts;
			public Byte _TestmodeEnabled;
			public Byte _AnonymousEnabled;
		}

		/// <summary>
		/// Every field is a native string address; nothing here is copied into managed memory until
		/// read explicitly.
		/// </summary>
		struct POPS_SConnectionEntry
		{
			public IntPtr _pAccountId;
			public IntPtr _pUniverse;
			public IntPtr _pUserId;
			public IntPtr _pTimestamp;
			public IntPtr _pToken;
			public IntPtr _pTokenExpiration;
		};

		/// <summary>
		/// Largest descriptor: twenty-two inline buffers of POPS_MAX_NAME bytes each come before
		/// the flag, pointer and count, and every buffer is copied in full on each call whether or
		/// not it holds text.
		/// </summary>
		struct POPS_SCreateAccountDesc
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Email;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Password;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Source;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Referer;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _SourceService;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Campaign;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Medium;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Channel;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Language;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Country;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _DateOfBirth;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _FirstName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _LastName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _AddressLine1;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _AddressLine2;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _City;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _State;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _ZipCode;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Phone;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _EmailTemplate;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _LandingUrl;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _RefererAccount;
			public Byte _MarketingPermission;
			public IntPtr _NewsletterGroups;
			public Int32 _NewsletterGroupsCount;
		}

		/// <summary>
		/// Shadow-account input as three inline byte buffers, with no pointers or flags.
		/// </summary>
		struct POPS_SCreateShadowAccountDesc
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _DeviceId;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _IdType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _SourceService;
		}

		/// <summary>
		/// Adds a third pointer, _pEtag, after the flag, so padding follows _Success before it.
		/// </summary>
		struct POPS_SDownloadFileResult
		{
			public IntPtr _pMessage;
			public Byte _Success;
			public IntPtr _pEtag;
		}

		/// <summary>
		/// The three string fields marshal as pointers and nSize is a 64-bit unsigned value, so
		/// sizes above four gigabytes fit.
		/// </summary>
		struct POPS_SFileEntry
		{
			public string pPath;
			public UInt64 nSize;
			public string pModified;
			public string pEtag;
		}

		/// <summary>
		/// Two one-byte flags follow three pointers; trailing padding rounds the struct up to
		/// pointer alignment.
		/// </summary>
		struct POPS_SGameProfileEntry
		{
			public IntPtr _pUserId;
			public IntPtr _pFranchise;
			public IntPtr _pProfileName;
			public Byte _IsBanned;
			public Byte _IsDeveloper;
		}

		struct POPS_SGameProfileResult
		{
			public IntPtr _pMessage;
			public Byte _Success;
		}

		/// <summary>
		/// Public and built only from managed strings, so callers outside the wrapper can use it as
		/// PopsApiWrapper.LegalDocument.
		/// </summary>
		public struct LegalDocument
		{
			public string Title;
			public string Type;
			public string Raw;
			public string Language;
			public string Url;
		}

		public struct LegalDocumentListEntry
		{
			public String Title;
			public String Type;
		}

		/// <summary>
		/// Public mod data from here on uses managed strings, ints and collections, with no interop
		/// attributes.
		/// </summary>
		public struct ModsChangeLogEntry
		{
			public string modVersion;
			public string released;
			public string details;
		}

		/// <summary>
		/// tags is an ICollection, which the interop marshaler cannot lay out, so this struct is a
		/// managed-side shape rather than a native record.
		/// </summary>
		public struct ModsCountDescription
		{
			public string searchQuery;
			public string author;
			public string requiredVersion;
			public ICollection<string> tags;
		}

		public struct ModsCountResult
		{
			public int count;
		}

		/// <summary>
		/// Nests collections of other public structs (change log, requirements, screenshots,
		/// metadata), so one instance can hold a whole mod description tree.
		/// </summary>
		public struct ModsDetail
		{
			public int modID;
			public string name;
			public string game;
			public string displayName;
			public string shortDescription;
			public string longDescription;
			public string displayImagePath;
			public string repositoryPath;
			public string author;
			public string requiredVersion;
			public string modVersion;
			public ICollection<string> tags;
			public string background;
			public int rating;
			public int ratingsTotal;
			public ICollection<ModsChangeLogEntry> changeLog;
			public ICollection<ModsRequirementEntry> requirements;
			public ICollection<ModsScreenshotEntry> screenshots;
			public ICollection<ModsKeyValue> metaData;
		}

		/// <summary>
		/// ttl is a plain int with no unit attached in the type itself.
		/// </summary>
		public struct ModsGetContentPath
		{
			public string append;
			public string prepend;
			public int ttl;
		}

		/// <summary>
		/// Same fields as ModsGetManifest plus contentPath.
		/// </summary>
		public struct ModsGetDownloadInfo
		{
			public string name;
			public string hashType;
			public string contentPath;
			public ICollection<ModsManifestContentEntry> content;
		}

		public struct ModsGetInstalledEntry
		{
			public int modID;
			public bool enabled;
			public string installed;
			public string displayName;
			public string latestVersion;
			public ICollection<ModsKeyValue> metaData;
		}

		public struct ModsGetManifest
		{
			public string name;
			public string hashType;
			public ICollection<ModsManifestContentEntry> content;
		}

		/// <summary>
		/// versions holds keyed entries as a collection of ModsRepoKeyVersion rather than a
		/// dictionary, and versionOrder is a separate list of strings.
		/// </summary>
		public struct ModsGetRepoInfo
		{
			public string docVersion;
			public string lastUpdated;
			public ICollection<ModsRepoKeyVersion> versions;
			public ICollection<string> versionOrder;
		}

		/// <summary>
		/// fileSize and uncompressedFileSize are both UInt64, and compressAlgo is free text.
		/// </summary>
		public struct ModsManifestContentEntry
		{
			public string filePath;
			public UInt64 fileSize;
			public string hash;
			public string flags;
			public UInt64 uncompressedFileSize;
			public string compressAlgo;
		}

		public struct ModsPublishModDescription
		{
			public string modName;
			public string displayName;
			public string recommendedGameVersion;
			public string shortDescription;
			public string longDescription;
			public string contentFileName;
			public ICollection<string> tags;
			public string thumbnail;
			public ICollection<string> screenshotNames;
			public ICollection<string> descriptionImageNames;
			public string backgroundColor;
			/// <summary>
			/// A collection of KeyValuePair allows duplicate keys, unlike a dictionary; nothing in
			/// the type prevents two entries with the same name.
			/// </summary>
			public ICollection<KeyValuePair<string, string>> dependencies;
		}

		public struct ModsRepoDependencyEntry
		{
			public string dependencySize;
			public string path;
			public string exePath;
			public ICollection<string> parameters;
			public ICollection<int> acceptedCodes;
		}

		/// <summary>
		/// Key wrappers such as this let a keyed map travel as a plain collection of entries.
		/// </summary>
		public struct ModsRepoKeyDependency
		{
			public string key;
			public ModsRepoDependencyEntry dependency;
		}

		public struct ModsRepoKeyPatch
		{
			public string key;
			public ModsRepoPatchEntry patch;
		}

		public struct ModsRepoKeyVersion
		{
			public string key;
			public ModsRepoVersionEntry version;
		}

		/// <summary>
		/// Sizes and timestamps are kept as strings, so arithmetic or comparison on them needs a
		/// parse first.
		/// </summary>
		public struct ModsRepoPatchEntry
		{
			public string timestamp;
			public string sizePacked;
			public string sizeUnpacked;
		}

		public struct ModsRepoSubRepositoryEntry
		{
			public string repositoryName;
			public ICollection<string> compatibleVersions;
			public string relativePath;
		}

		public struct ModsRepoVersionEntry
		{
			public string completeSize;
			public string exePath;
			public ICollection<ModsRepoSubRepositoryEntry> subRepositories;
			public ICollection<ModsRepoKeyDependency> dependencies;
			public ICollection<ModsRepoKeyPatch> patches;
		}

		public struct ModsReportDesc
		{
			public int modId;
			public string reason;
			public string description;
			public string reporter;
		}

		public struct ModsRequirementEntry
		{
			public int modID;
			public string productType;
			public string name;
		}

		public struct ModsScreenshotEntry
		{
			public string image;
			public string thumbnail;
		}

		public struct ModsSearchDescription
		{
			public string searchQuery;
			public string author;
			public string requiredVersion;
			public string sortBy;
			public string orderBy;
			public ICollection<string> tags;
			/// <summary>
			/// page and pageSize are plain ints; the struct itself places no range on them.
			/// </summary>
			public int page;
			public int pageSize;
		}

		public struct ModsSearchEntry
		{
			public int modID;
			public string name;
			public string displayName;
			public string shortDescription;
			public string displayImagePath;
			public string repositoryPath;
			public string author;
			public string requiredVersion;
			public string modVersion;
			public ICollection<string> tags;
			public int rating;
			public int ratingsTotal;
			public ICollection<ModsKeyValue> metaData;
		}

		public struct ModsUpdateUserRatingDesc
		{
			public int modId;
			public int rating;
		}

		/// <summary>
		/// Action is a plain int and pPair a raw address; the struct does not tie either to a type.
		/// </summary>
		struct POPS_IndexingPropertyUpdate
		{
			public int Action;
			public IntPtr pPair;
		};

		/// <summary>
		/// Count-plus-pointer pair: pPairs has no length of its own, so nPairsCount is the only
		/// record of how many entries it addresses.
		/// </summary>
		struct POPS_SIndexingBlock
		{
			public int nPairsCount;
			public IntPtr pPairs;
		}

		struct POPS_SIndexingDeletionResult
		{
			public IntPtr _pMessage;
			public Byte _Success;
		}

		/// <summary>
		/// pDocumentType is marshaled as a pointer to a null-terminated ANSI copy of the string,
		/// while pMeta and pBody stay raw addresses.
		/// </summary>
		struct POPS_SIndexingDocument
		{
			[MarshalAs(UnmanagedType.LPStr)]
			public string pDocumentType;
			public IntPtr pMeta;
			public IntPtr pBody;
		}

		/// <summary>
		/// The string fields have no MarshalAs, so they use the default pointer marshaling for
		/// strings; nUpdateCount pairs with pUpdates.
		/// </summary>
		struct POPS_SIndexingDocumentUpdate
		{
			public string pDocumentId;
			public string pDocumentType;
			public int nUpdateCount;
			public IntPtr pUpdates;
		};

		/// <summary>
		/// Table of six file-operation delegates, each marshaled as a function pointer so native
		/// code can call back into managed I/O; every delegate must stay alive while native code
		/// holds the table.
		/// </summary>
		struct POPS_SFileIO
		{
			public FileOpen _FileOpen;
			public FileRead _FileRead;
			public FileWrite _FileWrite;
			public FileSeek _FileSeek;
			public FileTell _FileTell;
			public FileClose _FileClose;
		}

		struct POPS_SFileStorageResult
		{
			public IntPtr _pMessage;
			public Byte _Success;
			public IntPtr _pEtag;
		}

		/// <summary>
		/// Type is an enum field placed after the two inline buffers, so its width comes from the
		/// enum's underlying type.
		/// </summary>
		struct POPS_SFriendRequest
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _UserId;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Username;
			public SocialFriendRequestType Type;
		}

		struct POPS_SFriendsListEntry
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _UserId;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = POPS_MAX_NAME)]
			public Byte[] _Username;
		}

		/// <summary>
		/// Public log callback taking a managed string; it has no UnmanagedFunctionPointer
		/// attribute, unlike the native callback delegates below.
		/// </summary>
		public delegate void LogCallback(string message);

		/// <summary>
		/// Private generic converter from one value to another; it carries no calling-convention
		/// attribute.
		/// </summary>
		private delegate T2 MappableFunction<T1, T2>(T1 val);

		/// <summary>
		/// Callbacks from here on use cdecl, so the caller cleans the stack. ctx and userData
		/// arrive as opaque addresses, and the result struct comes by reference, which is a pointer
		/// to the native record.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void LegalGetDocumentCallback(IntPtr ctx, IntPtr userData, ref POPS_SLegalGetDocumentResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void LegalGetDocumentsListCallback(IntPtr ctx, IntPtr userData, ref POPS_SLegalGetDocumentsListResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void LegalGetViewedCallback(IntPtr ctx, IntPtr userData, ref POPS_SLegalGetViewedResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void LegalSetViewedCallback(IntPtr ctx, IntPtr userData, ref POPS_SLegalSetViewedResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsCountCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsCountResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsDisableModCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsDisableModResult result);

		/// <summary>
		/// Shares POPS_SModsGetDownloadInfoResult with ModsGetDownloadInfoCallback, so both
		/// callbacks receive the same record shape.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsDownloadModCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsGetDownloadInfoResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsEnableModCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsEnableModResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsGetContentPathCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsGetContentPathResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsGetDetailsCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsGetDetailsResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsGetDownloadInfoCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsGetDownloadInfoResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsGetInstalledCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsGetInstalledResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsGetManifestCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsGetManifestResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsGetRepoInfoCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsGetRepoInfoResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsGetUserRatingCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsGetUserRatingResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsInstallModCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsInstallModResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsPublishModCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsPublishModResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsRemoveFileCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsRemoveFileResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsReportCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsReportResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsSearchCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsSearchResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsUninstallModCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsUninstallModResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsUpdateUserRatingCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsUpdateUserRatingResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ModsUploadFileCallback(IntPtr ctx, IntPtr userData, ref POPS_SModsUploadFileResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void NewsletterCallback(IntPtr ctx, IntPtr userData, ref POPS_SNewsletterResult result);

		/// <summary>
		/// Inventory callbacks receive two records by reference: the common POPS_SInventoryResult
		/// and a second record specific to the call.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void InventoryDownloadsCallback(IntPtr ctx, IntPtr userData, ref POPS_SInventoryResult result, ref POPS_SInventoryDownloadsList downloadList);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void InventoryGetDownloadUrlCallback(IntPtr ctx, IntPtr userData, ref POPS_SInventoryResult result, ref POPS_SInventoryDownloadUrl downloadUrl);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void InventoryListCallback(IntPtr ctx, IntPtr userData, ref POPS_SInventoryResult result, ref POPS_SInventoryList itemList);

		/// <summary>
		/// The second parameter is named taskId rather than userData. products arrives as a raw
		/// address with productsCount as its length, not as a marshaled array.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void InventoryOwnedProductsCallback(IntPtr ctx, IntPtr taskId, ref POPS_SInventoryResult result, IntPtr products, Int32 productsCount);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void KVStorageCallback(IntPtr ctx, IntPtr userData, ref POPS_SKVStorageResult result);

		/// <summary>
		/// Also takes taskId in second position, followed by the storage result and a storage list,
		/// both by reference.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void KVStorageReadCallback(IntPtr ctx, IntPtr taskId, ref POPS_SKVStorageReadResult result, ref POPS_SKVStorageReadList storageList);
	}
}
