/*
 * Keeps the list of hint view models for one practice item, along with which hints have been used
 * and which are activated. View models are rebuilt from hint models by Reload through
 * HintViewModelFactory, and give-up hints are kept out of the list. Lists are searched with the
 * view models' model-based Equals, so rebuilt instances still match earlier used or activated
 * entries. A hint must be marked used before ToggleHintActivation has any effect, and the lookup
 * methods copy both states onto the returned view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static SolvoVia.CoreFeedbackApi;
using Mobile.Core.Tools;

namespace Mobile.Core.ViewModel.Practice
{
    public class HintsViewModel
    {
        private readonly List<IHintViewModel> activatedHints;
        /// <summary>
        /// Keeps every available model including give-up hints, unlike viewModels, so
        /// GetGiveUpHintViewModel can build one on demand.
        /// </summary>
        private List<BaseHint> baseHints = new List<BaseHint>();
        private List<IHintViewModel> usedHints = new List<IHintViewModel>();
        private List<IHintViewModel> viewModels = new List<IHintViewModel>();

        public HintsViewModel()
        {
            usedHints = new List<IHintViewModel>();
            activatedHints = new List<IHintViewModel>();
        }

        public HintsViewModel(IEnumerable<BaseHint> availableHints, IEnumerable<BaseHint> used)
        {
            activatedHints = new List<IHintViewModel>();
            // baseHints stays as given here; later Reload calls change only viewModels and
            // usedHints.
            baseHints = availableHints.ToList();
            Reload(availableHints, used);
        }

        public IEnumerable<IHintViewModel> ActivatedHints
        {
            get
            {
                // Returns a copy, so callers cannot change the internal list.
                return activatedHints.ToList();
            }
        }

        public int HintsCount
        {
            get
            {
                return viewModels.Count;
            }
        }

        public void RemoveInputHints()
        {
            // Rebuilding assigns new index paths from the remaining positions and creates new
            // instances. Used and activated entries still match them by model.
            Reload(GetActivationModels());
        }

        public bool RemoveViewModelByType(Type type)
        {
            return RemoveViewModel(GetViewModelByType(type));
        }

        public bool RemoveViewModel(IHintViewModel model)
        {
            return viewModels.Remove(model);
        }

        private IEnumerable<BaseHint> GetActivationModels()
        {
            // Compares exact runtime types, so only hints of exactly these three types are
            // dropped.
            return viewModels.Select(x => x.Model).Where(hint => hint.GetType() != typeof(MultipleChoiceHint) && hint.GetType() != typeof(FirstLetterHint) && hint.GetType() != typeof(HighlightLettersHint)).ToList();
        }

        public IHintViewModel GetViewModel(IndexPath indexPath)
        {
            // Row indexes directly into the list, so an out-of-range row throws.
            var viewModel = viewModels[indexPath.Row];

            viewModel.IsActivated = activatedHints.Contains(viewModel);
            viewModel.IsUsed = usedHints.Contains(viewModel);

            return viewModel;
        }

        public Type GetHintViewModelType(SolvoVia.UserData.UserDefaultHint hint)
        {
            // Only Translation and Definition map to a type; any other value gives null.
            switch (hint)
            {
                case SolvoVia.UserData.UserDefaultHint.Translation:
                    return typeof(TranslationHintViewModel);
                case SolvoVia.UserData.UserDefaultHint.Definition:
                    return typeof(DefinitionHintViewModel);
            }

            return null;
        }

        public IHintViewModel GetOnboardingHintViewModel()
        {
            // First hint that costs something and is neither used nor activated, or null when
            // there is none.
            return viewModels.Where(x => !x.IsFree && !usedHints.Contains(x) && !activatedHints.Contains(x)).FirstOrDefault();
        }

        public IHintViewModel GetViewModelByType(Type type)
        {
            // Give-up hints never enter viewModels, so they take a separate path that builds a
            // fresh view model each time with neither flag set.
            if (type == typeof(GiveUpHintViewModel))
            {
                return GetGiveUpHintViewModel();
            }

            var viewModel = viewModels.Where(x => x.GetType() == type).LastOrDefault();
            if (viewModel != null)
            {
                viewModel.IsActivated = activatedHints.Contains(viewModel);
                viewModel.IsUsed = usedHints.Contains(viewModel);
            }

            return viewModel;
        }

        public GiveUpHintViewModel GetGiveUpHintViewModel()
        {
            // With no give-up model in baseHints, FromHint gets null and this returns null.
            return HintViewModelFactory.FromHint(baseHints.Where(x => x.GetType() == typeof(GiveUpHint)).LastOrDefault()) as GiveUpHintViewModel;
        }

        public void UseHint(IHintViewModel viewModel)
        {
            // Adding is skipped when an equal view model is already in the list, so a hint is
            // never counted twice.
            if (!IsHintUsed(viewModel))
            {
                usedHints.Add(viewModel);
                viewModel.IsUsed = true;
            }
        }

        public void ToggleHintActivation(IHintViewModel viewModel)
        {
            // Unused hints cannot be activated or deactivated.
            if (!IsHintUsed(viewModel))
            {
                return;
            }

            if (activatedHints.Contains(viewModel))
            {
                activatedHints.Remove(viewModel);
                viewModel.IsActivated = false;
            }
            else
            {
                activatedHints.Add(viewModel);
                viewModel.IsActivated = true;
            }
        }

        public bool IsHintUsed(IHintViewModel viewModel)
        {
            return usedHints.Contains(viewModel);
        }

        public void Reload(IEnumerable<BaseHint> availableHints)
        {
            viewModels.Clear();

            // Give-up hints are removed first, so index paths number only the remaining hints.
            // Models the factory rejects are skipped without leaving a gap in the list.
            var hints = availableHints.ToList().Where(x => !(x is GiveUpHint)).ToList();
            for (var i = 0; i < hints.Count; i++)
            {
                var model = hints[i];
                var viewModel = HintViewModelFactory.FromHint(model, IndexPath.Create(0, i));
                if (viewModel == null)
                {
                    continue;
                }

                viewModels.Add(viewModel);
            }
        }

        public void Reload(IEnumerable<BaseHint> availableHints, IEnumerable<BaseHint> usedList)
        {
            Reload(availableHints);
            usedHints.Clear();
            // Used entries are taken from the freshly built view models, so used models not in the
            // list, such as give-up hints, are dropped.
            usedHints = viewModels.Where(vm => usedList.Contains(vm.Model)).ToList();
        }

        public static bool CanActivate(IHintViewModel viewModel)
        {
            // Every hint except an image hint can be activated.
            return !(viewModel is ImageHintViewModel);
        }
    }
}
