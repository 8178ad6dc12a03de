/*
 * Wraps asynchronous native calls for file listing, legal documents, mods and file download in the
 * .NET Begin/End pattern. Each Begin method creates a PopsApiAsyncResult, registers it with
 * PushTask, passes the returned taskId and a callback delegate to a POPS_ native function, and
 * returns without waiting. The native side later invokes the matching static callback with that
 * taskId. The callback recovers the result object through PopTask, copies native structs and
 * strings into managed objects, stores either that value or an ApplicationException in Result, and
 * calls SetCompleted. End methods hand the IAsyncResult to EndGenericAsyncCall with the type they
 * expect, and static helpers turn strided native arrays into managed lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AOT;

namespace PopsApi
{
	public partial class PopsApiWrapper: IDisposable
	{
		/// <summary>
		/// The type argument matches the List&lt;FileListItem&gt; that FileStorageListCallbackImpl
		/// stores in Result.
		/// </summary>
		public List<FileListItem> EndFileStorageList(IAsyncResult res)
		{
			return EndGenericAsyncCall<List<FileListItem>>(res); 
		}

		/// <summary>
		/// Called from native code with a contiguous array of nEntries POPS_SFileEntry structs.
		/// MonoPInvokeCallback marks the static method as a native callback target for Mono AOT
		/// runtimes. Struct fields are copied as they are, and nSize is cast down to int.
		/// </summary>
		[MonoPInvokeCallback(typeof(FileStorageListCallback))]
		static private void FileStorageListCallbackImpl(IntPtr ctx, IntPtr taskId, IntPtr entries, Int32 nEntries)
		{
			// The taskId is the value a Begin method passed to native code. PopTask turns it back
			// into the registered object, which is cast to PopsApiAsyncResult here.
			PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);  

			var fileList = new List<FileListItem>();
			
			for (int i=0; i<nEntries; i++)
			{
				// Entries are addressed by a fixed stride: element i starts i *
				// POPS_SFileEntrySize bytes past the base. With a 32-byte struct, i = 2 is at
				// offset 64. The arithmetic goes through ToInt64 so the same code works for 32-bit
				// and 64-bit pointers.
				IntPtr entryStructPtr = new IntPtr(entries.ToInt64()+(i*POPS_SFileEntrySize));
				POPS_SFileEntry entry = (POPS_SFileEntry) Marshal.PtrToStructure(entryStructPtr, typeof(POPS_SFileEntry));
				FileListItem fileInfo = new FileListItem();
				fileInfo.Path = entry.pPath;
				fileInfo.Modified = entry.pModified;
				fileInfo.Etag = entry.pEtag;
				fileInfo.Size = (int)entry.nSize;
				fileList.Add(fileInfo);
			}
				
			// There is no failure branch here, so a zero or negative nEntries simply stores an
			// empty list.
			res.Result = fileList;

			// Result is assigned before SetCompleted, so the value is already in place when
			// completion is signalled.
			res.SetCompleted();
		}

		/// <summary>
		/// PushTask runs before the native call because the taskId it returns is how
		/// LegalGetDocumentImpl later finds ret. The document itself arrives only through that
		/// callback.
		/// </summary>
		public IAsyncResult BeginLegalGetDocument(string type, string title, string language)
		{
			PopsApiAsyncResult ret = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(ret);
			POPS_LegalGetDocument(ctx, type, title, language, taskId, _LegalGetDocumentCallback);
			return ret;
		}

		public LegalDocument EndLegalGetDocument(IAsyncResult res)
		{
			return EndGenericAsyncCall<LegalDocument>(res);
		}

		[MonoPInvokeCallback( typeof( LegalGetDocumentCallback ) )]
		static private void LegalGetDocumentImpl(IntPtr ctx, IntPtr taskId, ref POPS_SLegalGetDocumentResult result)
		{
			PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);

			// Only a _Success of exactly 1 counts as success, and any other value takes the error
			// branch. The error is stored in Result as an ApplicationException rather than thrown
			// here.
			if (result._Success == 1)
			{
				// Each native char* is copied into a managed string with PtrToStringAnsi, and a
				// zero pointer yields null.
				LegalDocument doc = new LegalDocument
				{
					Title = Marshal.PtrToStringAnsi(result._pTitle),
					Type = Marshal.PtrToStringAnsi(result._pType),
					Raw = Marshal.PtrToStringAnsi(result._pRaw),
					Language = Marshal.PtrToStringAnsi(result._pLanguage),
					Url = Marshal.PtrToStringAnsi(result._pUrl)
				};
				// Writes the fetched title to standard output on every successful fetch.
				Console.WriteLine("Title: " + doc.Title);
				res.Result = doc;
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
		/// Takes no arguments. The list arrives through LegalGetDocumentsListImpl, which converts
		/// it with IntToExtDocumentEntry.
		/// </summary>
		public IAsyncResult BeginLegalGetDocumentsList()
		{
			PopsApiAsyncResult ret = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(ret);
			POPS_LegalGetDocumentsList(ctx, taskId, _LegalGetDocumentsListCallback);
			return ret;
		}

		public ICollection<LegalDocumentListEntry> EndLegalGetDocumentsList(IAsyncResult res)
		{
			return EndGenericAsyncCall<ICollection<LegalDocumentListEntry>>(res);
		}

		[MonoPInvokeCallback( typeof( LegalGetDocumentsListCallback ) )]
		static private void LegalGetDocumentsListImpl(IntPtr ctx, IntPtr taskId, ref POPS_SLegalGetDocumentsListResult result)
		{
			// Same completion shape as LegalGetDocumentImpl: the converted collection on success,
			// or an ApplicationException built from _pMessage.
			PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);

			if (result._Success == 1)
			{
				res.Result = IntToExtDocumentEntry(result._pEntries, result._nEntriesCount);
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
		/// Copies count POPS_SLegalGetDocumentsListEntry structs laid out back to back, using
		/// Marshal.SizeOf of the struct as the stride. Only title and type are read from each
		/// entry. A count of zero or less returns an empty list.
		/// </summary>
		static ICollection<LegalDocumentListEntry> IntToExtDocumentEntry(IntPtr entries, int count)
		{
			List<LegalDocumentListEntry> ret = new List<LegalDocumentListEntry>();
			Int32 sizeOfDocumentEntry = Marshal.SizeOf(typeof(POPS_SLegalGetDocumentsListEntry));
			for (int i = 0; i < count; ++i)
			{
				IntPtr curEntry = new IntPtr(entries.ToInt64() + (sizeOfDocumentEntry * i));
				POPS_SLegalGetDocumentsListEntry intEntry = (POPS_SLegalGetDocumentsListEntry) Marshal.PtrToStructure(curEntry, typeof(POPS_SLegalGetDocumentsListEntry));
				LegalDocumentListEntry extEntry = new LegalDocumentListEntry
				{
					Title = Marshal.PtrToStringAnsi(intEntry._pTitle),
					Type = Marshal.PtrToStringAnsi(intEntry._pType),
				};

				ret.Add(extEntry);
			}

			return ret;
		}



		public IAsyncResult BeginLegalGetViewed()
		{
			PopsApiAsyncResult ret = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(ret);
			POPS_LegalGetViewed(ctx, taskId, _LegalGetViewedCallback);
			return ret;
		}

		public ICollection<string> EndLegalGetViewed(IAsyncResult res)
		{
			return EndGenericAsyncCall<ICollection<string>>(res);
		}

		[MonoPInvokeCallback( typeof( LegalGetViewedCallback ) )]
		static private void LegalGetViewedImpl(IntPtr ctx, IntPtr taskId, ref POPS_SLegalGetViewedResult result)
		{
			// On success Result holds a list of document names. Otherwise it holds an
			// ApplicationException carrying the native message.
			PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);

			if (result._Success == 1)
			{
				res.Result = IntToExtViewedDocs(result._pDocumentsViewed, result._nDocumentsViewedCount);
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
		/// Reads an array of count char* pointers. Slot i sits at docs + i * pointer size, so on
		/// 64-bit slot 2 is at byte 16. ReadIntPtr fetches the pointer stored there, and
		/// PtrToStringAnsi copies the string it points to.
		/// </summary>
		static ICollection<string> IntToExtViewedDocs(IntPtr docs, int count)
		{
			List<string> ret = new List<string>();
			Int32 sizeOfDocumentEntry = Marshal.SizeOf(typeof(IntPtr));
			for (int i = 0; i < count; ++i)
			{
				IntPtr string_ptr = new IntPtr(docs.ToInt64() + (sizeOfDocumentEntry * i));
				string intEntry = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(string_ptr));
				ret.Add(intEntry);
			}

			return ret;
		}


		/// <summary>
		/// name goes straight to the native call. The outcome is a bool that LegalSetViewedImpl
		/// sets to true on success.
		/// </summary>
		public IAsyncResult BeginLegalSetViewed(string name)
		{
			PopsApiAsyncResult ret = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(ret);
			POPS_LegalSetViewed(ctx, name, taskId, _LegalSetViewedCallback);
			return ret;
		}
		
		public bool EndLegalSetViewed(IAsyncResult res)
		{
			return EndGenericAsyncCall<bool>(res);
		}

		[MonoPInvokeCallback( typeof( LegalSetViewedCallback ) )]
		static private void LegalSetViewedImpl(IntPtr ctx, IntPtr taskId, ref POPS_SLegalSetViewedResult result)
		{
			PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);

			if (result._Success == 1)
			{
				// The native result carries no payload on success, so true is the whole answer.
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

		/// <summary>
		/// Builds a native array of ANSI string pointers, laid out like a char* array. Both the
		/// array and each string come from the unmanaged heap via AllocHGlobal and
		/// StringToHGlobalAnsi, and are added to memToFree for the caller to release once the
		/// native call has returned.
		/// </summary>
		private IntPtr extTagsToIntPtr(ICollection<string> tags, ICollection<IntPtr> memToFree)
		{
			Int32 sizeOfTags = Marshal.SizeOf( typeof( IntPtr ) );
			// The block holds one pointer per tag, so three tags on 64-bit take 24 bytes. A null
			// tags collection throws at tags.Count before anything is allocated.
			IntPtr intTags = System.Runtime.InteropServices.Marshal.AllocHGlobal( ( sizeOfTags * tags.Count ) );
			memToFree.Add( intTags );

			int index = 0;
			foreach ( string tag in tags )
			{
				// index is a byte offset advanced by sizeOfTags, so on 64-bit the slots start at
				// 0, 8 and 16.
				IntPtr curTag = new IntPtr( intTags.ToInt64() + index );
				IntPtr curTagPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi( tag );
				memToFree.Add( curTagPtr );
				// StructureToPtr with an IntPtr value writes the string's address into the slot,
				// the same as Marshal.WriteIntPtr.
				System.Runtime.InteropServices.Marshal.StructureToPtr( curTagPtr, curTag, false );

				index += sizeOfTags;
			}

			return intTags;
		}

		/// <summary>
		/// The tag array and tag strings built for the descriptor are freed as soon as
		/// POPS_ModsCount returns, so their pointers are valid only for the duration of that call.
		/// The count itself comes later through ModsCountCallbackImpl.
		/// </summary>
		public IAsyncResult BeginModsCount(ModsCountDescription modCountDesc)
		{	
			PopsApiAsyncResult ret = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(ret);		
			List<IntPtr> freeMemory = new List<IntPtr>();
			// _TagCount is read from the same collection that sized the native array, so the count
			// always equals the array length.
			POPS_SModsCountDesc intDesc = new POPS_SModsCountDesc
			{
				_Query = modCountDesc.searchQuery,
				_Author = modCountDesc.author,
				_RequiredVersion = modCountDesc.requiredVersion,
				_Tags = extTagsToIntPtr(modCountDesc.tags, freeMemory),
				_TagCount = modCountDesc.tags.Count
			};
			POPS_ModsCount(ctx, ref intDesc, taskId, _ModsCountCallback);
			// Releases the pointer array and every tag string that extTagsToIntPtr recorded, once
			// the native call has returned.
			foreach(var pMem in freeMemory) {
				Marshal.FreeHGlobal(pMem);
			}
			return ret;
		}

		public ModsCountResult EndModsCount(IAsyncResult res)
		{
			return EndGenericAsyncCall<ModsCountResult>(res);
		}

		[MonoPInvokeCallback( typeof( ModsCountCallback ) )]
		static private void ModsCountCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsCountResult result)
		{
			PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);

			// Success is wrapped in a ModsCountResult holding the native _Count. Failure is
			// wrapped in an ApplicationException.
			if (result._Success == 1)
			{
				ModsCountResult countResult = new ModsCountResult
				{
					count = result._Count
				};
				res.Result = countResult;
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
		/// Walks metaDataCount POPS_SModsKeyValue structs by moving a cursor one struct size per
		/// step instead of multiplying by the index. Mod search, detail and installed-list
		/// conversion all use it.
		/// </summary>
		static ICollection<ModsKeyValue> IntToExtMetaData(IntPtr metaData, int metaDataCount)
		{
			List<ModsKeyValue> ret = new List<ModsKeyValue> ();
			IntPtr curMetaData = metaData;
			Int32 sizeOfMeta = Marshal.SizeOf( typeof( POPS_SModsKeyValue ) );
			for ( int i = 0; i < metaDataCount; ++i )
			{
				POPS_SModsKeyValue intKeyValue = (POPS_SModsKeyValue) Marshal.PtrToStructure( curMetaData, typeof( POPS_SModsKeyValue ) );

				// A _Value._Type of 0 selects the string constructor of ModsKeyValue. Every
				// nonzero type is read through the integer member.
				if ( intKeyValue._Value._Type == 0 )
				{
					ModsKeyValue item = new ModsKeyValue( intKeyValue._Key, intKeyValue._Value._String );
					ret.Add( item );
				}
				else
				{
					ModsKeyValue item = new ModsKeyValue( intKeyValue._Key, intKeyValue._Value._Integer );
					ret.Add( item );
				}

				// The cursor advances at the end of the loop, so the first struct read is at
				// metaData itself.
				curMetaData = new IntPtr( curMetaData.ToInt64() + sizeOfMeta );
			}

			return ret;
		}

		/// <summary>
		/// Uses the same pointer-array walk as IntToExtViewedDocs: slot i holds a char* that is
		/// read and copied. Search entries and mod details use it for their tag lists.
		/// </summary>
		static ICollection<string> IntToExtTags(IntPtr tags, int count)
		{
			List<string> ret = new List<string>();
			Int32 sizeOfTag = Marshal.SizeOf(typeof(IntPtr));
			for (int i = 0; i < count; ++i)
			{
				IntPtr string_ptr = new IntPtr(tags.ToInt64() + (sizeOfTag * i));
				string intEntry = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(string_ptr));
				ret.Add(intEntry);
			}

			return ret;
		}	

		/// <summary>
		/// Unlike most converters here, the string fields of POPS_SModsSearchEntry are assigned
		/// directly, so their conversion depends on how that struct is declared. Only tags and
		/// metaData go through nested converters, and each one reads its own native array and count
		/// from the entry.
		/// </summary>
		static ICollection<ModsSearchEntry> IntPtrToModsSearchEntry(IntPtr entries, int count)
		{
			List<ModsSearchEntry> ret = new List<ModsSearchEntry>();

			Int32 sizeOfModSearch = Marshal.SizeOf(typeof(POPS_SModsSearchEntry));
			for (int i=0; i < count; i++)
			{
				IntPtr curEntry = new IntPtr(entries.ToInt64()+(sizeOfModSearch*i));
				POPS_SModsSearchEntry intEntry = (POPS_SModsSearchEntry) Marshal.PtrToStructure(curEntry, typeof(POPS_SModsSearchEntry));
				ModsSearchEntry entry = new ModsSearchEntry
				{
					modID = intEntry._ModID,
					name = intEntry._Name,
					displayName = intEntry._DisplayName,
					shortDescription = intEntry._ShortDescription,
					displayImagePath = intEntry._DisplayImagePath,
					repositoryPath = intEntry._RepositoryPath,
					author = intEntry._Author,
					requiredVersion = intEntry._RequiredVersion,
					modVersion = intEntry._ModVersion,
					tags = IntToExtTags(intEntry._Tags, intEntry._TagCount),
					rating = intEntry._Rating,
					ratingsTotal = intEntry._RatingsTotal,
					metaData = IntToExtMetaData( intEntry._MetaData, intEntry._MetaDataCount )
				};
				ret.Add(entry);
			}

			return ret;
		}

		/// <summary>
		/// Same memory pattern as BeginModsCount, extended with sort, order and paging fields. The
		/// tag memory lives only while POPS_ModsSearch runs.
		/// </summary>
		public IAsyncResult BeginModsSearch(ModsSearchDescription modSearchDesc)
		{	
			PopsApiAsyncResult ret = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(ret);		
			List<IntPtr> freeMemory = new List<IntPtr>();
			POPS_SModsSearchDesc intDesc = new POPS_SModsSearchDesc
			{
				_Query = modSearchDesc.searchQuery,
				_Author = modSearchDesc.author,
				_RequiredVersion = modSearchDesc.requiredVersion,
				_SortBy = modSearchDesc.sortBy,
				_OrderBy = modSearchDesc.orderBy,
				_Tags = extTagsToIntPtr(modSearchDesc.tags, freeMemory),
				_TagCount = modSearchDesc.tags.Count,
				_Page = modSearchDesc.page,
				_PageSize = modSearchDesc.pageSize
			};
			// The freeing loop below runs only after POPS_ModsSearch has returned.
			POPS_ModsSearch(ctx, ref intDesc, taskId, _ModsSearchCallback);
			foreach(var pMem in freeMemory) {
				Marshal.FreeHGlobal(pMem);
			}
			return ret;
		}

		public List<ModsSearchEntry> EndModsSearch(IAsyncResult res)
		{
			return EndGenericAsyncCall<List<ModsSearchEntry>>(res);
		}

		[MonoPInvokeCallback( typeof( ModsSearchCallback ) )]
		static private void ModsSearchCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsSearchResult result)
		{
			PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);

			if (result._Success == 1)
			{
				// A successful reply with zero entries becomes an ApplicationException with the
				// message "no-reply", so callers see an error instead of an empty list.
				if (result._EntryCount > 0)
				{
					// The converter returns a List under its ICollection type, and EndModsSearch
					// asks for that List.
					res.Result = IntPtrToModsSearchEntry(result._Entries, result._EntryCount);
				}
				else
				{
					ApplicationException ex = new ApplicationException ("no-reply");
					res.Result = ex;
				}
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
		/// Change-log fields are raw char* pointers, so each one is copied with PtrToStringAnsi,
		/// and a zero pointer becomes null. The stride is Marshal.SizeOf of
		/// POPS_SModsChangeLogEntry.
		/// </summary>
		static ICollection<ModsChangeLogEntry> IntToExtChangeLog(IntPtr entries, int count)
		{
			List<ModsChangeLogEntry> ret = new List<ModsChangeLogEntry>();

			Int32 sizeOfEntry = Marshal.SizeOf(typeof(POPS_SModsChangeLogEntry));
			
			for (int i=0; i < count; i++)
			{
				IntPtr curEntry = new IntPtr(entries.ToInt64()+(sizeOfEntry*i));

				POPS_SModsChangeLogEntry intEntry =
					(POPS_SModsChangeLogEntry) Marshal.PtrToStructure(
						curEntry, typeof(POPS_SModsChangeLogEntry));

				ModsChangeLogEntry extEntry = new ModsChangeLogEntry
				{
					modVersion = Marshal.PtrToStringAnsi( intEntry._ModVersion ),
					released = Marshal.PtrToStringAnsi( intEntry._Released ),
					details = Marshal.PtrToStringAnsi( intEntry._Details )
				};

				ret.Add(extEntry);
			}

			return ret;
		}		

		/// <summary>
		/// modID is copied as a number, while productType and name are read from char* pointers.
		/// The entries are strided like the other array converters.
		/// </summary>
		static ICollection<ModsRequirementEntry> IntToExtRequirement(IntPtr entries, int count)
		{
			List<ModsRequirementEntry> ret = new List<ModsRequirementEntry>();

			Int32 sizeOfEntry = Marshal.SizeOf(typeof(POPS_SModsRequirement));
			
			for (int i=0; i < count; i++)
			{
				IntPtr curEntry = new IntPtr(entries.ToInt64()+(sizeOfEntry*i));
				POPS_SModsRequirement intEntry =
					(POPS_SModsRequirement) Marshal.PtrToStructure(curEntry, typeof(POPS_SModsRequirement));

				ModsRequirementEntry extEntry = new ModsRequirementEntry
				{
					modID = intEntry._ModID,
					productType = Marshal.PtrToStringAnsi( intEntry._ProductType ),
					name = Marshal.PtrToStringAnsi( intEntry._Name )
				};

				ret.Add(extEntry);
			}

			return ret;
		}

		/// <summary>
		/// Each screenshot struct holds two char* pointers, an image and a thumbnail, copied into
		/// managed strings.
		/// </summary>
		static ICollection<ModsScreenshotEntry> IntToExtScreenshot(IntPtr entries, int count)
		{
			List<ModsScreenshotEntry> ret = new List<ModsScreenshotEntry>();

			Int32 sizeOfEntry = Marshal.SizeOf(typeof(POPS_SModsScreenshot));
			
			for (int i=0; i < count; i++)
			{
				IntPtr curEntry = new IntPtr(entries.ToInt64()+(sizeOfEntry*i));
				POPS_SModsScreenshot intEntry =
					(POPS_SModsScreenshot) Marshal.PtrToStructure(curEntry, typeof(POPS_SModsScreenshot));

				ModsScreenshotEntry extEntry = new ModsScreenshotEntry
				{
					image = Marshal.PtrToStringAnsi( intEntry._Image ),
					thumbnail = Marshal.PtrToStringAnsi( intEntry._Thumbnail )
				};

				ret.Add(extEntry);
			}

			return ret;
		}

		/// <summary>
		/// Only the numeric modId is passed. The detail record is assembled in
		/// ModsGetDetailsCallbackImpl.
		/// </summary>
		public IAsyncResult BeginModsGetDetails(int modId)
		{
			PopsApiAsyncResult ret = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(ret);			
			POPS_ModsGetDetails(ctx, modId, taskId, _ModsGetDetailsCallback);
			return ret;
		}

		public ModsDetail EndModsGetDetails(IAsyncResult res)
		{
			return EndGenericAsyncCall<ModsDetail>(res);
		}

		[MonoPInvokeCallback(typeof(ModsGetDetailsCallback))]
		static private void ModsGetDetailsCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsGetDetailsResult result)
		{
			PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);

			if (result._Success == 1)
			{
				// Flat string fields are copied with PtrToStringAnsi. Tags, change log,
				// requirements, screenshots and metadata are each converted from their own native
				// array and count. For the change log, both pointer and count are read from the
				// nested _ChangeLog struct.
				ModsDetail detail = new ModsDetail
				{
					modID = result._ModID,
					name = Marshal.PtrToStringAnsi(result._Name),
					game = Marshal.PtrToStringAnsi(result._Game),
					displayName = Marshal.PtrToStringAnsi(result._DisplayName),
					shortDescription = Marshal.PtrToStringAnsi(result._ShortDescription),
					longDescription = Marshal.PtrToStringAnsi(result._LongDescription),
					displayImagePath = Marshal.PtrToStringAnsi(result._DisplayImagePath),
					repositoryPath = Marshal.PtrToStringAnsi(result._RepositoryPath),
					author = Marshal.PtrToStringAnsi(result._Author),
					requiredVersion = Marshal.PtrToStringAnsi(result._RequiredVersion),
					modVersion = Marshal.PtrToStringAnsi(result._ModVersion),
					tags = IntToExtTags(result._Tags, result._TagCount),
					background = Marshal.PtrToStringAnsi(result._Background),
					rating = result._Rating,
					ratingsTotal = result._RatingsTotal,
					changeLog = IntToExtChangeLog(result._ChangeLog.Entries, result._ChangeLog._EntryCount),
					requirements = IntToExtRequirement(result._Requirements, result._RequirementCount),
					screenshots = IntToExtScreenshot(result._Screenshots, result._ScreenshotCount),
					metaData = IntToExtMetaData(result._MetaData, result._MetaDataCount)
				};
				res.Result = detail;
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
		/// Builds the installed-mods list from strided POPS_SModsGetInstalledEntry structs,
		/// including each entry's metadata array.
		/// </summary>
		static ICollection<ModsGetInstalledEntry> IntPtrToModsGetInstalledEntry(IntPtr entries, int count)
		{
			List<ModsGetInstalledEntry> ret = new List<ModsGetInstalledEntry>();

			Int32 sizeOfEntry = Marshal.SizeOf(typeof(POPS_SModsGetInstalledEntry));
			for (int i=0; i < count; i++)
			{
				IntPtr curEntry = new IntPtr(entries.ToInt64()+(sizeOfEntry*i));
				POPS_SModsGetInstalledEntry intEntry = (POPS_SModsGetInstalledEntry) Marshal.PtrToStructure(curEntry, typeof(POPS_SModsGetInstalledEntry));
				// enabled is true only when _Enabled is exactly 1, and any other value reads as
				// false.
				ModsGetInstalledEntry entry = new ModsGetInstalledEntry
				{
					modID = intEntry._ModID,
					enabled = ( intEntry._Enabled == 1 ),
					installed = Marshal.PtrToStringAnsi( intEntry._Installed ),
					displayName = Marshal.PtrToStringAnsi( intEntry._DisplayName ),
					latestVersion = Marshal.PtrToStringAnsi( intEntry._LatestVersion ),
					metaData = IntToExtMetaData( intEntry._MetaData, intEntry._MetaDataCount )
				};
				ret.Add(entry);
			}

			return ret;
		}

		public IAsyncResult BeginModsGetInstalled()
		{
			PopsApiAsyncResult ret = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(ret);			
			POPS_ModsGetInstalled(ctx, taskId, _ModsGetInstalledCallback);
			return ret;
		}

		public List<ModsGetInstalledEntry> EndModsGetInstalled(IAsyncResult res)
		{
			return EndGenericAsyncCall<List<ModsGetInstalledEntry>>(res);
		}

		[MonoPInvokeCallback(typeof(ModsGetInstalledCallback))]
		static private void ModsGetInstalledCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsGetInstalledResult result)
		{
			PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);

			if (result._Success == 1)
			{
				// The converter's List result is what EndModsGetInstalled requests as
				// List<ModsGetInstalledEntry>.
				res.Result = IntPtrToModsGetInstalledEntry(result._Entries, result._EntryCount);
			}
			else
			{
				string msg = Marshal.PtrToStringAnsi(result._pMessage);
				ApplicationException ex = new ApplicationException(msg);
				res.Result = ex;
			}

			res.SetCompleted();
		}

		public IAsyncResult BeginModsGetUserRating(int modId)
		{
			PopsApiAsyncResult ret = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(ret);			
			POPS_ModsGetUserRating(ctx, modId, taskId, _ModsGetUserRatingCallback);
			return ret;
		}

		public int EndModsGetUserRating(IAsyncResult res)
		{
			return EndGenericAsyncCall<int>(res);
		}

		[MonoPInvokeCallback(typeof(ModsGetUserRatingCallback))]
		static private void ModsGetUserRatingCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsGetUserRatingResult result)
		{
			PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);

			if (result._Success == 1)
			{
				// The rating is stored boxed in Result and is read back as int by
				// EndModsGetUserRating.
				res.Result = result._Rating;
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
		/// No unmanaged memory is allocated here, unlike BeginModsCount. The descriptor holds only
		/// the mod id and strings, and it is passed by ref to POPS_ModsReport.
		/// </summary>
		public IAsyncResult BeginModsReport(ModsReportDesc modsReportDesc)
		{	
			PopsApiAsyncResult ret = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(ret);			
			POPS_SModsReportDesc intDesc = new POPS_SModsReportDesc
			{
				_ModID = modsReportDesc.modId,
				_Reason = modsReportDesc.reason,
				_Description = modsReportDesc.description,
				_Reporter = modsReportDesc.reporter
			};
			POPS_ModsReport(ctx, ref intDesc, taskId, _ModsReportCallback);
			return ret;
		}

		public bool EndModsReport(IAsyncResult res)
		{
			return EndGenericAsyncCall<bool>(res);
		}

		[MonoPInvokeCallback(typeof(ModsReportCallback))]
		static private void ModsReportCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsReportResult result)
		{
			PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);

			if (result._Success == 1)
			{
				// A successful report carries no payload, so Result becomes true.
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

		/// <summary>
		/// The descriptor carries only the mod id and the new rating.
		/// </summary>
		public IAsyncResult BeginModsUpdateUserRating(ModsUpdateUserRatingDesc modsUpdateUserRatingDesc)
		{	
			PopsApiAsyncResult ret = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(ret);			
			POPS_SModsUpdateUserRatingDesc intDesc = new POPS_SModsUpdateUserRatingDesc
			{
				_ModID = modsUpdateUserRatingDesc.modId,
				_Rating = modsUpdateUserRatingDesc.rating,
			};
			POPS_ModsUpdateUserRating(ctx, ref intDesc, taskId, _ModsUpdateUserRatingCallback);
			return ret;
		}

		public int EndModsUpdateUserRating(IAsyncResult res)
		{
			return EndGenericAsyncCall<int>(res);
		}

		[MonoPInvokeCallback(typeof(ModsUpdateUserRatingCallback))]
		static private void ModsUpdateUserRatingCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsUpdateUserRatingResult result)
		{
			PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);

			if (result._Success == 1)
			{
				// Result is the rating returned in the native result, not the value that was
				// passed to BeginModsUpdateUserRating.
				res.Result = result._Rating;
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
		/// Both paths are handed to the native call as they are. DownloadFileCallbackImpl reports
		/// success as true.
		/// </summary>
		public IAsyncResult BeginDownloadFile(string remotePath, string localPath)
		{	
			PopsApiAsyncResult ret = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(ret);
			POPS_DownloadFile(ctx, remotePath, localPath, taskId, _DownloadFileCallback);
			return ret;
		}

		public bool EndDownloadFile(IAsyncResult res)
		{
			return EndGenericAsyncCall<bool>(res);
		}

		[MonoPInvokeCallback(typeof(DownloadFileCallback))]
		static private void DownloadFileCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SDownloadFileResult result)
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

		/// <summary>
		/// The repository path goes straight to native code. The reply arrives as a
		/// ModsGetContentPath built by ModsGetContentPathCallbackImpl.
		/// </summary>
		public IAsyncResult BeginModsGetContentPath(string modsRepoPath)
		{	
			PopsApiAsyncResult ret = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(ret);			
			POPS_ModsGetContentPath(ctx, modsRepoPath, taskId, _ModsGetContentPathCallback);
			return ret;
		}

		public ModsGetContentPath EndModsGetContentPath(IAsyncResult res)
		{
			return EndGenericAsyncCall<ModsGetContentPath>(res);
		}

		[MonoPInvokeCallback(typeof(ModsGetContentPathCallback))]
		static private void ModsGetContentPathCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsGetContentPathResult result)
		{
			PopsApiAsyncResult res = (PopsApiAsyncResult) PopTask(taskId);

			if (result._Success == 1)
			{
				// append and prepend are copied from char* pointers, and ttl is taken from the
				// numeric field as it is.
				ModsGetContentPath path = new ModsGetContentPath
				{
					append = Marshal.PtrToStringAnsi(result._pAppend),
					prepend = Marshal.PtrToStringAnsi(result._pPrepend),
					ttl = result._Ttl
				};
				res.Result = path;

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
		/// Uses the same walk as IntToExtTags and IntToExtViewedDocs over a generic array of count
		/// char* pointers. A count of zero or less returns an empty list.
		/// </summary>
		static ICollection<string> IntToExtString(IntPtr entries, int count)
		{
			List<string> ret = new List<string>();
			Int32 sizeOfTag = Marshal.SizeOf ( typeof(IntPtr) );
			for (int i=0; i<count; ++i)
			{
				IntPtr string_ptr = new IntPtr(entries.ToInt64 () + (sizeOfTag * i));				
				string intEntry = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(string_ptr));
				ret.Add(intEntry);
			}

			return ret;
		}
	}
}
