/*
 * Binds an outgoing text message into a recycled row. The date header appears only on the first
 * row of a section, and the spinner stays visible until the message is sent. SetupStatus sets the
 * light blue bubble, hides the retry and not-delivered views, and shows the time.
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
	public class OutgoingMessageViewHolder : RecyclerView.ViewHolder, IViewModelView<ChatMessageViewModel>
	{
		public OutgoingMessageViewHolder(View itemView) : base(itemView)
		{
		}

		public void Reload(ChatMessageViewModel viewModel)
		{
			ItemView.FindViewById<CardView>(Resource.Id.header_date_cardView).Visibility = viewModel.IndexPath.Row == 0 ? ViewStates.Visible : ViewStates.Gone;
			// Example: a message with IsSent false keeps the spinner visible, and it is hidden
			// once IsSent is true on the next bind.
			ItemView.FindViewById<ProgressBar>(Resource.Id.progressBar).Visibility = viewModel.IsSent ? ViewStates.Gone : ViewStates.Visible;

			ItemView.FindViewById<TextView>(Resource.Id.header_date_text).Text = viewModel.DayMonth;
			ItemView.FindViewById<TextView>(Resource.Id.outgoing_message_text).Text = viewModel.Text;

			SetupStatus(viewModel);
		}

		private void SetupStatus(ChatMessageViewModel viewModel)
		{
			var messageBackground = ItemView.FindViewById<LinearLayout>(Resource.Id.outgoing_message_background);
			var timeText = ItemView.FindViewById<TextView>(Resource.Id.outgoing_message_time_text);
			var retryIcon = ItemView.FindViewById<ImageView>(Resource.Id.outgoing_message_retry_icon);
			var retryText = ItemView.FindViewById<TextView>(Resource.Id.outgoing_message_retry_text);
			var notDeliveredText = ItemView.FindViewById<TextView>(Resource.Id.outgoing_message_not_delivered_text);

			// Fail and retry state is not supported by API. Just time
			var color = new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.chat_light_blue));
			messageBackground.SetBackgroundColor(color);
			// Both retry views are set to Gone and not-delivered copies that value, so the check
			// on retryText below always makes the time visible.
			retryIcon.Visibility = ViewStates.Gone;
			retryText.Visibility = ViewStates.Gone;
			notDeliveredText.Visibility = retryIcon.Visibility;
			timeText.Visibility = retryText.Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
			timeText.Text = viewModel.Time;
		}
	}
}
