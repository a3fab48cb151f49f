/*
 * Horizontal row of star images built from three counts measured in half stars: earned, used and
 * maximum. Each init call clears the row, then adds filled stars for earned units, empty stars for
 * what is left, and finally used stars. setStars stores new counts and rebuilds the row. With the
 * defaults (14, 0, 0) the row shows seven empty stars.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Orientation = Android.Widget.Orientation;

namespace Android.Core.Sources.Practice.Widgets
{
    public class StarsWidget : LinearLayout
    {
        private int maxStarsCount = 14;
        private int earnedStarsCount = 0;
        private int usedStarsCount = 0;

        /// <summary>
        /// The JNI handle constructor does not build any stars; the row stays empty until setStars
        /// is called.
        /// </summary>
        protected StarsWidget(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public StarsWidget(Context context) : base(context)
        {
            init();
        }

        public StarsWidget(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            init();
        }

        public StarsWidget(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            init();
        }

        public StarsWidget(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            init();
        }

        public void setStars(int used, int earned, int max)
        {
            usedStarsCount = used;
            earnedStarsCount = earned;
            maxStarsCount = max;
            init();
        }

        void init()
        {
            Orientation = Orientation.Horizontal;
            this.RemoveAllViews();

            // Two earned halves make one filled star; an odd half is handled below.
            int earnedStars = earnedStarsCount / 2;
            int unusedStars = earnedStarsCount % 2;
            // Half-star units neither earned nor used; for used 4, earned 5 and max 14 this is 5.
            int emptyStars = maxStarsCount - earnedStarsCount - usedStarsCount;

            for (int i = 0; i < earnedStars; i++)
            {
                this.AddView(createStar(eStarType.FILLED));
            }

            if (unusedStars == 1)
            {
                // The odd earned half takes one empty unit to complete its star when one is free;
                // in the example this leaves 4 empty units.
                if (emptyStars > 0)
                {
                    this.AddView(createStar(eStarType.FILLED_HALF_UNUSED));
                    emptyStars--;
                }
                else
                {
                    this.AddView(createStar(eStarType.FILLED_HALF));
                }
            }

            int earnedEmptyStars = emptyStars / 2;
            int unusedEmptyStars = emptyStars % 2;
            int usedStars = usedStarsCount;

            for (int i = 0; i < earnedEmptyStars; i++)
            {
                this.AddView(createStar(eStarType.EMPTY));
            }

            // An odd empty unit is shown as a half star and counts one used unit toward that same
            // star, so the used stars below drop by one unit.
            if (unusedEmptyStars == 1)
            {
                this.AddView(createStar(eStarType.EMPTY_HALF));
                usedStars--;
            }

            // Used units are drawn in pairs; the example ends with 2 filled, 1 half-filled, 2
            // empty and 2 used stars.
            for (int i = 0; i < usedStars / 2; i++)
            {
                this.AddView(createStar(eStarType.USED));
            }
        }

        View createStar(eStarType type)
        {
            ImageView star = new ImageView(Context);
            switch (type)
            {
                case eStarType.EMPTY:
                    star.SetImageResource(Resource.Drawable.star);
                    break;
                case eStarType.EMPTY_HALF:
                    star.SetImageResource(Resource.Drawable.star_half);
                    break;
                case eStarType.FILLED:
                    star.SetImageResource(Resource.Drawable.star_filled);
                    break;
                case eStarType.FILLED_HALF:
                    star.SetImageResource(Resource.Drawable.star_half_filled);
                    break;
                case eStarType.FILLED_HALF_UNUSED:
                    star.SetImageResource(Resource.Drawable.star_half_filled_unused);
                    break;
                case eStarType.USED:
                    star.SetImageResource(Resource.Drawable.star_used);
                    break;
            }
            return star;
        }
    }
}
