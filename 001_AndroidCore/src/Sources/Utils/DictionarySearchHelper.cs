/*
 * Drives a dictionary search through a results holder by clearing the holder's data set, applying
 * a filter string and loading matches in portions. It tells the holder about each change so its
 * view can refresh. All state lives in the holder, and a null DataSet makes every operation a
 * no-op apart from logging.
 */
using System;
using System.Threading.Tasks;
using Android.Util;
using Mobile.Core.ViewModel;
using MobileBackend.DictionaryApi;
using Mobile.Core.ViewModel.Dictionary;
namespace Android.Core.Sources.Utils
{
    public class DictionarySearchHelper
    {
        private IDictionarySearchResultsHolder mDictHolder;

        public DictionarySearchHelper(IDictionarySearchResultsHolder dictHolder)
        {
            this.mDictHolder = dictHolder;
        }

        public void ClearResults()
        {
            // Skips the change notification when there is nothing to remove.
            if ((mDictHolder.DataSet?.ViewModels.Count ?? 0) == 0)
            {
                Log.Debug("DictionarySearchHelper", "## DataSet is empty, nothing to clear.");
                return;
            }

            mDictHolder.DataSet?.RemoveAllModels();
            mDictHolder.NotifyDataSetChanged();
        }

        public void CancelSearch(bool needClearList = true)
        {
            mDictHolder.DataSet?.CancelSearch();

            if (needClearList)
            {
                ClearResults();
            }

            Log.Debug("DictionaryDefaultadapter", "## Search cancelled!");
        }


        public async Task Filter(string query)
        {
            if (mDictHolder.DataSet == null)
                return;
            ClearResults();
            mDictHolder.DataSet.SetFilterString(query);
            await mDictHolder.DataSet.FetchModelsPartialy(newWords =>
            {
                // Runs for each loaded portion, telling the holder how many words arrived and then
                // raising the completion event.
                mDictHolder.NotifyItemRangeInserted(newWords.Count);
                mDictHolder.OnSearchPortionLoadingComplete?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
