/*
 * Shows a word's senses as tabs, one per dictionary origin available to the user, and lists only
 * the selected tab's senses. SelectedIndex keys two caches: the senses filtered for each origin
 * and the view models built for them. Switching back to a tab therefore reuses its earlier view
 * models and their fetched data. Filter changes the tab, reloads it and stores the choice in the
 * user profile, and GetInitSelectedIndex uses that stored choice on the next visit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Tools;
using SolvoVia.Dictionary;
using MobileBackend.DictionaryApi;
using MobileBackend.UserData;
using Mobile.Tools;
using SolvoVia.Common;
using UiSense = MobileBackend.DictionaryApi.UiPattern.UiSense;

namespace Mobile.Core.ViewModel.Dictionary
{
    public class SensesViewModel : ListViewModel<UiSense, SenseViewModel>
    {
        protected UiPattern Pattern { get; set; }
        /// <summary>
        /// Keyed by tab index and never cleared, so each tab's filtered sense list is computed once
        /// per instance.
        /// </summary>
        protected Dictionary<int, List<UiSense>> FetchedSenses = new Dictionary<int, List<UiSense>>();
        /// <summary>
        /// Keyed by tab index; holds the first view-model list produced for that tab, so later
        /// lookups return the same objects.
        /// </summary>
        protected Dictionary<int, List<SenseViewModel>> FetchedSenseViewModels = new Dictionary<int, List<SenseViewModel>>();
        
        public int SelectedIndex { get; private set; }

        /// <summary>
        /// Built once in Init from the available origins; a tab's index is its position in this
        /// list.
        /// </summary>
        protected List<DictionaryForUISensesFeature> SegmentesForUIDictionarySensesFeature;

        public SensesViewModel()
        {
            Init();
        }


        public SensesViewModel(UiPattern pattern)
            : this()
        {
            Pattern = pattern;
        }

        /// <summary>
        /// Reads Pattern, so the pattern constructor must have set it; the parameterless
        /// constructor leaves it null.
        /// </summary>
        protected override Task<List<UiSense>> FetchModels()
        {
            return Task.FromResult(Pattern.uiAvailableSenses);
        }

        /// <summary>
        /// The base builds a view model and its translation filter is set to the pattern's
        /// language. If the current tab already cached a view model at the same index path, that
        /// cached one is returned instead, keeping its fetched state.
        /// </summary>
        public override SenseViewModel GetViewModel(IndexPath indexPath)
        {
            var viewModel = base.GetViewModel(indexPath);
            viewModel.translationsViewModel.FilteredLanguage = Pattern.language;

            List<SenseViewModel> viewModels;
            if (FetchedSenseViewModels.TryGetValue(SelectedIndex, out viewModels))
            {
                var matchedViewModel =
                    viewModels.FirstOrDefault(x => x.IndexPath == indexPath);
                if (matchedViewModel != null)
                {
                    viewModel = matchedViewModel;
                }
            }
            return viewModel;
        }

        /// <summary>
        /// Ignores the models argument: it filters Models by the selected tab's dictionary origin
        /// and always returns a single section.
        /// </summary>
        public override List<List<UiSense>> GetSections(List<UiSense> models)
        {
            List<UiSense> matchedModels;
            if (!FetchedSenses.TryGetValue(SelectedIndex, out matchedModels))
            {
                matchedModels = Models.Where(x => x.sense.dictionary == SegmentesForUIDictionarySensesFeature[SelectedIndex].Origin).ToList();
                FetchedSenses.Add(SelectedIndex, matchedModels);
            }
            var result = new List<List<UiSense>>();
            result.Add(FetchedSenses[SelectedIndex]);
            return result;
        }

        public List<SenseViewModel> ViewModels
        {
            get
            {
                List<SenseViewModel> viewModels;
                // On first access for a tab, the base list is stored, and every later access for
                // that tab returns the stored list.
                if(!FetchedSenseViewModels.TryGetValue(SelectedIndex, out viewModels))
                {
                    FetchedSenseViewModels.Add(SelectedIndex, base.ViewModels);
                }
                return FetchedSenseViewModels[SelectedIndex];
            }
        }


        /// <summary>
        /// Fetches the current tab's view models one at a time, awaiting each before the next.
        /// </summary>
        public virtual async Task FetchSenses()
        {
            foreach (var viewModel in ViewModels)
            {
                await viewModel.FetchAsync();
            }
        }

        public virtual string TitleForHeaterInSection(int section)
        {
            return null;
        }

        public virtual List<Tuple<String, int>> GetTabList()
        {
            // Pairs each tab name with the number of senses from its origin, e.g. ("Name", 3).
            return SegmentesForUIDictionarySensesFeature.Select(dFearure => Tuple.Create(dFearure.Name, GetSensesCount(dFearure.Origin))).ToList();
        }

        public virtual bool IsDictionaryUnlocked
        {
            get
            {
                return IsDictionaryUnlockedByIndex(SelectedIndex);
            }
        }

        public DictionaryName CurrentOrigin
        {
            get
            {
                return SegmentesForUIDictionarySensesFeature[SelectedIndex].Origin;
            }
        }

        private bool IsDictionaryUnlockedByIndex(int index)
        {
            return UserProfile.GetUnlockedDictionaryOrigins().Contains(SegmentesForUIDictionarySensesFeature[index].Origin);
        }

        public virtual bool IsDictionaryEmpty
        {
            get
            {
                return GetSensesCount(SegmentesForUIDictionarySensesFeature[SelectedIndex].Origin) == 0;
            }
        }


        /// <summary>
        /// Preference order: the stored tab if it has senses and is unlocked, then the first tab
        /// meeting both conditions, then 0.
        /// </summary>
        public virtual int GetInitSelectedIndex
        {
            get
            {
                int index = -1;

                for (int i = 0; i < SegmentesForUIDictionarySensesFeature.Count; i++)
                {
                    if (GetSensesCount(SegmentesForUIDictionarySensesFeature[i].Origin) > 0 && IsDictionaryUnlockedByIndex(i))
                    {
                        index = i;
                        break;
                    }
                }

                int previousSelectedTab = UserProfile.Retrieve().previousDictionarySelectedTab;
                // The stored tab is used directly as a list index, so it must be within the range
                // of the current tab list.
                if (GetSensesCount(SegmentesForUIDictionarySensesFeature[previousSelectedTab].Origin) > 0
                    && IsDictionaryUnlockedByIndex(previousSelectedTab))
                {
                    return previousSelectedTab;
                }

                if (index != -1)
                {
                    return index;
                }

                // Falls back to 0 even when that tab is empty or locked.
                return 0;
            }
        }

        public DictionaryName GetSelectedDictionaryType
        {
            get
            {
                return SegmentesForUIDictionarySensesFeature[SelectedIndex].Origin;
            }
        }

        public virtual void Filter(int index)
        {
            // SelectedIndex must change before Reload, because GetSections and ViewModels read it
            // to pick the tab's caches.
            SelectedIndex = index;
            Reload(Models);
            SaveSelectedIndex();
        }

        public virtual String WordPOS
        {
            get
            {
                return Pattern.paperPos;
            }
        }

        public virtual UiPattern.UiSensesGroup.GroupType SectionType(int sectionIndex)
        {
            return UiPattern.UiSensesGroup.GroupType.POS;
        }

        public String WikipediaUrl
        {
            get
            {
                if(!Preferences.ShowWikipediaUrl())
                {
                    return null;
                }
                return Pattern.GetWikipediaUrl();
            }
        }
        private void SaveSelectedIndex()
        {
            var userProfile = UserProfile.Retrieve();
            int previousSelection = userProfile.previousDictionarySelectedTab;
            // Persists only a changed selection whose dictionary is unlocked, so a locked tab
            // never becomes the remembered default.
            if (SelectedIndex != previousSelection && IsDictionaryUnlockedByIndex(SelectedIndex))
            {
                userProfile.previousDictionarySelectedTab = SelectedIndex;
                userProfile.Store();
            }
        }

        /// <summary>
        /// Runs from the constructor before the pattern constructor assigns Pattern, so overrides
        /// must not rely on Pattern.
        /// </summary>
        protected virtual void Init()
        {
            SegmentesForUIDictionarySensesFeature = UserProfile.GetAvailableDictionaryOrigins().Select(origin => new DictionaryForUISensesFeature(origin)).ToList();
        }

        protected virtual int GetSensesCount(DictionaryName origin)
        {
            // Counts across all Models, not just the current tab, by matching each sense id's
            // dictionary to the origin.
            return Models.Select(uis => uis.senseId).Count(sid => sid.dictionary == origin);
        }
    }
}
