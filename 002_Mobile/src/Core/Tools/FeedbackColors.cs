/*
 * Fixed colour palettes for four feedback categories: spelling, grammar, word choice and meaning.
 * Each category has a three-entry normal list, a four-entry light list, a three-entry dark list
 * and a single dashed light colour. Each colour is built from three numeric components. The fields
 * are public, static and not readonly, and the lists are mutable, so any change made through them
 * is seen by every reader.
 */
using Mobile.Tools;

namespace Mobile.Core.Tools
{
    public static class FeedbackColors
    {
		/// <summary>
		/// In every normal list all three components rise from entry to entry, e.g. 31,86,16 then
		/// 62,154,32 then 120,193,75.
		/// </summary>
		public static System.Collections.Generic.List<Color>  SpellingNormalColor = new System.Collections.Generic.List<Color> {new Color(31, 86, 16),   new Color(62,154,32),  new Color(120, 193, 75)};
        /// <summary>
        /// The light lists carry a fourth entry; for spelling it is 78,171,40, which does not
        /// appear in the normal list.
        /// </summary>
        public static System.Collections.Generic.List<Color>  SpellingLightColor = new System.Collections.Generic.List<Color> {new Color(86, 148, 53),new Color(126, 198, 88), new Color(175, 222, 138), new Color(78, 171, 40)};
		public static System.Collections.Generic.List<Color>  SpellingDarkColor = new System.Collections.Generic.List<Color>{new Color(23, 48, 44),  new Color(44, 67, 36), new Color(69, 88, 58)};
		/// <summary>
		/// The single dashed colours stand apart from the lists; for spelling it is 196,222,175.
		/// </summary>
		public static Color SpellingDashedLightColor = new Color(196, 222, 175);

		public static System.Collections.Generic.List<Color> GrammarNormalColor = new System.Collections.Generic.List<Color> {new Color(204, 80, 21),   new Color(226, 148, 43), new Color(235, 181, 68)};
		/// <summary>
		/// Here the fourth light entry repeats the third normal grammar colour, 235,181,68.
		/// </summary>
		public static System.Collections.Generic.List<Color>  GrammarLightColor = new System.Collections.Generic.List<Color> {new Color(228, 143,66), new Color(240,194,105), new Color(245, 215, 132),new Color(235,181,68)};
		public static System.Collections.Generic.List<Color>  GrammarDarkColor = new System.Collections.Generic.List<Color>{new Color(78, 48, 34),  new Color(96,77,50), new Color(105,91,63)};
		public static Color GrammarDashedLightColor = new Color(245, 233, 200);

		public static System.Collections.Generic.List<Color> WordChoiceNormalColor = new System.Collections.Generic.List<Color> {new Color(1, 56, 144),   new Color(1, 111, 192),    new Color(1, 155, 212)};
		/// <summary>
		/// The fourth word-choice light entry, 1,88,179, does not appear in its normal list.
		/// </summary>
		public static System.Collections.Generic.List<Color> WordChoiceLightColor = new System.Collections.Generic.List<Color> { new Color( 4, 117, 190), new Color( 4, 166, 220),new Color( 4, 197, 232),new Color( 1, 88, 179)};
		public static System.Collections.Generic.List<Color> WordChoiceDarkColor = new System.Collections.Generic.List<Color>{new Color(13, 26, 48), new Color( 22, 49, 70), new Color(29, 67, 82)};
		public static Color WordChoiceDashedLightColor = new Color(127, 198, 221);

		public static System.Collections.Generic.List<Color>  MeaningNormalColor = new System.Collections.Generic.List<Color>  {new Color(171, 25, 52),  new Color(216, 61, 79), new Color(250, 84, 96)};
		/// <summary>
		/// As with grammar, the fourth light entry repeats the third normal colour, 250,84,96.
		/// </summary>
		public static System.Collections.Generic.List<Color>  MeaningLightColor = new System.Collections.Generic.List<Color> {new Color(209, 74, 115),new Color(235, 125, 142), new Color(252, 146, 156),  new Color(250, 84, 96)};
		public static System.Collections.Generic.List<Color>  MeaningDarkColor = new System.Collections.Generic.List<Color>{new Color(61, 27, 38),  new Color(81, 42, 47),new Color(96, 55, 58)};
		public static Color MeaningDashedLightColor = new Color(252, 202, 206);


    }
}
