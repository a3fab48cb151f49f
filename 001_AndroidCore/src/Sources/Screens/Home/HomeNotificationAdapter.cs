/*
 * Binds a list of notification view models to the rows of a ListView. The adapter keeps the same
 * list object the caller passes in, so Count follows whatever the caller adds or removes, after
 * which the caller calls NotifyDataSetChanged. Each row is a NotificationViewHolder that inflates
 * its layout once, can be reused through convertView, and is rebound by Reload. Button taps go
 * back to the caller: the positive button calls onAccept, every other button calls onDismiss, each
 * with the model currently bound to that row.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Mobile.Core.ViewModel.Home;
using Mobile.Interface;
using Android.Core.Sources.Utils;

namespace Android.Core.Sources.Screens.Home
{
    public class HomeNotificationAdapter : BaseAdapter
    {
        /// <summary>
        /// Shared with the caller, not copied; removals made by the caller show up here after
        /// NotifyDataSetChanged.
        /// </summary>
        private readonly List<UserNotificationViewModel> models;
        private readonly Context context;
        private readonly Action<UserNotificationViewModel> onDismiss;
        private readonly Action<UserNotificationViewModel> onAccept;

        public HomeNotificationAdapter(Context context, List<UserNotificationViewModel> models, Action<UserNotificationViewModel> onDismiss, Action<UserNotificationViewModel> onAccept)
        {
            this.models = models;
            this.context = context;
            this.onDismiss = onDismiss;
            this.onAccept = onAccept;
        }

        #region implemented abstract members of BaseAdapter

        /// <summary>
        /// Rows are bound by position straight from models, so no item object is reported here.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        /// <summary>
        /// Every row reports id 0.
        /// </summary>
        public override long GetItemId(int position)
        {
            return 0;
        }

        public override int Count
        {
            get
            {
                // A null list counts as empty, so the ListView then shows no rows.
                return models?.Count ?? 0;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled view is reused only if it is a NotificationViewHolder; otherwise a new
            // row is built with this adapter's callbacks.
            var view = (convertView as NotificationViewHolder) ?? new NotificationViewHolder(context, onDismiss, onAccept);
            // Position must be within models; rebinding replaces the row's model, so later clicks
            // on a recycled row report the new item.
            view?.Reload(this.models[position]);
            return view;
        }

        /// <summary>
        /// Row view that holds its own child views: they are looked up once in the constructor and
        /// kept in readonly fields, so Reload only rebinds data.
        /// </summary>
        public class NotificationViewHolder : LinearLayout, IViewModelView<UserNotificationViewModel>
        {
            private UserNotificationViewModel model;
            private readonly TextView TitleTextView;
            private readonly TextView BodyTextView;
            private readonly ImageView CloseButton;
            private readonly Button OKButton;
            private readonly Button PositiveButton;
            private readonly Button NegativeButton;
            private readonly LinearLayout ButtonsContainer;
            private readonly Context context;
            private readonly Action<UserNotificationViewModel> onDismiss;
            private readonly Action<UserNotificationViewModel> onAccept;

            public NotificationViewHolder(Context context, Action<UserNotificationViewModel> onDismiss, Action<UserNotificationViewModel> onAccept) : base(context)
            {
                this.context = context;
                this.onDismiss = onDismiss;
                this.onAccept = onAccept;

                // Attaches the row layout to this LinearLayout, so the FindViewById calls below
                // search the inflated children.
                LayoutInflater.From(context).Inflate(Resource.Layout.home_notification_row, this, true);

                TitleTextView = FindViewById<TextView>(Resource.Id.title_text_view);
                BodyTextView = FindViewById<TextView>(Resource.Id.body_text_view);

                CloseButton = FindViewById<ImageView>(Resource.Id.close_button);

                OKButton = FindViewById<Button>(Resource.Id.ok_button);

                PositiveButton = FindViewById<Button>(Resource.Id.positive_button);
                NegativeButton = FindViewById<Button>(Resource.Id.negative_button);
                ButtonsContainer = FindViewById<LinearLayout>(Resource.Id.buttons_container);

                TitleTextView.applyCustomFont(FontsUtil.BaufraDemibold);
                BodyTextView.applyCustomFont(FontsUtil.BaufraRegular);
                PositiveButton.applyCustomFont(FontsUtil.BaufraDemibold);
                NegativeButton.applyCustomFont(FontsUtil.BaufraDemibold);
                OKButton.applyCustomFont(FontsUtil.BaufraDemibold);
            }

            public void Reload(UserNotificationViewModel model) {
                this.model = model;
                TitleTextView.Text = model.Model.title;
                // The description is parsed as HTML, and LinkMovementMethod lets the links in it
                // be tapped.
                BodyTextView.TextFormatted = Html.FromHtml(model.Model.description);
                BodyTextView.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

                CloseButton.Visibility = this.model.ShowCloseButton ? ViewStates.Visible : ViewStates.Gone;
                // Removing before adding keeps one handler per button when a recycled row is
                // reloaded; without it each Reload would add another and a single tap would fire
                // the callback several times.
                CloseButton.Click -= OnButtonClick;
                CloseButton.Click += OnButtonClick;

                PositiveButton.Text = model.PositiveButtonTitle();
                PositiveButton.Click -= OnButtonClick;
                PositiveButton.Click += OnButtonClick;

                NegativeButton.Text = model.NegativeButtonTitle();
                NegativeButton.Click -= OnButtonClick;
                NegativeButton.Click += OnButtonClick;

                // Info notifications show only the OK button and every other type shows the
                // positive and negative pair; for example Type Info gives container Gone and OK
                // Visible.
                ButtonsContainer.Visibility = model.Type() == UserNotificationViewModel.NotificationType.Info ? ViewStates.Gone : ViewStates.Visible;

                OKButton.Text = model.OkButtonTitle();
                OKButton.Visibility = model.Type() == UserNotificationViewModel.NotificationType.Info ? ViewStates.Visible : ViewStates.Gone;
                OKButton.Click -= OnButtonClick;
                OKButton.Click += OnButtonClick;
            }

            /// <summary>
            /// One handler serves all four buttons, told apart by sender: only PositiveButton
            /// accepts, so the close, negative and OK buttons all dismiss.
            /// </summary>
            private void OnButtonClick(System.Object sender, EventArgs e)
            {
                if (sender == PositiveButton)
                {
                    onAccept?.Invoke(model);
                }
                else
                {
                    onDismiss?.Invoke(model);
                }
            }
        }
        #endregion
    }
}
