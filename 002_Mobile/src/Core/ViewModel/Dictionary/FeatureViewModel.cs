/*
 * Wraps a freemium unlockable from the publisher branding configuration, together with its index
 * path, and exposes its purchase-screen summary, purchase-screen description and book description
 * as read-only properties.
 */
using SolvoVia.Common;
using SolvoVia.Configuration;
using Mobile.Core.Model;
using Mobile.Core.Tools;
using Mobile.Tools;
using Mobile.Dictionary;

namespace Mobile.Core.ViewModel.Dictionary
{
	public class FeatureViewModel : IndexedViewModel<PublisherBrandingConfiguration.Freemium.Unlockable>
	{
		public FeatureViewModel (
			PublisherBrandingConfiguration.Freemium.Unlockable model,
			IndexPath indexPath
		) : base(model, indexPath)
		{
		}

		public string Summary
		{
			get
			{
				return Model.purchaseScreenSummary; 
			}
		}

		public string Description
		{
			get
			{
				return Model.purchaseScreenDescription;
			}
		}

		public BookDescription BookDescription
		{
			get
			{ 
				// The model builds the book description on every read, because nothing is cached
				// here.
				return Model.GetBookDescription ();
			}
		}
	}
}
