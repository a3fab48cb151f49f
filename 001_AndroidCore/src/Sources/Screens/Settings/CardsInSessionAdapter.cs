/*
 * Lists the card-count choices from a CardsLimitViewModel the adapter creates itself, and marks
 * the current limit. Each row shows its count, or the dynamic-session text for zero or less. The
 * row equal to maxCardsLimit gets the light grey background. A tap stores that row's count as the
 * new limit and raises ItemClick.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Widget;

using Mobile.Core.ViewModel.Settings;
using Mobile.Tools;

using static Android.Core.Sources.Utils.FontsUtil;

namespace Android.Core.Sources.Screens.Settings
{
    class CardsInSessionAdapter : ArrayAdapter
    {
        readonly CardsLimitViewModel mViewModel;

        public CardsInSessionAdapter(Context context) : base(context, 0)
        {
            mViewModel = new CardsLimitViewModel();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A new row is inflated on each call, so each row gets a fresh click handler bound to
            // its position.
            var row = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.max_cards_in_session_row, parent, false);
            row.Clickable = true;

            var cardCountTv = row.FindViewById<TextView>(Resource.Id.cardCount);
            cardCountTv.applyCustomFont(BaufraDemibold);

            row.Click += (sender, e) => OnClick(position);
            int count = mViewModel.CardsCount[position];
            cardCountTv.Text = count > 0 ?  count.ToString() : Localized.Settings.DynamicSessionLength;

            // change background color if it's clicked (selected)
            var resId = mViewModel.maxCardsLimit == count ? Resource.Color.light_grey : Resource.Color.white ;
            row.SetBackgroundColor(row.Context.Resources.GetColor(resId));

            return row;
        }

        public override int Count
        {
            get
            {
                return mViewModel.CardsCount.Count;
            }
        }

        public EventHandler ItemClick {get;set;}

        /// <summary>
        /// An out-of-range position leaves the limit unchanged, but ItemClick is still raised.
        /// </summary>
        void OnClick(int position)
        {
            if (position >= 0 && position < mViewModel.CardsCount.Count)
            {
                int item = mViewModel.CardsCount[position];

                mViewModel.maxCardsLimit = item;
            }
            
            ItemClick?.Invoke(this, EventArgs.Empty);
        }
    }
}
