/*
 * Downloads, caches and opens the app's media and data resources, and decides which server files
 * still need fetching. Single media items go through the platform's file cache, keyed by type and
 * name. Bulk downloads first ask the resource server for metadata and keep only files whose local
 * hash is missing or different. Those files are then fetched four at a time, and any failures are
 * retried until every file succeeds. Initial handles the first full download and a version stamp
 * file that marks it complete; DictionaryLanguage computes and caches the files each language
 * needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolvoVia;
using SolvoVia.Common;
using SolvoVia.Configuration;
using static SolvoVia.CoreFeedbackApi;
using SolvoVia.ServerApi;
using MobileBackend.UserData;
using MobileBackend.Dictionary;
using static SolvoVia.Dictionaries;
using SolvoVia.Dictionary;
using SolvoVia.UserData;

namespace MobileBackend.Common {
	public static class MobileResourceDownload {
		public static Task<string> GetPicture(MobileSenseId mobileSenseId, bool culturalSensitive)
		{
			// The cache key joins the sense id with the flag, which prints as "True" or "False",
			// so the two picture variants never share a cache entry; the lambda is only called to
			// fetch the stream when the key is not cached.
			return Platform.resources.GetCachedFile(
				"image|" + mobileSenseId + culturalSensitive,
				() => IResourceServer.instance.GetSensePictureStream(mobileSenseId, culturalSensitive)
			);
		}

		public static Task<string> GetSensePicture(MobileSense mobileSense)
		{
			// Senses without an image get a completed task holding null rather than a server
			// request.
			if(!mobileSense.hasImage)
				return Task.FromResult((string) null);
			// The culturally sensitive picture variant is used only when the region is set and
			// includes CAMENA. The flag is part of the cache key, so both variants can be cached
			// side by side.
			bool culturalSensitive = (UserProfile.Retrieve().registrationData.culturalRegion != CulturalRegions.None && UserProfile.Retrieve().registrationData.culturalRegion.HasFlag(CulturalRegions.CAMENA));
			try {
				// The catch only covers exceptions thrown while the task is being created; a
				// failure inside the returned task reaches the awaiting caller.
				return GetPicture(mobileSense.id, culturalSensitive);
			} catch(Exception e) {}
			return Task.FromResult((string)null);
		}

		internal static Task<string> GetMedia(ResourceName resourceName)
		{
			// Every media lookup below funnels through here; the "media|" prefix keeps these keys
			// apart from the "image|" keys of sense pictures.
			return Platform.resources.GetCachedFile("media|" + resourceName, () => IResourceServer.instance.GetMediaStream(resourceName));
		}

		public static Task<string> GetPicture(string image)
		{
			return GetMedia(ResourceName.SenseImage(image));
		}

		public static Task<string> LoadPicture(this PictureHint hint)
		{
			return GetMedia(ResourceName.SenseImage(hint.imageFileName));
		}

		public static Task<string> LoadAudio(this WordLevelAudioHint hint)
		{
			return GetMedia(ResourceName.WordAudio(hint.audioFile.audioFileId));
		}

		public static Task<string> LoadAudio(this SolvoVia.Dictionaries.Oxford.AudioFile audio)
		{
			return GetMedia(ResourceName.WordAudio(audio.audioFileId));
		}

		public static Task<string> LoadAudio(string audioFileId)
		{
			// For a null or empty id this returns null itself, not a task, so callers must check
			// before awaiting.
			if(audioFileId.IsNullOrEmpty())
				return null;
			return GetMedia(ResourceName.WordAudio(audioFileId));
		}

		public static Task<string> GetCover(this SolvoVia.Content.SubjectGroup subjectGroup)
		{
			return GetMedia(ResourceName.CoursebookCover(subjectGroup.imageFilename));
		}

		public static Task<string> GetCover(this MobileBackend.ExerciseContent.Subject subject)
		{
			return GetMedia(ResourceName.CoursebookCover(subject.subjectId.value));
		}

		public static Task<string> GetBackground(this MobileBackend.ExerciseContent.Subject subject)
		{
			return GetMedia(ResourceName.CoursebookCoverBackground(subject.subjectId.value));
		}

		public static System.IO.Stream GetLogo(this Company company, ImageResolution resolution)
		{
			// Opens an existing local resource without downloading anything; the returned stream
			// is not disposed here, so the caller owns it.
			return Platform.resources.GetResource(company.GetLogoResource(resolution), ResourceMode.Open);
		}

		public static System.IO.Stream GetBackgroundCenterStream(this Company company)
		{
			return Platform.resources.GetResource(company.GetBackgroundCenterResource(), ResourceMode.Open);
		}

		public static System.IO.Stream GetBackgroundLeftStream(this Company company)
		{
			return Platform.resources.GetResource(company.GetBackgroundLeftResource(), ResourceMode.Open);
		}

		public static System.IO.Stream GetBackgroundRightStream(this Company company)
		{
			return Platform.resources.GetResource(company.GetBackgroundRightResource(), ResourceMode.Open);
		}

		public static System.IO.Stream GetCopyrightStream(this PublisherBranding branding)
		{
			return Platform.resources.GetResource(branding.GetCopyrightResourceName(), ResourceMode.Open);
		}

		/// <summary>
		/// Builds the list of remote files that differ from the local copies, retrying the whole
		/// metadata request until it succeeds.
		/// </summary>
		private static Task<RemoteResourceMetadata[]> GetResourcesToDownloadImpl(PublisherBranding branding, HashSet<ResourceName> rawResources, Action<Exception> onError)
		{
			return RetryOnError(onError, async () =>
			{
				var toDownload = new List<RemoteResourceMetadata>();
				foreach(var file in await IResourceServer.instance.GetResourceMetadata(branding, rawResources).ConfigureAwait(false))
				{
					var localResourceMetadata = Platform.resources.GetResourceMetadata(file.resourceName);
					// A file with no local metadata or no hash counts as missing and is always
					// downloaded.
					var localHashSum = localResourceMetadata == null ? null : localResourceMetadata.GetHashSum();
					// In unit tests every file is downloaded, whatever the hashes say.
					if(localHashSum == null || localHashSum != file.GetHashSum() || Platform.isUnitTest)
					{
						toDownload.Add(file);
					}
				}
				// The byte total is the sum of archived sizes, the amount that goes over the
				// network, not the size after unpacking.
				Logger.Info("Need to download {0} files -- {1} bytes", toDownload.Count, toDownload.Sum(r => r.archivedSize));
				return toDownload.ToArray();
			});
		}

		/// <summary>
		/// Downloads the given files in parallel; each failed file is recorded and the pass is
		/// retried with only the failed files until a pass has no failures.
		/// </summary>
		private static Task DownloadResourcesImpl(ICollection<RemoteResourceMetadata> resources, Action<long, long> update, Action<Exception> onError, WaitableValue<bool> pauseDownload)
		{
			// Captured by the retry lambda and replaced after a failed pass, so each retry works
			// on the previous pass's failures only.
			ICollection<RemoteResourceMetadata> resToDownload = resources;
			var failed = new HashSet<RemoteResourceMetadata>();
			return RetryOnError(onError, async () =>
			{
				// Recomputed on every pass: if 2 of 10 files fail, the next pass's total and
				// progress count cover just those 2 files, and the counter restarts at 0.
				var sizeToDownload = resToDownload.Sum(r => r.archivedSize);
				long currentlyDownloadedSize = 0;

				// The downloading should not set off too many threads at the same time, as these could saturate the network with pointless parallelism. A semaphore guarantees that
				// downloading of only a limited number of files is active at the same time.
				// However, a larger number than one must be allowed, as otherwise several subsequent errors in a batch of files to download would starve and freeze the app
				// (it would wait without sending error messages etc.).
				var downloadSemaphore = new System.Threading.SemaphoreSlim(4);

				// Serializes the progress callback and the failure bookkeeping, because the
				// per-file lambdas run concurrently.
				object callbackLock = new object();
				var handler = onError;

				await Task.WhenAll(resToDownload.Select(async file =>
				{
					await downloadSemaphore.WaitAsync().ConfigureAwait(false);
					try
					{
						Logger.Info("Downloading {0}", file);
						if(pauseDownload != null)
							await pauseDownload.EqualTo(false).ConfigureAwait(false);

						// The server stream is decrypted, then decompressed; progress is measured
						// on the compressed stream's position, so it tracks archived bytes.
						var compressedStream = SolvoVia.Common.AlpCrypto.Decrypt(await IResourceServer.instance.GetResourceStream(file.resourceName).ConfigureAwait(false));
						var targetStream = Compression.Decompress(compressedStream);
						// Unit tests write under a "UnitTest" folder instead of the resource's
						// real name.
						string targetName = Platform.isUnitTest ? System.IO.Path.Combine("UnitTest", (string)file.resourceName) : file.resourceName.value;
						
						using(var output = Platform.resources.GetResource((ResourceName)targetName, ResourceMode.Create))
						{
							// file.plainSize might be missing for some files, including older database
							// versions, so the data is copied whatever it says.
							{
								try
								{
									var compressedStreamPositionBefore = compressedStream.Position;

									foreach(var segment in targetStream.ReadBytes())
									{
										// Bytes of compressed input consumed since the previous
										// segment, added to the running total that goes to the
										// progress callback.
										var read = compressedStream.Position - compressedStreamPositionBefore;
										currentlyDownloadedSize += read;
										if(pauseDownload != null)
											await pauseDownload.EqualTo(false).ConfigureAwait(false);
										await output.WriteAsync(segment.Array, segment.Offset, segment.Count).ConfigureAwait(false);
										lock(callbackLock)
										{
											update(currentlyDownloadedSize, sizeToDownload);
										}
										compressedStreamPositionBefore = compressedStream.Position;
									}
								}
								catch
								{
									// Takes this file's consumed bytes back out of the progress
									// total before the exception reaches the outer catch.
									currentlyDownloadedSize -= compressedStream.Position;
									throw;
								}
							}
						}

						if(Platform.isUnitTest)
						{
							// In unit tests the written file is read back and its size and MD5 are
							// checked against the server metadata.
							var size = Platform.resources.GetResource((ResourceName)targetName, ResourceMode.Open).ReadBytes().Sum(s => s.Count);
							var md5 = AlpCrypto.Md5Hash(Platform.resources.GetResource((ResourceName)targetName, ResourceMode.Open));
							AlpDebug.Verify(size == file.plainSize && md5 == file.GetHashSum(), null);
						}
					}
					catch(Exception e)
					{
						// Exceptions are caught per file so the other downloads keep running; the
						// error handler is told of each failure.
						lock(callbackLock)
						{
							failed.Add(file);
							handler?.Invoke(e);
						}
					}
					finally
					{
						// Released in finally so a failing file never holds a slot, which would
						// leave the other downloads waiting.
						downloadSemaphore.Release();
					}
				}));

				// Throwing makes RetryOnError call onError with this exception and run the lambda
				// again with the failed set.
				if(failed.Count > 0)
				{
					resToDownload = new HashSet<RemoteResourceMetadata>(failed);
					failed.Clear();
					throw new Exception("Retry");
				}
				return 0;
			});
		}

		/// <summary>
		/// Runs the action until it completes without throwing; there is no attempt limit and no
		/// delay between attempts. In unit tests the first exception propagates instead.
		/// </summary>
		private static async Task<TResult> RetryOnError<TResult>(Action<Exception> onError, Func<Task<TResult>> action, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
		{
			while(true)
			{
				try
				{
					return await action().ConfigureAwait(false);
				}
				catch(Exception e)
				{
					if(Platform.isUnitTest)
						throw;
					// The error callback and the log entry run on the thread pool, and the next
					// attempt starts only after both finish.
					await Task.Run(() => {
						onError?.Invoke(e);
						Logger.Error("Retrying after an exception in {0}: {1}", caller, e);
					});
				}
			}
		}

		public static class Initial {
			/// <summary>
			/// Name of the resource file holding the application version of the last complete
			/// download; its absence means the resources are incomplete.
			/// </summary>
			private static string RESOURCES_STATUS = "resources_status";

			/// <summary>
			/// Fetches only the publisher config file, and only when it is missing or the stored
			/// version stamp does not match this build.
			/// </summary>
			public static async Task DownloadPublisherConfig(PublisherBranding branding, Action<Exception> onError) {
				var brandingPath = PublisherBranding.GetConfigPath(branding.value);
				// StoredApplicationVersionIsDifferent also deletes a stamp with a stale version.
				if(!Platform.resources.ResourceExists(brandingPath) || StoredApplicationVersionIsDifferent()) {
					await DownloadResourcesImpl(
						await GetResourcesToDownloadImpl(branding, new HashSet<ResourceName> { brandingPath }, onError).ConfigureAwait(false),
						(a, b) => {},
						onError,
						null).ConfigureAwait(false);
				}
			}

			/// <summary>
			/// Deletes the stamp first, so after this partial download the app treats resources as
			/// incomplete until the next full download rewrites it; errors are only retried and
			/// progress is not reported.
			/// </summary>
			public static async Task DownloadCompanyResources(PublisherBranding branding, Company company) {
				ResetResourcesStatus();
				await DownloadResourcesImpl(
					await GetResourcesToDownloadImpl(branding, company.GetResources().ToHashSet(), null).ConfigureAwait(false),
					(a, b) => {},
					null, null).ConfigureAwait(false);
			}

			/// <summary>
			/// Collects every resource name the app needs: shared indexes, publisher content, the
			/// English dictionary, company and publisher files, and dictionaries for each of the
			/// user's languages. The set removes duplicate names.
			/// </summary>
			private static async Task<HashSet<ResourceName>> GetRawResourceNames(PublisherBranding branding, Action<Exception> onError) {
				var resourcesToDownload = new HashSet<ResourceName>();

				resourcesToDownload.AddRange(
					TextDb.GetIndexFileNames(typeof(MobileDictionary))
				);
				resourcesToDownload.AddRange(
					TextDb.GetIndexFileNames(typeof(SolvoVia.Content.SubjectContent), TextDb.DatabaseName.Create(branding.value))
				);
				resourcesToDownload.AddRange(
					TextDb.GetIndexFileNames(typeof(SolvoVia.Content.SubjectGroup), TextDb.DatabaseName.Create(branding.value))
				);
				resourcesToDownload.AddRange(
					TextDb.GetIndexFileNames(typeof(MobileWordForm))
				);
				resourcesToDownload.Add(
					PublisherBranding.GetConfigPath(branding.value)
				);
				resourcesToDownload.AddRange(
					MobileResourceDownload.DictionaryLanguage.GetRawResourceNames(branding, Language.ENGLISH)
				);
				var userProfile = UserProfile.Retrieve();
				var company = userProfile.company ;
				// Company resources are added only when the profile has a company.
				if(company != null)
				{
					resourcesToDownload.AddRange(
						 company.GetResources()
					);
				}
				resourcesToDownload.AddRange(
					userProfile.registrationData.publisherBranding.GetMobileResources()
				);

				// Includes expired languages and the native language. Language.NULL is skipped.
				foreach(var language in UserProfile.GetUserLanguages(UserProfile.LanguageType.INCLUDE_EXPIRED).Concat(userProfile.registrationData.nativeLanguage).Distinct())
				{
					if(language != Language.NULL)
						resourcesToDownload.AddRange(
							MobileResourceDownload.DictionaryLanguage.GetRawResourceNames(branding, language)
						);
				}

				return resourcesToDownload;
			}

			/// <summary>
			/// Cached result of GetResourcesToDownload; null means the list must be rebuilt from
			/// the server.
			/// </summary>
			internal static RemoteResourceMetadata[] remoteResourcesToDownload;

			/// <summary>
			/// Builds the list once and reuses it; callers that need fresh data set the field to
			/// null first.
			/// </summary>
			internal static async Task<RemoteResourceMetadata[]> GetResourcesToDownload(PublisherBranding branding, Action<Exception> onError) {
				if(remoteResourcesToDownload == null) {
					var resourcesToDownload = await GetRawResourceNames(branding, onError).ConfigureAwait(false);
					remoteResourcesToDownload = await GetResourcesToDownloadImpl(branding, resourcesToDownload, onError).ConfigureAwait(false);
				}
				return remoteResourcesToDownload;
			}

			internal static bool isResourcesAlreadyAvailable = false;

			/// <summary>
			/// Sets the availability flag, clears the content and dictionary caches, migrates user
			/// data, and activates subjects, in this order.
			/// </summary>
			internal static async Task PostDownloadInitialization() {
				isResourcesAlreadyAvailable = true;
				MobileBackend.ExerciseContent.Subject.ResetCache();
				MobileResourceDownload.DictionaryLanguage.ClearCache();
				await MobileBackend.UserData.LearningItemProgress.PracticeCache.Reset().ConfigureAwait(false);
				await MobileBackend.UserData.UserProfile.MigrateUserData().ConfigureAwait(false);
				await DictionaryServiceClient.SendRequestedWordsToServer().ConfigureAwait(false);
				MobileWordForm.Initialize();
				if(!UserProfile.publisherBranding.config.mobile.learningObjectiveWizardEnabled) {
					// Without the learning objective wizard, every subject is activated here.
					await MobileBackend.ExerciseContent.Subject.ActivateAllSubjects();
				}

				await UserProfile.VoucherRedemption.ActivateSubjects();

				// Both background tasks are started without awaiting, and their exceptions are
				// suppressed, so this method can finish before they do.
				Task.Run(async () => {
					await UserNotification.DownloadAndSynchronize().ConfigureAwait(false);
				}).SuppressUnhandledExceptions();

				Task.Run(async () => {
					await UserProfile.RestorePurchases().ConfigureAwait(false);
					var publisherBranding = UserProfile.publisherBranding;
					foreach(var language in publisherBranding.config.mobile.availableLanguages) {
						// Ensure resource metadata download and resource availability computation in background.
						await MobileResourceDownload.DictionaryLanguage.IsResourceAvailable(publisherBranding, language).ConfigureAwait(false);
					}
				}).SuppressUnhandledExceptions();
			}

			/// <summary>
			/// Full download: the publisher config is fetched first, then the complete list. The
			/// stamp is deleted at the start and written only at the end, so an interrupted run
			/// leaves no stamp and the next start downloads again.
			/// </summary>
			public static async Task DownloadResources(PublisherBranding branding, Action<long, long> update, Action postDownload, Action<Exception> onError, WaitableValue<bool> pauseDownload) {
				ResetResourcesStatus();
				await DownloadResourcesImpl(
					await GetResourcesToDownloadImpl(branding, new HashSet<ResourceName> { PublisherBranding.GetConfigPath(branding.value) }, onError).ConfigureAwait(false),
					update,
					onError,
					pauseDownload).ConfigureAwait(false);
				await DownloadResourcesImpl(
					await GetResourcesToDownload(branding, onError).ConfigureAwait(false),
					update,
					onError,
					pauseDownload).ConfigureAwait(false);
				// Writes the current version as the stamp that StoredApplicationVersionIsDifferent
				// compares against.
				using(var w = Platform.GetTextResourceWriter((ResourceName)RESOURCES_STATUS, ResourceMode.Create)) {
					w.WriteLine(Platform.versionString);
				}
				postDownload?.Invoke();
				// The flag is set before waiting for synchronization, and
				// PostDownloadInitialization sets it again.
				isResourcesAlreadyAvailable = true;
				await MobileSynchronization.WaitUntilSynchronizationCompleted().ConfigureAwait(false);
				await PostDownloadInitialization().ConfigureAwait(false);
			}

			public static void ResetResourcesStatus() {
				if(Platform.resources.ResourceExists((ResourceName)RESOURCES_STATUS)) {
					Platform.resources.DeleteResourceFile((ResourceName)RESOURCES_STATUS);
				}
			}

			/// <summary>
			/// Returns true when there is no stamp or the stamp holds another version, deleting the
			/// stale stamp in that case. Example: stamp holds an older version string, so this
			/// returns true and the file is removed. A read error returns false.
			/// </summary>
			private static bool StoredApplicationVersionIsDifferent() {
				var resourcesDownloadRequired = true;
				if(Platform.resources.ResourceExists((ResourceName)RESOURCES_STATUS)) {
					string versionLine;
					try {
						using(var r = Platform.GetTextResourceReader((ResourceName)RESOURCES_STATUS)) {
							versionLine = r.ReadLine();
						}
					}
					catch(Exception) {
						return false;
					}
					if(string.Equals(Platform.versionString, versionLine)) {
						resourcesDownloadRequired = false;
					}
					else {
						ResetResourcesStatus();
					}
				}
				return resourcesDownloadRequired;
			}

			/// <summary>
			/// Counts calls to IsResourcesAlreadyAvailable; it is never reset, so only the first
			/// call in the process does the check.
			/// </summary>
			static int callCountResourcesAvailable = 0;

			public static async Task<bool> IsResourcesAlreadyAvailable(PublisherBranding branding, Action<Exception> onError) {
				// Later calls return the current flag at once, which may still be false while the
				// first call is running.
				if(Interlocked.Increment(ref callCountResourcesAvailable) != 1) // there might have been several calling threads here at the same time, but only one should carry out the operation, others should return immediately.
					return isResourcesAlreadyAvailable;

				// A matching stamp is trusted immediately, and the server is then checked in the
				// background; if files are outdated, the stamp is deleted so the next start
				// downloads again.
				isResourcesAlreadyAvailable = !StoredApplicationVersionIsDifferent();
				if(isResourcesAlreadyAvailable) {
					await PostDownloadInitialization().ConfigureAwait(false);
					Task.Run(async () => {
						if(await DownloadNeeded(branding, null).ConfigureAwait(false))
							ResetResourcesStatus();
					}).SuppressUnhandledExceptions();
				}
				return isResourcesAlreadyAvailable;
			}

			/// <summary>
			/// Clears the cached list so the check uses fresh server metadata; the result is true
			/// when at least one file differs.
			/// </summary>
			private static Task<bool> DownloadNeeded(PublisherBranding branding, Action<Exception> onError) {
				remoteResourcesToDownload = null;
				return RetryOnError(
					null,
					async () => (await GetResourcesToDownload(branding, onError).ConfigureAwait(false)).Any());
			}

			/// <summary>
			/// Sum of archived sizes, the bytes still to download, built from a fresh list.
			/// </summary>
			public static Task<long> GetResourceDownloadSize(PublisherBranding branding, Action<Exception> onError) {
				remoteResourcesToDownload = null;
				return RetryOnError(
					null,
					async () => (await GetResourcesToDownload(branding, onError).ConfigureAwait(false)).Sum(r => r.archivedSize));
			}

			/// <summary>
			/// Sum of unpacked sizes for the files still to download, built from a fresh list.
			/// </summary>
			public static Task<long> GetResourceSizeOnDevice(PublisherBranding branding, Action<Exception> onError) {
				remoteResourcesToDownload = null;
				return RetryOnError(
					null,
					async () => (await GetResourcesToDownload(branding, onError).ConfigureAwait(false)).Sum(r => r.plainSize));
			}
		}

		public static class DictionaryLanguage {
			/// <summary>
			/// One shared metadata request for all languages, kept as a task so concurrent callers
			/// await the same request.
			/// </summary>
			static Task<Dictionary<Language, HashSet<RemoteResourceMetadata>>> _resourcesToDownload;

			/// <summary>
			/// For each enabled dictionary origin plus Wikipedia: the sense index, American sense
			/// documents when enabled and the origin is Oxford, the translation index for the
			/// language, and the per-service translation indexes for Oxford origins whose service
			/// lists the language.
			/// </summary>
			internal static HashSet<ResourceName> GetRawResourceNames(PublisherBranding branding, Language language) {
				var toDownload = new HashSet<ResourceName>();
				var servicesWithSupportedLanguages = branding.config.mobile.availableTranslationsServiceLanguages;
				foreach(var origin in branding.GetEnabledDictionaryOrigins().Concat(DictionaryName.Wikipedia)) {

					toDownload.AddRange(TextDb.GetIndexFileNames(typeof(MobileSense), TextDb.DatabaseName.Create(origin)));

					if(branding.config.mobile.enableAmericanDictionary && origin.IsOxford()) {
						toDownload.AddRange(TextDb.GetDocumentFileNames(typeof(MobileSense), TextDb.DatabaseName.Create(DictionaryName.American, origin)));
					}

					{ // Dictionary translations
						{
							toDownload.AddRange(TextDb.GetIndexFileNames(typeof(MobileTranslation), TextDb.DatabaseName.Create(origin, language)));
						}

						{ //  Dictionary translations including phrases
							foreach(var service in servicesWithSupportedLanguages) {
								if(service.Value.Contains(language) && origin.IsOxford()) {
									toDownload.AddRange(TextDb.GetIndexFileNames(typeof(MobileTranslation), TextDb.DatabaseName.Create(service.Key, origin, language)));
								}
							}
						}
					}
				}
				return toDownload;
			}

			/// <summary>
			/// Sends one metadata request for the union of all languages' names and then splits the
			/// result by language; a file needed by two languages lands in both sets.
			/// </summary>
			static async Task<Dictionary<Language, HashSet<RemoteResourceMetadata>>> DownloadResourceMetadata(PublisherBranding branding, Action<Exception> onError) {
				var resourceCollections =
					branding.config.mobile.availableLanguages.ToDictionary(l => l, l => GetRawResourceNames(branding, l));
				// Language.NULL holds the dictionary files that do not depend on a language, so
				// it can be looked up like any other language.
				resourceCollections.Add(Language.NULL, GetRawResourceNames(branding, Language.NULL));
				// Only files that differ from local copies come back, so each language's set holds
				// just what is still missing.
				var remote =
					await GetResourcesToDownloadImpl(
						branding,
						resourceCollections.Values.SelectMany(v => v).ToHashSet(),
						onError).ConfigureAwait(false);
				var ret = new Dictionary<Language, HashSet<RemoteResourceMetadata>>();
				foreach(var collection in resourceCollections) {
					var sortedResources = ret.GetOrAdd(collection.Key, () => new HashSet<RemoteResourceMetadata>());
					var resourceNamesSubset = collection.Value;
					foreach(var resource in remote) {
						if(resourceNamesSubset.Contains(resource.resourceName)) {
							sortedResources.Add(resource);
						}
					}
				}
				return ret;
			}

			/// <summary>
			/// Starts the shared request on first use under the type lock; indexing throws if the
			/// language is neither available in the branding nor Language.NULL.
			/// </summary>
			static async Task<HashSet<RemoteResourceMetadata>> GetResourcesToDownload(PublisherBranding branding, Language language, Action<Exception> onError) {
				Task<Dictionary<Language, HashSet<RemoteResourceMetadata>>> task;
				lock(typeof(DictionaryLanguage)) {
					if(_resourcesToDownload == null)
						_resourcesToDownload = DownloadResourceMetadata(branding, onError);
					task = _resourcesToDownload;
				}
				return (await task.ConfigureAwait(false))[language];
			}

			internal static Task<Dictionary<Language, int>> _languageWordsCount;
			/// <summary>
			/// The counts are fetched once and cached for the process; a language missing from the
			/// server's answer yields 0.
			/// </summary>
			public static async Task<long> GetLanguageWordsCount(PublisherBranding branding, Language language) {
				Task<Dictionary<Language, int>> task;
				lock(typeof(DictionaryLanguage)) {
					if(_languageWordsCount == null) {
						_languageWordsCount = RetryOnError(null,
							async () => await IResourceServer.instance.GetLanguagesWordsCount(UserProfile.GetAvailableDictionaryOrigins()).ConfigureAwait(false),
							"GetLanguageWordsCount");
					}
					task = _languageWordsCount;
				}
				var dict = await task.ConfigureAwait(false);
				return dict.ContainsKey(language) ? dict[language] : 0;
			}

			public static async Task<long> GetResourceSizeOnDevice(PublisherBranding branding, Language language)
			{
				return (await GetResourcesToDownload(branding, language, null).ConfigureAwait(false)).Sum(r => r.plainSize);
			}

			public static async Task<long> GetResourceDownloadSize(PublisherBranding branding, Language language) // As downloaded!
			{
				return (await GetResourcesToDownload(branding, language, null).ConfigureAwait(false)).Sum(r => r.archivedSize);
			}

			public static async Task<bool> IsResourceAvailable(PublisherBranding branding, Language language)
			{
				// True when nothing for the language remains to download. Example: every file
				// matches its local hash, the set is empty, the sum is 0, so the language counts
				// as available.
				return (await GetResourceSizeOnDevice(branding, language).ConfigureAwait(false)) == 0;
			}

			public static async Task DownloadResources(PublisherBranding branding, Language language, Action<long, long> update, Action<Exception> onError)
			{
				await DownloadResourcesImpl(
					await GetResourcesToDownload(branding, language, onError).ConfigureAwait(false),
					update,
					onError,
					null).ConfigureAwait(false);
				// Drops the cached metadata after downloading so later size and availability
				// queries reflect the new files.
				lock(typeof(DictionaryLanguage))
				{
					_resourcesToDownload = null;
				}
			}

			public static void ClearCache() {
				lock(typeof(DictionaryLanguage)) {
					_resourcesToDownload = null;
				}
			}
		}
	}
}
