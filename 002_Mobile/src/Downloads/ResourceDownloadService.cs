/*
 * Runs language resource downloads through one shared service instance. Each request wraps a
 * language in a task object, adds it to a list, and awaits the download. It removes the task once
 * the download finishes. DownloadTaskUpdated fires whenever that list changes, and an error drops
 * every task for the failed language.
 */
using Mobile.Core.Model;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Mobile.Downloads;

namespace Mobile.Downloads
{
	public sealed class ResourceDownloadService
	{
		private List<ResourceDownloadTask> pv_downloadTasksQueue = new List<ResourceDownloadTask>();
		/// <summary>
		/// Listeners receive the affected language whenever a download is added, finished or
		/// failed.
		/// </summary>
		public Action<Language> DownloadTaskUpdated;

		public static ResourceDownloadService Shared => pv_lazyInstance.Value;
		/// <summary>
		/// Returns a new list on every read, so callers get a snapshot of the languages being
		/// downloaded.
		/// </summary>
		public List<Language> LanguagesInDownload => pv_downloadTasksQueue.Select(t => t.Language).ToList();
		public async Task AddLanguageToDownloadQueue(Language language)
		{

			var task = new ResourceDownloadTask
			{
				Language = language,
				OnUpdate = (dl, tl) => UpdateDownloadProgress(language, dl, tl),
				OnError = e => OnDownloadError(language, e),
			};
			pv_downloadTasksQueue.Add(task);

			// Listeners are notified after the task is in the list, so LanguagesInDownload already
			// contains the language.
			DownloadTaskUpdated?.Invoke(language);

			await task.Download();

			pv_downloadTasksQueue.Remove(task);

			DownloadTaskUpdated?.Invoke(language);
		}
		private void UpdateDownloadProgress(Language language, long downloadedSize, long totalSize)
		{
		}

		private void OnDownloadError(Language language, Exception exception)
		{
			// Matches tasks by language Type, not by reference, so all queued tasks for that
			// language are removed.
			pv_downloadTasksQueue.RemoveAll(task => task.Language.Type == language.Type);
			DownloadTaskUpdated?.Invoke(language);
		}

		class ResourceDownloadTask
		{
			internal Language Language;
			internal Action<long, long> OnUpdate;
			internal Action<Exception> OnError;

			internal async Task Download()
			{
				await Language.DownloadResources(OnUpdate, OnError);
			}
		}
		/// <summary>
		/// Lazy creates the single shared instance on first access to Shared.
		/// </summary>
		private static readonly Lazy<ResourceDownloadService> pv_lazyInstance = new Lazy<ResourceDownloadService>(() => { return new ResourceDownloadService(); });
	}
}
