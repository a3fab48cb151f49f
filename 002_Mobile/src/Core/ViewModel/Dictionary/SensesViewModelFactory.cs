/*
 * Builds a single-tab senses view model for any pattern passed in.
 */
using MobileBackend.DictionaryApi;

namespace Mobile.Core.ViewModel.Dictionary
{
	public static class SensesViewModelFactory
	{
		public static SensesViewModel GetSensesVieModel (UiPattern pattern)
		{
			return new SingleTabSensesViewModel (pattern);
		}
	}
}
