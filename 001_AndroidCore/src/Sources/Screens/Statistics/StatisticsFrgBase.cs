/*
 * Abstract base fragment for statistics screens that chart values over time with OxyPlot.
 * OnCreateView inflates the subclass layout, reads two text sizes and hands the root view to
 * InitViews. Clicking a segment button maps its position to a week, month or year period, logs an
 * analytics event, stores it in periodSelected and calls ReloadChart. The axis helpers read dataX,
 * dataY, dataTitles, yAbsoluteMax and periodSelected, so subclasses fill these fields before
 * building axes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.OS;
using Android.Views;
using Android.Widget;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Xamarin.Android;
using Mobile.Refactored;
using Mobile.Tools;
using static Mobile.Tools.FirebaseEventsLoggingHelper;
using Java.Util;
using static Mobile.Tools.Localized;
using Android.Core.Sources.Widgets;

namespace Android.Core.Sources.Screens.Statistics
{
    public abstract class StatisticsFrgBase : FragmentDisp, View.IOnClickListener
    {

        /// <summary>
        /// Placeholder text written into all three header value labels by InitHeader.
        /// </summary>
        private const string INVISIBLE_TEXT = "i t";

        protected LinearLayout periodSegments;
        protected PlotView plotView;
        protected PlotModel plotModel;



        /// <summary>
        /// Only the minimum and maximum are read here: the lowest value becomes the y-axis floor in
        /// initYAxis.
        /// </summary>
        protected List<float> dataY;
        protected List<float> targetLinePointsFromModel;
        /// <summary>
        /// initXAxis takes the axis range from the earliest and latest dates, so the order of
        /// entries doesn't matter here.
        /// </summary>
        protected List<DateTime> dataX;

        /// <summary>
        /// Becomes the category axis labels, after one leading empty label.
        /// </summary>
        protected List<string> dataTitles;

        protected List<DateValue> chartPoints;
        protected List<TargetDateValue> targetChartPoints;

        protected List<LineAnnotation> lineAnnotations;
        protected List<LineAnnotation> targetLineAnnotations;
        protected List<RectangleAnnotation> rectAnnotations;

        protected DateTimeAxis xAxe;
        protected CategoryAxis xCategoryAxe;
        protected LinearAxis yAxe;

        /// <summary>
        /// Set by subclasses before initYAxis; the y-axis upper limits are derived from it.
        /// </summary>
        protected double yAbsoluteMax;
        protected int bigTextSize;
        protected int mediumTextSize;

        protected OxyColor oxfordBlueColor = OxyColor.FromRgb(11, 136, 172);
        protected OxyColor bronzeColor = OxyColor.FromRgb(165, 158, 135);
        protected OxyColor grayLightSuperColor = OxyColor.FromRgb(172, 170, 166);

        /// <summary>
        /// initEachSegment checks button i when this equals (ChartDataPeriod)i, while
        /// OnCheckedChanged maps 0, 1 and 2 to Week, Month and Year. The starting button matches
        /// the click mapping only if the enum values follow that order.
        /// </summary>
        protected ChartDataPeriod periodSelected = ChartDataPeriod.Month;

        protected abstract int GetRootViewId();

        protected abstract void InitViews(View rootView);

        protected abstract void ReloadChart(ChartDataPeriod period);       

        protected abstract string GetHeaderTitle();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(GetRootViewId(), container, false);
            // Read before InitViews because a subclass's InitViews may call InitHeader, which uses
            // both sizes.
            bigTextSize = Activity.Resources.GetInteger(Resource.Integer.stats_pointbar_bigtext_size);
            mediumTextSize = Activity.Resources.GetInteger(Resource.Integer.stats_pointbar_mediumtext_size);
            InitViews(rootView);
            return rootView;
        }

        /// <summary>
        /// Shows the header title block, sets the title text and gives the three value labels
        /// placeholder text and fonts, with the big size on the value label.
        /// </summary>
        protected virtual void InitHeader(View headerView)
        {
            headerView.FindViewById<FrameLayout>(Resource.Id.header_title).Visibility = ViewStates.Visible;
            TextView txt_header = headerView.FindViewById<TextView>(Resource.Id.header_text);
            txt_header.Text = GetHeaderTitle();
            txt_header.applyCustomFont(FontsUtil.BaufraDemibold, Activity.Resources.GetColor(Resource.Color.black), 0);
            txt_header.ApplyFontSize(Resource.Dimension.base20_text);
            // The using blocks dispose the managed wrappers of headerView and its three labels
            // when the block ends, so callers should not keep using the headerView reference they
            // passed in.
            using (ViewGroup chartPointsBar = (ViewGroup)headerView)
            using (var tvType = chartPointsBar.FindViewById<TextView>(Resource.Id.stats_point_bar_value_type_label))
            using (var tvTitle = chartPointsBar.FindViewById<TextView>(Resource.Id.stats_point_bar_value_units_label))
            using (var tvUnit = chartPointsBar.FindViewById<TextView>(Resource.Id.stats_point_bar_value))
            {
                tvType.Text = INVISIBLE_TEXT;
                tvType.applyCustomFont(FontsUtil.BaufraDemibold, Activity.Resources.GetColor(Resource.Color.black), mediumTextSize);
                tvTitle.Text = INVISIBLE_TEXT;
                tvTitle.applyCustomFont(FontsUtil.BaufraDemibold, Activity.Resources.GetColor(Resource.Color.gradient_start), mediumTextSize);
                tvUnit.Text = INVISIBLE_TEXT;
                tvUnit.applyCustomFont(FontsUtil.BaufraDemibold, Activity.Resources.GetColor(Resource.Color.black), bigTextSize);
            }
        }

        /// <summary>
        /// Clicks on views other than SegmentedControlButton are ignored. Every segment is
        /// unchecked before the clicked one is checked, so only one stays selected, and its
        /// position in periodSegments picks the period.
        /// </summary>
        public void OnClick(View v)
        {
            var segment = v as SegmentedControlButton;
            if (segment != null)
            {
                UncheckAllSegments();
                segment.Checked = true;
                var pos = periodSegments.IndexOfChild(segment);
                OnCheckedChanged(segment, pos);
            }
        }

        /// <summary>
        /// An index above 2 leaves periodSelected as it was, but ReloadChart still runs with that
        /// period.
        /// </summary>
        void OnCheckedChanged(SegmentedControlButton button, int index)
        {
            switch (index)
            {
                case 0:
                    FirebaseEventLogger.LogEvent(FirebaseEvent.StatisticsWeekSelected);
                    this.periodSelected = ChartDataPeriod.Week;
                    break;
                case 1:
                    FirebaseEventLogger.LogEvent(FirebaseEvent.StatisticsMonthSelected);
                    this.periodSelected = ChartDataPeriod.Month;
                    break;
                case 2:
                    FirebaseEventLogger.LogEvent(FirebaseEvent.StatisticsYearSelected);
                    this.periodSelected = ChartDataPeriod.Year;
                    break;
            }
            ReloadChart(periodSelected);
        }

        /// <summary>
        /// Must run before any click or UncheckAllSegments, since both use periodSegments.
        /// </summary>
        protected void InitSegmentBar(View rootView)
        {
            periodSegments = rootView.FindViewById<LinearLayout>(Resource.Id.segmented_group);
            for(var i = 0; i < periodSegments.ChildCount; i++)
            {
                initEachSegment(periodSegments.GetChildAt(i) as SegmentedControlButton, i);
            }
            // Lets weighted children take the size of the largest child.
            periodSegments.MeasureWithLargestChildEnabled = true;
        }

        /// <summary>
        /// Every child of periodSegments must be a SegmentedControlButton, since each cast result
        /// is used without a null check.
        /// </summary>
        private void UncheckAllSegments()
        {
            for (var i = 0; i < periodSegments.ChildCount; i++)
            {
                var segment = periodSegments.GetChildAt(i) as SegmentedControlButton;
                segment.Checked = false;
                Utils.Utils.RefreshSegmentText(segment);
            }
        }

        /// <summary>
        /// Children past index 2 keep their layout text but still get the listener, colours, font
        /// and checked state.
        /// </summary>
        private void initEachSegment(SegmentedControlButton child, int i)
        {
            switch (i)
            {
                case 0:
                    child.Text = Common.Time.Week.ToUpper();
                    break;
                case 1:
                    child.Text = Common.Time.Month.ToUpper();
                    break;
                case 2:
                    child.Text = Common.Time.Year.ToUpper();
                    break;
            }
            child.SetOnClickListener(this);
            Color activeColor = Resources.GetColor(Resource.Color.statistics_tabbar_background);
            Color inactiveColor = Resources.GetColor(Resource.Color.statistics_tabbar_textcolor);

            child.ColorText = inactiveColor;
            child.ColorBackground = activeColor;

            // InactiveButtonText is only set when the two resource colours differ; otherwise it
            // keeps the button's own value.
            if (inactiveColor != activeColor)
            {
                child.InactiveButtonText = activeColor;
            }

            child.applyCustomFont(FontsUtil.BaufraDemibold);
            child.setFontSize(Resources.GetInteger(Resource.Integer.stats_pointbar_mediumtext_size));
            // With the default Month period, the button at index 1 starts checked, provided
            // (ChartDataPeriod)1 is Month.
            child.Checked = periodSelected == (ChartDataPeriod)i;
        }

        /// <summary>
        /// Does nothing before InitSegmentBar has found the segment group.
        /// </summary>
        protected void SetSeekbarEnabled(bool enabled)
        {
            if (periodSegments != null)
            {
                periodSegments.Enabled = enabled;
            }
        }

        /// <summary>
        /// Builds a bottom date axis with transparent text and line, so dates are not drawn on it.
        /// It returns the latest date plus four hours as an axis value, or 0 when there are no
        /// dates. The return value is not applied to the axis here.
        /// </summary>
        protected double initXAxis()
        {
            xAxe = new DateTimeAxis();
            xAxe.Key = "Date";
            xAxe.Position = AxisPosition.Bottom;
            // Year charts label and step by month, week and month charts by day.
            xAxe.StringFormat = (periodSelected == ChartDataPeriod.Year) ? @"MMM" : "MMM,dd";
            xAxe.IntervalType = (periodSelected == ChartDataPeriod.Year)
                ? DateTimeIntervalType.Months
                : DateTimeIntervalType.Days;

            // A week with two or fewer dates would span too little for daily steps, so the axis
            // switches to hourly intervals.
            if (periodSelected == ChartDataPeriod.Week && dataX.Count <= 2)
            {
                xAxe.IntervalType = DateTimeIntervalType.Hours;
            }
            xAxe.IntervalLength = 80;
            xAxe.MinorStep = 1;
            xAxe.MinorTickSize = 0;
            xAxe.IsZoomEnabled = false;
            xAxe.IsPanEnabled = false;
            xAxe.MaximumPadding = 0;
            xAxe.MinimumPadding = 0;

            xAxe.TickStyle = TickStyle.None;
            xAxe.AxislineColor = OxyColors.Transparent;
            xAxe.TextColor = OxyColors.Transparent;
            xAxe.Font = FontsUtil.BaufraRegular.ToString();
            xAxe.PositionAtZeroCrossing = true;

            double absoluteMax = 0;
            if (dataX != null && dataX.Count > 0)
            {
                var minDate = dataX.Min();
                var maxDate = dataX.Max();
                // With distinct dates, the left limit is one day before the earliest date.
                if (dataX.Min() != dataX.Max() && dataX.Min() != DateTime.MinValue)
                {
                    //Смещаем чуть чуть на задний план. Что бы бары данных и точки оказались снаружи слева
                    xAxe.AbsoluteMinimum = DateTimeAxis.ToDouble(minDate.AddDays(-1));
                }
                else
                {
                    // With a single distinct date, or an earliest date of DateTime.MinValue, the
                    // left limit is one hour before that date. It is clamped to DateTime.MinValue
                    // when subtracting an hour would underflow.
                    var newMinDate = (dataX.Min() > DateTime.MinValue.AddHours(1) ? dataX.Min().AddHours(-1) : DateTime.MinValue);
                    xAxe.AbsoluteMinimum = DateTimeAxis.ToDouble(newMinDate);
                }
                absoluteMax = DateTimeAxis.ToDouble(maxDate.AddHours(4));
            }
            return absoluteMax;
        }

        /// <summary>
        /// dataTitles must be non-null. The empty first label together with Minimum = 1 keeps the
        /// axis from showing a blank leading category.
        /// </summary>
        protected void InitXCategoryAxis()
        {
            xCategoryAxe = new CategoryAxis();
            xCategoryAxe.Key = "Title";
            xCategoryAxe.MinorStep = 1;
            xCategoryAxe.Position = AxisPosition.Bottom;
            xCategoryAxe.IsZoomEnabled = false;
            xCategoryAxe.IsPanEnabled = false;
            xCategoryAxe.MaximumPadding = 0;
            xCategoryAxe.MinimumPadding = 0;

            xCategoryAxe.TickStyle = TickStyle.None;
            xCategoryAxe.AxislineColor = grayLightSuperColor;
            xCategoryAxe.TextColor = grayLightSuperColor;
            xCategoryAxe.PositionAtZeroCrossing = false;
            xCategoryAxe.Font = FontsUtil.BaufraRegular.ToString();
            xCategoryAxe.Minimum = 1;

            xCategoryAxe.Labels.Add("");
            foreach (var title in dataTitles)
            {
                xCategoryAxe.Labels.Add(title);
            }
        }

        /// <summary>
        /// The floor is the data minimum, so the view can't go below the lowest value. With no data
        /// the axis shows 0 to 1.1 and is capped at 1.2.
        /// </summary>
        protected void initYAxis()
        {
            yAxe = new LinearAxis();
            yAxe.Key = "Value";
            yAxe.Position = AxisPosition.Left;

            if (dataY != null && dataY.Count > 0)
            {
                yAxe.AbsoluteMinimum = dataY.Min();
                var drawedInterval = yAbsoluteMax - dataY.Min();
                // Example: min 10 and yAbsoluteMax 30 give interval 20, so AbsoluteMaximum = 30 +
                // 10 + 2 = 42, and Maximum is also 42. With min 10 and max 10.5, AbsoluteMaximum =
                // 10.5 + 1 + 0.05 = 11.55, while Maximum = 10.5 + 0.25 + 0.05 = 10.8.
                yAxe.AbsoluteMaximum = yAbsoluteMax + Math.Max(1, drawedInterval / 2) + (drawedInterval * 0.1d);
                // Maximum has no floor of 1 on the half-interval, so for narrow ranges it sits
                // below AbsoluteMaximum and leaves room to the cap.
                yAxe.Maximum = yAbsoluteMax + ((yAbsoluteMax - dataY.Min()) / 2) + (drawedInterval * 0.1d);
            }
            else
            {
                yAxe.AbsoluteMinimum = 0;
                yAxe.AbsoluteMaximum = 1.2f;
                yAxe.Maximum = 1.1f;
            }
            yAxe.IsZoomEnabled = false;
            yAxe.IsPanEnabled = false;
            yAxe.MajorGridlineStyle = OxyPlot.LineStyle.Solid;
            yAxe.MinorGridlineStyle = LineStyle.None;
            yAxe.TextColor = grayLightSuperColor;
            yAxe.ExtraGridlineColor = grayLightSuperColor;
            yAxe.MaximumPadding = 0.1f;
            yAxe.MinimumPadding = 0.1f;

            yAxe.TickStyle = TickStyle.None;
            yAxe.IsAxisVisible = true;
            yAxe.AxislineColor = OxyColors.Transparent;
            yAxe.AxisTickToLabelDistance = 0;

            yAxe.Font = FontsUtil.BaufraRegular.ToString();
        }

        /// <summary>
        /// Point type for subclasses. The date is a double rather than a DateTime, on the numeric
        /// scale used for axis values.
        /// </summary>
        protected class DateValue
        {
            /// <summary>
            /// X - date
            /// </summary>
            public double Date { get; set; }

            /// <summary>
            /// Y - value
            /// </summary>
            public float Value { get; set; }

            /// <summary>
            /// 0
            /// </summary>
            public float Zero { get; set; }
        }

        /// <summary>
        /// Point type for the target line, kept apart from DateValue and stored in
        /// targetChartPoints.
        /// </summary>
        protected class TargetDateValue
        {
            /// <summary>
            /// X - date
            /// </summary>
            public double TargetDate { get; set; }

            /// <summary>
            /// Y - value
            /// </summary>
            public float TargetValue { get; set; }
        }

    }
}
