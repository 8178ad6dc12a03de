/*
 * Declares managed mirrors of the native library's data structures, grouped by API area across
 * partial declarations of PopsApiWrapper. Each private POPS_ struct lays out its fields in order,
 * matching the native counterpart field for field. IntPtr fields stay raw pointers that the
 * reading code must convert itself, while string fields are converted by the marshaler. The public
 * enums, result structs and delegates give the social listeners a managed shape. The Cdecl
 * delegates describe native callback signatures. Most result structs begin with a message pointer
 * followed by a one-byte success flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace PopsApi
{

/**
 * Indexing API
 */
public partial class PopsApiWrapper : IDisposable
{
	/// <summary>
	/// The string pointer, number and byte flag sit side by side rather than overlapping, so the
	/// struct always carries all three whatever Type holds. Keep the field order, because
	/// sequential layout must match the native definition field for field.
	/// </summary>
	private struct POPS_SIndexingKeyValuePair64
	{
		public IntPtr pKey;
		public int Type;
		public IntPtr pString;
		public double nNumber;
		/// <summary>
		/// Declared as byte rather than bool, as is every _Success field in this file. A bool
		/// struct field marshals as a four-byte value by default, which would change the struct
		/// size and shift every later field.
		/// </summary>
		public byte nBool;
	}

	private struct POPS_SIndexingResult
	{
		public IntPtr _pMessage;
		public byte _Success;
		public IntPtr _pDocumentID;
		public int _nVersion;
	}
}

/**
 * Keyvalue API
 */
public partial class PopsApiWrapper : IDisposable
{
	/// <summary>
	/// Here the count comes before the pointer, while POPS_SLegalGetDocumentsListResult puts the
	/// pointer first. Each order must match its own native struct.
	/// </summary>
	private struct POPS_SKVStorageReadList
	{
		public int _nStorageEntriesCount;
		public IntPtr _pStorageEntries;
	}

	/// <summary>
	/// These string fields are converted by the marshaler when the struct is read, unlike the
	/// IntPtr text fields elsewhere, which need explicit conversion.
	/// </summary>
	private struct POPS_SKVStorageReadEntry
	{
		public string _pKey;
		public string _pValue;
		public string _pTimestamp;
	}

	private struct POPS_SKVStorageReadResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}

	private struct POPS_SKVStorageResult
	{
		/// <summary>
		/// Unlike the IntPtr message in POPS_SKVStorageReadResult, this message is a string field,
		/// so the marshaler converts it instead of the reading code.
		/// </summary>
		public string _pMessage;
		public byte _Success;
	}
}

/**
 * Inventory API
 */
public partial class PopsApiWrapper : IDisposable
{
	private struct POPS_SInventoryDownloadUrl
	{
		public string _pUrl;
	}

	private struct POPS_SInventoryDownloadsEntry
	{
		public string _pSkuid;
		public string _pTitle;
		public string _pLabel;
	}

	private struct POPS_SInventoryDownloadsList
	{
		public int _nDownloadsCount;
		public IntPtr _pDownloads;
	}

	/// <summary>
	/// Holds four int/pointer pairs in a fixed order. On a 64-bit process each int is padded to
	/// pointer alignment before the following IntPtr, and sequential layout applies the same
	/// padding the native compiler does.
	/// </summary>
	private struct POPS_SInventoryList
	{
		public int _nOwnedItemsCount;
		public IntPtr _pOwnedItems;
		public int _nBulkItemsCount;
		public IntPtr _pBulkItems;
		public int _nTimedItemsCount;
		public IntPtr _pTimedItems;
		public int _nStorageEntriesCount;
		public IntPtr _pStorageEntries;
	}

	private struct POPS_SInventoryPlatform
	{
		public string _pName;
	}

	private struct POPS_SInventoryProduct
	{
		public string _pProductId;
		public string _pProductType;
		public string _pSku;
		public string _pTitle;
		/// <summary>
		/// Despite the _p prefix, this field holds an int, not a pointer, and sits between _pSku's
		/// neighbours and _pPlatforms in that order.
		/// </summary>
		public int _pPlatformsCount;
		public IntPtr _pPlatforms;
	}

