/*
 * Contract for a holder of dictionary search results that is notified of inserted items or a full
 * change.
 */
using System;
using Mobile.Core.ViewModel.Dictionary;

namespace Android.Core.Sources.Utils
{
    public interface IDictionarySearchResultsHolder
    {
        DictionaryViewModel DataSet { get; set; }
        void NotifyItemRangeInserted(int newWordsCount);
        EventHandler OnSearchPortionLoadingComplete { get; set; }
        void NotifyDataSetChanged();
    }
}
