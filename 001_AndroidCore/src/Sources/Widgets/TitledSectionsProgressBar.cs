/*
 * A sectioned progress bar with a title for each half, inflated from a layout. SetProgress passes
 * both values to the inner SectionedProgressBar and writes each title as its base text plus the
 * value as a whole percentage, colored like its half of the bar. SetTitles only stores the base
 * texts, so new titles appear at the next SetProgress.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using static Mobile.Tools.Localized;

namespace Android.Core.Sources.Widgets
{

    public class TitledSectionsProgressBar : LinearLayout
    {

        private string mTextLeftBase;
        private string mTextRightBase;

        private SectionedProgressBar SectionedProgress { get; set; }
        private CustomFontTextView LeftText { get; set; }
        private CustomFontTextView RightText { get; set; }

        public TitledSectionsProgressBar(Context context) : base(context)
        {
            Init();
        }

        public TitledSectionsProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public TitledSectionsProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public TitledSectionsProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        private void Init()
        {
            Inflate(Context, Resource.Layout.section_progress_titled, this);
            SectionedProgress = FindViewById<SectionedProgressBar>(Resource.Id.progressbar);
            LeftText = FindViewById<CustomFontTextView>(Resource.Id.left_text);
            RightText = FindViewById<CustomFontTextView>(Resource.Id.right_text);

            // Default titles, which are not shown until SetProgress runs.
            SetTitles(Dictionary.LearnProgressTitleColon, Dictionary.ReviewProgressTitleColon);
        }

        public void SetTitles(string left, string right)
        {
            mTextLeftBase = left;
            mTextRightBase = right;
        }

        public void SetTitlesVisibility(bool visible)
        {
            var parent = (View)LeftText.Parent;
            // Hides the left title's parent view; Invisible keeps its space in the layout.
            parent.Visibility = visible ? ViewStates.Visible : ViewStates.Invisible;
        }

        public void SetProgress(double left, double right)
        {
            SectionedProgress.SetProgress(left, right);
            // The 0% format multiplies by 100 and rounds. Example: 0.456 shows as 46%.
            LeftText.Text = $"{mTextLeftBase} {left:0%}";
            RightText.Text = $"{mTextRightBase} {right:0%}";
            // The colors come from the inner bar, so the titles match whatever colors that bar was
            // given.
            LeftText.SetTextColor(SectionedProgress.ColorProgressLeft);
            RightText.SetTextColor(SectionedProgress.ColorProgressRight);
        }

    }
}