	private struct POPS_SInventoryResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}

	private struct POPS_SOwnedItem
	{
		public string _pId;
		public string _pName;
		public string _pNameSpace;
	}

	private struct POPS_SStorageEntry
	{
		public string _pKey;
		public string _pValue;
		public string _pNamespace;
	}

	private struct POPS_STimedItem
	{
		public string _pId;
		public string _pName;
		public string _pStartTime;
		public string _pExpirationTime;
		public string _pTimestamp;
		public string _pNameSpace;
	}
}

/**
 * Legal API
 */
public partial class PopsApiWrapper : IDisposable
{
	/// <summary>
	/// Every text field here is a raw pointer, so the reading code must convert each one
	/// separately.
	/// </summary>
	private struct POPS_SLegalGetDocumentResult
	{
		public IntPtr _pMessage;
		public byte _Success;
		public IntPtr _pTitle;
		public IntPtr _pType;
		public IntPtr _pRaw;
		public IntPtr _pLanguage;
		public IntPtr _pUrl;
	}

	private struct POPS_SLegalGetDocumentsListEntry
	{
		public IntPtr _pTitle;
		public IntPtr _pType;
	}

	private struct POPS_SLegalGetDocumentsListResult
	{
		public IntPtr _pMessage;
		public byte _Success;
		public IntPtr _pEntries;
		public int _nEntriesCount;
	}

	private struct POPS_SLegalGetViewedResult
	{
		public IntPtr _pMessage;
		public byte _Success;
		public IntPtr _pDocumentsViewed;
		public int _nDocumentsViewedCount;
	}

	private struct POPS_SLegalSetViewedResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}
}

/**
 * Account API
 */
public partial class PopsApiWrapper : IDisposable
{
	private struct POPS_SInvalidateLoginTokenResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}
}

/**
 * Mods Api
 */
public partial class PopsApiWrapper : IDisposable
{
	/// <summary>
	/// Carries a string, an integer and an int tag side by side. The LPStr attribute makes the
	/// marshaler convert the string to and from a pointer to single-byte ANSI characters.
	/// </summary>
	private struct POPS_SModsMetaDataValue
	{
		[MarshalAs(UnmanagedType.LPStr)]
		public string _String;
		public int _Integer;
		public int _Type;
	}

	/// <summary>
	/// The three query strings are converted by the marshaler. _Tags is a raw pointer beside
	/// _TagCount, so whatever it points to has to be prepared in unmanaged memory separately.
	/// </summary>
	private struct POPS_SModsCountDesc
	{
		[MarshalAs(UnmanagedType.LPStr)]
		public string _Query;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _Author;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _RequiredVersion;
		public IntPtr _Tags;
		public int _TagCount;
	}

	private struct POPS_SModsCountResult
	{
		public IntPtr _pMessage;
		public byte _Success;
		public int _Count;
	}

	private struct POPS_SModsGetDownloadInfoResult
	{
		public IntPtr _pMessage;
		public byte _Success;
		public IntPtr _pName;
		public IntPtr _pHashType;
		public IntPtr _pContentPath;
		public IntPtr _pContent;
		public int _ContentCount;
	}

	private struct POPS_SModsGetInstalledEntry
	{
		public int _ModID;
		public byte _Enabled;
		public IntPtr _Installed;
		public IntPtr _DisplayName;
		public IntPtr _LatestVersion;
		public IntPtr _MetaData;
		public int _MetaDataCount;
	}

	private struct POPS_SModsGetInstalledResult
	{
		public IntPtr _pMessage;
		public byte _Success;
		public IntPtr _Entries;
		public int _EntryCount;
	}

	private struct POPS_SModsGetManifestResult
	{
		public IntPtr _pMessage;
		public byte _Success;
		public IntPtr _pName;
		public IntPtr _pHashType;
		public IntPtr _pContent;
		public int _ContentCount;
	}

	private struct POPS_SModsGetRepoInfoResult
	{
		public IntPtr _pMessage;
		public byte _Success;
		public IntPtr _pDocVersion;
		public IntPtr _pLastUpdated;
		public IntPtr _pVersions;
		public int _VersionsCount;
		public IntPtr _pVersionOrder;
		public int _VersionOrderCount;
	}

	private struct POPS_SModsGetUserRatingResult
	{
		public IntPtr _pMessage;
		public byte _Success;
		public int _Rating;
	}

