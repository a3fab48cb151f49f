// Stand-in for OxyPlot.Xamarin.Android: OxyPlot.Xamarin.Android.PlotView (the Android view showing an OxyPlot.PlotModel).
// Plain: it keeps the model it is given and draws nothing.
using Android.Content;
using Android.Util;
using Android.Views;
using OxyPlot;

namespace OxyPlot.Xamarin.Android
{
    public class PlotView : View
    {
        public PlotView(Context context) : base(context)
        {
        }

        public PlotView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public PlotView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public PlotModel Model { get; set; }
    }
}
