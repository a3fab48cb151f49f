/*
 * Shows the user's notifications in a list under a title bar whose close button pops the screen.
 * OnCreate inflates the layout and waits for app initialization. It then awaits the view model's
 * fetch before building the title bar and list, so the list is built from fetched data. The
 * adapter shares the view model's Models list and calls back OnDismiss or OnAccept. A dismissal
 * removes the notification through its model, disables the list, slides the row out when a child
 * view exists at that index, then drops it from Models and re-enables the list.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Core.Sources.Screens.Registration;
using Android.Core.Sources.Utils;
using Mobile.Core.ViewModel.Home;

namespace Android.Core.Sources.Screens.Home
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class HomeNotificationActivity : InitializerActivity
    {
        /// <summary>
        /// Source of the notification list; its Models list object is handed to the adapter, so
        /// removing an entry here changes what the list shows once the adapter is notified.
        /// </summary>
        private UserNotificationsViewModel viewModel;
        private ViewGroup rootView;
        private ListView listView;
        private HomeNotificationAdapter adapter;

        public HomeNotificationActivity()
        {
            viewModel = new UserNotificationsViewModel();
        }

        public HomeNotificationActivity(UserNotificationsViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        protected async override void OnCreate(Bundle savedInstanceState)
        {
            // Passing null to the base means no saved state is restored on recreation, so the
            // screen rebuilds from a fresh fetch.
            savedInstanceState = null;
            base.OnCreate(savedInstanceState);
            
            SetContentView(Resource.Layout.home_notification_act);
            await Main.InitializeIfNeeded();
            HideNavigationBar();
            rootView = FindViewById<ViewGroup>(Resource.Id.container);
            // Awaited before InitList so the adapter is built with the fetched Models rather than
            // an unfilled list.
            await viewModel.FetchAsync();
            InitTopNavagationView();
            InitList();
        }

        private void InitTopNavagationView()
        {
            var title = FindViewById<TextView>(Resource.Id.title_text_view);
            title.Text = "Notifications";
            title.applyCustomFont(FontsUtil.BaufraRegular);
            var closeButton = FindViewById<ImageView>(Resource.Id.close_button);
            // Closing pops this screen without touching the notifications.
            closeButton.Click += (sender, e) => Pop();
        }

        private void InitList() 
        {
            listView = FindViewById<ListView>(Resource.Id.list);
            adapter = new HomeNotificationAdapter(this, viewModel.Models, OnDismiss, OnAccept);
            listView.Adapter = adapter;
            adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Length in milliseconds of the slide-out animation played when a row is dismissed.
        /// </summary>
        readonly long animDuration = 100;

        /// <summary>
        /// Final step of a dismissal: removing the model shrinks the adapter's Count, the redraw
        /// drops the row, and the list disabled in OnDismiss takes taps again.
        /// </summary>
        private void RemoveItem(UserNotificationViewModel model) 
        {
            viewModel.Models.Remove(model);
            adapter.NotifyDataSetChanged();
            listView.Enabled = true;
        }
        
        private void OnDismiss(UserNotificationViewModel model)
        {
            model.Model.Remove();
            // Taps on the list are blocked until RemoveItem re-enables it.
            listView.Enabled = false;
            var index = viewModel.Models.IndexOf(model);

            // A model that is not in Models has no row to remove.
            if (index < 0)
            {
                return;
            }

            // GetChildAt counts the ListView's current child views; null means there is no child
            // at that index, so the model is removed at once without animation.
            var item = listView.GetChildAt(index);

            if (item != null)
            {
                Android.Views.Animations.Animation animation = Android.Views.Animations.AnimationUtils.LoadAnimation(this, Resource.Animation.slide_out_to_right);
                animation.Duration = animDuration;
                listView.GetChildAt(index).StartAnimation(animation);
                // Removal waits for the animation to end, so the row finishes sliding before the
                // data changes under it.
                animation.AnimationEnd += (sender, e) =>
                {
                    RemoveItem(model);
                };
            }
            else
            {   
                RemoveItem(model);
            }
        }

        /// <summary>
        /// The dismissal runs first, so the notification is removed whatever its type; only
        /// Register notifications then open registration, with the StartedFromSettings extra set to
        /// true.
        /// </summary>
        private void OnAccept(UserNotificationViewModel model)
        {
            OnDismiss(model);
            if (model.Type() == UserNotificationViewModel.NotificationType.Register)
            {
                var intent = new Intent(this, typeof(RegistrationActivity));
                intent.PutExtra("StartedFromSettings", true);
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Resource id of the root container, returned when the base asks for the dictionary
        /// container.
        /// </summary>
        protected override int GetContainerForDictionaryId()
        {
            return Resource.Id.root;
        }

        protected override ViewGroup GetRootViewGroup(Android.Support.V4.App.Fragment currFrg = null)
        {
            return rootView;
        }
    }
}
