/*
 * Feeds a list of titled images to a grid. For each position it builds an ImageDistractorsCell
 * that shows the item's image file and its headword. Each cell is half the parent's width and half
 * its height, less the padding, so two cells fit across and two fit down.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using static SolvoVia.CoreFeedbackApi;
using Android.Core.Sources.Utils;
using Android.Support.V4.App;
using static Android.Views.ViewGroup;

namespace Android.Core.Sources.Practice.Widgets
{
    public class ImageDistractionsGridViewAdapter : BaseAdapter
    {
        private readonly Context context;
        private List<PictureMultipleChoiceExercise.TitledImage> source;
        private readonly int standartPadding = 8;
        private bool singleWord;

        public ImageDistractionsGridViewAdapter(Context context, List<PictureMultipleChoiceExercise.TitledImage> source, bool singleWord)
        {
            this.context = context;
            this.source = source;
            this.singleWord = singleWord;
        }

        public override int Count => source.Count;

        /// <summary>
        /// Items are not exposed through GetItem or GetItemId. GetView reads the list directly by
        /// position.
        /// </summary>
        public override Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        /// <summary>
        /// Builds a fresh cell on every call and does not reuse convertView, so each cell starts in
        /// the neutral colours and reloads its image. Example: a 400 by 600 parent gives cells of
        /// (400-8)/2 = 196 by (600-8)/2 = 296 pixels, using integer division.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ImageDistractorsCell cell = new ImageDistractorsCell(context);
            cell.SetImageDistractorStartColor();
            cell.LayoutParameters = new AbsListView.LayoutParams((parent.Width - standartPadding)/ 2, (parent.Height - standartPadding)/2);
            cell.SetImage(source[position].imageFileName);
            cell.Text = source[position].headword;
            // SingleWord only matters later, when a colour change calls
            // SetInfoButtonVisibility(true).
            cell.SingleWord = singleWord;
            return cell;
        }

    }
}