	private struct POPS_SModsInstallModResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}

	private struct POPS_SModsGetDetailsResult
	{
		public IntPtr _pMessage;
		public byte _Success;
		public int _ModID;
		public IntPtr _Name;
		public IntPtr _Game;
		public IntPtr _DisplayName;
		public IntPtr _ShortDescription;
		public IntPtr _LongDescription;
		public IntPtr _DisplayImagePath;
		public IntPtr _RepositoryPath;
		public IntPtr _Author;
		public IntPtr _RequiredVersion;
		public IntPtr _ModVersion;
		public IntPtr _Tags;
		public int _TagCount;
		public IntPtr _Background;
		public int _Rating;
		public int _RatingsTotal;
		/// <summary>
		/// The change log is embedded by value, not through a pointer. Its pointer and count
		/// therefore take space inside this struct and shift the offset of every field after it.
		/// </summary>
		public POPS_SModsChangeLog _ChangeLog;
		public IntPtr _Requirements;
		public int _RequirementCount;
		public IntPtr _Screenshots;
		public int _ScreenshotCount;
		public IntPtr _MetaData;
		public int _MetaDataCount;
	}

	private struct POPS_SModsGetContentPathResult
	{
		public IntPtr _pMessage;
		public byte _Success;
		public IntPtr _pAppend;
		public IntPtr _pPrepend;
		public int _Ttl;
	}

	/// <summary>
	/// _Version is embedded by value, so each element is as large as a pointer plus a whole
	/// POPS_SModsRepoVersionEntry. This size matters when stepping through an array of these
	/// elements.
	/// </summary>
	private struct POPS_SModsRepoKeyVersion
	{
		public IntPtr _Key;
		public POPS_SModsRepoVersionEntry _Version;
	}

	private struct POPS_SModsRepoVersionEntry
	{
		public IntPtr _CompleteSize;
		public IntPtr _ExePath;
		public IntPtr _SubRepositories;
		public int _SubRepositoriesCount;
		public IntPtr _Dependencies;
		public int _DependenciesCount;
		public IntPtr _Patches;
		public int _PatchesCount;
	}

	private struct POPS_SModsRepoDependencyEntry
	{
		public IntPtr _DependencySize;
		public IntPtr _Path;
		public IntPtr _ExePath;
		public IntPtr _Parameters;
		public int _ParametersCount;
		public IntPtr _AcceptedCodes;
		public int _AcceptedCodesCount;
	}

	private struct POPS_SModsRepoPatchEntry
	{
		public IntPtr _Timestamp;
		public IntPtr _SizePacked;
		public IntPtr _SizeUnpacked;
	}

	/// <summary>
	/// Same key-plus-embedded-value shape as POPS_SModsRepoKeyVersion: the dependency entry is
	/// stored inline after the key pointer.
	/// </summary>
	private struct POPS_SModsRepoKeyDependency
	{
		public IntPtr _Key;
		public POPS_SModsRepoDependencyEntry _Dependency;
	}

	private struct POPS_SModsRepoKeyPatch
	{
		public IntPtr _Key;
		public POPS_SModsRepoPatchEntry _Patch;
	}

	private struct POPS_SModsRepoSubRepositoryEntry
	{
		public IntPtr _RepositoryName;
		public IntPtr _CompatibleVersions;
		public int _CompatibleVersionsCount;
		public IntPtr _RelativePath;
	}

	private struct POPS_SModsUpdateUserRatingDesc
	{
		public int _ModID;
		public int _Rating;
	}

	private struct POPS_SModsUpdateUserRatingResult
	{
		public IntPtr _pMessage;
		public byte _Success;
		public int _Rating;
	}

	/// <summary>
	/// The key is converted by the marshaler, and the embedded value brings its own LPStr string
	/// and two ints inline.
	/// </summary>
	private struct POPS_SModsKeyValue
	{
		[MarshalAs(UnmanagedType.LPStr)]
		public string _Key;
		public POPS_SModsMetaDataValue _Value;
	}

	private struct POPS_SModsManifestContentEntry
	{
		public IntPtr _pFilePath;
		/// <summary>
		/// ulong keeps file sizes 64 bits wide regardless of process bitness, matching
		/// _UncompressedFileSize below.
		/// </summary>
		public ulong _FileSize;
		public IntPtr _pHash;
		public IntPtr _pFlags;
		public ulong _UncompressedFileSize;
		public IntPtr _pCompressAlgo;
	}

	/// <summary>
	/// Field names do not affect the layout; only field order and types do. Renaming a field is
	/// harmless, but reordering or retyping one is not.
	/// </summary>
	private struct POPS_SModsChangeLog
	{
		public IntPtr Entries;
		public int _EntryCount;
	}

	private struct POPS_SModsChangeLogEntry
	{
		public IntPtr _ModVersion;
		public IntPtr _Released;
		public IntPtr _Details;
	}

	private struct POPS_SModsScreenshot
	{
		public IntPtr _Image;
		public IntPtr _Thumbnail;
	}

	private struct POPS_SModsRequirement
	{
		public int _ModID;
		public IntPtr _ProductType;
		public IntPtr _Name;
	}

	private struct POPS_SModsDisableModResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}

	private struct POPS_SModsEnableModResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}

	/// <summary>
	/// Mixes marshaled strings with raw pointer/count pairs. The marshaler creates native copies of
	/// the LPStr strings when the struct is passed, while the buffers behind _Tags,
	/// _ScreenshotNames, _DescriptionImageNames and _Dependencies have to be prepared by hand.
	/// </summary>
	private struct POPS_SModsPublishModDesc
	{
		[MarshalAs(UnmanagedType.LPStr)]
		public string _ModName;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _DisplayName;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _RecommendedGameVersion;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _ShortDescription;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _LongDescription;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _ContentFileName;
		public IntPtr _Tags;
		public int _TagCount;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _Thumbnail;
		public IntPtr _ScreenshotNames;
		public int _ScreenshotNamesCount;
		public IntPtr _DescriptionImageNames;
		public int _DescriptionImageNamesCount;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _BackgroundColor;
		public IntPtr _Dependencies;
		public int _DependenciesCount;
	}

	private struct POPS_SModsPublishModResult
	{
		public IntPtr _pMessage;
		public byte _Success;
		public int _ModId;
	}

	private struct POPS_SModsRemoveFileResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}

	/// <summary>
	/// The reason, description and reporter strings are marshaled as ANSI pointers after the int
	/// mod id, in this order.
	/// </summary>
	private struct POPS_SModsReportDesc
	{
		public int _ModID;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _Reason;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _Description;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _Reporter;
	}

	private struct POPS_SModsReportResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}

	private struct POPS_SModsSearchDesc
	{
		[MarshalAs(UnmanagedType.LPStr)]
		public string _Query;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _Author;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _RequiredVersion;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _SortBy;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _OrderBy;
		public IntPtr _Tags;
		public int _TagCount;
		public int _Page;
		public int _PageSize;
	}

	/// <summary>
	/// Unlike most entries in this file, the text fields here are LPStr strings converted by the
	/// marshaler. _Tags and _MetaData stay raw pointers with their counts.
	/// </summary>
	private struct POPS_SModsSearchEntry
	{
		public int _ModID;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _Name;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _DisplayName;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _ShortDescription;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _DisplayImagePath;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _RepositoryPath;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _Author;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _RequiredVersion;
		[MarshalAs(UnmanagedType.LPStr)]
		public string _ModVersion;
		public IntPtr _Tags;
		public int _TagCount;
		public int _Rating;
		public int _RatingsTotal;
		public IntPtr _MetaData;
		public int _MetaDataCount;
	}

	private struct POPS_SModsSearchResult
	{
		public IntPtr _pMessage;
		public byte _Success;
		public IntPtr _Entries;
		public int _EntryCount;
	}

	private struct POPS_SModsUninstallModResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}
}

