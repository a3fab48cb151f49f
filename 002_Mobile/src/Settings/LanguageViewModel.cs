/*
 * Per-row view model for one language in a list, wrapping a Language model together with its index
 * path. It exposes the display name, selection flags and download state. Resource sizes are
 * fetched asynchronously from the model and cached in two float fields for the life of the
 * instance. GetDownloadStatus combines on-device availability, the shared download queue and the
 * archived size to pick a status title and colour.
 */
using System;
using SolvoVia.Common;
using Mobile.Core.Model;
using Mobile.Core.ViewModel;
using Mobile.Tools;
using static SolvoVia.Dictionaries;
using Mobile.Downloads;
using System.Threading.Tasks;
using System.Linq;

namespace Mobile.Settings
{
	public class LanguageViewModel : IndexedViewModel<Mobile.Core.Model.Language>
	{
		public LanguageViewModel(Mobile.Core.Model.Language model, Mobile.Core.Tools.IndexPath indexPath) : base(model, indexPath) { }

		/// <summary>
		/// Defaults to true, while the other flags start as false.
		/// </summary>
		public bool IsSelectionEnabled {
			get;
			set;
		} = true;

		public string ImageName
		{
			get { return Model.ImageName; }
		}

		public string Language
		{
			// An English name is inserted into a localized template, and any other language shows
			// the model name unchanged.
			get { return IsEnglish ? string.Format(Localized.Autorization.SignUp.NameDefault, Model.Name) : Model.Name; }
		}

		public bool IsAutoDetect {
			get;
			set;
		}

		public bool Selected {
			get; set;
		}

		public bool Enabled {
			get; set;
		}

		public bool IsEnglish
		{
			get { return Model.Type == SolvoVia.Dictionaries.Language.ENGLISH; }
		}

		public async Task<bool> IsResourceAvailable()
		{
			return await this.Model.IsResourceAvailable ();
		}

		public async Task<float> GetResourcesSizeInBytes()
		{
			// Zero means the size has not been fetched yet. Any magnitude above 0.000001 counts as
			// cached, so a real size of zero is fetched again on every call.
			if (Math.Abs (pv_resourceSizeCached) > 0.000001f)
				return pv_resourceSizeCached;

			// Shares its cache with GetResourcesSize but returns bytes instead of megabytes.
			var size = await this.Model.GetResourceSizeOnDevice ();
			pv_resourceSizeCached = size;
			return pv_resourceSizeCached;
		}

		public async Task<float> GetResourcesSize()
		{
			// Same cache as GetResourcesSizeInBytes, divided by BYTES_IN_MB; for example,
			// 5,242,880 bytes gives 5.0.
			if (Math.Abs (pv_resourceSizeCached) > 0.000001f)
				return pv_resourceSizeCached/BYTES_IN_MB;

			var size = await this.Model.GetResourceSizeOnDevice ();
			pv_resourceSizeCached = size;
			return pv_resourceSizeCached/BYTES_IN_MB;
		}

		public async Task<float> GetArchivedResourcesSize()
		{
			if (Math.Abs (pv_resourceArchivedSizeCached) > 0.000001f)
				return pv_resourceArchivedSizeCached/BYTES_IN_MB;

			// The download size has its own cache, separate from the on-device size.
			var size = await this.Model.GetResourceSizeToDownload();
			pv_resourceArchivedSizeCached = size;
			return pv_resourceArchivedSizeCached/BYTES_IN_MB;
		}

		public bool IsDownloadingResources {
			get {
				// True while any language of the same type is in the shared download service's
				// queue.
				return ResourceDownloadService.Shared.LanguagesInDownload.Count(l => l.Type == Model.Type) > 0;
			}
		}

		public async Task<string> GetWordsCountText()
		{
			// A count of zero gives an empty string, not "0 words".
			if (await Model.GetWordsCount () == 0)
				return "";
			return (await Model.GetWordsCount ()).ToString () + " " + SolvoVia.Common.Localization.Translate ("words");
		}

		public async Task<DownloadStatus> GetDownloadStatus()
		{
			// Saved on device takes precedence over downloading, which takes precedence over the
			// size label. An archived size of 15,728,640 bytes is shown as "15.0 MB".
			if (await this.IsResourceAvailable ()) {
				return new DownloadStatus {
					Title = SolvoVia.Common.Localization.Translate ("Saved on device"),
					TextColor = Application.Current.Colors.PrimaryCorporate,
				};
			}
			if (this.IsDownloadingResources) {
				return new DownloadStatus {
					Title = SolvoVia.Common.Localization.Translate("Downloading..."),
					TextColor = Colors.GreenLight,
				};
			}
			return new DownloadStatus {
				Title = string.Format("{0:0.0}", await GetArchivedResourcesSize()) + " MB",
				TextColor = Colors.GrayLightSuper,
			};
		}

		public struct DownloadStatus {
			public string Title;
			public Mobile.Tools.Color TextColor;
		}

		private float pv_resourceSizeCached, pv_resourceArchivedSizeCached;
		/// <summary>
		/// 1,048,576 bytes.
		/// </summary>
		public const long BYTES_IN_MB = 1024 * 1024;
	}
}
