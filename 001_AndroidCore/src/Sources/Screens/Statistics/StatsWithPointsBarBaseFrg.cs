/*
 * Draws a points chart for a statistics screen, with a summary bar above it and a second one below
 * it. InitViews looks up the views, then UpdateUI awaits the subclass's FetchData. Only if the
 * fragment is still attached does it reload the view model for the selected period and refresh the
 * header and footer. PopulatePlotViewWithData turns the view model's points, dates and titles into
 * an OxyPlot model: a filled area, an optional straight target line, and horizontal level lines
 * with boxed titles. The chart helpers share fields held by the base class (data lists, chart
 * points, axes, plot model), so they must run in the order PopulatePlotViewWithData calls them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Android.Widget;
using Mobile;
using Mobile.Model;
using Mobile.Refactored;
using Mobile.Tools;
using Android.Core.Sources.Utils;
using Android.Graphics;
using Android.Util;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Android;

namespace Android.Core.Sources.Screens.Statistics
{
    public abstract class StatsWithPointsBarBaseFrg : StatisticsFrgBase
    {
        /// <summary>
        /// The offset is subtracted below each level-label box and the padding is added above it,
        /// so the box extends slightly further below its line than above.
        /// </summary>
        private const float RectangleAnnotationBorderOffset = 2;
        private const float RectangleAnnotationLabelPadding = 1;
        /// <summary>
        /// Localized unit strings are read once, when the class is first used; the header shows
        /// Points and the footer shows PointsDay.
        /// </summary>
        private static readonly string Points = Mobile.Tools.Localized.Practice.HintPoints;
        private static readonly string PointsDay = Mobile.Tools.Localized.Practice.HintPointsDay;
        protected LinearLayout dotsIndicatorLayout;
        private TextView noItemsTv;
        private TextView onTrackTv;
        protected bool isLevelProgressBarVisible;
        /// <summary>
        /// Holds an RGB triple set in InitViews; indexes 0 to 2 become the target line colour, so
        /// InitViews must run before any chart is built.
        /// </summary>
        private int[] targetLineColor;

        protected Mobile.Refactored.ChartViewModel viewModel;
        /// <summary>
        /// Subclasses supply the labels, icons, values, target points, level labels and the data
        /// fetch that fill this shared layout.
        /// </summary>
        protected abstract string GetValueTypeLabel();
        protected abstract int GetTopbarIconRes();
        protected abstract int GetPageIndex();
        protected abstract int GetPointsTop();
        protected abstract string GetPointsBottom();
        protected abstract string GetAverageIncreaseString();
        protected abstract void InitProgressBar(View rootView);
        protected abstract List<float> GetTargetLinePoints();
        protected abstract Task FetchData();
        protected abstract List<LevelLabelItem> GetLevelLabelItems();
        protected override int GetRootViewId()
        {
            return Resource.Layout.statistic_point_bar_frg;
        }

        protected override void InitHeader(View headerView)
        {
            // The using blocks dispose the managed wrappers of the looked-up views once their text
            // and fonts are set.
            using (var layout = (ViewGroup)headerView)
            {
                layout.FindViewById<FrameLayout>(Resource.Id.header_title).Visibility = ViewStates.Gone;
                layout.FindViewById<ImageView>(Resource.Id.stats_point_bar_image).SetImageResource(GetTopbarIconRes());

                using (var ValueTypeLabel = layout.FindViewById<TextView>(Resource.Id.stats_point_bar_value_type_label))
                using (var ValueUnitsLabel = layout.FindViewById<TextView>(Resource.Id.stats_point_bar_value_units_label))
                using (var ValueLabel = layout.FindViewById<TextView>(Resource.Id.stats_point_bar_value))
                {
                    ValueTypeLabel.Text = GetValueTypeLabel();
                    FontsUtil.applyCustomFont(ValueTypeLabel, FontsUtil.BaufraDemibold, Context.Resources.GetColor(Resource.Color.black), mediumTextSize);

                    ValueUnitsLabel.Text = Points;
                    FontsUtil.applyCustomFont(ValueUnitsLabel, FontsUtil.BaufraDemibold, Application.Current.Colors.PrimaryCorporate.ToAndroidColor(), mediumTextSize);

                    ValueLabel.Text = GetPointsTop().ToString();
                    FontsUtil.applyCustomFont(ValueLabel, FontsUtil.BaufraDemibold, Context.Resources.GetColor(Resource.Color.black), bigTextSize);
                }
            }
        }

        protected void UpdateHeaderAndFooterViews(View rootView)
        {
            // Returns early unless the host is a live MainActivity, because the footer styling
            // reads colours from that activity's resources.
            if (!(Activity is MainActivity activity) || Utils.Utils.IsActivityDestroyed(activity)) return;

            // Re-running InitHeader after data arrives makes the header show the freshly fetched
            // GetPointsTop value.
            InitHeader(rootView.FindViewById<ViewGroup>(Resource.Id.statistic_header));

            using (var footerLayout = rootView.FindViewById<ViewGroup>(Resource.Id.knowledge_bottom_bar))
            {
                footerLayout.FindViewById<FrameLayout>(Resource.Id.header_title).Visibility = ViewStates.Gone;
                // The footer reuses the header's view ids but shows a different icon, per-day
                // units, the GetPointsBottom value and the average-increase text.
                footerLayout.FindViewById<ImageView>(Resource.Id.stats_point_bar_image).SetImageResource(Resource.Drawable.velocity);

                using (var ValueTypeLabel = footerLayout.FindViewById<TextView>(Resource.Id.stats_point_bar_value_type_label))
                using (var ValueUnitsLabel = footerLayout.FindViewById<TextView>(Resource.Id.stats_point_bar_value_units_label))
                using (var ValueLabel = footerLayout.FindViewById<TextView>(Resource.Id.stats_point_bar_value))
                using (var AverageLabel = footerLayout.FindViewById<TextView>(Resource.Id.average_increase_text))
                {
                    ValueTypeLabel.Text = GetValueTypeLabel();
                    FontsUtil.applyCustomFont(ValueTypeLabel, FontsUtil.BaufraDemibold, activity.Resources.GetColor(Resource.Color.black), mediumTextSize);

                    ValueUnitsLabel.Text = PointsDay;
                    FontsUtil.applyCustomFont(ValueUnitsLabel, FontsUtil.BaufraDemibold, Application.Current.Colors.PrimaryCorporate.ToAndroidColor(), mediumTextSize);

                    ValueLabel.Text = GetPointsBottom();
                    FontsUtil.applyCustomFont(ValueLabel, FontsUtil.BaufraDemibold, activity.Resources.GetColor(Resource.Color.black), bigTextSize);

                    AverageLabel.Text = GetAverageIncreaseString();
                    FontsUtil.applyCustomFont(AverageLabel, FontsUtil.BaufraRegular, activity.Resources.GetColor(Resource.Color.bronze_dark));
                    FontsUtil.ApplyFontSize(AverageLabel, Resource.Dimension.base12_text);
                }
            }
        }

        protected override void InitViews(View rootView)
        {
            // The plot view and the two text views must be assigned before UpdateUI, because
            // ReloadChart and ShowNoItemsCover use them.
            InitSegmentBar(rootView);
            InitPlotView(rootView);
            InitProgressBar(rootView);
            noItemsTv = rootView.FindViewById<TextView>(Resource.Id.plot_noitems_tv);
            onTrackTv = rootView.FindViewById<TextView>(Resource.Id.ontrack_tv);

            noItemsTv.Text = Mobile.Tools.Localized.Statistics.NoProgressToShow;
            FontsUtil.applyCustomFont(noItemsTv, FontsUtil.BaufraDemibold);
            FontsUtil.applyCustomFont(onTrackTv, FontsUtil.BaufraDemibold, Mobile.Tools.Colors.OxfordGreen.ToAndroidColor());
            FontsUtil.ApplyFontSize(onTrackTv, Resource.Dimension.base12_text);

            targetLineColor = Mobile.Tools.Colors.OxfordGreen.ToRGBSet();

            // The on-track text stays hidden until a subclass calls changeOnTrackTextState.
            onTrackTv.Visibility = ViewStates.Gone;

            UpdateUI(rootView);
        }

        /// <summary>
        /// Sets the on-track message and its colour, and makes the message visible; the text stays
        /// visible until the view is rebuilt.
        /// </summary>
        protected void changeOnTrackTextState(string text, Mobile.Tools.Color color)
        {
            onTrackTv.Text = text;
            onTrackTv.SetTextColor(color.ToAndroidColor());
            onTrackTv.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// async void hands control back to the caller at the first await, and the caller cannot
        /// observe a FetchData failure; the check after the await stops work if the fragment was
        /// detached while fetching.
        /// </summary>
        public async void UpdateUI(View rootView)
        {
            await FetchData();

            if (Activity == null || !IsAdded) return;

            ReloadChart(periodSelected);
            UpdateHeaderAndFooterViews(rootView);
        }

        protected override void ReloadChart(ChartDataPeriod periodSelected)
        {
            // The period enum is passed as its int value; when the model reports IsRestricted,
            // only the cover is shown and the existing chart is left untouched.
            viewModel.ReloadData((int)periodSelected);
            if (!viewModel.IsRestricted)
            {
                ShowNoItemsCover(false);
                PopulatePlotViewWithData();
            }
            else
            {
                ShowNoItemsCover(true);
            }
        }

        protected void InitPlotView(View rootView)
        {
            plotView = rootView.FindViewById<PlotView>(Resource.Id.stats_plot_view);
            // PopulatePlotViewWithData disables the view again after it assigns a new model.
            plotView.Enabled = false;
        }

        protected void ShowNoItemsCover(bool shown)
        {
            noItemsTv.Visibility = shown ? ViewStates.Visible : ViewStates.Gone;
        }

        protected void PopulatePlotViewWithData()
        {
            // dataY, dataX and dataTitles are read by index together, so the view model's points,
            // dates and titles must line up entry for entry.
            dataY = viewModel.ChartStatisticObjects.Select(x => (float)x.points).ToList();
            dataX = viewModel.ChartDates;

            dataTitles = viewModel.ChartStatisticObjects.Select(x => x.Title).ToList();

            // A missing or empty series, or an all-zero maximum such as points 0, 0, 0, shows the
            // cover and disables the seekbar instead of drawing a chart.
            if (dataY == null || dataX == null || dataY.Count == 0 || dataX.Count == 0 ||
                dataY.Max() == 0.0)
            {
                ShowNoItemsCover(true);
                SetSeekbarEnabled(false);
                return;
            }

            ShowNoItemsCover(false);
            SetSeekbarEnabled(true);

            targetLinePointsFromModel = GetTargetLinePoints();

            plotModel = new PlotModel { DefaultFontSize = 16 };
            // Only level labels whose PositionY1 is 0 are drawn as lines.
            var labels = GetLevelLabelItems().Where(s => s.PositionY1 == 0).ToList();

            // For example, kept labels at 100 and 250 give yAbsoluteMax 250, even if the data
            // peaks at 80; without labels the data maximum is used.
            yAbsoluteMax = labels.Count > 0
                ? labels.Select(s => s.PositionY0).ToList().Max()
                : dataY.Max();

            // Order matters: chart points feed the axes and labels. initYAxis must come before
            // initTargetChartPoints, which reads and may raise yAxe.AbsoluteMaximum. initXAxis
            // returns the right edge used by the level lines.
            initChartPoints();
            InitXCategoryAxis();
            var maxX = initXAxis();
            initYAxis();
            initTargetChartPoints();
            initLevelLabels(labels, maxX);

            plotModel.Axes.Add(xAxe);
            plotModel.Axes.Add(xCategoryAxe);
            plotModel.Axes.Add(yAxe);

            var areaColor = Resources.GetColor(Resource.Color.stats_area_fill_color);

            // The area fills between each point's Value and its Zero baseline with no outline; the
            // DataField strings must match the property names of DateValue.
            var areaSeriesSale = new AreaSeries
            {
                ItemsSource = chartPoints,
                Color = OxyColors.Transparent,
                Fill = OxyColor.FromArgb(areaColor.A, areaColor.R, areaColor.G, areaColor.B),
                DataFieldX = "Date",
                DataFieldY = "Value",
                DataFieldX2 = "Date",
                DataFieldY2 = "Zero"
            };

            plotModel.Series.Add(areaSeriesSale);
            
            // The list is empty unless the model supplied at least two target values, so the
            // target line is optional.
            if(targetChartPoints != null && targetChartPoints.Count > 0) {
                var targetLineSeries = new LineSeries
                {
                    ItemsSource = targetChartPoints,
                    Color = OxyColor.FromRgb((byte) targetLineColor[0], (byte) targetLineColor[1], (byte) targetLineColor[2]),

                    DataFieldX = "TargetDate",
                    DataFieldY = "TargetValue",
                    LineStyle = LineStyle.Solid,
                    StrokeThickness = 3,
                };
                plotModel.Series.Add(targetLineSeries);
            }

            // Level lines and label boxes are added after the series, so they sit on top of the
            // filled area.
            if(lineAnnotations != null) {
                foreach(var lineAnnotation in lineAnnotations) {
                    plotModel.Annotations.Add(lineAnnotation);
                }
            }

            if(rectAnnotations != null) {
                foreach(var rectAnnotation in rectAnnotations) {
                    plotModel.Annotations.Add(rectAnnotation);
                }
            }

            // The background, plot area and border all get the same colour, which makes the plot
            // border invisible.
            var backgroundColor = Context.Resources.GetColor(Resource.Color.statistics_background);
            var background = OxyColor.FromArgb(backgroundColor.A, backgroundColor.R, backgroundColor.G, backgroundColor.B);
            this.plotModel.Background = background;
            this.plotModel.PlotAreaBackground = background;
            this.plotModel.PlotAreaBorderColor = background;

            this.plotView.Model = this.plotModel;
            this.plotView.Enabled = false;
        }

        protected void initChartPoints()
        {
            // An entry with an empty title is skipped unless StartFromZero or EmptyTitleInserted
            // is set, so chartPoints can be shorter than dataY. Zero is the minimum of all of
            // dataY, skipped entries included: for dataY 5, 3, 8 with titles "", "a", "b", two
            // points are kept, each with Zero 3.
            chartPoints = new List<DateValue>(dataY.Count);
            for (var i = 0; i < dataY.Count; i++)
            {
                if (!dataTitles[i].Equals("") || viewModel.StartFromZero || viewModel.EmptyTitleInserted)
                {
                    var dateValue = new DateValue
                    {
                        Date = DateTimeAxis.ToDouble(dataX[i]),
                        Value = dataY[i],
                        Zero = dataY.Min()
                    };
                    chartPoints.Add(dateValue);
                }
            }
        }

        private void initTargetChartPoints()
        {
            // The list stays empty, giving no target line, unless the model returned two or more
            // target values.
            targetChartPoints = new List<TargetDateValue>(2);

            if(targetLinePointsFromModel != null && targetLinePointsFromModel.Count > 1) {
                // The line starts at the first chart point's own value and ends at the last chart
                // date with the last target value; only the last target value is used. For
                // example, a first point (d0, 40), a last date d9 and targets 50, 60, 120 give a
                // line from (d0, 40) to (d9, 120).
                var firstTargetPoint = new TargetDateValue
                {
                    TargetDate = chartPoints[0].Date,
                    TargetValue = chartPoints[0].Value
                };

                var secondTargetPoint = new TargetDateValue
                {
                    TargetDate = chartPoints.Last().Date,
                    TargetValue = targetLinePointsFromModel.Last()
                };

                // If the line would end above the y axis's absolute maximum, the axis is rescaled
                // around that end value so the line stays visible.
                if(secondTargetPoint.TargetValue > yAxe.AbsoluteMaximum)
                {
                    RecalculateYMax(secondTargetPoint.TargetValue);
                }

                targetChartPoints.Add(firstTargetPoint);
                targetChartPoints.Add(secondTargetPoint);
            }
        }

        /// <summary>
        /// Example: a maxBaseLine of 120 gives Maximum 120, a MajorStep of 30 (four steps), an
        /// AbsoluteMaximum of 180, and tick labels rounded up to whole numbers.
        /// </summary>
        private void RecalculateYMax(float maxBaseLine)
        {
            var steps = 4;
            yAxe.Maximum = maxBaseLine;
            yAxe.MajorStep = yAxe.Maximum / steps;
            yAxe.AbsoluteMaximum = yAxe.Maximum * 1.5;
            yAxe.LabelFormatter = d => Math.Ceiling(d).ToString() ?? "";
        }

        protected void initLevelLabels(List<LevelLabelItem> labels, double maxX)
        {
            // The boxes are placed relative to the earliest chart date and the lowest plotted
            // value.
            var minX = chartPoints.Select(s => s.Date).ToList().Min();
            var absMaxX = maxX;
            var minY = chartPoints.Select(s => s.Value).ToList().Min();

            if (labels != null)
            {
                lineAnnotations = new List<LineAnnotation>();
                rectAnnotations = new List<RectangleAnnotation>(labels.Count);

                var color = Context.Resources.GetColor(Resource.Color.statistics_tabbar_background);
                var colorGray = OxyColor.FromArgb(color.A, color.R, color.G, color.B);

                for (var i = 0; i < labels.Count; i++)
                {
                    var item = labels[i];

                    var lineAnnotation = new LineAnnotation();
                    lineAnnotation.Type = LineAnnotationType.Horizontal;
                    lineAnnotation.Y = item.PositionY0;
                    // When more than one label is kept, the first one is drawn in oxfordBlueColor
                    // and the others in the tab-bar grey; a single label is grey.
                    var labelColor = (i == 0 && labels.Count > 1) ? oxfordBlueColor : colorGray;
                    lineAnnotation.Color = labelColor;
                    lineAnnotation.LineStyle = LineStyle.Solid;
                    lineAnnotation.MaximumX = maxX;
                    lineAnnotations.Add(lineAnnotation);

                    var count = absMaxX - minX;

                    var maxYDist = yAbsoluteMax - minY;

                    // The x range is split into rangeX parts, where rangeX comes from an integer
                    // resource.
                    var rangeX = Resources.GetInteger(Resource.Integer.plot_label_range_x_coeff);
                    var rangePartX = count / rangeX;

                    var rectAnnotation = new RectangleAnnotation();

                    // Example: count 30 and rangeX 10 give rangePartX 3, so the box spans minX+4.5
                    // to minX+9. With count 1 and rangeX 10, the narrow-range branch gives
                    // minX+0.05 to minX+0.1.
                    if (count > 1)
                    {
                        rectAnnotation.MinimumX = minX + (rangePartX * 1.5);
                        rectAnnotation.MaximumX = minX + (count / 3) - (rangePartX / 3);
                    }
                    else
                    {
                        rectAnnotation.MinimumX = minX + (rangePartX / 2);
                        rectAnnotation.MaximumX = minX + rangePartX;
                    }

                    // The box height is a tenth of the value range on each side of the line:
                    // yAbsoluteMax 250 and minY 50 give ±20, so a line at 100 gets a box from 78
                    // to 121.
                    rectAnnotation.MinimumY = item.PositionY0 - maxYDist / 10 - RectangleAnnotationBorderOffset;
                    rectAnnotation.MaximumY = item.PositionY0 + maxYDist / 10 + RectangleAnnotationLabelPadding;
                    rectAnnotation.Fill = labelColor;
                    rectAnnotation.TextColor = OxyColors.White;
                    rectAnnotation.StrokeThickness = 1;
                    rectAnnotation.Text = item.Title;

                    // The label font size is an integer resource, so it can differ by device
                    // configuration, and it is logged for inspection.
                    var textSize = Resources.GetInteger(Resource.Integer.stats_chart_label_text_size);

                    Log.Debug("StatsWithPointBarBaseFrg" ,"## ChartLabel Font Size: " + textSize);
                    rectAnnotation.FontSize = textSize;
                    rectAnnotation.FontWeight = FontWeights.Bold;
                    rectAnnotations.Add(rectAnnotation);
                }
            }
        }
    }
}
