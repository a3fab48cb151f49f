/*
 * Hosts the chat flow as child fragments that take turns in one container, and implements
 * IChatCallback so each screen can ask for the next one. The first screen is the tutorial until it
 * has been shown, then the topic list. Two named back stack entries mark the action screen and the
 * phone registration screen, so the Pop methods can return past them in one step. Opening the
 * message screen first waits for chat setup while a progress dialog shows, and shows an error
 * dialog if setup fails.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Core.Sources.Screens.Chat;
using Android.Support.V4.App;
using SolvoVia.TeacherSupportApi;
using Mobile;
using Mobile.Chat;
using static Mobile.Tools.Localized;
using Android.Core.Sources.Base;

namespace Android.Core.Sources.Screens
{
    public class ChatMainFrg : Android.Support.V4.App.Fragment, IChatCallback
    {
        private string ChatActionsScreenId = "ChatActionsScreenId";
        /// <summary>
        /// Holds the back stack name of the phone registration entry; popping it inclusively lands
        /// on the screen that was shown before registration.
        /// </summary>
        private string ChatRegTelFrgScreenId = "ChatTopicsScreenId";
        private Base.ProgressDialogFrg mProgressDialogFrg;
        public override Boolean UserVisibleHint
        {
            get => base.UserVisibleHint;
            set
            {
                base.UserVisibleHint = value;
                // Forwards the visibility hint to the child fragments only after OnCreate has run,
                // and skips null entries in the fragment list.
                if (Initialized && ChildFragmentManager.Fragments != null)
                {
                    foreach (var childFragment in ChildFragmentManager.Fragments)
                    {
                        if (childFragment != null)
                        {
                            childFragment.UserVisibleHint = value;
                        }
                    }
                }
            }
        }

        private bool Initialized;

        /// <inheritdoc />
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Initialized = true;

            mProgressDialogFrg = new ProgressDialogFrg();
            // After a restore, the child manager brings back its own fragments, so adding a first
            // screen again would duplicate it.
            if (savedInstanceState != null && savedInstanceState.GetBoolean("Initialized", false))
            {
                return;
            }

            Android.Support.V4.App.Fragment mainFragment;
            if (ChatTutorialViewModel.IsTutorialShown)
            {
                mainFragment = ChatTopicFrg.getInstance();
            }
            else
            {
                mainFragment = new ChatTutorialFrg();
            }

            ChildFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, mainFragment).Commit();
        }

        /// <inheritdoc />
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.lj_chat_main_frg, container, false);
        }

        /// <inheritdoc />
        public override void OnSaveInstanceState(Bundle outState)
        {
            // Initialized is true once OnCreate has run, which tells the next OnCreate that the
            // children are being restored.
            outState.PutBoolean("Initialized", Initialized);
            base.OnSaveInstanceState(outState);
        }

        public void ShowTopicScreen()
        {
            // Unnamed back stack entries can only be undone by Back, or are cleared by the named
            // pops.
            this.ChildFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, ChatTopicFrg.getInstance()).AddToBackStack(null).Commit();
        }

        public void ShowPhoneRegistrationScreen(ChatInitializationViewModel viewModel)
        {
            this.ChildFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, ChatRegTelFrg.getInstance(viewModel)).AddToBackStack(ChatRegTelFrgScreenId).Commit();
        }

        public void ShowCodeVerificationScreen(ChatInitializationViewModel viewModel)
        {
            this.ChildFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, ChatRegTelVerFrg.getInstance(viewModel)).AddToBackStack(null).Commit();
        }

        public async void ShowChatMessageScreen(ChatInitializationViewModel viewModel)
        {
            SetLoading(true);
            // A null error means the chat is ready; otherwise it is the message shown to the user.
            var error = await ChatListManager.Instance.InitChat(viewModel.SelectedTopic.Model);
            SetLoading(false);

            if (error == null)
            {
                this.ChildFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, ChatFrg.getInstance(viewModel.SelectedTopic.Model)).AddToBackStack(null).Commit();
            }
            else
            {
                ShowError(error);
            }
        }

        public void ShowActionsScreen(ChatInitializationViewModel viewModel)
        {
            this.ChildFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_container, ChatCallOrChatFrg.getInstance(viewModel)).AddToBackStack(ChatActionsScreenId).Commit();
        }

        public void PopToChatActionsScreen()
        {
            // Inclusive also removes the named entry, so the action screen is closed and the
            // screen before it returns.
            this.ChildFragmentManager.PopBackStackImmediate(ChatActionsScreenId, (int)PopBackStackFlags.Inclusive);
        }

        public void PopToChatTopicsScreen()
        {
            this.ChildFragmentManager.PopBackStackImmediate(ChatRegTelFrgScreenId, (int)PopBackStackFlags.Inclusive);
        }

        private void SetLoading(bool enabled)
        {
            if (enabled)
            {
                // The localized loading text is passed as the dialog fragment's tag.
                mProgressDialogFrg?.Show(this.ChildFragmentManager, German.Loading);
            }
            else
            {
                mProgressDialogFrg?.Dismiss();
            }
        }

        private void ShowError(string aMessage)
        {
            new AlertDialog.Builder(this.Context)
                .SetTitle(Common.Alert.Error)
                .SetMessage(aMessage)
                .SetNegativeButton(German.Button.Ok, (a, b) => { })
                .Create()
                .Show();
        }
    }
}
