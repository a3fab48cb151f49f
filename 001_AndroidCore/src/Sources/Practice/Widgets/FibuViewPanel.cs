/*
 * Hosts a FibuView with four category labels and a message line, and links them both ways. Tapping
 * label i activates petal i, and each active-petal change reported by the FibuView updates the
 * message and recolors the labels. Labels, DefaultColors and petal indices share one order:
 * spelling, grammar, meaning, word choice. UpdateLabels later replaces the plain label names with
 * names that carry percentages.
 */
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Statistics;
using Android.Core.Sources.Utils;
using Mobile.Core.Tools;
using Mobile.Tools;
using static Mobile.Tools.Localized;
using Color = Android.Graphics.Color;

namespace Android.Core.Sources.Practice.Widgets
{
    public class FibuViewPanel : FrameLayout
    {
        /// <summary>
        /// The last entry of each category's normal color list is the resting label color; index i
        /// pairs with labels[i].
        /// </summary>
        private readonly Color[] DefaultColors =
        {
            FeedbackColors.SpellingNormalColor.Last().ToAndroidColor(),
            FeedbackColors.GrammarNormalColor.Last().ToAndroidColor(),
            FeedbackColors.MeaningNormalColor.Last().ToAndroidColor(),
            FeedbackColors.WordChoiceNormalColor.Last().ToAndroidColor()
        };

        public FibuViewPanel(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.fibu_panel_frg, this, false);
            AddView(view);

            var fibu = view.FindViewById<FibuView>(Resource.Id.fibuControl);

            var text = view.FindViewById<TextView>(Resource.Id.feedback_message);
            // When the FibuView does not accept interaction, the message line starts hidden.
            if (!fibu.UserInteractionEnabled)
                text.Visibility = ViewStates.Gone;
            text.applyCustomFont(FontsUtil.BaufraDemibold);

            var labels = new TextView[] {
                view.FindViewById<TextView>(Resource.Id.labelSpelling),
                view.FindViewById<TextView>(Resource.Id.labelGrammar),
                view.FindViewById<TextView>(Resource.Id.labelMeaning),
                view.FindViewById<TextView>(Resource.Id.labelWordChoice)
            };
            labels[0].Text = Mobile.Tools.Localized.Statistics.Valmetra.Spelling;
            labels[1].Text = Mobile.Tools.Localized.Statistics.Valmetra.Grammar;
            labels[2].Text = Mobile.Tools.Localized.Statistics.Valmetra.Meaning;
            labels[3].Text = Mobile.Tools.Localized.Statistics.Valmetra.WordChoice;
            for (var i = 0; i < labels.Length; i++)
            {
                labels[i].applyCustomFont(FontsUtil.BaufraRegular);
                labels[i].SetTextColor(DefaultColors[i]);
                // Copy of i so each click handler keeps its own index; the shared loop variable
                // would equal 4 by the time a label is tapped.
                var index = i;
                labels[i].Click += (a, b) =>
                {
                    fibu.ActivatePetal(index);
                };
            }

            fibu.OnActiveChange += (message, textColorActive, index) =>
            {
                // A null or empty message hides the line instead of showing blank text.
                if (string.IsNullOrEmpty(message))
                    text.Visibility = ViewStates.Gone;
                else
                {
                    text.Text = message;
                    text.Visibility = ViewStates.Visible;
                }
                text.SetTextColor(textColorActive);

                // Only the label whose position equals index gets the active color, and the rest
                // go back to DefaultColors. An index outside 0 to 3 leaves all four at their
                // defaults.
                for (var i = 0; i < labels.Length; i++)
                {
                    var labelColor = i == index ? textColorActive : DefaultColors[i];
                    labels[i].SetTextColor(labelColor);
                }
            };
        }

        /// <summary>
        /// Call it for update levels after retry of feedback
        /// </summary>
        /// <param name="spellingPercent"></param>
        /// <param name="grammarPercent"></param>
        /// <param name="semanticPercent"></param>
        /// <param name="fluencyPercent"></param>
        public void UpdateLabels(int spellingPercent, int grammarPercent, int semanticPercent, int fluencyPercent)
        {
            // Each localized pattern receives its percent as the only format argument, for example
            // 75 for spelling. Label colors are left unchanged.
            FindViewById<TextView>(Resource.Id.labelSpelling).Text = string.Format(Mobile.Tools.Localized.Statistics.Valmetra.SpellingWithPercent, spellingPercent);
            FindViewById<TextView>(Resource.Id.labelGrammar).Text = string.Format(Mobile.Tools.Localized.Statistics.Valmetra.GrammarWithPercent, grammarPercent);
            FindViewById<TextView>(Resource.Id.labelMeaning).Text = string.Format(Mobile.Tools.Localized.Statistics.Valmetra.MeaningWithPercent, semanticPercent);
            FindViewById<TextView>(Resource.Id.labelWordChoice).Text = string.Format(Mobile.Tools.Localized.Statistics.Valmetra.WordChoiceWithPercent, fluencyPercent);
        }
    }
}
