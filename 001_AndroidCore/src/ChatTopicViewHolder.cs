/*
 * Binds one chat topic cell in a recycler list to its view model and forwards taps on the cell's
 * background to a handler supplied by the owner, together with that view model.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Mobile.Chat;
using Mobile.Interface;

namespace Android.Core
{
    public class ChatTopicViewHolder : RecyclerView.ViewHolder, IViewModelView<ChatTypeViewModel>
    {
        /// <summary>
        /// Set by the owner; while it is null, taps do nothing.
        /// </summary>
        public EventHandler<ChatTypeViewModel> clickHandler;
        /// <summary>
        /// Remembers the handler last attached to bg_layout so Reload can detach it.
        /// </summary>
        private EventHandler bgClick;

        public ChatTopicViewHolder(View itemView)
            : base(itemView)
        {

        }

        /// <summary>
        /// Each call replaces the Click handler on bg_layout, so a holder that is bound again fires
        /// clickHandler only for the current binding.
        /// </summary>
        public void Reload(ChatTypeViewModel viewModel)
        {
                // Fills ImageAndroid from the subject value before it is read below.
                viewModel.InitializeImage();
                    
                ItemView.FindViewById<ImageView>(Resource.Id.image).SetImageResource(viewModel.ImageAndroid);
                ItemView.FindViewById<TextView>(Resource.Id.title).Text = viewModel.Text;
                // Disabled topics are shown at 40% opacity, but their taps are still forwarded.
                ItemView.Alpha = viewModel.IsEnabled ? 1 : 0.4f;

                var bgLayout = ItemView.FindViewById<LinearLayout>(Resource.Id.bg_layout);
                if (bgClick != null)
                    bgLayout.Click -= bgClick;
                bgClick = (sender, e) =>
                {
                    if (clickHandler != null)
                        clickHandler(this, viewModel);
                };
                bgLayout.Click += bgClick;
        }
    }
}
