/*
 * Runs the code-entry step of chat phone registration: the user types a verification code, it is
 * sent through the shared ChatInitializationViewModel, and on success a modal dialog hands control
 * to the view model's completion action. getInstance keeps the live view model in a field and also
 * writes the selected topic's model into the arguments bundle as JSON. OnCreate rebuilds a
 * ChatTypeViewModel from that JSON and assigns it to SelectedTopic, first creating a fresh view
 * model if the field is empty. The click handler checks the input, then connectivity, then shows a
 * progress dialog around the awaited confirmation call.
 */
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Widgets;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Mobile.Chat;
using MobileBackend.TeacherSupportApi;
using System;
using SolvoVia.Common;

namespace Android.Core.Sources.Screens.Chat
{
    public class ChatRegTelVerFrg : Fragment
    {
        #region UI Elements
        RegEditText mPhoneVerificationNumber;
        #endregion

        /// <summary>
        /// Created in OnCreateView; SetLoading shows it in the child fragment manager and dismisses
        /// it.
        /// </summary>
        ProgressDialogFrg mProgressDialogFrg;
        ChatInitializationViewModel mViewModel;
        /// <summary>
        /// Bundle key under which the selected topic's model JSON travels from getInstance to
        /// OnCreate.
        /// </summary>
        static readonly string MODEL_ID = "MODEL_ID";

        /// <summary>
        /// viewModel must have a non-null SelectedTopic, because its Model is serialized here; the
        /// same instance is also kept in the field for use while this fragment object lives.
        /// </summary>
        public static ChatRegTelVerFrg getInstance(ChatInitializationViewModel viewModel)
        {
            var frg = new ChatRegTelVerFrg
            {
                mViewModel = viewModel,
            };

            Bundle setdata = new Bundle();
            setdata.PutString(MODEL_ID, SolvoVia.Common.Json.SerializeSimple(viewModel.SelectedTopic.Model));

            frg.Arguments = setdata;
            return frg;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            // Whenever Arguments are present, SelectedTopic is replaced by a new ChatTypeViewModel
            // built from the JSON with a default IndexPath, even when mViewModel came from
            // getInstance.
            if (Arguments != null)
            {
                if (mViewModel == null) mViewModel = new ChatInitializationViewModel();
                var model = BundleJsonHelper.ExtractObjectOrHandleNull<SolvoVia.TeacherSupportApi.ChatTopic>(Arguments, MODEL_ID, this);
                var vm = new ChatTypeViewModel(model, new Mobile.Core.Tools.IndexPath());
                mViewModel.SelectedTopic = vm;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.lj_register_phone_ver_page, container, false);

            mProgressDialogFrg = new ProgressDialogFrg();

            #region Bind UI Elements
            mPhoneVerificationNumber = view.FindViewById<RegEditText>(Resource.Id.phone_verification_number);
            #endregion

            #region Localization
            mPhoneVerificationNumber.InitValidatableField(Mobile.Tools.Localized.German.Chat.Registration.InputField.Code);
            // Input is limited to digits in three ways: the phone input type, a length filter of 5
            // characters and a digits-only key listener, so after typing 12345 a sixth digit is
            // rejected.
            mPhoneVerificationNumber.mEditText.InputType = InputTypes.ClassPhone;
            var arrayfilters = new Android.Text.IInputFilter[1];
            arrayfilters[0] = new InputFilterLengthFilter(5);
            mPhoneVerificationNumber.mEditText.SetFilters(arrayfilters);
            mPhoneVerificationNumber.mEditText.KeyListener = (Android.Text.Method.DigitsKeyListener.GetInstance("0123456789"));

            view.FindViewById<TextView>(Resource.Id.description).Text = Mobile.Tools.Localized.German.Chat.Verification.Finish;
            var next = view.FindViewById<Button>(Resource.Id.verify_code_next);
            next.Text = Mobile.Tools.Localized.German.Button.Next;
            #endregion

            #region Bind Observers
            next.Click += async (sender, e) => 
            {
                // Only an empty field is rejected here; a code of 1 to 4 digits is still sent, and
                // the confirmation result decides whether it is valid.
                if (mPhoneVerificationNumber.mEditText.Text.Length < 1)
                {
                    new Android.Support.V7.App.AlertDialog.Builder(Context)
                    .SetTitle(Mobile.Tools.Localized.Common.Alert.Error)
                    .SetMessage(Mobile.Tools.Localized.German.Chat.Registration.ErrorMessages.CodeInvalid)
                    .SetPositiveButton(Mobile.Tools.Localized.German.Button.Ok, (a, b) => { })
                    .Create().Show();
                    return;
                }

                // Connectivity is checked before the progress dialog is shown, so this early
                // return leaves no dialog open.
                if (!Utils.Utils.HasNetworkConnection(Activity))
                {
                    Snackbar.Make(View, Mobile.Core.Tools.CommonResources.Message.CantConnect, Snackbar.LengthLong).Show();
                    return;
                }

                SetLoading(true);

                // Every result other than PhoneConfirmationResult.OK falls into the same
                // invalid-code alert below.
                var response = await mViewModel.ConfirmVerificationCode(mPhoneVerificationNumber.mEditText.Text);
                
                SetLoading(false);

                if (response == PhoneConfirmationResult.OK)
                {
                    var alert = new ChatModalDialog(Activity, ChatModalDialog.DialogState.RegisterSuccesss, Mobile.Tools.Localized.German.Chat.Alert.RegistrationSuccess);
                    // Initialization completes only when the user presses the positive button of
                    // the success dialog; InitializationCompletedAction receives this fragment as
                    // sender and null as its argument.
                    alert.SetPositiveButtonAction((a, b) => { mViewModel.InitializationCompletedAction(this, null);  });
                    alert.Show();

                }
                else
                {
                    new Android.Support.V7.App.AlertDialog.Builder(Context)
                    .SetTitle(Mobile.Tools.Localized.Common.Alert.Error)
                    .SetMessage(Mobile.Tools.Localized.German.Chat.Registration.ErrorMessages.CodeInvalid)
                    .SetPositiveButton(Mobile.Tools.Localized.German.Button.Ok, (a, b) => { }).Create().Show();
                }
            };
            #endregion

            return view;
        }

        private IChatCallback ChatCallback()
        {
            return ParentFragment as IChatCallback;
        }

        private void SetLoading(bool enabled)
        {
            if (enabled)
            {
                mProgressDialogFrg?.Show(this.ChildFragmentManager, Mobile.Tools.Localized.German.Loading);
            }
            else
            {
                mProgressDialogFrg?.Dismiss();
            }
        }
    }

}
