/*
 * Shows the Valmetra statistics page: a FibuView chart and a FibuViewPanel with four percentages
 * (spelling, grammar, semantic, fluency), both filled from a ValmetraViewModel. InitViews sets up
 * the header, then InitModel finds the views and calls InitPlotViewAndLoadData. That method
 * creates the view model and starts an asynchronous fetch; when the fetch completes, ReloadChart
 * redraws both views from the model. The selected period is passed along but not read when
 * redrawing.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Screens;
using Android.Core.Sources.Models;
using Mobile.Refactored;
using Android.Core.Sources.Practice.Widgets;
using OxyPlot.Xamarin.Android;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Statistics;
using Mobile.Statistics;

namespace Android.Core.Sources.Screens.Statistics
{
	public class ValmetraFrg : StatisticsFrgBase
	{
		private FibuView mFibuView;
		private ValmetraViewModel mViewModel;
		private FibuViewPanel mFibuViewPanel;
		private TextView noItemsTv;

		public ValmetraFrg()
		{
		}

		protected override int GetRootViewId()
		{
			return Resource.Layout.statistics_valmetra;
		}

		protected override void InitViews(View rootView)
		{
			InitHeader(rootView.FindViewById<ViewGroup>(Resource.Id.statistic_header));
			InitModel(rootView);

			noItemsTv = rootView.FindViewById<TextView>(Resource.Id.plot_noitems_tv);
			noItemsTv.Text = Mobile.Tools.Localized.Statistics.NoProgressToShow;
			FontsUtil.applyCustomFont(noItemsTv, FontsUtil.BaufraDemibold);
		}

		/// <summary>
		/// Switches between the no-progress message and the plot. Either view may still be null
		/// before InitViews has found it.
		/// </summary>
		protected void ShowNoItemsCover(bool shown)
		{
			if (noItemsTv != null)
			{
				noItemsTv.Visibility = shown ? ViewStates.Visible : ViewStates.Gone;
			}
			if (plotView != null)
			{
				plotView.Visibility = shown ? ViewStates.Gone : ViewStates.Visible;
			}
		}

		protected override void ReloadChart(Mobile.Refactored.ChartDataPeriod period)
		{
			PopulatePlotViewWithData();
		}

		private void InitPlotViewAndLoadData(View view)
		{
			plotView = view.FindViewById<PlotView>(Resource.Id.stats_plot_view);
			// The plot only displays data.
			plotView.Enabled = false;

			mViewModel = new ValmetraViewModel();
			LoadData();
		}

		/// <summary>
		/// async void, so the redraw happens after the fetch. mFibuView and the panel were already
		/// found in InitModel by then.
		/// </summary>
		private async void LoadData()
		{
			await mViewModel.FetchData();
			ReloadChart(periodSelected);
		}

        protected void PopulatePlotViewWithData()
        {
            mFibuView.ReloadData(mViewModel);
            // Only the panel is null-checked; mFibuView must exist in the layout.
            mFibuViewPanel?.UpdateLabels(mViewModel.SpellingPercent, mViewModel.GrammarPercent, mViewModel.SemanticPercent, mViewModel.FluencyPercent);
        }

		private void InitModel(View view)
		{
			mFibuView = view.FindViewById<FibuView>(Resource.Id.fibuControl);
			mFibuView.UserInteractionEnabled = false;

			mFibuViewPanel = view.FindViewById<FibuViewPanel>(Resource.Id.fibuViewPanel);

			var fibuContainer = view.FindViewById<View>(Resource.Id.fibu_container);
			fibuContainer.SetBackgroundResource(Resource.Color.white);

			InitPlotViewAndLoadData(view);
		}

		protected override string GetHeaderTitle()
		{
			return Mobile.Tools.Localized.Statistics.MyPersonalFeebbackBatterfly;
		}
	}
}