/**
 * Social Api
 */
public partial class PopsApiWrapper : IDisposable
{
	/// <summary>
	/// Enum members take the values 0, 1, and so on in declaration order, and those ints are what
	/// native code sees wherever an enum is embedded in a POPS_ struct. Here FriendRequest is 0 and
	/// Reload is 1, so inserting or reordering members changes the values exchanged.
	/// </summary>
	public enum SocialFriendListUpdatesType
	{
		FriendRequest,
		Reload
	}

	public enum SocialXMPPLogLevel
	{
		None,
		Debug,
		Info,
		Warning,
		Error,
	}

	/// <summary>
	/// Embedded directly in POPS_SSocialListenPresenceResult, so Available travels as 0 and Offline
	/// as 4.
	/// </summary>
	public enum SocialPresenceAvailability
	{
		Available,
		Away,
		Unavailable,
		DoNotDisturb,
		Offline,
	}

	/// <summary>
	/// Embedded in POPS_SSocialListenMessagesResult as an int, so Normal is 0, Room is 1 and
	/// Whisper is 2.
	/// </summary>
	public enum SocialMessageType
	{
		Normal,
		Room,
		Whisper
	}

	public enum SocialFriendRequestType
	{
		Ingoing,
		Outgoing
	}

	/// <summary>
	/// Embedded in SocialListenStatusResult, so Connect is 0, Disconnect is 1 and Fail is 2.
	/// </summary>
	public enum SocialConnectionStatus
	{
		Connect,
		Disconnect,
		Fail
	}

