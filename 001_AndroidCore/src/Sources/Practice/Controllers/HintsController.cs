/*
 * Forwards hint operations from a practice screen to a HintPanelFragment that it creates itself,
 * and chooses which hints to show by default from the practice view model's sense flags. Each
 * forwarding member does nothing while no panel exists, so ReinitHintsFrg must run before hints
 * can be used. The practice view model is shared state that UpdatePracticeModel can replace. It
 * supplies the hints view model when an answer is submitted or when none is passed in.
 */
using System;
using Android.App;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Practice.Hints;
using Android.Support.V4.App;
using Mobile.Core.ViewModel.Practice;
using SolvoVia;
using Fragment = Android.Support.V4.App.Fragment;
using System.Diagnostics;

namespace Android.Core.Sources.Practice.Controllers

{
    public class HintsController
    {
        HintPanelFragment mHintPanel;
        FragmentActivity Activity;
        PracticeViewModel Model;

        public HintsController(FragmentActivity activity, PracticeViewModel model)
        {
            Activity = activity;
            Model = model;
        }

        /// <summary>
        /// Returns false rather than throwing while no panel has been created.
        /// </summary>
        public bool HasGiveUpHint => mHintPanel != null && mHintPanel.HasGiveUpHint;

        public void UseHint(IHintViewModel model) => mHintPanel?.UseHint(model);

        public void ForcedUseHint(IHintViewModel forcedHintViewModel) => mHintPanel?.ForcedUseHint(forcedHintViewModel);

        public void PlaySound(AudioHintViewModel model) => mHintPanel?.GetHintsAdapter().PlaySound(model);

        public void DeactivateAllHints() => mHintPanel?.DeactivateAllHints();

        /// <summary>
        /// Passes the panel's give-up hint model to UseHintCost; nothing happens while no panel
        /// exists.
        /// </summary>
        public void UseGiveUpHint()
        {
            if (mHintPanel != null)
            {
                UseHintCost(mHintPanel.GiveUpHintModel);
            }
        }

        public void UseHintCost(IHintViewModel hintModel) => mHintPanel?.InputProvider.UseHintCost(hintModel);

        /// <summary>
        /// Replaces any existing panel with a new fragment and hands it to the caller's action to
        /// place; the previous panel is no longer referenced here.
        /// </summary>
        public void ReinitHintsFrg(Action<Fragment> action)
        {
            mHintPanel = new HintPanelFragment();
            action(mHintPanel);
        }

        public void UpdatePracticeModel(PracticeViewModel viewModel) => Model = viewModel;

        public void UpdateHintsViewModel(HintsViewModel viewModel)
        {
            // A null argument falls back to the hints view model of the current practice model.
            viewModel = viewModel ?? Model.HintsViewModel;
            mHintPanel?.UpdateHintsViewModel(viewModel);
        }

        /// <summary>
        /// Ignores the sender and the feedback result and only refreshes the panel from the current
        /// model's hints.
        /// </summary>
        public void OnSubmitAnswer(object sender, SolvoVia.FeedbackApiResult feedbackApiResult) => mHintPanel?.UpdateHintsViewModel(Model.HintsViewModel);

        public void PresentDefaultHint()
        {
            if (mHintPanel == null)
            {
                return;
            }

            // Easy and normal senses force every default hint in order without deactivating first.
            // Other senses clear all hints, then force at most the single default hint, and skip
            // it for presentation senses.
            if (Model.IsSenseEasy || Model.IsSenseNormal)
            {
                foreach (IHintViewModel hint in Model.DefaultHints)
                {
                    mHintPanel.ForcedUseHint(hint);
                }
            }
            else
            {
                mHintPanel.DeactivateAllHints();
                if (!Model.IsSensePresentation && Model.GetDefaultHint != null)
                {
                    mHintPanel.ForcedUseHint(Model.GetDefaultHint);
                }
            }
        }
    }
}
