/*
 * Runs the initial resource download for the current publisher branding and turns its byte counts
 * into progress state plus UI callbacks. StartDownload stores the callbacks and then runs the
 * download on a background task; the downloader reports sizes into UpdateDownloadProgress, which
 * updates TotalSize, DownloadedSize and CurrentProgress and fires either the start or the progress
 * callback. Pausing works through PauseDownload, which is handed to the downloader and changed by
 * SetPause.
 */
using System;
using System.Threading.Tasks;
using SolvoVia.Common;
using Mobile.Tools;
using MobileBackend.Common;
using SolvoVia.Configuration;

namespace Mobile.Core.ViewModel.Downloads
{
	public class DownloadsModel
	{
		public readonly WaitableValue<bool> PauseDownload = new WaitableValue<bool> (false);
		public readonly WaitableValue<bool> onErrorWaitableValue = new WaitableValue<bool> (false);

		private Action OnDownloadFinished;
		private Action OnDownloadStarted;
		private Action OnDownloadProgress;
		private Action OnSyncUserDataStarted;
		private Action<Exception> OnDownloadError;

		public float CurrentProgress { get; private set; }

		public long TotalSize { get; private set; }

		public long DownloadedSize { get; private set; }

		/// <summary>
		/// Read once when the object is built; every download, size and availability query uses
		/// this branding.
		/// </summary>
		private PublisherBranding branding = Application.Current.GetTarget;

		public void StartDownload (Action downloadProgress, Action onDownloadStarted, Action onDownloadFinished, Action onSyncUserDataStarted, Action<Exception> onDownloadError)
		{
			OnDownloadStarted = onDownloadStarted;
			OnDownloadFinished = onDownloadFinished;
			OnDownloadProgress = downloadProgress;
			OnDownloadError = onDownloadError;
			OnSyncUserDataStarted = onSyncUserDataStarted;


			// Runs on the thread pool, so all callbacks fire off the caller's thread; the finished
			// callback runs only after DownloadResources completes.
			Task.Run (async () => {
				await MobileResourceDownload.Initial.DownloadResources (branding, UpdateDownloadProgress, OnSyncUserDataStarted, OnDownloadError, PauseDownload);
				onDownloadFinished ();
			});
		}

		public void SetPause (bool pause)
		{
			PauseDownload.Update ((currentValue) => pause);
		}

		public void SetPauseOnError (bool pause)
		{
			onErrorWaitableValue.Update ((currentValue) => pause);
		}

		public Task<bool> isResourcesAlreadyAvailable (ISolvoViaResourceVersion version, Action<Exception> onError = null)
		{
			return MobileResourceDownload.Initial.IsResourcesAlreadyAvailable (branding, onError);
		}

		public async Task<long> GetResourcesSize (Action<Exception> onError = null)
		{
			return await MobileResourceDownload.Initial.GetResourceSizeOnDevice (branding, onError);
		}

		private void UpdateDownloadProgress (long downloadedSize, long totalSize)
		{
			System.Diagnostics.Debug.WriteLine ("Downloaded: {0}, Total: {1}", downloadedSize, totalSize);

			// Reports without a known total are ignored, which also keeps the division below from
			// dividing by zero.
			if (totalSize <= 0) {
				return;
			}
			var previousSize = DownloadedSize;

			TotalSize = totalSize;
			DownloadedSize = downloadedSize;
			CurrentProgress = (float)downloadedSize / totalSize;
			// Start fires on the move from zero to a positive count: a first report of 100 of 1000
			// sets progress 0.1 and calls only OnDownloadStarted, and a later 500 of 1000 sets 0.5
			// and calls OnDownloadProgress.
			if (previousSize == 0 && DownloadedSize > 0) {
				OnDownloadStarted ();
				return;
			}
			OnDownloadProgress ();


		}
	}
}
