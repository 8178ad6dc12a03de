/*
 * Wraps asynchronous native calls for document indexing, inventory, ownership, downloads and
 * key-value storage in a Begin/End pattern. Each Begin method creates a PopsApiAsyncResult,
 * registers it with PushTask to get a taskId, builds its arguments in unmanaged memory where
 * needed, and passes the taskId and a callback delegate to the native function. Buffers built for
 * a call are released as soon as that native call returns. The static callback later pops the same
 * result by taskId and stores either a converted managed object or an ApplicationException
 * carrying the native message, then calls SetCompleted. Each End method hands the result to
 * EndGenericAsyncCall with the type its callback stores on success.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace PopsApi
{
  public partial class PopsApiWrapper : IDisposable
  {
    //--- Callbacks ---

    private static void GameProfileRetrieveCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SGameProfileResult result, ref POPS_SGameProfileEntry entry) {
      // The taskId is the handle PushTask returned in the matching Begin call, so this pops
      // exactly the async result that request registered and casts it back to PopsApiAsyncResult.
      var asyncResult = (PopsApiAsyncResult)PopTask(taskId);

      // Success is an integer flag from the native side; only the value 1 is treated as success,
      // and any other value takes the error branch.
      if (result._Success == 1) {
        // The native strings are copied into managed strings with PtrToStringAnsi while the
        // callback runs, and the two integer flags become bools by comparing them with 1.
        var gameProf = new GameProfile() {
          UserId = Marshal.PtrToStringAnsi(entry._pUserId),
          Franchise = Marshal.PtrToStringAnsi(entry._pFranchise),
          ProfileName = Marshal.PtrToStringAnsi(entry._pProfileName),
          IsBanned = entry._IsBanned == 1,
          IsDeveloper = entry._IsDeveloper == 1
        };

        // Result is assigned before SetCompleted, so whoever is woken by completion already finds
        // the profile in place.
        asyncResult.Result = gameProf;
      }
      else {
        // The native message becomes the text of the stored exception, which is what the failure
        // branch of every callback here stores instead of a value.
        var msg = Marshal.PtrToStringAnsi(result._pMessage);
        var exc = new ApplicationException(msg);
        asyncResult.Result = exc;
      }

      asyncResult.SetCompleted();
    }

    /// <summary>
    /// Builds one contiguous unmanaged array of native key-value pairs and returns it together with
    /// every string pointer allocated for it, so the caller can release both after the native call.
    /// With 3 pairs and a pair size S the buffer is 3*S bytes and the pairs land at offsets 0, S
    /// and 2S.
    /// </summary>
    private ArrayAllocations MakePairsArrayPtr(ICollection<IndexingKeyValuePair> keyVals) {
      // allocate array
      var pairsArrayPtr = Marshal.AllocHGlobal(POPS_SIndexingKeyValuePairSize * keyVals.Count);

      // The pair structs only hold raw pointers, so this list is the record of every HGlobal
      // string allocated for keys and string values.
      var strPtrs = new List<IntPtr>();
      var offset = 0;
      foreach(var keyVal in keyVals) {
        // marshal the value depending on its kind
        var pair = new POPS_SIndexingKeyValuePair64();
        // Each key, and each string value below, is copied as an ANSI string into its own HGlobal
        // block.
        pair.pKey = Marshal.StringToHGlobalAnsi(keyVal.Key);
        strPtrs.Add(pair.pKey);

        // The native type tag is 0 for string, 1 for number and 2 for bool; only the field
        // matching the tag is filled, and the others keep their default zeros.
        switch (keyVal.ValueType) {
          case IndexingKeyValuePair.VALUE_TYPE.STRING:
            pair.Type = 0;
            pair.pString = Marshal.StringToHGlobalAnsi(keyVal.StringValue);
            strPtrs.Add(pair.pString);
            break;

          case IndexingKeyValuePair.VALUE_TYPE.NUMBER:
            pair.Type = 1;
            pair.nNumber = keyVal.NumberValue;
            break;

          case IndexingKeyValuePair.VALUE_TYPE.BOOL:
            pair.Type = 2;
            // The bool crosses as a single byte, 1 for true and 0 for false.
            pair.nBool = keyVal.BoolValue ? (byte)1 : (byte)0;
            break;
        }

        // marshal kvp into the array
        IntPtr p = new IntPtr(pairsArrayPtr.ToInt64() + offset);
        // fDeleteOld is false because the memory is freshly allocated and holds no earlier
        // structure; true would make the marshaller try to free whatever pointers it found in that
        // uninitialized memory.
        Marshal.StructureToPtr(pair, p, false);
        offset += POPS_SIndexingKeyValuePairSize;
      }

      return new ArrayAllocations { ArrayPtr = pairsArrayPtr, StrPtrs = strPtrs };
    }

    /// <summary>
    /// Builds a native document whose meta and body blocks each point at their own pair array, then
    /// starts the native create.
    /// </summary>
    public IAsyncResult BeginIndexingCreate(
      string indexName, 
      string doctype, 
      ICollection<IndexingKeyValuePair> metaKeyVals, 
      ICollection<IndexingKeyValuePair> bodyKeyVals) {
      var asyncResult = new PopsApiAsyncResult();
      // The task is pushed before the native call so that the callback, whenever it fires, can
      // find this result by taskId.
      IntPtr taskId = PushTask(asyncResult);

      // meta block
      var cMeta = new POPS_SIndexingBlock();
      var metaArray = MakePairsArrayPtr(metaKeyVals);
      // The count comes from the same collection the array was built from, so the native side
      // reads exactly as many pairs as were written.
      cMeta.nPairsCount = metaKeyVals.Count;
      cMeta.pPairs = metaArray.ArrayPtr;
      // The block struct is copied into its own unmanaged allocation because the document refers
      // to meta and body only by pointer.
      IntPtr cMetaPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(POPS_SIndexingBlock)));
      Marshal.StructureToPtr(cMeta, cMetaPtr, false);

      // body
      var cBody = new POPS_SIndexingBlock();
      var bodyArray = MakePairsArrayPtr(bodyKeyVals);
      cBody.nPairsCount = bodyKeyVals.Count;
      cBody.pPairs = bodyArray.ArrayPtr;
      IntPtr cBodyPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(POPS_SIndexingBlock)));
      Marshal.StructureToPtr(cBody, cBodyPtr, false);

      // document
      var cDoc = new POPS_SIndexingDocument();
      cDoc.pDocumentType = doctype;
      cDoc.pMeta = cMetaPtr;
      cDoc.pBody = cBodyPtr;

      // The document goes by ref, and all unmanaged memory built above is released right after
      // this returns, so the native side must take what it needs during the call.
      POPS_IndexingCreate64(
        ctx, 
        indexName, 
        ref cDoc, 
        taskId,
        _IndexingCreateCallback);

      // Both pair arrays and both block allocations are disposed or freed here, after the native
      // call has returned.
      bodyArray.Dispose();

      // clean up
      Marshal.FreeHGlobal(cBodyPtr);
      metaArray.Dispose();
      Marshal.FreeHGlobal(cMetaPtr);

      // Returns at once; completion is signalled later by the callback.
      return asyncResult;
    }

    /// <summary>
    /// Typed as IndexingResult, matching what the create callback stores on success.
    /// </summary>
    public IndexingResult EndIndexingCreate(IAsyncResult res) {
      return EndGenericAsyncCall<IndexingResult>(res);
    }

    /// <summary>
    /// On success the native document id and version are copied into an IndexingResult; on failure
    /// the native message becomes an exception.
    /// </summary>
    private static void IndexingCreateCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SIndexingResult result) {
      var asyncResult = (PopsApiAsyncResult)PopTask(taskId);

      if (result._Success == 1) {
        var indexResult = new IndexingResult() {
          DocumentId = Marshal.PtrToStringAnsi(result._pDocumentID),
          Version = result._nVersion
        };

        asyncResult.Result = indexResult;
      }
      else {
        var msg = Marshal.PtrToStringAnsi(result._pMessage);
        var exc = new ApplicationException(msg);
        asyncResult.Result = exc;
      }

      asyncResult.SetCompleted();
    }

    /// <summary>
    /// Like MakePairsArrayPtr, but each element is an update struct holding an action code and a
    /// pointer to a separately allocated pair. For 2 entries this makes one array block of 2 update
    /// sizes, two pair blocks, and the key and string-value copies.
    /// </summary>
    private ArrayAllocations MakeUpdateArrayPtr(ICollection<IndexingUpdateEntry> entries) {
      // allocate array
      var arrayPtr = Marshal.AllocHGlobal(POPS_SIndexingUpdateEntrySize * entries.Count);

      var strPtrs = new List<IntPtr>();
      var offset = 0;
      foreach (var updateEntry in entries) {
        // struct
        var update = new POPS_IndexingPropertyUpdate();
        // The managed action enum is passed as its integer value.
        update.Action = (int)updateEntry.Action;

        // kvp
        var pair = new POPS_SIndexingKeyValuePair64();
        pair.pKey = Marshal.StringToHGlobalAnsi(updateEntry.KeyValue.Key);
        strPtrs.Add(pair.pKey);

        switch (updateEntry.KeyValue.ValueType) {
          case IndexingKeyValuePair.VALUE_TYPE.STRING:
            pair.Type = 0;
            pair.pString = Marshal.StringToHGlobalAnsi(updateEntry.KeyValue.StringValue);
            strPtrs.Add(pair.pString);
            break;

          case IndexingKeyValuePair.VALUE_TYPE.NUMBER:
            pair.Type = 1;
            pair.nNumber = updateEntry.KeyValue.NumberValue;
            break;

          case IndexingKeyValuePair.VALUE_TYPE.BOOL:
            pair.Type = 2;
            pair.nBool = updateEntry.KeyValue.BoolValue ? (byte)1 : (byte)0;
            break;
        }

        // The pair is not embedded in the update; it gets its own HGlobal block and the update
        // stores its address.
        update.pPair = Marshal.AllocHGlobal(POPS_SIndexingKeyValuePairSize);
        Marshal.StructureToPtr(pair, update.pPair, false);
        // The pair block's pointer goes into the same list as the strings, so it is released
        // together with them; the list therefore holds more than strings.
        strPtrs.Add(update.pPair);

        // marshal update into the array
        IntPtr p = new IntPtr(arrayPtr.ToInt64() + offset);
        Marshal.StructureToPtr(update, p, false);
        offset += POPS_SIndexingUpdateEntrySize;
      }

      return new ArrayAllocations { ArrayPtr = arrayPtr, StrPtrs = strPtrs };
    }

    public IAsyncResult BeginIndexingUpdate(
     string indexName,
     string documentId,
     string doctype,
     ICollection<IndexingUpdateEntry> updateEntries) {
      var asyncResult = new PopsApiAsyncResult();
      IntPtr taskId = PushTask(asyncResult);

      // The update array is built first because the update struct needs its pointer.
      var updatesArray = MakeUpdateArrayPtr(updateEntries);
      
      var cUpdate = new POPS_SIndexingDocumentUpdate();
      cUpdate.pDocumentId = documentId;
      cUpdate.pDocumentType = doctype;
      // The update count comes from the same collection that built the array, keeping count and
      // contents in step.
      cUpdate.nUpdateCount = updateEntries.Count;
      cUpdate.pUpdates = updatesArray.ArrayPtr;

      POPS_IndexingUpdate(
        ctx,
        indexName,
        ref cUpdate,
        taskId,
        _IndexingUpdateCallback);

      // The update array and everything in its list are disposed as soon as the native call
      // returns, so they only need to live for the duration of that call.
      updatesArray.Dispose();

      return asyncResult;
    }

    public IndexingResult EndIndexingUpdate(IAsyncResult res) {
      return EndGenericAsyncCall<IndexingResult>(res);
    }

    /// <summary>
    /// Same handling as the create callback: document id and version on success, an exception with
    /// the native message otherwise.
    /// </summary>
    private static void IndexingUpdateCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SIndexingResult result) {
      var asyncResult = (PopsApiAsyncResult)PopTask(taskId);

      if (result._Success == 1) {
        var indexResult = new IndexingResult() {
          DocumentId = Marshal.PtrToStringAnsi(result._pDocumentID),
          Version = result._nVersion
        };

        asyncResult.Result = indexResult;
      }
      else {
        var msg = Marshal.PtrToStringAnsi(result._pMessage);
        var exc = new ApplicationException(msg);
        asyncResult.Result = exc;
      }

      asyncResult.SetCompleted();
    }

    //--- delete ---

    public IAsyncResult BeginIndexingDelete(string indexName, string documentId, string doctype) {
      var asyncResult = new PopsApiAsyncResult();
      IntPtr taskId = PushTask(asyncResult);

      // All arguments are plain strings passed directly to the native call, so there is no
      // unmanaged buffer to release afterwards.
      POPS_IndexingDelete(ctx, indexName, documentId, doctype, taskId, _IndexingDeleteCallback);

      return asyncResult;
    }

    /// <summary>
    /// The delete callback stores true on success and an exception on failure, so false is never
    /// stored as a result.
    /// </summary>
    public bool EndIndexingDelete(IAsyncResult res) {
      return EndGenericAsyncCall<bool>(res);
    }

    private static void IndexingDeleteCallbackImpl(
      IntPtr ctx,
      IntPtr taskId,
      ref POPS_SIndexingDeletionResult result) {
      var asyncResult = (PopsApiAsyncResult)PopTask(taskId);

      if (result._Success == 1) {
        asyncResult.Result = true;
      } else {
        var msg = Marshal.PtrToStringAnsi(result._pMessage);
        var exc = new ApplicationException(msg);
        asyncResult.Result = exc;
      }

      asyncResult.SetCompleted();
    }

    //--- Inventory ---

    public IAsyncResult BeginInventoryList(InventoryCategory category = InventoryCategory.ALL) {
      var asyncResult = new PopsApiAsyncResult();
      IntPtr taskId = PushTask(asyncResult);

      POPS_EInventoryCategory cCategory;
      // The managed category is mapped case by case rather than cast, so the two enums' numeric
      // values need not match; any unlisted value falls back to POPS_INV_ALL.
      switch (category) {
        case InventoryCategory.ALL: cCategory = POPS_EInventoryCategory.POPS_INV_ALL; break;
        case InventoryCategory.BULKITEMS: cCategory = POPS_EInventoryCategory.POPS_INV_BULKITEMS; break;
        case InventoryCategory.ITEMS: cCategory = POPS_EInventoryCategory.POPS_INV_ITEMS; break;
        case InventoryCategory.STORAGE: cCategory = POPS_EInventoryCategory.POPS_INV_STORAGE; break;
        case InventoryCategory.TIMEDITEMS: cCategory = POPS_EInventoryCategory.POPS_INV_TIMEDITEMS; break;
        default: cCategory = POPS_EInventoryCategory.POPS_INV_ALL; break;
      }
      POPS_InventoryList(ctx, cCategory, taskId, _InventoryListCallback);

      return asyncResult;
    }

    public InventoryItems EndInventoryList(IAsyncResult res) {
      return EndGenericAsyncCall<InventoryItems>(res);
    }

    private static void InventoryListCallbackImpl(
      IntPtr ctx,
      IntPtr taskId,
      ref POPS_SInventoryResult result,
      ref POPS_SInventoryList itemList) {
      var asyncResult = (PopsApiAsyncResult)PopTask(taskId);

      if (result._Success == 1) {
        // The native lists are converted into managed objects inside the callback, so the stored
        // result holds copies rather than the native arrays.
        var invItems = ConvertInventoryList(itemList);
        asyncResult.Result = invItems;
      }
      else {
        var msg = Marshal.PtrToStringAnsi(result._pMessage);
        var exc = new ApplicationException(msg);
        asyncResult.Result = exc;
      }

      asyncResult.SetCompleted();
    }

    /// <summary>
    /// Reads the four native arrays (owned items, bulk items, timed items, storage entries), each
    /// from its own pointer and count, and maps each element to its managed counterpart.
    /// </summary>
    private static InventoryItems ConvertInventoryList(POPS_SInventoryList toConvert) {
      var itemList = new InventoryItems();

      var cOwnedItems = PtrToArrayOfStructs<POPS_SOwnedItem>(toConvert._pOwnedItems, toConvert._nOwnedItemsCount);
      var intOwnedItems = Map(cOwnedItems, IntToExtOwnedItem);

      var cBulkItems = PtrToArrayOfStructs<POPS_SBulkItem>(toConvert._pBulkItems, toConvert._nBulkItemsCount);
      var intBulkItems = Map(cBulkItems, IntToExtBulkItem);

      var cTimedItems = PtrToArrayOfStructs<POPS_STimedItem>(toConvert._pTimedItems, toConvert._nTimedItemsCount);
      var intTimedItems = Map(cTimedItems, IntToExtTimedItem);

      var cStorageEntries = PtrToArrayOfStructs<POPS_SStorageEntry>(toConvert._pStorageEntries, toConvert._nStorageEntriesCount);
      var intStorageEntries = Map(cStorageEntries, IntToExtStorageEntry);

      itemList.OwnedItems = intOwnedItems;
      itemList.BulkItems = intBulkItems;
      itemList.TimedItems = intTimedItems;
      itemList.StorageEntries = intStorageEntries;

      return itemList;
    }

    /// <summary>
    /// Copies the fields one by one into a new OwnedItem; the bulk, timed and storage converters
    /// below follow the same pattern.
    /// </summary>
    private static OwnedItem IntToExtOwnedItem(POPS_SOwnedItem toConvert) {
      var ownedItem = new OwnedItem();
      ownedItem.Id = toConvert._pId;
      ownedItem.Name = toConvert._pName;
      ownedItem.Namespace = toConvert._pNameSpace;
      return ownedItem;
    }

    private static BulkItem IntToExtBulkItem(POPS_SBulkItem toConvert) {
      var bulkItem = new BulkItem();
      bulkItem.Amount = toConvert._nAmount;
      bulkItem.Name = toConvert._pName;
      bulkItem.Namespace = toConvert._pNameSpace;
      return bulkItem;
    }

    private static TimedItem IntToExtTimedItem(POPS_STimedItem toConvert) {
      var timedItem = new TimedItem();
      timedItem.Id = toConvert._pId;
      timedItem.Name = toConvert._pName;
      timedItem.Namespace = toConvert._pNameSpace;
      // The three timestamp strings are parsed with DateTime.Parse, which follows the current
      // culture's formatting rules.
      timedItem.StartTime = DateTime.Parse(toConvert._pStartTime);
      timedItem.ExpirationTime = DateTime.Parse(toConvert._pExpirationTime);
      timedItem.Timestamp = DateTime.Parse(toConvert._pTimestamp);
      return timedItem;
    }

    private static StorageEntry IntToExtStorageEntry(POPS_SStorageEntry toConvert) {
      var storageEntry = new StorageEntry();
      storageEntry.Key = toConvert._pKey;
      storageEntry.Value = toConvert._pValue;
      storageEntry.Namespace = toConvert._pNamespace;
      return storageEntry;
    }

    //--- Ownership ---

    public IAsyncResult BeginInventoryOwnedProducts() {
      var asyncResult = new PopsApiAsyncResult();
      IntPtr taskId = PushTask(asyncResult);

      // Ownership takes no arguments beyond the context and task, so nothing is allocated for the
      // call.
      POPS_InventoryOwnedProducts(ctx, taskId, _InventoryOwnedProductsCallback);

      return asyncResult;
    }

    public ICollection<OwnedProduct> EndInventoryOwnedProducts(IAsyncResult res) {
      return EndGenericAsyncCall<ICollection<OwnedProduct>>(res);
    }

    private static void InventoryOwnedProductsCallbackImpl(
      IntPtr ctx,
      IntPtr taskId,
      ref POPS_SInventoryResult result,
      IntPtr products,
      Int32 productsCount) {
      var asyncResult = (PopsApiAsyncResult)PopTask(taskId);

      if (result._Success == 1) {
        // Here the product pointer and count arrive as separate callback arguments rather than
        // inside a list struct.
        var cProducts = PtrToArrayOfStructs<POPS_SInventoryProduct>(products, productsCount);
        var intProducts = Map(cProducts, IntToExtProduct);
        asyncResult.Result = intProducts;
      }
      else {
        var msg = Marshal.PtrToStringAnsi(result._pMessage);
        var exc = new ApplicationException(msg);
        asyncResult.Result = exc;
      }

      asyncResult.SetCompleted();
    }

    private static OwnedProduct IntToExtProduct(POPS_SInventoryProduct toConvert) {
      var ownedProd = new OwnedProduct();
      ownedProd.ProductId = toConvert._pProductId;
      ownedProd.ProductType = toConvert._pProductType;
      ownedProd.SKUID = toConvert._pSku;
      ownedProd.Title = toConvert._pTitle;

      // Each product carries its own nested platform array, read from the product's pointer and
      // count and mapped to Platform objects.
      var cPlatforms = PtrToArrayOfStructs<POPS_SInventoryPlatform>(toConvert._pPlatforms, toConvert._pPlatformsCount);
      var intPlatforms = Map(cPlatforms, IntToExtPlatform);
      ownedProd.Platforms = intPlatforms;

      return ownedProd;
    }

    private static Platform IntToExtPlatform(POPS_SInventoryPlatform toConvert) {
      var plat = new Platform();
      plat.Name = toConvert._pName;
      return plat;
    }

    /// <summary>
    /// Requests a list of games and versions the current user is licensed to download.
    /// </summary>
    /// <returns>Async call result</returns>
    public IAsyncResult BeginInventoryDownloadsList() {
      var asyncResult = new PopsApiAsyncResult();
      IntPtr taskId = PushTask(asyncResult);

      // No arguments besides context and task; the downloads list arrives in the callback.
      POPS_InventoryDownloads(ctx, taskId, _InventoryDownloadsCallback);

      return asyncResult;
    }

    /// <summary>
    /// Returns a list of games and versions the current user is licensed to download.
    /// </summary>
    /// <param name="res">Async call result</param>
    /// <returns>A list of downloads as DownloadsEntry objects</returns>
    public ICollection<DownloadsEntry> EndInventoryDowloadsList(IAsyncResult res) {
      return EndGenericAsyncCall<ICollection<DownloadsEntry>>(res);
    }

    private static void InventoryDownloadsCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SInventoryResult result, ref POPS_SInventoryDownloadsList itemList) {
      var asyncResult = (PopsApiAsyncResult)PopTask(taskId);

      if (result._Success == 1) {
        // Download entries are read from the list struct's pointer and count and mapped to
        // DownloadsEntry objects.
        var cDownloads = PtrToArrayOfStructs<POPS_SInventoryDownloadsEntry>(itemList._pDownloads, itemList._nDownloadsCount);
        var intDownloads = Map(cDownloads, IntToExtDownload);
        asyncResult.Result = intDownloads;
      }
      else {
        var msg = Marshal.PtrToStringAnsi(result._pMessage);
        var exc = new ApplicationException(msg);
        asyncResult.Result = exc;
      }

      asyncResult.SetCompleted();
    }

    private static DownloadsEntry IntToExtDownload(POPS_SInventoryDownloadsEntry toConvert) {
      var dl = new DownloadsEntry();
      dl.SKUID = toConvert._pSkuid;
      dl.Title= toConvert._pTitle;
      dl.Label = toConvert._pLabel;
      return dl;
    }

    /// <summary>
    /// Requests the download URL for a given download.
    /// </summary>
    /// <param name="skuid">SKU id of the download</param>
    /// <param name="label">Label of the download</param>
    /// <returns>Async call result</returns>
    public IAsyncResult InventoryGetDownloadUrlAsync(string skuid, string label) {
      var asyncResult = new PopsApiAsyncResult();
      IntPtr taskId = PushTask(asyncResult);

      // The SKU id and label are passed straight to the native call; the URL comes back in the
      // callback.
      POPS_InventoryGetDownloadUrl(ctx, skuid, label, taskId, _InventoryGetDownloadUrlCallback);

      return asyncResult;
    }

    /// <summary>
    /// Returns the download URL for a given download.
    /// </summary>
    /// <param name="res">Async call result</param>
    /// <returns>The URL for downloading</returns>
    public Uri EndInventoryDownloadUrl(IAsyncResult res) {
      return EndGenericAsyncCall<Uri>(res);
    }

    private static void InventoryGetDownloadUrlCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SInventoryResult result, ref POPS_SInventoryDownloadUrl downloadUrl) {
      var asyncResult = (PopsApiAsyncResult)PopTask(taskId);

      if (result._Success == 1) {
        // On success the URL string is parsed into a Uri, which is the type
        // EndInventoryDownloadUrl expects.
        var uri = new Uri(downloadUrl._pUrl);
        asyncResult.Result = uri;
      } else {
        var msg = Marshal.PtrToStringAnsi(result._pMessage);
        var exc = new ApplicationException(msg);
        asyncResult.Result = exc;
      }

      asyncResult.SetCompleted();
    }

    //--- Utility ---

    static U[] Map<T,U> (T[] source, MappableFunction<T,U> f) {
      U[] result = new U[source.Length];
      for (var i=0; i<source.Length; i++) {
        result[i] = f(source[i]);
      }
      return result;
    }

    /// <summary>
    /// Reads count consecutive native structs starting at startPtr. With count 3 and a marshalled
    /// size of 16, elements are read at offsets 0, 16 and 32; with count 0 the pointer is never
    /// read and an empty array is returned.
    /// </summary>
    static T[] PtrToArrayOfStructs<T> (IntPtr startPtr, int count) {
      var arr = new T[count];
      // The stride is the marshalled size from Marshal.SizeOf, which is the layout the native
      // array uses, not the managed size.
      var stride = Marshal.SizeOf(typeof(T));
      for (var i=0; i<count; i++) {
        var p = new IntPtr(startPtr.ToInt64() + i * stride);
        arr[i] = (T)Marshal.PtrToStructure(p, typeof(T));
      }
      return arr;
    }

    //--- Storage write ---

    public IAsyncResult BeginKVStorageWrite(ICollection<StorageEntry> entries) {
      // Writes the given entries as one contiguous native array, calls the native write, then
      // releases the per-entry strings and the buffer before returning.
      var asyncResult = new PopsApiAsyncResult();
      IntPtr taskId = PushTask(asyncResult);

      //KVStorageWrite
      var alloc = new PopsAllocator();

      //array containter
      var stride = Marshal.SizeOf(typeof(POPS_SStorageEntry));
      var entriesSize = stride * entries.Count;
      // The buffer is obtained through the PopsAllocator, and alloc.Free is what releases it
      // below.
      var entriesPtr = alloc.AllocHGlobal(entriesSize);

      //entries
      var entryOffset = 0;
      foreach (var entry in entries) {
        var p = new IntPtr(entriesPtr.ToInt64() + entryOffset);
        // Each managed entry is first converted to its native struct form, then copied into its
        // slot at the running offset.
        var strg = ExtToIntStorageEntry(entry);
        Marshal.StructureToPtr(strg, p, false);
        entryOffset += stride;
      }

      // The count is taken from the same collection that filled the buffer.
      POPS_KVStorageWrite(ctx, entriesPtr, entries.Count, taskId, _KVStorageCallback);

      // The key and value strings that StructureToPtr made for each entry are released first.
      for (var offset = 0; offset < entriesSize; offset += stride)
        Marshal.DestroyStructure(new IntPtr(entriesPtr.ToInt64() + offset), typeof(POPS_SStorageEntry));
      // The buffer is freed only after DestroyStructure has run on every slot, because
      // DestroyStructure reads the string pointers stored in that buffer.
      alloc.Free();

      return asyncResult;
    }

    /// <summary>
    /// Write and delete both complete through KVStorageCallbackImpl, which stores true on success.
    /// </summary>
    public bool EndKVStorageWrite(IAsyncResult res) {
      return EndGenericAsyncCall<bool>(res);
    }

    POPS_SStorageEntry ExtToIntStorageEntry(StorageEntry toConvert) {
      // Only key and value are copied; the native entry's namespace field keeps its default.
      return new POPS_SStorageEntry { _pKey = toConvert.Key, _pValue = toConvert.Value };
    }

    //--- Storage delete ---

    public IAsyncResult BeginKVStorageDelete(String key) {
      var asyncResult = new PopsApiAsyncResult();
      IntPtr taskId = PushTask(asyncResult);

      // Delete shares the write callback, so its result is also a bool or an exception.
      POPS_KVStorageDelete(ctx, key, taskId, _KVStorageCallback);

      return asyncResult;
    }

    public bool EndKVStorageDelete(IAsyncResult res) {
      return EndGenericAsyncCall<bool>(res);
    }

    //--- storage read ---

    /// <summary>
    /// Requests the storage entries found under the given path.
    /// </summary>
    /// <param name="path">The path to read from.</param>
    /// <returns>Async call result</returns>
    public IAsyncResult BeginKVStorageRead(string path) {
      var asyncResult = new PopsApiAsyncResult();
      IntPtr taskId = PushTask(asyncResult);

      // The path is passed as a string; the entries found arrive in the read callback.
      POPS_KVStorageRead(ctx, path, taskId, _KVStorageReadCallback);

      return asyncResult;
    }

    public ICollection<StorageReadEntry> EndKVStorageRead(IAsyncResult res) {
      return EndGenericAsyncCall<ICollection<StorageReadEntry>>(res);
    }

    private static void StorageReadCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SKVStorageReadResult result, ref POPS_SKVStorageReadList storageList) {
      var asyncResult = (PopsApiAsyncResult)PopTask(taskId);

      if (result._Success == 1) {
        // Entries are read from the list's pointer and count and mapped to StorageReadEntry
        // objects, whose timestamp is parsed as in the timed-item converter.
        var cStorageEntries = PtrToArrayOfStructs<POPS_SKVStorageReadEntry>(storageList._pStorageEntries, storageList._nStorageEntriesCount);
        var intStorageEntries = Map(cStorageEntries, IntToExtKVStorageReadEntry);
        asyncResult.Result = intStorageEntries;
      } else {
        var msg = Marshal.PtrToStringAnsi(result._pMessage);
        var exc = new ApplicationException(msg);
        asyncResult.Result = exc;
      }

      asyncResult.SetCompleted();
    }

    private static StorageReadEntry IntToExtKVStorageReadEntry(POPS_SKVStorageReadEntry toConvert) {
      var storageEntry = new StorageReadEntry();
      storageEntry.Key = toConvert._pKey;
      storageEntry.Value = toConvert._pValue;
      // The timestamp string is parsed with DateTime.Parse under the current culture.
      storageEntry.Timestamp = DateTime.Parse(toConvert._pTimestamp);
      return storageEntry;
    }

    //--- KVStorage call return ---

    private static void KVStorageCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SKVStorageResult result) {
      // Shared by storage write and delete; success stores true and failure stores an exception.
      var asyncResult = (PopsApiAsyncResult)PopTask(taskId);

      if (result._Success == 1) {
        asyncResult.Result = true;
      }
      else {
        // In this result type the message field is read directly as a string, where the other
        // callbacks convert a pointer with PtrToStringAnsi.
        String msg = result._pMessage;
        var exc = new ApplicationException(msg);
        asyncResult.Result = exc;
      }

      asyncResult.SetCompleted();
    }
  }
}