	/// <summary>
	/// Managed counterpart of POPS_SSocialListenFriendListUpdatesResult, with the data pointer
	/// replaced by a string.
	/// </summary>
	public struct SocialListenFriendListUpdatesResult
	{
		public SocialFriendListUpdatesType Type;
		public string Data;
	}

	public delegate int SocialListenFriendListUpdatesCallbackDelegate(SocialListenFriendListUpdatesResult result);

	/// <summary>
	/// Mirrors POPS_SSocialListenMessagesResult field for field, with strings in place of pointers.
	/// </summary>
	public struct SocialListenMessagesResult
	{
		public SocialMessageType _pType;
		public string _pFromGUID;
		public string _pFromNickname;
		public string _pRoomName;
		public string _pMessage;
		public string _pDelay;
	}

	public delegate int SocialListenMessagesCallbackDelegate(SocialListenMessagesResult result);

	/// <summary>
	/// Mirrors POPS_SSocialListenPresenceResult, with strings in place of its pointer fields.
	/// </summary>
	public struct SocialListenPresenceResult
	{
		public string _pFromGUID;
		public string _pFromNickname;
		public string _pRoomName;
		public SocialPresenceAvailability _eAvailability;
		public string _pStatus;
		public string _pDelay;
	}

	public delegate int SocialListenPresenceCallbackDelegate(SocialListenPresenceResult result);

	public delegate int SocialListenStatusCallbackDelegate(SocialConnectionStatus result);

	/// <summary>
	/// The explicit sequential attribute matches the default layout of C# structs, so these structs
	/// lay out the same way as the unattributed ones above.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	private struct POPS_SSocialResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}

