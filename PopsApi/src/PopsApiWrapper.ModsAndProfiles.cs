using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace PopsApi {
	public partial class PopsApiWrapper : IDisposable {
		/// <summary>
		/// Reads count 32-bit integers from a native block. Each slot is stepped by the platform
		/// pointer size, so the native side must lay the array out on that stride. A count of zero
		/// returns an empty list without reading the pointer.
		/// </summary>
		private static ICollection<int> IntToExtInteger(IntPtr entries, int count)
		{
			List<int> ints = new List<int>();

			// The stride is 4 on a 32-bit process and 8 on a 64-bit one. For example, element 3 on
			// 64-bit is read at entries + 24.
			int size = Marshal.SizeOf(typeof(IntPtr));
			for (int i = 0; i < count; i++) {
				IntPtr ptr = new IntPtr(entries.ToInt64() + size * i);
				int item = Marshal.ReadInt32(ptr);
				ints.Add(item);
			}
			return ints;
		}
		/// <summary>
		/// Copies count native patch records into managed objects. The strings are copied by
		/// PtrToStringAnsi, so the result stays valid after the native buffers are released. A null
		/// string pointer gives a null field.
		/// </summary>
		private static ICollection<ModsRepoKeyPatch> IntPtrToModsRepoKeyPatch(IntPtr entries, int count) {
			List<ModsRepoKeyPatch> patches = new List<ModsRepoKeyPatch>();
			// The stride is the marshalled size of the native struct, so its layout must match the
			// native one exactly. If the struct were 24 bytes, element 2 would start at entries +
			// 48.
			int size = Marshal.SizeOf(typeof(POPS_SModsRepoKeyPatch));
			for (int i = 0; i < count; ++i) {
				IntPtr ptr = new IntPtr(entries.ToInt64() + size * i);
				POPS_SModsRepoKeyPatch rawPatch = (POPS_SModsRepoKeyPatch) Marshal.PtrToStructure(ptr, typeof(POPS_SModsRepoKeyPatch));
				ModsRepoKeyPatch patch = new ModsRepoKeyPatch();
				patch.key = Marshal.PtrToStringAnsi(rawPatch._Key);
				patch.patch.timestamp = Marshal.PtrToStringAnsi(rawPatch._Patch._Timestamp);
				patch.patch.sizePacked = Marshal.PtrToStringAnsi(rawPatch._Patch._SizePacked);
				patch.patch.sizeUnpacked = Marshal.PtrToStringAnsi(rawPatch._Patch._SizeUnpacked);
				patches.Add(patch);
			}
			return patches;
		}
		/// <summary>
		/// Copies count native dependency records. Each record's parameter and accepted-code arrays
		/// are converted with their own counts, so the whole nested tree is copied before the
		/// callback returns.
		/// </summary>
		private static ICollection<ModsRepoKeyDependency> IntPtrToModsRepoKeyDependency(IntPtr entries, int count) {
			List<ModsRepoKeyDependency> dependencies = new List<ModsRepoKeyDependency>();
			int size = Marshal.SizeOf(typeof(POPS_SModsRepoKeyDependency));
			for (int i = 0; i < count; ++i) {
				IntPtr ptr = new IntPtr(entries.ToInt64() + size * i);
				POPS_SModsRepoKeyDependency rawDependency = (POPS_SModsRepoKeyDependency) Marshal.PtrToStructure(ptr, typeof(POPS_SModsRepoKeyDependency));
				ModsRepoKeyDependency dependency = new ModsRepoKeyDependency();
				dependency.key = Marshal.PtrToStringAnsi(rawDependency._Key);
				dependency.dependency.dependencySize = Marshal.PtrToStringAnsi(rawDependency._Dependency._DependencySize);
				dependency.dependency.path = Marshal.PtrToStringAnsi(rawDependency._Dependency._Path);
				dependency.dependency.exePath = Marshal.PtrToStringAnsi(rawDependency._Dependency._ExePath);
				dependency.dependency.parameters = IntToExtString(rawDependency._Dependency._Parameters, rawDependency._Dependency._ParametersCount);
				dependency.dependency.acceptedCodes = IntToExtInteger(rawDependency._Dependency._AcceptedCodes, rawDependency._Dependency._AcceptedCodesCount);
				dependencies.Add(dependency);
			}
			return dependencies;
		}
		/// <summary>
		/// Copies count native sub-repository records, including each record's list of compatible
		/// versions.
		/// </summary>
		private static ICollection<ModsRepoSubRepositoryEntry> IntPtrToModsRepoSubRepositoryEntry(IntPtr entries, int count) {
			List<ModsRepoSubRepositoryEntry> subRepos = new List<ModsRepoSubRepositoryEntry>();
			int size = Marshal.SizeOf(typeof(POPS_SModsRepoSubRepositoryEntry));
			for (int i = 0; i < count; ++i) {
				IntPtr ptr = new IntPtr(entries.ToInt64() + size * i);
				POPS_SModsRepoSubRepositoryEntry rawSubRepo = (POPS_SModsRepoSubRepositoryEntry) Marshal.PtrToStructure(ptr, typeof(POPS_SModsRepoSubRepositoryEntry));
				ModsRepoSubRepositoryEntry subRepo = new ModsRepoSubRepositoryEntry();
				subRepo.repositoryName = Marshal.PtrToStringAnsi(rawSubRepo._RepositoryName);
				subRepo.compatibleVersions = IntToExtString(rawSubRepo._CompatibleVersions, rawSubRepo._CompatibleVersionsCount);
				subRepo.relativePath = Marshal.PtrToStringAnsi(rawSubRepo._RelativePath);
				subRepos.Add(subRepo);
			}
			return subRepos;
		}
		/// <summary>
		/// Copies count native version records. This is the top of the nested conversion:
		/// sub-repositories, dependencies and patches are converted in turn, and each uses its own
		/// pointer and count from the same record.
		/// </summary>
		private static ICollection<ModsRepoKeyVersion> IntPtrToModsRepoKeyVersion(IntPtr entries, int count) {
			List<ModsRepoKeyVersion> versions = new List<ModsRepoKeyVersion>();
			int size = Marshal.SizeOf(typeof(POPS_SModsRepoKeyVersion));
			for (int i = 0; i < count; ++i) {
				IntPtr ptr = new IntPtr(entries.ToInt64() + size * i);
				POPS_SModsRepoKeyVersion rawVersion = (POPS_SModsRepoKeyVersion) Marshal.PtrToStructure(ptr, typeof(POPS_SModsRepoKeyVersion));
				ModsRepoKeyVersion version = new ModsRepoKeyVersion();
				version.key = Marshal.PtrToStringAnsi(rawVersion._Key);
				version.version.completeSize = Marshal.PtrToStringAnsi(rawVersion._Version._CompleteSize);
				version.version.exePath = Marshal.PtrToStringAnsi(rawVersion._Version._ExePath);
				version.version.subRepositories = IntPtrToModsRepoSubRepositoryEntry(rawVersion._Version._SubRepositories, rawVersion._Version._SubRepositoriesCount);
				version.version.dependencies = IntPtrToModsRepoKeyDependency(rawVersion._Version._Dependencies, rawVersion._Version._DependenciesCount);
				version.version.patches = IntPtrToModsRepoKeyPatch(rawVersion._Version._Patches, rawVersion._Version._PatchesCount);
				versions.Add(version);
			}
			return versions;
		}

		/// <summary>
		/// Requests Mod list data from the server
		/// </summary>
		/// <param name="modsContentPath">Locally cached path to where the mods data can be found</param>
		/// <returns>Mod data</returns>
		/// <exception cref="System.ApplicationException">Operation failed</exception>
		public IAsyncResult BeginModsGetRepoInfo(string modsContentPath)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_ModsGetRepoInfo(ctx, modsContentPath, taskId, _ModsGetRepoInfoCallback);
			return r;
		}

		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsGetRepoInfo"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsGetRepoInfo"/></param>
		/// <exception cref="System.ApplicationException">Received an exception from the service</exception>
		/// <returns>Repo data</returns>
		public ModsGetRepoInfo EndModsGetRepoInfo(IAsyncResult res)
		{
			return EndGenericAsyncCall<ModsGetRepoInfo>(res);
		}

		/// <summary>
		/// Native completion for BeginModsGetRepoInfo. The task is popped first, so each task id is
		/// consumed exactly once. Every field is copied into managed data before returning, because
		/// the native result is only reachable through this ref during the call.
		/// </summary>
		private static void ModsGetRepoInfoCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsGetRepoInfoResult result)
		{
			PopsApiAsyncResult asyncResult = (PopsApiAsyncResult)PopTask(taskId);
			// Only a flag of exactly 1 counts as success. Any other value is treated as failure
			// and reads _pMessage.
			if (result._Success == 1) {
				ModsGetRepoInfo dat = new ModsGetRepoInfo();
				dat.docVersion = Marshal.PtrToStringAnsi(result._pDocVersion);
				dat.lastUpdated = Marshal.PtrToStringAnsi(result._pLastUpdated);
				dat.versions = IntPtrToModsRepoKeyVersion(result._pVersions, result._VersionsCount);
				dat.versionOrder = IntToExtString(result._pVersionOrder, result._VersionOrderCount);
				asyncResult.Result = dat;
			} else {
				string msg = Marshal.PtrToStringAnsi(result._pMessage);
				// The failure is stored as the result instead of being thrown. Throwing here would
				// unwind into native code, and the waiter would never be completed.
				System.ApplicationException ex = new System.ApplicationException(msg);
				asyncResult.Result = ex;
			}
			// Completion is signalled last, so anyone woken by it sees Result already set.
			asyncResult.SetCompleted();
		}

		/// <summary>
		/// Copies count manifest content entries. The sizes are copied as plain values; the path,
		/// hash, flags and compression name are copied as strings.
		/// </summary>
		private static ICollection<ModsManifestContentEntry> IntPtrToModsManifestContent(IntPtr entries, int count)
		{
			List<ModsManifestContentEntry> entriesList = new List<ModsManifestContentEntry>();
			int size = Marshal.SizeOf(typeof(POPS_SModsManifestContentEntry));
			for (int i = 0; i < count; ++i) {
				IntPtr ptr = new IntPtr(entries.ToInt64() + size * i);
				POPS_SModsManifestContentEntry rawEntry = (POPS_SModsManifestContentEntry) Marshal.PtrToStructure(ptr, typeof(POPS_SModsManifestContentEntry));
				ModsManifestContentEntry entry = new ModsManifestContentEntry();
				entry.filePath = Marshal.PtrToStringAnsi(rawEntry._pFilePath);
				entry.fileSize = rawEntry._FileSize;
				entry.hash = Marshal.PtrToStringAnsi(rawEntry._pHash);
				entry.flags = Marshal.PtrToStringAnsi(rawEntry._pFlags);
				entry.uncompressedFileSize = rawEntry._UncompressedFileSize;
				entry.compressAlgo = Marshal.PtrToStringAnsi(rawEntry._pCompressAlgo);
				entriesList.Add(entry);
			}
			return entriesList;
		}

		/// <summary>
		/// Gets information about a particular version of mods
		/// </summary>
		/// <param name="modsContentPath">Locally cached path to where the mods data is located</param>
		/// <param name="modsVersion">Mod version in question</param>
		/// <exception cref="System.ApplicationException">Received an exception from the service</exception>
		/// <returns>Mod information</returns>
		public IAsyncResult BeginModsGetManifest(string modsContentPath, string modsVersion)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_ModsGetManifest(ctx, modsContentPath, modsVersion, taskId, _ModsGetManifestCallback);
			return r;
		}
		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsGetManifest"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsGetManifest"/></param>
		/// <exception cref="System.ApplicationException">Received an exception from the service</exception>
		/// <returns>Content information</returns>
		public ModsGetManifest EndModsGetManifest(IAsyncResult res)
		{
			return EndGenericAsyncCall<ModsGetManifest>(res);
		}
		/// <summary>
		/// Native completion for BeginModsGetManifest. It follows the same rules as the repo info
		/// callback: pop the task, copy everything, store either the data or an exception, then
		/// complete.
		/// </summary>
		private static void ModsGetManifestCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsGetManifestResult result)
		{
			PopsApiAsyncResult asyncResult = (PopsApiAsyncResult)PopTask(taskId);
			if (result._Success == 1) {
				ModsGetManifest dat = new ModsGetManifest();
				dat.name = Marshal.PtrToStringAnsi(result._pName);
				dat.hashType = Marshal.PtrToStringAnsi(result._pHashType);
				dat.content = IntPtrToModsManifestContent(result._pContent, result._ContentCount);
				asyncResult.Result = dat;
			} else {
				string msg = Marshal.PtrToStringAnsi(result._pMessage);
				System.ApplicationException ex = new System.ApplicationException(msg);
				asyncResult.Result = ex;
			}
			asyncResult.SetCompleted();
		}


		/// <summary>
		/// Gets information about a particular content package with a mod
		/// </summary>
		/// <param name="modsId">Mod ID to download</param>
		/// <param name="modsVersion">Mod version to download</param>
		/// <exception cref="System.ApplicationException">Received an exception from the service</exception>
		/// <returns>Download information</returns>
		public IAsyncResult BeginModsGetDownloadInfo(int modsId, string modsVersion)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_ModsGetDownloadInfo(ctx, modsId, modsVersion, taskId, _ModsGetDownloadInfoCallback);
			return r;
		}
		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsGetDownloadInfo"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsGetDownloadInfo"/></param>
		/// <exception cref="System.ApplicationException">Received an exception from the service</exception>
		/// <returns>Mod manifest information</returns>
		public ModsGetDownloadInfo EndModsGetDownloadInfo(IAsyncResult res)
		{
			return EndGenericAsyncCall<ModsGetDownloadInfo>(res);
		}
		/// <summary>
		/// Native completion for BeginModsGetDownloadInfo. It carries the same fields as the
		/// manifest, plus contentPath.
		/// </summary>
		private static void ModsGetDownloadInfoCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsGetDownloadInfoResult result)
		{
			PopsApiAsyncResult asyncResult = (PopsApiAsyncResult)PopTask(taskId);
			if (result._Success == 1) {
				ModsGetDownloadInfo dat = new ModsGetDownloadInfo();
				dat.name = Marshal.PtrToStringAnsi(result._pName);
				dat.hashType = Marshal.PtrToStringAnsi(result._pHashType);
				dat.contentPath = Marshal.PtrToStringAnsi(result._pContentPath);
				dat.content = IntPtrToModsManifestContent(result._pContent, result._ContentCount);
				asyncResult.Result = dat;
			} else {
				string msg = Marshal.PtrToStringAnsi(result._pMessage);
				System.ApplicationException ex = new System.ApplicationException(msg);
				asyncResult.Result = ex;
			}
			asyncResult.SetCompleted();
		}

		/// <summary>
		/// Downloads a mod to a local file
		/// </summary>
		/// <param name="modsId">Mod ID to download</param>
		/// <param name="modsVersion">Mod version to download</param>
		/// <param name="localPath">Where the file should be saved, excludes the trailing filename</param>
		/// <returns>Download information</returns>
		public IAsyncResult BeginModsDownloadMod(int modsId, string modsVersion, string localPath)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_ModsDownloadMod(ctx, modsId, modsVersion, localPath, taskId, _ModsDownloadModCallback);
			return r;
		}

		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsDownloadMod"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsDownloadMod"/></param>
		/// <exception cref="System.ApplicationException">Received an exception from the service</exception>
		/// <returns>Mod manifest information</returns>
		public ModsGetDownloadInfo EndModsDownloadMod(IAsyncResult res)
		{
			return EndGenericAsyncCall<ModsGetDownloadInfo>(res);
		}
		/// <summary>
		/// The download uses the same native result shape as the download info call, so
		/// EndModsDownloadMod returns a ModsGetDownloadInfo.
		/// </summary>
		private static void ModsDownloadModCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsGetDownloadInfoResult result)
		{
			PopsApiAsyncResult asyncResult = (PopsApiAsyncResult)PopTask(taskId);
			if (result._Success == 1) {
				ModsGetDownloadInfo dat = new ModsGetDownloadInfo();
				dat.name = Marshal.PtrToStringAnsi(result._pName);
				dat.hashType = Marshal.PtrToStringAnsi(result._pHashType);
				dat.contentPath = Marshal.PtrToStringAnsi(result._pContentPath);
				dat.content = IntPtrToModsManifestContent(result._pContent, result._ContentCount);
				asyncResult.Result = dat;
			} else {
				string msg = Marshal.PtrToStringAnsi(result._pMessage);
				System.ApplicationException ex = new System.ApplicationException(msg);
				asyncResult.Result = ex;
			}
			asyncResult.SetCompleted();
		}

		/// <summary>
		/// Install a mod from the repository
		/// </summary>
		/// <param name="modId">Mod identifier</param>
		/// <returns>True on success</returns>
		/// <exception cref="System.ApplicationException">Failed to install mod</exception>
		public IAsyncResult BeginModsInstallMod(int modId)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_ModsInstallMod(ctx, modId, taskId, _ModsInstallModCallback);
			return r;
		}

		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsInstallMod"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsInstallMod"/></param>
		/// <exception cref="System.ApplicationException">Failed to install</exception>
		/// <returns>True on success</returns>
		public bool EndModsInstallMod(IAsyncResult res)
		{
			return EndGenericAsyncCall<bool>(res);
		}

		/// <summary>
		/// Install, uninstall, enable and disable carry no data on success, so the result is simply
		/// true. Failures become an ApplicationException holding the native message.
		/// </summary>
		private static void ModsInstallModCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsInstallModResult result)
		{
			PopsApiAsyncResult asyncResult = (PopsApiAsyncResult)PopTask(taskId);
			if (result._Success == 1) {
				asyncResult.Result = true;
			} else {
				string msg = Marshal.PtrToStringAnsi(result._pMessage);
				System.ApplicationException ex = new System.ApplicationException(msg);
				asyncResult.Result = ex;
			}
			asyncResult.SetCompleted();
		}

		/// <summary>
		/// Uninstalls a mod from the local file system
		/// </summary>
		/// <param name="modId">Mod identifier</param>
		/// <returns>False on failure</returns>
		///  <exception cref="System.ApplicationException">Failed to uninstall</exception>
		public IAsyncResult BeginModsUninstallMod(int modId)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_ModsUninstallMod(ctx, modId, taskId, _ModsUninstallModCallback);
			return r;
		}

		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsUninstallMod"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsUninstallMod"/></param>
		/// <exception cref="System.ApplicationException">Failed to uninstall</exception>
		/// <returns>True on success</returns>
		public bool EndModsUninstallMod(IAsyncResult res)
		{
			return EndGenericAsyncCall<bool>(res);
		}

		private static void ModsUninstallModCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsUninstallModResult result)
		{
			PopsApiAsyncResult asyncResult = (PopsApiAsyncResult)PopTask(taskId);
			if (result._Success == 1) {
				asyncResult.Result = true;
			} else {
				string msg = Marshal.PtrToStringAnsi(result._pMessage);
				System.ApplicationException ex = new System.ApplicationException(msg);
				asyncResult.Result = ex;
			}
			asyncResult.SetCompleted();
		}

		/// <summary>
		/// Enables local mod
		/// </summary>
		/// <param name="modId">Mod identifier</param>
		/// <returns>False on failure</returns>
		/// <exception cref="System.ApplicationException">Failed to enable mod</exception>
		public IAsyncResult BeginModsEnableMod(int modId)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_ModsEnableMod(ctx, modId, taskId, _ModsEnableModCallback);
			return r;
		}

		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsEnableMod"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsEnableMod"/></param>
		/// <exception cref="System.ApplicationException">Failed to enable mod</exception>
		/// <returns>True on success</returns>
		public bool EndModsEnableMod(IAsyncResult res)
		{
			return EndGenericAsyncCall<bool>(res);
		}

		private static void ModsEnableModCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsEnableModResult result)
		{
			PopsApiAsyncResult asyncResult = (PopsApiAsyncResult)PopTask(taskId);
			if (result._Success == 1) {
				asyncResult.Result = true;
			} else {
				string msg = Marshal.PtrToStringAnsi(result._pMessage);
				System.ApplicationException ex = new System.ApplicationException(msg);
				asyncResult.Result = ex;
			}
			asyncResult.SetCompleted();
		}


		/// <summary>
		/// Disables local mod
		/// </summary>
		/// <param name="modId">Mod identifier</param>
		/// <returns>False on failure</returns>
		///  <exception cref="System.ApplicationException">Failed to disable mod</exception>
		public IAsyncResult BeginModsDisableMod(int modId)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_ModsDisableMod(ctx, modId, taskId, _ModsDisableModCallback);
			return r;
		}

		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsDisableMod"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsDisableMod"/></param>
		/// <exception cref="System.ApplicationException">Failed to disable mod</exception>
		/// <returns>True on success</returns>
		public bool EndModsDisableMod(IAsyncResult res)
		{
			return EndGenericAsyncCall<bool>(res);
		}
		private static void ModsDisableModCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsDisableModResult result)
		{
			PopsApiAsyncResult asyncResult = (PopsApiAsyncResult)PopTask(taskId);
			if (result._Success == 1) {
				asyncResult.Result = true;
			} else {
				string msg = Marshal.PtrToStringAnsi(result._pMessage);
				System.ApplicationException ex = new System.ApplicationException(msg);
				asyncResult.Result = ex;
			}
			asyncResult.SetCompleted();
		}


		/// <summary>
		/// Upload a thumbnail to the editor's draft version
		/// </summary>
		/// <param name="uuid">Editor identifier to be modified</param>
		/// <param name="localPath">Path (including filename and extension) to the thumbnail to be uploaded</param>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		/// <returns>The filename on the service where the thumbnail is stored</returns>
		public IAsyncResult BeginModsUploadThumbnail(string uuid, string localPath)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			// The thumbnail, screenshot, description image and content uploads all share this one
			// callback. Their End methods therefore all return the same string, the etag.
			POPS_ModsUploadThumbnail(ctx, uuid, localPath, taskId, _ModsUploadFileCallback);
			return r;
		}

		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsUploadThumbnail"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsUploadThumbnail"/></param>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		/// <returns>The name of the file on the service</returns>
		public string EndModsUploadThumbnail(IAsyncResult res)
		{
			return EndGenericAsyncCall<string>(res);
		}

		/// <summary>
		/// Shared completion for every upload. On success the result is the etag string reported by
		/// the native side. It is returned as "the name of the file on the service".
		/// </summary>
		private static void ModsUploadFileCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsUploadFileResult result)
		{
			PopsApiAsyncResult asyncResult = (PopsApiAsyncResult)PopTask(taskId);
			if (result._Success == 1) {
				asyncResult.Result = Marshal.PtrToStringAnsi(result._pEtag);
			} else {
				string msg = Marshal.PtrToStringAnsi(result._pMessage);
				System.ApplicationException ex = new System.ApplicationException(msg);
				asyncResult.Result = ex;
			}
			asyncResult.SetCompleted();
		}

		/// <summary>
		/// Upload a screenshot
		/// </summary>
		/// <param name="uuid">Editor identifier to be modified</param>
		/// <param name="localPath">Path (including filename and extension) to the screenshots to be uploaded</param>
		/// <remarks>
		/// Any given extension will be ignored, target extensions are .png, .jpg, and .jpeg
		/// </remarks>
		/// <returns>The filename on the service where the screenshots are stored</returns>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		public IAsyncResult BeginModsUploadScreenshot(string uuid, string localPath)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_ModsUploadScreenshot(ctx, uuid, localPath, taskId, _ModsUploadFileCallback);
			return r;
		}

		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsUploadScreenshot"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsUploadScreenshot"/></param>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		/// <returns>The name of the file on the service</returns>
		public string EndModsUploadScreenshot(IAsyncResult res)
		{
			return EndGenericAsyncCall<string>(res);
		}

		/// <summary>
		/// Upload a description image
		/// </summary>
		/// <param name="uuid">Editor identifier to be modified</param>
		/// <param name="localPath">Path (including filename and extension) to the description image to be uploaded</param>
		/// <remarks>
		/// Any given extension will be ignored, target extensions are .png, .jpg, and .jpeg
		/// </remarks>
		/// <returns>The filename on the service where the descriptionImages are stored</returns>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		public IAsyncResult BeginModsUploadDescriptionImage(string uuid, string localPath)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_ModsUploadDescriptionImage(ctx, uuid, localPath, taskId, _ModsUploadFileCallback);
			return r;
		}

		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsUploadDescriptionImage"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsUploadDescriptionImage"/></param>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		/// <returns>The name of the file on the service</returns>
		public string EndModsUploadDescriptionImage(IAsyncResult res)
		{
			return EndGenericAsyncCall<string>(res);
		}


		/// <summary>
		/// Upload mod content
		/// </summary>
		/// <param name="uuid">Editor identifier to be modified</param>
		/// <param name="localPath">Path (including filename and extension) to the content to be uploaded (single file, example: mod.zip)</param>
		/// <returns>The filename on the service where the content is stored</returns>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		public IAsyncResult BeginModsUploadContent(string uuid, string localPath)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_ModsUploadContent(ctx, uuid, localPath, taskId, _ModsUploadFileCallback);
			return r;
		}

		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsUploadContent"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsUploadContent"/></param>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		/// <returns>The name of the file on the service</returns>
		public string EndModsUploadContent(IAsyncResult res)
		{
			return EndGenericAsyncCall<string>(res);
		}

		/// <summary>
		/// Remove a thumbnail
		/// </summary>
		/// <param name="uuid">Alias of the editable being removed</param>
		/// <param name="pFilename">Alias of the thumbnail to remove</param>
		/// <returns></returns>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		public IAsyncResult BeginModsRemoveThumbnail(string uuid, string pFilename)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			// The thumbnail, screenshot, description image and content removals all share one
			// callback, which yields true on success.
			POPS_ModsRemoveThumbnail(ctx, uuid, pFilename, taskId, _ModsRemoveFileCallback);
			return r;
		}

		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsRemoveThumbnail"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsRemoveThumbnail"/></param>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		/// <returns>True on success</returns>
		public bool EndModsRemoveThumbnail(IAsyncResult res)
		{
			return EndGenericAsyncCall<bool>(res);
		}

		private static void ModsRemoveFileCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsRemoveFileResult result)
		{
			PopsApiAsyncResult asyncResult = (PopsApiAsyncResult)PopTask(taskId);
			if (result._Success == 1) {
				asyncResult.Result = true;
			} else {
				string msg = Marshal.PtrToStringAnsi(result._pMessage);
				System.ApplicationException ex = new System.ApplicationException(msg);
				asyncResult.Result = ex;
			}
			asyncResult.SetCompleted();
		}

		/// <summary>
		/// Remove a screenshot
		/// </summary>
		/// <param name="uuid">Editor identifier to be modified</param>
		/// <param name="filename">File to remove</param>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		/// <returns>True on success</returns>
		public IAsyncResult BeginModsRemoveScreenshot(string uuid, string filename)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_ModsRemoveScreenshot(ctx, uuid, filename, taskId, _ModsRemoveFileCallback);
			return r;
		}

		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsRemoveScreenshot"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsRemoveScreenshot"/></param>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		/// <returns>True on success</returns>
		public bool EndModsRemoveScreenshot(IAsyncResult res)
		{
			return EndGenericAsyncCall<bool>(res);
		}

		/// <summary>
		/// Remove a description image
		/// </summary>
		/// <param name="uuid">Editor identifier to be modified</param>
		/// <param name="filename">File to remove from the editor</param>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		/// <returns>True on success</returns>
		public IAsyncResult BeginModsRemoveDescriptionImage(string uuid, string filename)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_ModsRemoveDescriptionImage(ctx, uuid, filename, taskId, _ModsRemoveFileCallback);
			return r;
		}

		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsRemoveDescriptionImage"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsRemoveDescriptionImage"/></param>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		/// <returns>True on success</returns>
		public bool EndModsRemoveDescriptionImage(IAsyncResult res)
		{
			return EndGenericAsyncCall<bool>(res);
		}

		/// <summary>
		/// Remove a mod content package
		/// </summary>
		/// <param name="uuid">Editor identifier to be modified</param>
		/// <param name="filename">File to remove from the editor</param>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		/// <returns>True on success</returns>
		public IAsyncResult BeginModsRemoveContent(string uuid, string filename)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_ModsRemoveContent(ctx, uuid, filename, taskId, _ModsRemoveFileCallback);
			return r;
		}

		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsRemoveContent"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsRemoveContent"/></param>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		/// <returns>True on success</returns>
		public bool EndModsRemoveContent(IAsyncResult res)
		{
			return EndGenericAsyncCall<bool>(res);
		}

		/// <summary>
		/// Builds a native array of ANSI string pointers, one per name, in collection order. An
		/// empty collection gives a zero-length allocation. The array and the strings are added to
		/// memToFree, and the caller releases them once the native call has returned.
		/// </summary>
		private IntPtr extImageToIntPtr(ICollection<string> imageNames, ICollection<IntPtr> memToFree) {
			int size = Marshal.SizeOf(typeof(IntPtr));
			IntPtr outImages = Marshal.AllocHGlobal(size * imageNames.Count);
			memToFree.Add(outImages);

			int c = 0;
			foreach (var image in imageNames) {
				IntPtr pImage = new IntPtr(outImages.ToInt64() + c);
				IntPtr pString = Marshal.StringToHGlobalAnsi(image);
				memToFree.Add(pString);
				// Writes the string's address into the slot. The string's own memory is a separate
				// allocation from the array.
				Marshal.StructureToPtr(pString, pImage, false);
				c += size;
			}
			return outImages;
		}
		/// <summary>
		/// Builds a native array of dependency structs from key/value pairs. The array block is
		/// added to memToFree, and the caller releases it once the native call has returned.
		/// </summary>
		private IntPtr extDependencyEntryToIntPtr(ICollection<KeyValuePair<string, string>> dataEntries, ICollection<IntPtr> memToFree) {
			int size = Marshal.SizeOf(typeof(POPS_SModsPublishDependencyEntry));
			IntPtr outEntries = Marshal.AllocHGlobal(size * dataEntries.Count);
			long c = 0;
			memToFree.Add(outEntries);
			foreach(var kvp in dataEntries) {
				IntPtr pEntry = new IntPtr(outEntries.ToInt64() + c);
				var entry = new POPS_SModsPublishDependencyEntry(kvp.Key, kvp.Value);
				Marshal.StructureToPtr(entry, pEntry, false);
				c += size;
			}
			return outEntries;
		}

		/// <summary>
		/// Publish a mod
		/// </summary>
		/// <param name="modPublishModDesc">Mod to publish</param>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		/// <returns>Unique project ID on success</returns>
		public IAsyncResult BeginModsPublishMod(ModsPublishModDescription modPublishModDesc)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			// Every block added here is freed straight after POPS_ModsPublishMod returns. Anything
			// the native side needs after that point has to be copied during the call.
			List<IntPtr> freeMemory = new List<IntPtr>();
			POPS_SModsPublishModDesc desc = new POPS_SModsPublishModDesc();
			desc._ModName = modPublishModDesc.modName;
			desc._DisplayName = modPublishModDesc.displayName;
			desc._RecommendedGameVersion = modPublishModDesc.recommendedGameVersion;
			desc._ShortDescription = modPublishModDesc.shortDescription;
			desc._LongDescription = modPublishModDesc.longDescription;
			desc._ContentFileName = modPublishModDesc.contentFileName;
			// Each count must equal the length of the array it describes, because the native side
			// has no other way to know the length. The tags, screenshotNames,
			// descriptionImageNames and dependencies collections must be non-null, or .Count
			// throws after the task has already been pushed.
			desc._Tags = extTagsToIntPtr(modPublishModDesc.tags, freeMemory);
			desc._TagCount = modPublishModDesc.tags.Count;
			desc._Thumbnail = modPublishModDesc.thumbnail;
			desc._ScreenshotNames = extImageToIntPtr(modPublishModDesc.screenshotNames, freeMemory);
			desc._ScreenshotNamesCount = modPublishModDesc.screenshotNames.Count;
			desc._DescriptionImageNames = extImageToIntPtr(modPublishModDesc.descriptionImageNames, freeMemory);
			desc._DescriptionImageNamesCount = modPublishModDesc.descriptionImageNames.Count;
			desc._BackgroundColor = modPublishModDesc.backgroundColor;
			desc._Dependencies = extDependencyEntryToIntPtr(modPublishModDesc.dependencies, freeMemory);
			desc._DependenciesCount = modPublishModDesc.dependencies.Count;
			// desc is passed by ref and only lives on this stack frame, so the native side cannot
			// keep a pointer to it past this call.
			POPS_ModsPublishMod(ctx, ref desc, taskId, _ModsPublishModCallback);
			
			// This runs as soon as the call is issued, not when the task completes.
			foreach(var pMem in freeMemory) {
				Marshal.FreeHGlobal(pMem);
			}

			return r;
		}

		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginModsPublishMod"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginModsPublishMod"/></param>
		/// <exception cref="System.ApplicationException">Service exception</exception>
		/// <returns>Unique project identifier</returns>
		public int EndModsPublishMod(IAsyncResult res)
		{
			return EndGenericAsyncCall<int>(res);
		}

		/// <summary>
		/// Native completion for publishing. A reported success with a mod id of 0 or less is
		/// turned into an ApplicationException with the message "no-reply", so the caller only ever
		/// receives a positive id.
		/// </summary>
		private static void ModsPublishModCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SModsPublishModResult result)
		{
			PopsApiAsyncResult asyncResult = (PopsApiAsyncResult)PopTask(taskId);
			if (result._Success == 1) {
				if (result._ModId > 0) {
					asyncResult.Result = result._ModId;
				} else {
					System.ApplicationException ex = new System.ApplicationException("no-reply");
					asyncResult.Result = ex;
				}
			} else {
				string msg = Marshal.PtrToStringAnsi(result._pMessage);
				System.ApplicationException ex = new System.ApplicationException(msg);
				asyncResult.Result = ex;
			}
			asyncResult.SetCompleted();
		}

		/// <summary>
		/// Query for a GameProfile
		/// </summary>
		/// <param name="profileName">Profile to query for</param>
		/// <returns>A profile if the name exists</returns>
		/// <exception cref="System.ApplicationException">Failed to query for profile</exception>
		public IAsyncResult BeginSocialProfileQuery(string profileName)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			// The query shares its callback with BeginSocialProfileRetrieve, so both return a
			// GameProfile.
			POPS_SocialProfileQuery(ctx, profileName, taskId, _SocialProfileRetrieveCallback);
			return r;
		}
		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginSocialProfileQuery"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginSocialProfileQuery"/></param>
		/// <exception cref="System.ApplicationException">Failed to query for profile</exception>
		/// <returns>A profile if the name exists</returns>
		public GameProfile EndSocialProfileQuery(IAsyncResult res)
		{
			return EndGenericAsyncCall<GameProfile>(res);
		}

		/// <summary>
		/// Create a GameProfile
		/// </summary>
		/// <param name="profileName">Profile name to insert</param>
		/// <returns>True on success</returns>
		/// <exception cref="System.ApplicationException">Failed to create profile</exception>
		public IAsyncResult BeginGameProfileCreate(string profileName)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			// Create, update and delete of the game profile share _GameProfileCallback. They yield
			// true on success.
			POPS_GameProfileCreate(ctx, profileName, taskId, _GameProfileCallback);
			return r;
		}
		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginGameProfileCreate"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginGameProfileCreate"/></param>
		/// <exception cref="System.ApplicationException">Failed to create profile</exception>
		/// <returns>True on success</returns>
		public bool EndGameProfileCreate(IAsyncResult res)
		{
			return EndGenericAsyncCall<bool>(res);
		}

		/// <summary>
		/// Create or overwrite a SocialProfile
		/// </summary>
		/// <param name="profileName">Profile name to insert</param>
		/// <returns>True on success</returns>
		/// <exception cref="System.ApplicationException">Failed to create profile</exception>
		public IAsyncResult BeginSocialProfileCreate(string profileName)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			// The social profile create and update calls share _SocialProfileCallback, and End
			// reads the result as a bool.
			POPS_SocialProfileCreate(ctx, profileName, taskId, _SocialProfileCallback);
			return r;
		}
		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginSocialProfileCreate"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginSocialProfileCreate"/></param>
		/// <exception cref="System.ApplicationException">Failed to create profile</exception>
		/// <returns>True on success</returns>
		public bool EndSocialProfileCreate(IAsyncResult res)
		{
			return EndGenericAsyncCall<bool>(res);
		}

		/// <summary>
		/// Retrieve game profile
		/// </summary>
		/// <returns>Game profile on success</returns>
		public IAsyncResult BeginGameProfileRetrieve()
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_GameProfileRetrieve(ctx, taskId, _GameProfileRetrieveCallback);
			return r;
		}
		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginGameProfileRetrieve"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginGameProfileRetrieve"/></param>
		/// <exception cref="System.ApplicationException">Failed to retrieve profile</exception>
		/// <returns>Game profile on success</returns>
		public GameProfile EndGameProfileRetrieve(IAsyncResult res)
		{
			return EndGenericAsyncCall<GameProfile>(res);
		}

		/// <summary>
		/// Retrieve social profile
		/// </summary>
		/// <returns>Social profile on success</returns>
		public IAsyncResult BeginSocialProfileRetrieve()
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_SocialProfileRetrieve(ctx, taskId, _SocialProfileRetrieveCallback);
			return r;
		}
		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginSocialProfileRetrieve"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginSocialProfileRetrieve"/></param>
		/// <exception cref="System.ApplicationException">Failed to retrieve profile</exception>
		/// <returns>Social profile on success</returns>
		public GameProfile EndSocialProfileRetrieve(IAsyncResult res)
		{
			return EndGenericAsyncCall<GameProfile>(res);
		}

		/// <summary>
		/// Rename a game profile
		/// </summary>
		/// <param name="profileName">New profile name</param>
		/// <returns>True on success</returns>
		public IAsyncResult BeginGameProfileUpdate(string profileName)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_GameProfileUpdate(ctx, profileName, taskId, _GameProfileCallback);
			return r;
		}
		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginGameProfileUpdate"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginGameProfileUpdate"/></param>
		/// <exception cref="System.ApplicationException">Failed to update game profile</exception>
		/// <returns>True on success</returns>
		public bool EndGameProfileUpdate(IAsyncResult res)
		{
			return EndGenericAsyncCall<bool>(res);
		}

		/// <summary>
		/// Rename a social profile
		/// </summary>
		/// <param name="profileName">New profile name</param>
		/// <returns>True on success</returns>
		public IAsyncResult BeginSocialProfileUpdate(string profileName)
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_SocialProfileUpdate(ctx, profileName, taskId, _SocialProfileCallback);
			return r;
		}
		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginSocialProfileUpdate"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginSocialProfileUpdate"/></param>
		/// <exception cref="System.ApplicationException">Failed to update profile</exception>
		/// <returns>True on success</returns>
		public bool EndSocialProfileUpdate(IAsyncResult res)
		{
			return EndGenericAsyncCall<bool>(res);
		}

		/// <summary>
		/// Delete game profile
		/// </summary>
		/// <returns>True on success</returns>
		public IAsyncResult BeginGameProfileDelete()
		{
			PopsApiAsyncResult r = new PopsApiAsyncResult();
			IntPtr taskId = PushTask(r);
			POPS_GameProfileDelete(ctx, taskId, _GameProfileCallback);
			return r;
		}
		/// <summary>
		/// Fetch the result from a the <see cref="PopsApiWrapper.BeginGameProfileDelete"/> method
		/// </summary>
		/// <param name="res">The async result received from <see cref="PopsApiWrapper.BeginGameProfileDelete"/></param>
		/// <exception cref="System.ApplicationException">Failed to delete profile</exception>
		/// <returns>True on success</returns>
		public bool EndGameProfileDelete(IAsyncResult res)
		{
			return EndGenericAsyncCall<bool>(res);
		}

		/// <summary>
		/// Shared completion for the game profile create, update and delete calls. Success carries
		/// no data, so the result is true. Failure stores the native message as an
		/// ApplicationException.
		/// </summary>
		private static void GameProfileCallbackImpl(IntPtr ctx, IntPtr taskId, ref POPS_SGameProfileResult result)
		{
			PopsApiAsyncResult asyncResult = (PopsApiAsyncResult)PopTask(taskId);
			if (result._Success == 1) {
				asyncResult.Result = true;
			} else {
				string msg = Marshal.PtrToStringAnsi(result._pMessage);
				System.ApplicationException ex = new System.ApplicationException(msg);
				asyncResult.Result = ex;
			}
			asyncResult.SetCompleted();
		}
	}
}
