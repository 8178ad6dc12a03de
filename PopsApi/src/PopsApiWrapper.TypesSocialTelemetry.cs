/*
 * Declares the interop structs, managed result classes and native callback delegates for a wrapper
 * around a native API, and implements its social presence and messaging, telemetry and newsletter
 * calls. Outgoing data is copied from managed key/value collections into fixed-layout structs or
 * into blocks from a PopsAllocator, which are released once the native call returns. Incoming
 * results arrive through static callbacks that get an IntPtr id back from the native side, use it
 * to find the pending async result or the registered subscriber, copy the native strings into
 * managed objects, and then complete or notify. The callback managers and the marshalled struct
 * sizes are static fields, so every wrapper instance shares them.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace PopsApi
{
	public partial class PopsApiWrapper : IDisposable
	{
		#region Classes
		
		public class FileListItem
		{
			public string Path;
			public string Modified;
			public string Etag;
			public int Size;
		}
		
		/// <summary>
		/// Sequential layout matching a native feed entry: an item count followed by a pointer to
		/// that many POPS_SFeedItem64 records stored back to back.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		unsafe struct POPS_SFeedEntry64
		{
			public int _nItemCount;
			public IntPtr _pItems;

			/// <summary>
			/// Copies the native items one by one, stepping the pointer by POPS_SFeedItemSize, the
			/// managed marshalled size of POPS_SFeedItem64. With 3 items of size S, reads happen at
			/// _pItems, _pItems+S and _pItems+2S. A count of zero returns an empty array and never
			/// reads the pointer. The stride only works if the managed size equals the native
			/// element size.
			/// </summary>
			public POPS_SFeedItem64[] GetItems()
			{
			    POPS_SFeedItem64[] items = new POPS_SFeedItem64[_nItemCount];
				IntPtr ptr = _pItems;

				for (int i = 0; i < _nItemCount; ++i)
				{
					items[i] = ( POPS_SFeedItem64 )Marshal.PtrToStructure(ptr, typeof(POPS_SFeedItem64));
					// Pointer arithmetic goes through ToInt64 so that addresses above the 32-bit
					// range stay correct in 64-bit processes.
					ptr = new IntPtr(ptr.ToInt64() + POPS_SFeedItemSize);
				}

				return items;
			}
		}
		
		// http://stackoverflow.com/questions/580234/working-with-variable-length-structs-in-c-sharp
		/// <summary>
		/// 64bit compatible version of POPS_SFeedItem to be used internally only
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		unsafe struct POPS_SFeedItem64
		{
			/// <summary>
			/// LPStr makes PtrToStructure read the key as a null-terminated ANSI string and copy it
			/// into a managed string.
			/// </summary>
			[MarshalAs( UnmanagedType.LPStr )]
			public string _pKey;
			public int _Type;
			/// <summary>
			/// Kept as a raw pointer and turned into a string only on demand in GetString.
			/// </summary>
			public IntPtr _pString;
			public double _nNumber;

			// Get string of item
			public string GetString()
			{
			    // Only type 0 is read as a string. Any other type returns null, leaving _nNumber
			    // as the item's only value.
			    if ( _Type == 0 )
			    {
			        return Marshal.PtrToStringAnsi(_pString);
			    }
			    
			    return null;
			}
		}
		
		public enum InventoryCategory
		{
			ALL = 0,
			ITEMS,
			BULKITEMS,
			STORAGE,
			TIMEDITEMS
		}
		
		/// <summary>
		/// Tagged value. The constructor that is called sets ValueType and fills only the matching
		/// field, so the other field keeps its default (null or 0). Callers should check ValueType
		/// before reading a value.
		/// </summary>
		public class ModsKeyValue
		{
			public enum VALUE_TYPE
			{
				STRING,
				NUMBER
			}

			private VALUE_TYPE _valueType;
			public VALUE_TYPE ValueType
			{
				get { return _valueType; }
			}

			private string _key;
			private string _stringVal;
			private int _numberVal;

			public ModsKeyValue(string key, string value)
			{
				_valueType = VALUE_TYPE.STRING;
				_key = key;
				_stringVal = value;
			}

			public ModsKeyValue(string key, int value)
			{
				_valueType = VALUE_TYPE.NUMBER;
				_key = key;
				_numberVal = value;
			}

			public string Key
			{
				get { return _key; }
			}

			public string StringValue
			{
				get { return _stringVal; }
			}

			public int NumberValue
			{
				get { return _numberVal; }
			}
		}

		/// <summary>
		/// Mods Publish Dependency Entry for mods
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		unsafe struct POPS_SModsPublishDependencyEntry
		{
			/// <summary>
			/// Both fields are marshalled as pointers to ANSI strings, so the native side receives
			/// char pointers and not inline buffers.
			/// </summary>
			[MarshalAs( UnmanagedType.LPStr )]
			public string _Type;
			[MarshalAs( UnmanagedType.LPStr )]
			public string _Value;

			public POPS_SModsPublishDependencyEntry(string key, string value)
			{
				_Type = key;
				_Value = value;
			}

			/// <summary>
			/// The pair's Key becomes the dependency type and its Value becomes the dependency
			/// value.
			/// </summary>
			public POPS_SModsPublishDependencyEntry(KeyValuePair<string, string> keyValue)
			{
				_Type = keyValue.Key;
				_Value = keyValue.Value;
			}
		}

		public class GameProfile
		{
			public string UserId;
			public string Franchise;
			public string ProfileName;
			public bool IsBanned;
			public bool IsDeveloper;
		}

		

		public class IndexingResult
		{
			public string DocumentId;
			public int	Version;
		}

		/// <summary>
		/// Same tagged pattern as ModsKeyValue, with three kinds. Unused fields stay false, null or
		/// 0.0, so ValueType decides which property holds the real value.
		/// </summary>
		public class IndexingKeyValuePair
		{
			
			public enum VALUE_TYPE
			{
				BOOL,
				STRING,
				NUMBER
			}

			private VALUE_TYPE _valueType;
			public VALUE_TYPE ValueType
			{
				get { return _valueType; }
			}

			private string _key;
			private string _stringVal;
			private bool _boolVal;
			private double _numberVal;

			public IndexingKeyValuePair(string key, string value)
			{
				_valueType = VALUE_TYPE.STRING;
				_key = key;
				_stringVal = value;
			}
			public IndexingKeyValuePair(string key, bool value)
			{
				_valueType = VALUE_TYPE.BOOL;
				_key = key;
				_boolVal = value;
			}

			public IndexingKeyValuePair(string key, double value)
			{
				_valueType = VALUE_TYPE.NUMBER;
				_key = key;
				_numberVal = value;
			}

			public string Key
			{
				get { return _key; }
			}

			public string StringValue
			{
				get { return _stringVal; }
			}
			public bool BoolValue
			{
				get { return _boolVal; }
			}

			public double NumberValue
			{
				get { return _numberVal; }
			}
		}

		/// <summary>
		/// One update operation: Action says how the native side should apply KeyValue to the
		/// indexed property.
		/// </summary>
		public class IndexingUpdateEntry
		{
			public enum ACTION
			{
				ADD,
				ADD_DISTINCT,
				SUBTRACT,
				SET
			}

			public ACTION Action;
			public IndexingKeyValuePair KeyValue;
		}

		/// <summary>
		/// Helper class for interop: holds pointers to array data
		/// </summary>
		class ArrayAllocations
		{
			/// <summary>
			/// Frees the array block and then every string block with FreeHGlobal, so each pointer
			/// must have come from AllocHGlobal. The pointers are not reset afterwards, so this
			/// must run only once for a given set.
			/// </summary>
			public void Dispose()
			{
				// free tempory allocated interop data
				Marshal.FreeHGlobal(ArrayPtr);
				foreach (IntPtr ptr in StrPtrs)
				{
					Marshal.FreeHGlobal(ptr);
				}
			}
			public IntPtr ArrayPtr;
			public List<IntPtr> StrPtrs;
		}



		/// <summary>
		/// Wrappers for inventory item results
		/// </summary>
		public class InventoryItems
		{
			public ICollection<OwnedItem> OwnedItems;
			public ICollection<BulkItem> BulkItems;
			public ICollection<TimedItem> TimedItems;
			public ICollection<StorageEntry> StorageEntries;
		}

		/// <summary>
		/// Common name and namespace shared by the owned, bulk and timed inventory kinds below.
		/// </summary>
		public abstract class InventoryItem
		{
			public string Name;
			public string Namespace;
		}

		public class OwnedItem : InventoryItem
		{
			public string Id;
		}

		public class BulkItem : InventoryItem
		{
			public double Amount;
		}

		public class TimedItem : InventoryItem
		{
			public string Id;
			public DateTime StartTime;
			public DateTime ExpirationTime;
			public DateTime Timestamp;
		}

		public class StorageEntry
		{
			public string Key;
			public string Value;
			public string Namespace;
		}
		public class DownloadsEntry
		{
			public string SKUID;
			public string Title;
			public string Label;
		}
		public class OwnedProduct
        {
			public string ProductId;
			public string ProductType;
			public string SKUID;
			public string Title;
			/// <summary>
			/// Defaults to an empty array so readers can enumerate it without a null check. An
			/// array seen as ICollection is read-only, so calling Add on this default throws
			/// NotSupportedException.
			/// </summary>
			public ICollection<Platform> Platforms = new Platform[0];
		}

		public class Platform
        {
			public string Name;
		}

		public class StorageReadEntry
        {
			public string Key;
			public string Value;
			public DateTime Timestamp;
		}

		public class App
		{
			public string id;
			public string type;
			public bool owned;
		}

		public class AchievementsSendEntry
		{
			public string ID;
			public int Progress;
			public bool Achieved;
		}

		public struct AchievementDescription
		{
			public string Language;
			public string Description;
			public string Title;
		}

		public class AchievementsGetResultEntry
		{
			public bool Success;
			public string GUID;
			public string Name;
			public ICollection<AchievementDescription> Descriptions;
			public bool Hidden;
			public byte[] ImageDataCompleted;
			public byte[] ImageDataIncomplete;
			public bool Achieved;
			public int Progress;
			public DateTime DateAchieved;
			public DateTime DateUpdated;
		}

		public class AchievementsListResultEntry
		{
			public string GUID;
			public string Name;
		}

		public class AppStatsEntry
		{
			public string Key;
			public int Value;
		}

		public class AppStatsGetResult
		{
			public bool Success;
			public string Key;
			public int Value;
			public string ErrorMessage;
			public string ErrorCode;
		}

		public class AppStatsChangeResult
		{
			public bool Success;
			public string Key;
			public string ErrorMessage;
			public string ErrorCode;
		}

		[StructLayout(LayoutKind.Sequential)]
		unsafe struct POPS_STelemetryData
		{
			/// <summary>
			/// ByValTStr embeds a fixed-length character buffer inside the struct instead of a
			/// pointer. A string longer than the buffer is cut off when marshalled so that it fits,
			/// terminator included.
			/// </summary>
			[MarshalAs( UnmanagedType.ByValTStr, SizeConst = POPS_TELEMETRY_KEYVALUE_SIZE )]
			public string _Key;
			[MarshalAs( UnmanagedType.ByValTStr, SizeConst = POPS_TELEMETRY_KEYVALUE_SIZE )]
			public string _Value;

			public POPS_STelemetryData( string key, string value )
			{
				_Key = key;
				_Value = value;
			}

			/// <summary>
			/// Copies the pair's Key and Value into the fixed-size fields. Truncation only happens
			/// later, when the struct is marshalled.
			/// </summary>
			public POPS_STelemetryData( KeyValuePair<string, string> keyValue )
			{
				_Key = keyValue.Key;
				_Value = keyValue.Value;
			}
		}

		public struct Connection
        {
			public string AccountId;
			public string Universe;
			public string UserId;
			public string Timestamp;
			public string Token;
			public string TokenExpiration;
		}

		public struct FriendsListEntry
        {
			public string UserId;
			public string Username;
		};

		public struct FriendRequest
        {
			public string UserId;
			public string Username;
			public SocialFriendRequestType Type;
		}

		public struct FileInfo
		{
			public string Etag;
		}

		// native file access (to use it for POPS API)
		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
			private delegate IntPtr FileOpen( [MarshalAs (UnmanagedType.LPStr)] string filename, [MarshalAs (UnmanagedType.LPStr)]string mode );
		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
			private delegate int FileClose( IntPtr filePtr );
		/// <summary>
		/// The arguments follow the fread order: destination buffer, element size, element count,
		/// file handle. The return value is a count.
		/// </summary>
		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
			private delegate UInt64 FileRead( IntPtr destBufPtr, UInt64 size, UInt64 count, IntPtr filePtr );
		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
			private delegate UInt64 FileWrite( IntPtr sourceBufPtr, UInt64 size, UInt64 count, IntPtr filePtr );

		/// <summary>
		/// The numeric values 0, 1 and 2 are passed as the origin argument of FileSeek, so their
		/// order must match the native enum.
		/// </summary>
		private enum EFileOrigin 
		{
			FILEORIGIN_BEGINNING = 0,
			FILEORIGIN_CURRENT,
			FILEORIGIN_END
		};

		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
			private delegate int FileSeek( IntPtr filePtr, UInt64 offset, EFileOrigin origin );
		[UnmanagedFunctionPointer (CallingConvention.Cdecl)]
			private delegate UInt64 FileTell( IntPtr filePtr );

		/// <summary>
		/// The message pointer is marshalled as an ANSI string before the managed handler sees it.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void InternalLogCallback(IntPtr userData, IntPtr ctx, [MarshalAs(UnmanagedType.LPStr)] string message);

		/// <summary>
		/// The native side hands back the userData pointer it was given with the request.
		/// SocialCallbackImpl and NewsletterCallbackImpl use that value as the task id to find the
		/// pending result.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void DownloadFileCallback(IntPtr ctx, IntPtr userData, ref POPS_SDownloadFileResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void FeedCallback(IntPtr ctx, IntPtr userData, IntPtr feedEntries, int noOfEntries);

		/// <summary>
		/// The entries pointer and count describe a native array that has to be walked element by
		/// element, like POPS_SFeedEntry64.GetItems does.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AchievementsGetCallback(IntPtr ctx, IntPtr pEntries, int nEntriesCount, IntPtr pUserData, ref POPS_SAchievementsResult pResult);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AchievementsListCallback(IntPtr ctx, IntPtr pEntries, int nEntriesCount, IntPtr pUserData, ref POPS_SAchievementsResult pResult);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AchievementsSendCallback(IntPtr ctx, IntPtr pUserData, ref POPS_SAchievementsResult pResult);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AchievementsStoreToDiskCallback(IntPtr ctx, IntPtr pUserData, ref POPS_SAchievementsResult pResult);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AppStatsCallback(IntPtr ctx, IntPtr pUserData, IntPtr pEntries, int nEntriesCount, ref POPS_SAppStatsResult pResult);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AppStatsGetCallback(IntPtr ctx, IntPtr pUserData, IntPtr entries, int nEntriesCount, ref POPS_SAppStatsResult pResult);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void FileStorageReadCallback(IntPtr ctx, IntPtr userData, ref POPS_SFileStorageResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void FileStorageSaveCallback(IntPtr ctx, IntPtr userData, ref POPS_SFileStorageResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void FileStorageDeleteCallback(IntPtr ctx, IntPtr userData, ref POPS_SFileStorageResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void FileStorageListCallback(IntPtr ctx, IntPtr userData, IntPtr entries, int nEntries);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void IndexingCreateCallback(IntPtr ctx, IntPtr userData, ref POPS_SIndexingResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void IndexingUpdateCallback(IntPtr ctx, IntPtr userData, ref POPS_SIndexingResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void IndexingDeleteCallback(IntPtr ctx, IntPtr userData, ref POPS_SIndexingDeletionResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void GameProfileCallback(IntPtr ctx, IntPtr userData, ref POPS_SGameProfileResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void GameProfileRetrieveCallback(IntPtr ctx, IntPtr userData, ref POPS_SGameProfileResult result, ref POPS_SGameProfileEntry entry);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void GetAppChildrenCallback(IntPtr ctx, IntPtr userData, IntPtr pEntries, int nEntriesCount, ref POPS_SAppGetChildrenResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AccountConnectCallback(IntPtr ctx, IntPtr userData, ref POPS_SAccountLoginResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AccountCreateCallback(IntPtr ctx, IntPtr userData, ref POPS_SAccountCreateResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AccountLoginCallback(IntPtr ctx, IntPtr userData, ref POPS_SAccountLoginResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AccountResetPasswordCallback(IntPtr ctx, IntPtr userData, ref POPS_SAccountResetPasswordResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AccountUpdateDetailsCallback(IntPtr ctx, IntPtr userData, ref POPS_SAccountUpdateDetailsResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AccountAddEmailCallback(IntPtr ctx, IntPtr userData, ref POPS_SAccountAddEmailResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AccountAddCredentialsCallback(IntPtr ctx, IntPtr userData, ref POPS_SAccountAddCredentialsResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AccountConnectionsCallback(IntPtr ctx, IntPtr userData, IntPtr pEntries, int nEntriesCount, ref POPS_SAccountConnectionsResult result);

		public struct AccountGetDetailsAccount
        {
			public string Email;
			public bool IsEmailVerified;
			public string CreationDate;
			public string Referer;
			public string Source;
		};

		public struct AccountGetDetailsAccountDetails
        {
			public string FirstName;
			public string LastName;
			public string AddressLine1;
			public string AddressLine2;
			public string City;
			public string State;
			public string ZipCode;
			public string Country;
			public string Phone;
			public string Language;
			public string DateOfBirth;
		};

		public struct AccountGetDetailsResult
        {
			public AccountGetDetailsAccount Account;
			public AccountGetDetailsAccountDetails AccountDetails;
		}
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AccountGetDetailsCallback(IntPtr ctx, IntPtr userData, ref POPS_SAccountGetDetailsResult result);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AccountIsOnlineCallback(IntPtr ctx, IntPtr userData, ref POPS_SAccountIsOnlineResult result);
		// Use int instead of bool for delegate signature to ensure that it matches platform defaults
		// (Because of the above, need delegate wrapper.)
		private static int SocialListenPresenceCallbackWrapper(IntPtr context, IntPtr callbackId, ref POPS_SSocialListenPresenceResult result)
		{
			// Every string is copied out of the native result before user code runs, so the
			// managed result does not depend on the native pointers after this method returns.
			SocialListenPresenceResult managedResult = new SocialListenPresenceResult();
			managedResult._pFromGUID = Marshal.PtrToStringAnsi(result._pFromGUID);
			managedResult._pFromNickname = Marshal.PtrToStringAnsi(result._pFromNickname);
			managedResult._pRoomName = Marshal.PtrToStringAnsi(result._pRoomName);
			managedResult._eAvailability = result._eAvailability;
			managedResult._pStatus = Marshal.PtrToStringAnsi(result._pStatus);
			managedResult._pDelay = Marshal.PtrToStringAnsi(result._pDelay);

			// Finds the subscriber under the id returned by Push at subscribe time. A return value
			// of 0 means unsubscribe: the entry is popped and 0 is also passed back to the native
			// side. A return value of 1 keeps the subscriber registered for the next update.
			SocialListenPresenceCallbackDelegate callback = SocialListenPresenceCallbacks.Get(callbackId);
			int remainSubscribed = callback(managedResult);
			if (remainSubscribed == 0)
			{
				SocialListenPresenceCallbacks.Pop(callbackId);
			}
			return remainSubscribed;
		}
		/// <summary>
		/// Same subscribe and unsubscribe protocol as the presence wrapper, with just the update
		/// type and one data string copied into the managed result.
		/// </summary>
		private static int SocialListenFriendListUpdatesCallbackWrapper(IntPtr context, IntPtr callbackId, ref POPS_SSocialListenFriendListUpdatesResult result)
		{
			SocialListenFriendListUpdatesResult managedResult = new SocialListenFriendListUpdatesResult();
			managedResult.Type = result._eType;
			managedResult.Data = Marshal.PtrToStringAnsi(result._pData);

			SocialListenFriendListUpdatesCallbackDelegate callback = SocialListenFriendListUpdatesCallbacks.Get(callbackId);
			int remainSubscribed = callback(managedResult);
			if (remainSubscribed == 0)
			{
				SocialListenFriendListUpdatesCallbacks.Pop(callbackId);
			}
			return remainSubscribed;
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void InvalidateLoginTokenCallback(IntPtr ctx, IntPtr userData, ref POPS_SInvalidateLoginTokenResult result);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AccountMergeShadowCallback(IntPtr ctx, IntPtr userData, ref POPS_SAccountMergeShadowResult result);

		public struct AccountGetMergeStatusResult
        {
			public string Status;
			public string StatusMessage;
		}
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void AccountGetMergeStatusCallback(
			IntPtr ctxt,
			IntPtr pUserData,
			ref POPS_SAccountGetMergeStatusResult pResult);

		/// <summary>
		/// Computed once and used as the stride in GetItems. It has to match the native
		/// POPS_SFeedItem64 size.
		/// </summary>
		private static int POPS_SFeedItemSize = Marshal.SizeOf(typeof(POPS_SFeedItem64));
		private static Dictionary<IntPtr, FileStream> openFiles = new Dictionary<IntPtr, FileStream>();
		private static int POPS_SFileEntrySize = Marshal.SizeOf(typeof(POPS_SFileEntry));
		private static int POPS_SIndexingUpdateEntrySize = Marshal.SizeOf(typeof(POPS_IndexingPropertyUpdate));
		private static int POPS_SIndexingKeyValuePairSize = Marshal.SizeOf(typeof(POPS_SIndexingKeyValuePair64));
		private static Encoding enc = Encoding.UTF8;

		static LogCallback extLogger = null;

		static object syncRoot = Guid.NewGuid();
		static private Dictionary<IntPtr, object> outstandingTasks = new Dictionary<IntPtr,object>();

		/// <summary>
		/// Static, so registrations and their ids are shared by all wrapper instances and outlive
		/// any one of them.
		/// </summary>
		private static CallbackManager<SocialListenStatusCallbackDelegate> SocialListenStatusCallbacks = new CallbackManager<SocialListenStatusCallbackDelegate>();
		private static CallbackManager<SocialListenMessagesCallbackDelegate> SocialListenMessagesCallbacks = new CallbackManager<SocialListenMessagesCallbackDelegate>();
		private static CallbackManager<SocialListenPresenceCallbackDelegate> SocialListenPresenceCallbacks = new CallbackManager<SocialListenPresenceCallbackDelegate>();
		private static CallbackManager<SocialListenFriendListUpdatesCallbackDelegate> SocialListenFriendListUpdatesCallbacks = new CallbackManager<SocialListenFriendListUpdatesCallbackDelegate>();

		#endregion
		
		/// <summary>
		/// Registers the callback first and passes its id as userData, so the static wrapper
		/// delegate can route native events back to this callback.
		/// </summary>
		public void SocialListenPresence(SocialListenPresenceCallbackDelegate callback)
		{
			IntPtr callbackId = SocialListenPresenceCallbacks.Push(callback);
			POPS_SocialListenPresence(this.ctx, callbackId, _SocialListenPresenceCallback);
		}

		public void SocialSetPresence(SocialPresenceAvailability availability)
		{
			POPS_SocialSetPresence(this.ctx, availability);
		}

		public void SocialSetPresenceRoom(SocialPresenceAvailability availability, string roomName)
		{
			// The native call takes the room name before the availability, the reverse of this
			// method's parameters.
			POPS_SocialSetPresenceRoom(this.ctx, roomName, availability);
		}

		public void SocialListenFriendListUpdates(SocialListenFriendListUpdatesCallbackDelegate callback)
		{
			IntPtr callbackId = SocialListenFriendListUpdatesCallbacks.Push(callback);
			POPS_SocialListenFriendListUpdates(this.ctx, callbackId, _SocialListenFriendListUpdatesCallback);
		}

		public void SocialSendMessageToRoom(string message, string roomName)
		{
			// The last argument is a zero pointer, so no task is registered and the caller gets no
			// completion result for the send.
			POPS_SocialSendMessageToRoom(this.ctx, message, roomName, new IntPtr(0));
		}

		public void SocialSendPrivateMessageToRoom(string message, string nickName, string roomName)
		{
			POPS_SocialSendPrivateMessageToRoom(this.ctx, message, nickName, roomName, new IntPtr(0));
		}

		public void SocialSendMessageToAccountID(string message, string accountID)
		{
			POPS_SocialSendMessageToAccountID(this.ctx, message, accountID, new IntPtr(0));
		}

		/// <summary>
		/// Removes the pending task by id and stores either true or an ApplicationException
		/// carrying the native message. Only _Success == 1 counts as success, so a value such as 2
		/// takes the failure path. Result is assigned before SetCompleted so anyone waiting sees
		/// the final value.
		/// </summary>
		unsafe static void SocialCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SSocialResult result)
		{
			PopsApiAsyncResult asyncResult = (PopsApiAsyncResult)PopTask(taskId);

			if (result._Success == 1)
			{
				asyncResult.Result = true;
			}
			else
			{
				string message = Marshal.PtrToStringAnsi(result._pMessage);
				ApplicationException appex = new ApplicationException(message);
				asyncResult.Result = appex;
			}

			asyncResult.SetCompleted();
		}

		/// <summary>
		/// Builds a managed array of fixed-size telemetry structs and lets the marshaller pass it
		/// as a native array. An empty list gives a zero-length array and a count of 0.
		/// </summary>
		public void SendTelemetry(string eventName, List<KeyValuePair<string, string>> keyValuePairs)
		{
			// Marshal keyValuePairArray to unmanaged, POPS_STelemetryData is filled
			POPS_STelemetryData[] dataEntries = new POPS_STelemetryData[keyValuePairs.Count];
			for (int i = 0; i < keyValuePairs.Count; ++i)
			{
				// Convert to POPS_STelemetryData, with fixed size values
				dataEntries[i] = new POPS_STelemetryData(keyValuePairs[i]);
			}

			int size = dataEntries.Length;

			POPS_TelemetrySend(ctx, eventName, dataEntries, size);
		}

		// Convert dataEntries to C++ compatible telemetrydata structure
		private IntPtr extTelemetryDataEntryToIntPtr(ICollection<KeyValuePair<string,string>> dataEntries, PopsAllocator alloc)
	    {
			// Entries are written back to back with this stride. For 3 pairs of size S, it
			// allocates 3S bytes and writes at offsets 0, S and 2S.
			int structSize = Marshal.SizeOf(typeof(POPS_STelemetryData)); // C++ packing differs, using POPS_STelemetryData as hint

			IntPtr pDataEntriesStart = alloc.AllocHGlobal(structSize * dataEntries.Count);
			
			Int64 offset = 0;
			
			foreach (KeyValuePair<string, string> keyValue in dataEntries)
			{
			    IntPtr pDataEntryCur = new IntPtr( pDataEntriesStart.ToInt64() + offset );
			    
			    POPS_STelemetryData telemetryData = new POPS_STelemetryData( keyValue.Key, keyValue.Value );
			    
			    // fDeleteOld is false because the block is freshly allocated and holds no earlier
			    // structure whose strings would need freeing.
			    Marshal.StructureToPtr( telemetryData, pDataEntryCur, false );
			    
			    offset += structSize;
			}
			
			return pDataEntriesStart;
		}
		
		private IntPtr extTelemetryEntriesToIntPtr(ICollection<TelemetryEntry> telemetryEntries, PopsAllocator alloc)
        {
			int structSize = Marshal.SizeOf(typeof(POPS_STelemetryEntry)); // C++ packing differs, using POPS_STelemetryEntry as hint

			// The outer block and every entry's nested data block come from the same allocator, so
			// one Free call releases them all.
			IntPtr pEntriesBegin = alloc.AllocHGlobal(structSize * telemetryEntries.Count);

			Int64 offset = 0;

			foreach (TelemetryEntry entry in telemetryEntries)
			{
				IntPtr pEntryCur = new IntPtr(pEntriesBegin.ToInt64() + offset);

				POPS_STelemetryEntry telemetryEntry = new POPS_STelemetryEntry();
				telemetryEntry._eventName = entry.eventName;
				// The nested pointer points into allocator memory, so it stays valid only until
				// alloc.Free runs.
				telemetryEntry._dataEntries = extTelemetryDataEntryToIntPtr(entry.keyValuePairs, alloc);
				telemetryEntry._dataEntryCount = entry.keyValuePairs.Count;

				Marshal.StructureToPtr(telemetryEntry, pEntryCur, false);

				offset += structSize;
			}

			return pEntriesBegin;
		}

		public void SendTelemetryMulti(ICollection<TelemetryEntry> telemetryEntries)
		{
			PopsAllocator allocator = new PopsAllocator();

			IntPtr pTelemEntries = extTelemetryEntriesToIntPtr(telemetryEntries, allocator);

			POPS_TelemetrySendMultiStructs(ctx, pTelemEntries, telemetryEntries.Count);

			// Free runs only after the native call returns, because the entries and their nested
			// key/value blocks live in allocator memory until then.
			allocator.Free();
		}

		public void SetAnonymous(bool anonymousEnabled, string universe, string universeId)
		{
			// The flag is sent as a byte, 1 for true and 0 for false.
			POPS_SetAnonymous(ctx, (byte)( anonymousEnabled ? 1 : 0 ), universe, universeId);
		}

		public IAsyncResult BeginNewsletterSubscribe(string newsletterName)
		{
			PopsApiAsyncResult res = new PopsApiAsyncResult();
			// The task is pushed before the native call so that a callback arriving at any time
			// after the request can find it by id.
			IntPtr taskId = PushTask(res);
			POPS_NewsletterSubscribe(ctx, newsletterName, taskId, _NewsletterCallback);
			return res;
		}

		public bool EndNewsletterSubscribe( IAsyncResult res )
		{
			// Waits for or reads the completed result as a bool. Whether a stored
			// ApplicationException is rethrown here depends on EndGenericAsyncCall.
			return EndGenericAsyncCall<bool>(res);
		}

		public IAsyncResult BeginNewsletterUnsubscribeAll()
		{
			PopsApiAsyncResult res = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(res);
			POPS_NewsletterUnsubscribeAll( ctx, taskId, _NewsletterCallback);
			return res;
		}

		public bool EndNewsletterUnsubscribeAll( IAsyncResult res )
		{
			return EndGenericAsyncCall<bool>(res);
		}

		unsafe static void NewsletterCallbackImpl( IntPtr ctx, IntPtr taskId, ref POPS_SNewsletterResult result )
		{
			// Same completion protocol as SocialCallbackImpl: pop the task by id, store true or an
			// ApplicationException with the native message, then mark it complete.
			PopsApiAsyncResult asyncResult = (PopsApiAsyncResult)PopTask(taskId);

			if (result._Success == 1)
			{
				asyncResult.Result = true;
			}
			else
			{
				string message = Marshal.PtrToStringAnsi(result._pMessage);
				ApplicationException appex = new ApplicationException(message);
				asyncResult.Result = appex;
			}

			asyncResult.SetCompleted();
		}
	}
}