	[StructLayout(LayoutKind.Sequential)]
	private struct POPS_SSocialAddFriendResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}

	[StructLayout(LayoutKind.Sequential)]
	private struct POPS_SSocialRemoveFriendResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}

	[StructLayout(LayoutKind.Sequential)]
	private struct POPS_SSocialGetFriendsListResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}

	/// <summary>
	/// Cdecl tells the marshaler that native code calls with the caller-cleans convention. The
	/// native struct arrives as a pointer and is exposed as a ref parameter. A delegate instance
	/// handed to native code must stay referenced for as long as native code may call it, or the
	/// garbage collector can reclaim it.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void SocialCallback(IntPtr ctx, IntPtr userData, ref POPS_SSocialResult result);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void SocialLeaveRoomCallback(IntPtr ctx, IntPtr userData, ref POPS_SSocialLeaveRoomResult result);

	/// <summary>
	/// Here the room name pointer sits between the message and the success byte, so this struct
	/// does not share the common message-then-flag shape.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	private struct POPS_SSocialLeaveRoomResult
	{
		public IntPtr _pMessage;
		public IntPtr _pRoomName;
		public byte _Success;
	}

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void SocialJoinRoomCallback(IntPtr ctx, IntPtr userData, ref POPS_SSocialJoinRoomResult result);

	[StructLayout(LayoutKind.Sequential)]
	private struct POPS_SSocialJoinRoomResult
	{
		public IntPtr _pMessage;
		public IntPtr _pRoomName;
		public byte _Success;
	}

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void SocialAddFriendCallback(IntPtr ctx, IntPtr taskId, ref POPS_SSocialAddFriendResult result);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void SocialRemoveFriendCallback(IntPtr ctx, IntPtr taskId, ref POPS_SSocialRemoveFriendResult result);

	/// <summary>
	/// The friend entries arrive as a raw pointer and count in the argument list rather than inside
	/// the result struct, which carries only the message and flag.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void SocialGetFriendsListCallback(IntPtr ctx, IntPtr taskId, IntPtr pEntries, int nEntriesCount, ref POPS_SSocialGetFriendsListResult result);

	[StructLayout(LayoutKind.Sequential)]
	private struct POPS_SSocialRespondToFriendRequestResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void SocialRespondToFriendRequestCallback(IntPtr ctx, IntPtr taskId, ref POPS_SSocialRespondToFriendRequestResult result);

	[StructLayout(LayoutKind.Sequential)]
	private struct POPS_SSocialRemoveOutgoingFriendRequestResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void SocialRemoveOutgoingFriendRequestCallback(IntPtr ctx, IntPtr taskId, ref POPS_SSocialRemoveOutgoingFriendRequestResult result);

	[StructLayout(LayoutKind.Sequential)]
	private struct POPS_SSocialGetOpenFriendRequestsResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}

	/// <summary>
	/// The parameter order differs from SocialGetFriendsListCallback: the result comes before the
	/// entries pointer and count, and it must stay that way to match the native signature.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void SocialGetOpenFriendRequestsCallback(IntPtr ctx, IntPtr taskId, ref POPS_SSocialGetOpenFriendRequestsResult result, IntPtr pEntries, int nEntriesCount);

	/// <summary>
	/// Listener callbacks return an int to native code, unlike the void completion callbacks above.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int SocialListenFriendListUpdatesCallback(IntPtr ctx, IntPtr userData, ref POPS_SSocialListenFriendListUpdatesResult result);

	[StructLayout(LayoutKind.Sequential)]
	private struct POPS_SSocialListenFriendListUpdatesResult
	{
		public SocialFriendListUpdatesType _eType;
		public IntPtr _pData;
	}

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int SocialListenMessagesCallback(IntPtr ctx, IntPtr userData, ref POPS_SSocialListenMessagesResult result);

	[StructLayout(LayoutKind.Sequential)]
	private struct POPS_SSocialListenMessagesResult
	{
		public SocialMessageType _pType;
		public IntPtr _pFromGUID;
		public IntPtr _pFromNickname;
		public IntPtr _pRoomName;
		public IntPtr _pMessage;
		public IntPtr _pDelay;
	}

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int SocialListenPresenceCallback(IntPtr ctx, IntPtr pUserData, ref POPS_SSocialListenPresenceResult result);

	[StructLayout(LayoutKind.Sequential)]
	private struct POPS_SSocialListenPresenceResult
	{
		public IntPtr _pFromGUID;
		public IntPtr _pFromNickname;
		public IntPtr _pRoomName;
		/// <summary>
		/// The enum takes an int-sized slot between pointer fields, so on 64-bit it is followed by
		/// padding before _pStatus.
		/// </summary>
		public SocialPresenceAvailability _eAvailability;
		public IntPtr _pStatus;
		public IntPtr _pDelay;
	}

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate int SocialListenStatusCallback(IntPtr ctx, IntPtr userData, ref SocialListenStatusResult result);

	/// <summary>
	/// Wraps a single enum value in a struct so that the callback receives it through a pointer,
	/// like the other listener results.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	private struct SocialListenStatusResult
	{
		public SocialConnectionStatus _eSocialConnectionStatus;
	}
}

/**
 * Newsletter API
 */
public partial class PopsApiWrapper : IDisposable
{
	private struct POPS_SNewsletterResult
	{
		public IntPtr _pMessage;
		public byte _Success;
	}
}

/**
 * Telemetry API
 */
public partial class PopsApiWrapper : IDisposable
{
	/// <summary>
	/// Managed shape of one telemetry event: a name plus string key/value pairs. It has no fixed
	/// layout relation to POPS_STelemetryEntry, whose pairs are a raw pointer and a count.
	/// </summary>
	public struct TelemetryEntry
	{
		public string eventName;

		public ICollection<KeyValuePair<string, string>> keyValuePairs;
	}

	private struct POPS_STelemetryEntry
	{
		[MarshalAs(UnmanagedType.LPStr)]
		public string _eventName;
		/// <summary>
		/// The data behind this pointer lives in unmanaged memory. That memory has to stay
		/// allocated for as long as the native call reads it.
		/// </summary>
		public IntPtr _dataEntries;
		public int _dataEntryCount;
	}
}

/**
 * Upload API
 */
public partial class PopsApiWrapper : IDisposable
{
	/// <summary>
	/// Starts with the same message pointer and flag as the other results, followed by a raw
	/// pointer to the etag text.
	/// </summary>
	private struct POPS_SModsUploadFileResult
	{
		public IntPtr _pMessage;
		public byte _Success;
		public IntPtr _pEtag;
	}
}

}
