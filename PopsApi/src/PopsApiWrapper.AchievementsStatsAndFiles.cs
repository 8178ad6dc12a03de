/*
 * Wraps native POPS calls for achievements, app stats, feed entries, remote file storage and local
 * file I/O behind managed Begin/End pairs. A Begin method creates a PopsApiAsyncResult, registers
 * it with PushTask to get a task id, and, where it has input, marshals that input into unmanaged
 * memory owned by a PopsAllocator that is freed once the native call returns. The matching static
 * callback later receives the same id, recovers the result object with PopTask, stores either
 * converted data or an ApplicationException in Result, and calls SetCompleted; End methods read
 * that Result through EndGenericAsyncCall. The File*Impl methods run in the other direction:
 * native code calls them for file access, and every open FileStream lives in the shared openFiles
 * map, keyed by an unmanaged handle address.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PopsApi
{
    public partial class PopsApiWrapper : IDisposable
    {
        /// <summary>
        /// Completion callback for BeginAchievementsStoreToDisk; it produces no data, so success is
        /// reported as the boolean true.
        /// </summary>
        private static void AchievementsStoreToDiskCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SAchievementsResult result)
        {
            // Recovers the PopsApiAsyncResult that the Begin method registered under this task id;
            // the cast assumes that the object stored under the id is of that type.
            var asyncResult = (PopsApiAsyncResult)PopTask(taskId);
            // Only the exact value 1 counts as success; zero or any other value takes the error
            // branch.
            if (result.success == 1)
            {
                asyncResult.Result = true;
            }
            else
            {
                //Handle Error
                string error = Marshal.PtrToStringAnsi(result.message);
                // The native message becomes an ApplicationException that is stored as the Result
                // rather than thrown here, so the failure reaches whoever ends the call.
                var exception = new ApplicationException(error);
                asyncResult.Result = exception;
            }

            // Called on both branches and only after Result has been assigned, so a waiter that
            // sees completion always finds a value or an exception already in place.
            asyncResult.SetCompleted();
        }

        /// <summary>
        /// Completion callback for BeginAchievementsGet; on success the native entry array is
        /// converted by IntPtrToAchievementsGetResultEntry, so the End method receives an
        /// ICollection&lt;AchievementsGetResultEntry&gt;.
        /// </summary>
        private static void AchievementsGetCallbackImpl(IntPtr ctx, IntPtr pEntries, int nEntriesCount, IntPtr taskId, ref POPS_SAchievementsResult result)
        {
            var asyncResult = (PopsApiAsyncResult)PopTask(taskId);
            if (result.success == 1)
            {
                // Conversion happens inside the callback because pEntries is only read here; the
                // managed list built from it holds copies of the strings and image bytes.
                asyncResult.Result = IntPtrToAchievementsGetResultEntry(pEntries, nEntriesCount);
            }
            else
            {
                //Handle Error
                string error = Marshal.PtrToStringAnsi(result.message);
                var exception = new ApplicationException(error);
                asyncResult.Result = exception;
            }

            asyncResult.SetCompleted();
        }

        /// <summary>
        /// Completion callback for BeginAchievementsList; it turns the native array of list entries
        /// into a List&lt;AchievementsListResultEntry&gt; carrying only GUID and Name.
        /// </summary>
        private static void AchievementsListCallbackImpl(IntPtr ctx, IntPtr pEntries, int nEntriesCount, IntPtr taskId, ref POPS_SAchievementsResult result)
        {
            var asyncResult = (PopsApiAsyncResult)PopTask(taskId);
            if (result.success == 1)
            {
                List<AchievementsListResultEntry> entries = new List<AchievementsListResultEntry>();
                int sizeOfEntryType = Marshal.SizeOf(typeof(POPS_SAchievementsListResultEntry));
                for (int i = 0; i < nEntriesCount; ++i)
                {
                    // Entry i begins at base + i * stride; for example, if the struct marshals to
                    // 16 bytes, the third entry (i = 2) starts 32 bytes after pEntries.
                    IntPtr ptrPosition = new IntPtr(pEntries.ToInt64() + sizeOfEntryType * i);
                    POPS_SAchievementsListResultEntry resultEntry = (POPS_SAchievementsListResultEntry)Marshal.PtrToStructure(ptrPosition, typeof(POPS_SAchievementsListResultEntry));

                    AchievementsListResultEntry newEntry = new AchievementsListResultEntry();
                    newEntry.GUID = resultEntry.guid;
                    newEntry.Name = resultEntry.name;
                    entries.Add(newEntry);
                }
                asyncResult.Result = entries;
            }
            else
            {
                //Handle Error
                string error = Marshal.PtrToStringAnsi(result.message);
                var exception = new ApplicationException(error);
                asyncResult.Result = exception;
            }

            asyncResult.SetCompleted();
        }


        /// <summary>
        /// Builds one contiguous unmanaged array of POPS_SAchievementsSendEntry from the managed
        /// entries, in enumeration order, for POPS_AchievementsSend; the block belongs to alloc and
        /// lives until alloc.Free.
        /// </summary>
        private IntPtr AchievementsSendEntriesToIntPtr(ICollection<AchievementsSendEntry> entries, PopsAllocator alloc)
        {
            int sizeOfEntryType = Marshal.SizeOf(typeof(POPS_SAchievementsSendEntry));
            // A single block sized for every entry; the caller passes entries.Count as the element
            // count, so the number of entries the loop writes has to match that count.
            IntPtr ptr = alloc.AllocHGlobal(sizeOfEntryType * entries.Count);

            int ptrOffset = 0;
            foreach (AchievementsSendEntry entry in entries)
            {
                IntPtr entryPtr = new IntPtr(ptr.ToInt64() + ptrOffset);
                POPS_SAchievementsSendEntry dataToStore = new POPS_SAchievementsSendEntry();
                dataToStore.id = entry.ID;
                // Convert.ToByte maps true to 1 and false to 0, which is how the flag is carried
                // across the boundary.
                dataToStore.achieved = Convert.ToByte(entry.Achieved);
                dataToStore.progress = entry.Progress;
                // Passing false means no earlier structure is freed at this address; the block is
                // fresh from the allocator, so there is nothing there to release.
                Marshal.StructureToPtr(dataToStore, entryPtr, false);
                ptrOffset += sizeOfEntryType;
            }

            return ptr;
        }

        /// <summary>
        /// Builds an unmanaged array of ANSI string pointers, one per GUID string, for
        /// POPS_AchievementsGet.
        /// </summary>
        private IntPtr AchievementsGetEntriesToIntPtr(ICollection<string> entries, PopsAllocator alloc)
        {
            // The stride is one pointer: 8 bytes in a 64-bit process and 4 in a 32-bit one, so the
            // element at index 3 sits at offset 24 or 12.
            int sizeOfEntryType = Marshal.SizeOf(typeof(IntPtr));
            IntPtr ptr = alloc.AllocHGlobal(sizeOfEntryType * entries.Count);

            int ptrOffset = 0;
            foreach (string entry in entries)
            {
                IntPtr entryPtr = new IntPtr(ptr.ToInt64() + ptrOffset);
                // Each string is copied through alloc, so the string memory is released together
                // with the pointer array when alloc.Free runs.
                IntPtr arrayPointer = alloc.StringToHGlobalAnsi(entry);
                // Writes the string's address into the array slot, the same effect as
                // Marshal.WriteIntPtr.
                Marshal.StructureToPtr(arrayPointer, entryPtr, false);
                ptrOffset += sizeOfEntryType;
            }

            return ptr;
        }

        /// <summary>
        /// Walks count native POPS_SAchievementsGetResultEntry structs at a fixed stride and copies
        /// each into a managed AchievementsGetResultEntry, including its localized descriptions,
        /// both image byte buffers and parsed dates.
        /// </summary>
        private static ICollection<AchievementsGetResultEntry> IntPtrToAchievementsGetResultEntry(IntPtr entries, int count)
        {
            List<AchievementsGetResultEntry> resultEntries = new List<AchievementsGetResultEntry>();
            int sizeOfEntryType = Marshal.SizeOf(typeof(POPS_SAchievementsGetResultEntry));
            for (int i = 0; i < count; ++i)
            {
                IntPtr ptrPosition = new IntPtr(entries.ToInt64() + sizeOfEntryType * i);
                POPS_SAchievementsGetResultEntry entry = (POPS_SAchievementsGetResultEntry)Marshal.PtrToStructure(ptrPosition, typeof(POPS_SAchievementsGetResultEntry));
                AchievementsGetResultEntry resultEntry = new AchievementsGetResultEntry();
                // Each entry carries its own success flag; any non-zero value counts, unlike the
                // overall result, which must equal exactly 1.
                resultEntry.Success = (entry.success != 0);
                if (resultEntry.Success)
                {
                    resultEntry.GUID = entry.guid;
                    resultEntry.Name = entry.name;

                    // The language, description and title arrays are parallel: index i in each
                    // belongs to the same language.
                    resultEntry.Descriptions = IntToExtAchievementDescription(entry.languageCount, entry.languages, entry.descriptions, entry.titles);

                    resultEntry.Hidden = (entry.hidden != 0);

                    resultEntry.ImageDataCompleted = new byte[entry.imageDataCompletedSize];
                    // The native size is cast to int for Marshal.Copy, and the byte count copied
                    // equals the array length just allocated.
                    Marshal.Copy(entry.imageDataCompleted, resultEntry.ImageDataCompleted, 0, (int)entry.imageDataCompletedSize);

                    resultEntry.ImageDataIncomplete = new byte[entry.imageDataIncompleteSize];
                    Marshal.Copy(entry.imageDataIncomplete, resultEntry.ImageDataIncomplete, 0, (int)entry.imageDataIncompleteSize);

                    resultEntry.Achieved = (entry.achieved != 0);
                    resultEntry.Progress = entry.progress;

                    string achievedAt = entry.dateAchieved;
                    string updatedAt = entry.dateUpdated;
                    // A date string that fails to parse, including a null one, is replaced with
                    // the current local time rather than left as DateTime.MinValue.
                    if (!DateTime.TryParse(achievedAt, out resultEntry.DateAchieved))
                    {
                        resultEntry.DateAchieved = DateTime.Now;
                    }

                    if (!DateTime.TryParse(updatedAt, out resultEntry.DateUpdated))
                    {
                        resultEntry.DateUpdated = DateTime.Now;
                    }
                }
                else
                {
                    //Could not parse this achievement
                    Log("ENTRY FAILED");
                }
                // Failed entries are still added, with Success false and every other field at its
                // default, so the returned list always has count elements in native order.
                resultEntries.Add(resultEntry);
            }

            return resultEntries;
        }

        /// <summary>
        /// Decodes a zero-terminated byte buffer with enc, stopping at the first zero byte or after
        /// POPS_MAX_NAME bytes, whichever comes first; for bytes 'A','B',0,... it decodes only the
        /// two bytes before the zero.
        /// </summary>
        private static string IntToExtCharArray(byte[] toConvert)
        {
            int i = 0;
            for (; i < POPS_MAX_NAME && toConvert[i] != 0; ++i)
            {
            }
            return enc.GetString(toConvert, 0, i);
        }

        /// <summary>
        /// Reads count entries from three parallel native arrays of ANSI string pointers and pairs
        /// the entries at the same index into one AchievementDescription each.
        /// </summary>
        private static ICollection<AchievementDescription> IntToExtAchievementDescription(uint count, IntPtr languages, IntPtr descriptions, IntPtr titles)
        {
            List<AchievementDescription> achievements = new List<AchievementDescription>();
            int sizeOfPointerType = Marshal.SizeOf(typeof(IntPtr));
            for (uint i = 0; i < count; ++i)
            {
                // Each array is indexed at base + i * pointer size; with 8-byte pointers, i = 2
                // reads the slot 16 bytes past each base.
                IntPtr ptrPositionLanguage = new IntPtr(languages.ToInt64() + sizeOfPointerType * i);
                IntPtr ptrPositionDescription = new IntPtr(descriptions.ToInt64() + sizeOfPointerType * i);
                IntPtr ptrPositionTitle = new IntPtr(titles.ToInt64() + sizeOfPointerType * i);

                AchievementDescription newAchievementDesc;
                // The slot holds a pointer, so it is read with ReadIntPtr and then decoded; a zero
                // pointer gives a null string.
                newAchievementDesc.Language = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(ptrPositionLanguage));
                newAchievementDesc.Description = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(ptrPositionDescription));
                newAchievementDesc.Title = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(ptrPositionTitle));
                achievements.Add(newAchievementDesc);
            }

            return achievements;
        }

        /// <summary>
        /// Copies count bytes from native memory into a new managed array; the count is cast to int
        /// for Marshal.Copy.
        /// </summary>
        private byte[] IntToExtByteArray(ulong count, IntPtr arr)
        {
            byte[] bytes = new byte[count];
            Marshal.Copy(arr, bytes, 0, (int)count);
            return bytes;
        }

        /// <summary>
        /// Sends a collection of achievements to the POPS Service containing information about the PlayerID and the achievement that was reached
        /// </summary>
        /// <param name="entries"></param> The achievement that was acheived and the PlayerID of the Player, who complted the achievement
        /// <returns></returns>
        public IAsyncResult BeginAchievementsSend(ICollection<AchievementsSendEntry> entries)
        {
            // The result object is registered before the native call so that a callback arriving
            // at any time can find it by its task id.
            PopsApiAsyncResult result = new PopsApiAsyncResult();
            var taskId = PushTask(result);
            var alloc = new PopsAllocator();
            IntPtr ptr = AchievementsSendEntriesToIntPtr(entries, alloc);
            // The element count passed is entries.Count, matching the number of structs written by
            // AchievementsSendEntriesToIntPtr.
            POPS_AchievementsSend(ctx, ptr, entries.Count, taskId, _AchievementsSendCallback);
            // Releases every block that this allocator handed out while marshaling, once the
            // native call has returned.
            alloc.Free();
            return result;
        }

        public bool EndAchievementsSend(IAsyncResult res)
        {
            // The type argument has to match what the completion callback stored in Result.
            return EndGenericAsyncCall<bool>(res);
        }

        /// <summary>
        /// Asks the native side to store achievements to disk; there is no input to marshal, so no
        /// allocator is involved, and completion arrives in AchievementsStoreToDiskCallbackImpl.
        /// </summary>
        public IAsyncResult BeginAchievementsStoreToDisk()
        {
            PopsApiAsyncResult result = new PopsApiAsyncResult();
            var taskId = PushTask(result);
            POPS_AchievementsStoreToDisk(ctx, taskId, _AchievementsStoreToDiskCallback);
            return result;
        }

        public bool EndAchievementsStoreToDisk(IAsyncResult res)
        {
            return EndGenericAsyncCall<bool>(res);
        }


        /// <summary>
        /// Gets achievements info based on the achievement guid's.
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        public IAsyncResult BeginAchievementsGet(ICollection<string> entries)
        {
            // Looks up achievements by GUID; each string becomes one ANSI pointer in a native
            // array, and the results arrive through AchievementsGetCallbackImpl.
            PopsApiAsyncResult result = new PopsApiAsyncResult();
            var taskId = PushTask(result);

            var alloc = new PopsAllocator();
            IntPtr ptr = AchievementsGetEntriesToIntPtr(entries, alloc);

            // The native side receives the pointer array and its length; the strings and the array
            // are freed by the alloc.Free that follows.
            POPS_AchievementsGet(ctx, ptr, entries.Count, taskId, _AchievementsGetCallback);
            alloc.Free();
            return result;
        }

        public ICollection<AchievementsGetResultEntry> EndAchievementsGet(IAsyncResult res)
        {
            // Returns the collection built by IntPtrToAchievementsGetResultEntry, in which each
            // entry has its own Success flag.
            return EndGenericAsyncCall<ICollection<AchievementsGetResultEntry>>(res);
        }

        /// <summary>
        /// Gets achievements info for the current game
        /// </summary>
        /// <returns></returns>
        public IAsyncResult BeginAchievementsList()
        {
            // Requests the achievement list for the current game; no input is marshaled, and
            // AchievementsListCallbackImpl builds the result.
            PopsApiAsyncResult result = new PopsApiAsyncResult();
            var taskId = PushTask(result);

            POPS_AchievementsList(ctx, taskId, _AchievementsListCallback);
            return result;
        }

        public ICollection<AchievementsListResultEntry> EndAchievementsList(IAsyncResult res)
        {
            return EndGenericAsyncCall<ICollection<AchievementsListResultEntry>>(res);
        }

        /// <summary>
        /// Shared completion callback for both BeginAppStatsIncrease and BeginAppStatsDecrease; it
        /// converts the per-key native results into a List&lt;AppStatsChangeResult&gt;.
        /// </summary>
        private static void AppStatsCallbackImpl(IntPtr ctx, IntPtr taskId, IntPtr pEntries, int nEntriesCount, ref POPS_SAppStatsResult pResult)
        {
            var asyncResult = (PopsApiAsyncResult)PopTask(taskId);

            if (pResult.success == 1)
            {
                List<AppStatsChangeResult> entries = new List<AppStatsChangeResult>();
                // Rather than multiplying the index by the size, the pointer is advanced by one
                // entry size per iteration.
                IntPtr iter = pEntries;
                int entrySize = Marshal.SizeOf(typeof(POPS_SAppStatsChangeResultEntry));

                for (int i = 0; i < nEntriesCount; ++i)
                {
                    POPS_SAppStatsChangeResultEntry entry = (POPS_SAppStatsChangeResultEntry)Marshal.PtrToStructure(iter, typeof(POPS_SAppStatsChangeResultEntry));
                    entries.Add(new AppStatsChangeResult
                    {
                        Success = entry.success,
						Key = Marshal.PtrToStringAnsi(entry.key),
                        ErrorMessage = Marshal.PtrToStringAnsi(entry.errorMessage),
                        ErrorCode = Marshal.PtrToStringAnsi(entry.errorCode)
                    });

                    // Moves to the next struct; with a 32-byte entry size, the pointer steps 0,
                    // 32, 64 past pEntries.
                    iter = new IntPtr(iter.ToInt64() + entrySize);
                }

                asyncResult.Result = entries;
            }
            else
            {
                // The overall failure message becomes the Result, and no per-key list is produced
                // in this case.
                asyncResult.Result = new ApplicationException(Marshal.PtrToStringAnsi(pResult.message));
            }
            
            asyncResult.SetCompleted();
        }

        /// <summary>
        /// Completion callback for BeginAppStatsGet; it builds one AppStatsGetResult per native
        /// entry, including the value read for each key.
        /// </summary>
        private static void AppStatsGetCallbackImpl(IntPtr ctx, IntPtr taskId, IntPtr pEntries, int nEntriesCount, ref POPS_SAppStatsResult pResult)
        {
            var asyncResult = (PopsApiAsyncResult)PopTask(taskId);

            if (pResult.success == 1)
            {
                List<AppStatsGetResult> entries = new List<AppStatsGetResult>();
                IntPtr iter = pEntries;
                int entrySize = Marshal.SizeOf(typeof(POPS_SAppStatsGetResultEntry));

                for (int i = 0; i < nEntriesCount; ++i)
                {
                    POPS_SAppStatsGetResultEntry entry = (POPS_SAppStatsGetResultEntry)Marshal.PtrToStructure(iter, typeof(POPS_SAppStatsGetResultEntry));

                    entries.Add(new AppStatsGetResult
                    {
                        Success = entry.success,
                        Key = Marshal.PtrToStringAnsi(entry.key),
                        Value = entry.value,
                        ErrorMessage = Marshal.PtrToStringAnsi(entry.errorMessage),
                        ErrorCode = Marshal.PtrToStringAnsi(entry.errorCode)
                    });

                    iter = new IntPtr(iter.ToInt64() + entrySize);
                }
                
                asyncResult.Result = entries;
            }
            else
            {
                asyncResult.Result = new ApplicationException(Marshal.PtrToStringAnsi(pResult.message));
            }

            asyncResult.SetCompleted();
        }

        /// <summary>
        /// Packs the app-stat key/value pairs into one contiguous native array of
        /// POPS_SAppStatsEntry, used by both the async and the non-async increase and decrease
        /// calls.
        /// </summary>
        private IntPtr makeAppStatsArrayPointer(ICollection<AppStatsEntry> entries, PopsAllocator alloc)
        {
            int sizeOfEntryType = Marshal.SizeOf(typeof(POPS_SAppStatsEntry));
            IntPtr ptr = alloc.AllocHGlobal(sizeOfEntryType * entries.Count);
            int ptrOffset = 0;

            foreach (AppStatsEntry entry in entries)
            {
                IntPtr entryPtr = new IntPtr(ptr.ToInt64() + ptrOffset);
                POPS_SAppStatsEntry dataToStore = new POPS_SAppStatsEntry();
                dataToStore.key = entry.Key;
                dataToStore.value = entry.Value;
                Marshal.StructureToPtr(dataToStore, entryPtr, false);
                ptrOffset += sizeOfEntryType;
            }

            return ptr;
        }

        /// <summary>
        /// Starts an increase of the listed stats; the results come back through the shared change
        /// callback and are read with EndAppStatsIncrease.
        /// </summary>
        public IAsyncResult BeginAppStatsIncrease(ICollection<AppStatsEntry> entries, bool useAuthentication = true)
        {
            PopsApiAsyncResult result = new PopsApiAsyncResult();
            var taskId = PushTask(result);
            var alloc = new PopsAllocator();
            IntPtr ptr = makeAppStatsArrayPointer(entries, alloc);

            // The authentication flag travels as a byte, 1 for true and 0 for false.
            POPS_AppStatsIncrease(ctx, ptr, entries.Count, Convert.ToByte(useAuthentication), taskId, _AppStatsCallback);
            alloc.Free();
            return result;
        }

        /// <summary>
        /// Mirrors BeginAppStatsIncrease, calling the native decrease function but the same shared
        /// callback.
        /// </summary>
        public IAsyncResult BeginAppStatsDecrease(ICollection<AppStatsEntry> entries, bool useAuthentication = true)
        {
            PopsApiAsyncResult result = new PopsApiAsyncResult();
            var taskId = PushTask(result);
            var alloc = new PopsAllocator();
            IntPtr ptr = makeAppStatsArrayPointer(entries, alloc);

            POPS_AppStatsDecrease(ctx, ptr, entries.Count, Convert.ToByte(useAuthentication), taskId, _AppStatsCallback);
            alloc.Free();
            return result;
        }

        /// <summary>
        /// Increase and decrease both end with the same result type, since both use
        /// AppStatsCallbackImpl.
        /// </summary>
        public ICollection<AppStatsChangeResult> EndAppStatsIncrease(IAsyncResult res)
        {
            return EndGenericAsyncCall<ICollection<AppStatsChangeResult>>(res);
        }

        public ICollection<AppStatsChangeResult> EndAppStatsDecrease(IAsyncResult res)
        {
            return EndGenericAsyncCall<ICollection<AppStatsChangeResult>>(res);
        }

        /// <summary>
        /// Synchronously increase app stat entry/entries' value (of type integer) by a particular number
        /// </summary>
        /// <param name="entries">Entries to increase</param>
        /// <param name="useAuthentication">Whether this operation should be authenticated with the connected player</param>
        public void AppStatsIncrease(ICollection<AppStatsEntry> entries, bool useAuthentication = true)
        {
            // Calls the native function with a zero task id and no callback, so no result object
            // is registered and the method reports no outcome.
            PopsAllocator alloc = new PopsAllocator();
            IntPtr ptr = makeAppStatsArrayPointer(entries, alloc);

            // Nothing is pushed with PushTask here, so there is no task for a callback to pop.
            POPS_AppStatsIncrease(ctx, ptr, entries.Count, Convert.ToByte(useAuthentication), new IntPtr(0), null);
            alloc.Free();
        }

        /// <summary>
        /// Synchronously decrease app stat entry/entries' value (of type integer) by a particular number
        /// </summary>
        /// <param name="entries">Entries to decrease</param>
        /// <param name="useAuthentication">Whether this operation should be authenticated with the connected player</param>
        public void AppStatsDecrease(ICollection<AppStatsEntry> entries, bool useAuthentication = true)
        {
            PopsAllocator alloc = new PopsAllocator();
            IntPtr ptr = makeAppStatsArrayPointer(entries, alloc);

            POPS_AppStatsDecrease(ctx, ptr, entries.Count, Convert.ToByte(useAuthentication), new IntPtr(0), null);
            alloc.Free();
        }

        /// <summary>
        /// Reads app-stat values by key; the key strings are packed into a native array of ANSI
        /// pointers inline, the same way AchievementsGetEntriesToIntPtr packs GUIDs.
        /// </summary>
        public IAsyncResult BeginAppStatsGet(ICollection<string> entries, bool useAuthentication = true)
        {
            PopsApiAsyncResult result = new PopsApiAsyncResult();
            var taskId = PushTask(result);
            var alloc = new PopsAllocator();
            // This value is the size of one pointer, the stride of the
            // key-pointer array.
            int sizeOfPointerType = Marshal.SizeOf(typeof(IntPtr));
            IntPtr arrPtr = alloc.AllocHGlobal(sizeOfPointerType * entries.Count);

            int ptrOffset = 0;

            foreach (string entry in entries)
            {
                IntPtr entryPtr = new IntPtr(arrPtr.ToInt64() + ptrOffset);
                // The string memory comes from alloc, so it is freed together with the pointer
                // array.
                IntPtr arrayPointer = alloc.StringToHGlobalAnsi(entry);
                Marshal.StructureToPtr(arrayPointer, entryPtr, false);
                ptrOffset += sizeOfPointerType;
            }

            // Results arrive in AppStatsGetCallbackImpl under this task id.
            POPS_AppStatsGet(ctx, arrPtr, entries.Count, Convert.ToByte(useAuthentication), taskId, _AppStatsGetCallback);
            alloc.Free();
            return result;
        }

        public ICollection<AppStatsGetResult> EndAppStatsGet(IAsyncResult res)
        {
            return EndGenericAsyncCall<ICollection<AppStatsGetResult>>(res);
        }

        /// <summary>
        /// Requests feed entries using the 64-bit native entry layout; FeedCallbackImpl fills the
        /// result.
        /// </summary>
        public IAsyncResult BeginRequestFeed()
        {
            PopsApiAsyncResult result = new PopsApiAsyncResult();
            var taskId = PushTask(result);

            POPS_FeedRequest64(ctx, taskId, _FeedCallback);

            return result;
        }

        public List<FeedEntry> EndRequestFeed(IAsyncResult res)
        {
            // The callback stores a List<FeedEntry>, so the concrete list type is requested here.
            return EndGenericAsyncCall<List<FeedEntry>>(res);
        }


        /// <summary>
        /// Converts the native array of POPS_SFeedEntry64 into FeedEntry objects, turning each item
        /// into a textual or numerical item according to its type code.
        /// </summary>
        private static void FeedCallbackImpl(IntPtr returnCtx, IntPtr taskId, IntPtr feedEntries, int noOfEntries)
        {
            var asyncResult = (PopsApiAsyncResult)PopTask(taskId);

            // No success flag is passed; a count of zero or below is reported as an
            // ApplicationException with the message "no-reply" rather than as an empty list.
            if (noOfEntries > 0)
            {
                List<FeedEntry> entries = new List<FeedEntry>();
                IntPtr iter = feedEntries;
                int entrySize = Marshal.SizeOf(typeof(POPS_SFeedEntry64));

                for (int i = 0; i < noOfEntries; ++i)
                {
                    POPS_SFeedEntry64 entry = (POPS_SFeedEntry64)Marshal.PtrToStructure(iter, typeof(POPS_SFeedEntry64));
                    FeedEntry newEntry = new FeedEntry();
                    foreach(POPS_SFeedItem64 item in entry.GetItems())
                    {
                        // Type code 0 marks a text item; every other code is treated as numerical
                        // and read from _nNumber.
                        if (item._Type == 0)
                        {
                            FeedItemTextual textItem = new FeedItemTextual();
                            textItem.Key = item._pKey;
                            textItem.Value = item.GetString();
                            newEntry.AddItem(textItem);
                        }
                        else
                        {
                            FeedItemNumerical numericalItem = new FeedItemNumerical();
                            numericalItem.Key = item._pKey;
                            numericalItem.Value = item._nNumber;
                            newEntry.AddItem(numericalItem);
                        }
                    }

                    entries.Add(newEntry);

                    // Steps to the next entry by the marshaled size of POPS_SFeedEntry64.
                    iter = new IntPtr(iter.ToInt64() + entrySize);
                }

                asyncResult.Result = entries;
            }
            else
            {
                ApplicationException exception = new ApplicationException("no-reply");
                asyncResult.Result = exception;
            }

            asyncResult.SetCompleted();
        }

        /// <summary>
        /// Passes the path straight to the native context.
        /// </summary>
        public void SetRootPath(string path)
        {
            POPS_SetRootPath(ctx, path);
        }

        /// <summary>
        /// Gives native code the six managed file callbacks so that its file access runs through
        /// the File*Impl methods.
        /// </summary>
        private void InitFileIO()
        {
            Log("Initializing file IO");
            POPS_SFileIO fileIO = new POPS_SFileIO();
            fileIO._FileClose = _FileCloseCallback;
            fileIO._FileOpen = _FileOpenCallback;
            fileIO._FileRead = _FileReadCallback;
            fileIO._FileSeek = _FileSeekCallback;
            fileIO._FileTell = _FileTellCallback;
            fileIO._FileWrite = _FileWriteCallback;
            // Native code calls these delegates after this method returns, so they must stay
            // referenced from managed code for as long as it might call them.
            POPS_SetFileIO(ctx, ref fileIO);
        }

        /// <summary>
        /// Opens a FileStream for a C-style mode string and returns an unmanaged handle address
        /// that is the key for the stream in openFiles; any failure is logged and yields
        /// IntPtr.Zero.
        /// </summary>
        private static IntPtr FileOpenImpl(string filename, string mode)
        {
            Log("[FileOpenImpl] filename: " + filename);
            Log("[FileOpenImpl] mode: " + mode);
            try
            {
                IntPtr filePtr = Marshal.AllocHGlobal(4);   // Use same size as a file ref would be in C code.

                try
                {
                    FileStream stream;
                    // Only these five mode strings are accepted; any other mode throws and the
                    // open yields IntPtr.Zero. "wb+" opens with FileMode.Append and "rwb+" at the
                    // end, so writes go to the end of an existing file.
                    if (mode == "rb")
                        stream = File.Open(filename, FileMode.Open, FileAccess.Read);
                    else if (mode == "wb")
                        stream = File.Open(filename, FileMode.Create, FileAccess.Write);
                    else if (mode == "rwb")
                        stream = File.Open(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    else if (mode == "wb+")
                        stream = File.Open(filename, FileMode.Append, FileAccess.Write);
                    else if (mode == "rwb+")
                    {
                        stream = File.Open(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        stream.Seek(0, SeekOrigin.End);
                    }
                    else
                        throw new ApplicationException("Unsupported file action: '" + mode + "'");

                    // Registers the stream under the handle address; the read, write, seek, tell
                    // and close callbacks look it up by this key.
                    openFiles.Add(filePtr, stream);
                    return filePtr;
                }
                catch (Exception)
                {
                    // Frees the handle block on any failure inside the open, including an
                    // unsupported mode, before the outer catch logs the failure.
                    Marshal.FreeHGlobal(filePtr);
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Exceptions never cross back into native code; the caller sees only the zero
                // handle.
                Log("Exception was thrown whilst opening file: " + ex.Message);
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Reads up to size * count bytes from the stream for the given handle into the native
        /// buffer and returns the number of bytes actually read.
        /// </summary>
        private static ulong FileReadImpl(IntPtr destBufPtr, ulong size, ulong count, IntPtr filePtr)
        {
            try
            {
                FileStream stream = openFiles[filePtr];

                // The byte total is size times count, cast to int; for example, size 4 and count
                // 128 read up to 512 bytes.
                int num = (int)(size * count);
                byte[] array = new byte[num];
                // The return value is a byte count as reported by Stream.Read, not a count of
                // size-byte items, and it can be smaller than num near the end of the file.
                ulong result = (ulong)stream.Read(array, 0, num);
                Marshal.Copy(array, 0, destBufPtr, num);

                return result;
            }
            catch
            {
                // Any failure, including a handle absent from openFiles, returns 0.
                Log("Could not read file.");
                return 0;
            }
        }

        /// <summary>
        /// Copies size * count bytes from the native buffer and writes them to the stream for the
        /// handle.
        /// </summary>
        private static ulong FileWriteImpl(IntPtr sourceBufPtr, ulong size, ulong count, IntPtr filePtr)
        {
            try
            {
                FileStream stream = openFiles[filePtr];

                int num = (int)(size * count);
                byte[] array = new byte[num];
                Marshal.Copy(sourceBufPtr, array, 0, num);

                stream.Write(array, 0, num);

                // On success it reports the full requested byte total; on any exception it returns
                // 0.
                return size * count;
            }
            catch (Exception ex)
            {
                Log("File writing threw exception: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Maps the native origin enum onto SeekOrigin and moves the stream position; it returns 0
        /// on success and 1 on failure.
        /// </summary>
        private static int FileSeekImpl(IntPtr filePtr, ulong offset, EFileOrigin origin)
        {
            try
            {
                FileStream stream = openFiles[filePtr];
                SeekOrigin seekAs;
                switch (origin)
                {
                    case EFileOrigin.FILEORIGIN_BEGINNING:
                        seekAs = SeekOrigin.Begin;
                        break;
                    case EFileOrigin.FILEORIGIN_CURRENT:
                        seekAs = SeekOrigin.Current;
                        break;
                    case EFileOrigin.FILEORIGIN_END:
                        seekAs = SeekOrigin.End;
                        break;
                    default:
                        // An origin outside the three known values throws, which the catch below
                        // turns into a failure return.
                        throw new ApplicationException("Unhandled file origin: " + origin);
                }
                // The unsigned offset is cast to long before seeking.
                stream.Seek((long)offset, seekAs);

                return 0;   // Success
            }
            catch (Exception ex)
            {
                Log("Seeking to position in file threw exception: " + ex.Message);
                return 1;   // Fail
            }
        }

        /// <summary>
        /// Returns the current stream position for the handle as an unsigned value.
        /// </summary>
        private static ulong FileTellImpl(IntPtr filePtr)
        {
            try
            {
                FileStream stream = openFiles[filePtr];

                return (ulong)stream.Position;
            }
            catch (Exception ex)
            {
                Log("File tell threw exception " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Closes the stream, removes it from openFiles and frees the handle block; it returns 0 on
        /// success and 1 on failure.
        /// </summary>
        private static int FileCloseImpl(IntPtr filePtr)
        {
            try
            {
                FileStream stream = openFiles[filePtr];

                stream.Close();
                // The entry is removed before the block is freed because a later AllocHGlobal in
                // FileOpenImpl can return the same address, and Add would then throw on the stale
                // key.
                openFiles.Remove(filePtr);
                Marshal.FreeHGlobal(filePtr);

                return 0;
            }
            catch (Exception ex)
            {
                Log("File closing threw exception: " + ex.Message);
                return 1;   // Fail
            }
        }

        /// <summary>
        /// Older upload entry point; it makes the same native call as BeginFileStorageUpload but
        /// completes with a plain bool instead of a FileInfo.
        /// </summary>
        [Obsolete("Use BeginFileStorageUpload")]
        public IAsyncResult BeginFileStorageSave(string localPath, string remotePath)
        {
            PopsApiAsyncResult result = new PopsApiAsyncResult();
            IntPtr taskId = PushTask(result);
            // The local file at localPath is sent to remotePath, and completion arrives in
            // FileStorageSaveCallbackImpl.
            POPS_FileStorageSave(ctx, localPath, remotePath, taskId, _FileStorageSaveCallback);
            return result;
        }

        [Obsolete("Use EndFileStorageUpload")]
        public bool EndFileStorageSave(IAsyncResult res)
        {
            return EndGenericAsyncCall<bool>(res);
        }

        /// <summary>
        /// Completion for the obsolete save: true on success, an ApplicationException built from
        /// _pMessage otherwise.
        /// </summary>
        private static void FileStorageSaveCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SFileStorageResult result)
        {
            var asyncResult = (PopsApiAsyncResult)PopTask(taskId);
            if (result._Success == 1)
            {
                asyncResult.Result = true;
            }
            else
            {
                //Handle Error
                string error = Marshal.PtrToStringAnsi(result._pMessage);
                var exception = new ApplicationException(error);
                asyncResult.Result = exception;
            }

            asyncResult.SetCompleted();
        }

        /// <summary>
        /// Uploads a local file to remote storage; because of its callback, the result is a
        /// FileInfo that can carry an Etag.
        /// </summary>
        public IAsyncResult BeginFileStorageUpload(string localPath, string remotePath)
        {
            PopsApiAsyncResult result = new PopsApiAsyncResult();
            IntPtr taskId = PushTask(result);
            // The same native save function as the obsolete method; only the callback differs, and
            // that decides the Result type.
            POPS_FileStorageSave(ctx, localPath, remotePath, taskId, _FileStorageUploadCallback);
            return result;
        }

        public FileInfo EndFileStorageUpload(IAsyncResult res)
        {
            return EndGenericAsyncCall<FileInfo>(res);
        }

        /// <summary>
        /// Builds a FileInfo on success, with Etag set only when the native side supplied one.
        /// </summary>
        private static void FileStorageUploadCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SFileStorageResult result)
        {
            var asyncResult = (PopsApiAsyncResult)PopTask(taskId);
            if (result._Success == 1)
            {
                FileInfo info = new FileInfo();
                // A zero pointer means no Etag was returned, so Etag keeps its default.
                if (result._pEtag.ToInt64() != 0)
                {
                    info.Etag = Marshal.PtrToStringAnsi(result._pEtag);
                }

                asyncResult.Result = info;
            }
            else
            {
                //Handle Error
                string error = Marshal.PtrToStringAnsi(result._pMessage);
                var exception = new ApplicationException(error);
                asyncResult.Result = exception;
            }

            asyncResult.SetCompleted();
        }

        /// <summary>
        /// Older download entry point; it uses POPS_FileStorageRead and completes with a plain
        /// bool.
        /// </summary>
        [Obsolete("Use BeginFileStorageDownload")]
        public IAsyncResult BeginFileStorageRead(string remotePath, string localPath)
        {
            PopsApiAsyncResult result = new PopsApiAsyncResult();
            IntPtr taskId = PushTask(result);
            // Note the argument order: the remote path comes first, then the local destination.
            POPS_FileStorageRead(ctx, remotePath, localPath, taskId, _FileStorageReadCallback);
            return result;
        }

        [Obsolete("Use EndFileStorageDownload")]
        public bool EndFileStorageRead(IAsyncResult res)
        {
            return EndGenericAsyncCall<bool>(res);
        }

        /// <summary>
        /// Completion for the obsolete read: true on success, an ApplicationException otherwise.
        /// </summary>
        private static void FileStorageReadCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SFileStorageResult result)
        {
            var asyncResult = (PopsApiAsyncResult)PopTask(taskId);
            if (result._Success == 1)
            {
                asyncResult.Result = true;
            }
            else
            {
                //Handle Error
                string error = Marshal.PtrToStringAnsi(result._pMessage);
                var exception = new ApplicationException(error);
                asyncResult.Result = exception;
            }

            asyncResult.SetCompleted();
        }

        /// <summary>
        /// Downloads a remote file to localPath and passes ifNoneMatch through to the native get
        /// call together with the paths.
        /// </summary>
        public IAsyncResult BeginFileStorageDownload(string remotePath, string localPath, string ifNoneMatch)
        {
            PopsApiAsyncResult result = new PopsApiAsyncResult();
            IntPtr taskId = PushTask(result);
            // The result is a FileInfo filled by FileStorageDownloadCallbackImpl.
            POPS_FileStorageGet(ctx, remotePath, localPath, ifNoneMatch, taskId, _FileStorageDownloadCallback);
            return result;
        }

        public FileInfo EndFileStorageDownload(IAsyncResult res)
        {
            return EndGenericAsyncCall<FileInfo>(res);
        }

        /// <summary>
        /// Same conversion as the upload callback: a FileInfo with an optional Etag on success, an
        /// ApplicationException otherwise.
        /// </summary>
        private static void FileStorageDownloadCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SFileStorageResult result)
        {
            var asyncResult = (PopsApiAsyncResult)PopTask(taskId);
            if (result._Success == 1)
            {
                FileInfo info = new FileInfo();
                // A zero Etag pointer leaves Etag at its default.
                if (result._pEtag.ToInt64() != 0)
                {
                    info.Etag = Marshal.PtrToStringAnsi(result._pEtag);
                }
                asyncResult.Result = info;
            }
            else
            {
                //Handle Error
                string error = Marshal.PtrToStringAnsi(result._pMessage);
                var exception = new ApplicationException(error);
                asyncResult.Result = exception;
            }

            asyncResult.SetCompleted();
        }

        /// <summary>
        /// Deletes a remote file; completion is a bool from FileStorageDeleteCallbackImpl.
        /// </summary>
        public IAsyncResult BeginFileStorageDelete(string remotePath)
        {
            PopsApiAsyncResult result = new PopsApiAsyncResult();
            IntPtr taskId = PushTask(result);
            POPS_FileStorageDelete(ctx, remotePath, taskId, _FileStorageDeleteCallback);
            return result;
        }

        public bool EndFileStorageDelete(IAsyncResult res)
        {
            return EndGenericAsyncCall<bool>(res);
        }

        /// <summary>
        /// Stores true on success or an ApplicationException built from _pMessage, then marks the
        /// task complete.
        /// </summary>
        private static void FileStorageDeleteCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SFileStorageResult result)
        {
            var asyncResult = (PopsApiAsyncResult)PopTask(taskId);
            if (result._Success == 1)
            {
                asyncResult.Result = true;
            }
            else
            {
                //Handle Error
                string error = Marshal.PtrToStringAnsi(result._pMessage);
                var exception = new ApplicationException(error);
                asyncResult.Result = exception;
            }

            asyncResult.SetCompleted();
        }

        /// <summary>
        /// Requests the list of stored files; only the context and task id are passed, and
        /// completion arrives through _FileStorageListCallback under this id.
        /// </summary>
        public IAsyncResult BeginFileStorageList()
        {
            PopsApiAsyncResult result = new PopsApiAsyncResult();
            IntPtr taskId = PushTask(result);
            POPS_FileStorageList(ctx, taskId, _FileStorageListCallback);
            return result;
        }
    }
}
