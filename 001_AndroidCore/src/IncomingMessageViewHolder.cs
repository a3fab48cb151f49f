/*
 * Binds an incoming text message into a recycled row: the date header appears only on the first
 * row of a section, followed by the text, the time and a light gray bubble.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Mobile.Interface;
using Mobile.ViewModel;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Android.Support.V4.Content;

namespace Android.Core
{
	public class IncomingMessageViewHolder : RecyclerView.ViewHolder, IViewModelView<ChatMessageViewModel>
	{
		public IncomingMessageViewHolder(View itemView) : base(itemView)
		{
		}

		public void Reload(ChatMessageViewModel viewModel)
		{
			ItemView.FindViewById<CardView>(Resource.Id.in_header_date_cardView).Visibility = viewModel.IndexPath.Row == 0 ? ViewStates.Visible : ViewStates.Gone;

			ItemView.FindViewById<TextView>(Resource.Id.in_header_date_text).Text = viewModel.DayMonth;
			ItemView.FindViewById<TextView>(Resource.Id.incoming_message_text).Text = viewModel.Text;
			ItemView.FindViewById<TextView>(Resource.Id.incoming_message_time_text).Text = viewModel.Time;

			// The background is set on every bind, so a recycled holder always gets the incoming
			// color.
			var messageBackground = ItemView.FindViewById<LinearLayout>(Resource.Id.incoming_message_background);
			var color = new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.chat_light_gray));
			messageBackground.SetBackgroundColor(color);
		}
	}
}
