/*
 * Collects a country and phone number for chat registration, then requests a verification code
 * before moving on to the code verification screen. getInstance hands the view model over directly
 * and also stores the selected topic as JSON in the arguments, so OnCreate can rebuild the view
 * model when only the arguments are present. OnCreateView wires the fields, the country popup and
 * the Next button. Next stays disabled until a country is chosen and the phone text has at least
 * seven characters. OnResume refills both fields from the view model when the screen is shown
 * again.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Text;
using Android.Support.V7.Widget;
using Android.Text.Method;
using static Mobile.Tools.Localized;
using Android.Text.Style;
using Android.Content;
using Android.Views.InputMethods;
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils;
using Android.Support.V4.App;
using Android.Core.Sources.Widgets;
using Android.Support.Design.Widget;
using Mobile.Chat;
using Mobile.Tools;
using SolvoVia.TeacherSupportApi;

namespace Android.Core.Sources.Screens.Chat
{
    public class ChatRegTelFrg : Fragment
    {
        /// <summary>
        /// Bundle key for the selected topic's model, serialized as JSON by getInstance and read
        /// back in OnCreate.
        /// </summary>
        private static readonly string MODEL_ID = "MODEL_ID";

        private RegEditText mPhoneTextField;
        private RegEditText mCountryTextField;

        private Android.Widget.Button mNextButton;
        private ProgressDialogFrg mProgressDialogFrg;

        private ChatInitializationViewModel mViewModel;

        /// <summary>
        /// The view model is kept in a field and its topic is copied into Arguments, because the
        /// framework restores Arguments but not fields when it recreates a fragment.
        /// </summary>
        public static ChatRegTelFrg getInstance(ChatInitializationViewModel viewModel)
        {
            ChatRegTelFrg fragment = new ChatRegTelFrg() { mViewModel = viewModel };
            Bundle bundle = new Bundle();
            bundle.PutString(MODEL_ID, SolvoVia.Common.Json.SerializeSimple(viewModel.SelectedTopic.Model));
            fragment.Arguments = bundle;
            return fragment;
        }

        /// <summary>
        /// Hides the keyboard whenever the fragment stops being user-visible; the null checks skip
        /// this before the view exists or while detached from an activity.
        /// </summary>
        public override bool UserVisibleHint {
            get { return base.UserVisibleHint; }
            set
            {
                base.UserVisibleHint = value;
                if (!value && mPhoneTextField != null && Activity != null)
                {
                    HideKeyboardForView(mPhoneTextField.mEditText);
                }
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (Arguments != null)
            {
                // Keeps a view model passed in by getInstance and creates one only when the field
                // is empty, but SelectedTopic is replaced in either case with the topic decoded
                // from Arguments.
                if (mViewModel == null)
                {
                    mViewModel = new ChatInitializationViewModel();
                }
                ChatTypeViewModel model = new ChatTypeViewModel(BundleJsonHelper.ExtractObjectOrHandleNull<ChatTopic>(Arguments, MODEL_ID, this, false), default(Mobile.Core.Tools.IndexPath));
                mViewModel.SelectedTopic = model;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.lj_register_phone_page, container, false);
            mProgressDialogFrg = new ProgressDialogFrg();

            mCountryTextField = view.FindViewById<RegEditText>(Resource.Id.country);
            mPhoneTextField = view.FindViewById<RegEditText>(Resource.Id.phone_number);
            mNextButton = view.FindViewById<Android.Widget.Button>(Resource.Id.register_phone_next);
            TextView firstDescription = view.FindViewById<TextView>(Resource.Id.description);
            TextView description1 = view.FindViewById<TextView>(Resource.Id.description1);
            TextView description2 = view.FindViewById<TextView>(Resource.Id.description2);
            TextView description3 = view.FindViewById<TextView>(Resource.Id.description3);

            // disable keyboard
            mCountryTextField.mEditText.InputType = Android.Text.InputTypes.TextFlagNoSuggestions;

            firstDescription.Text = German.Chat.Verification.EnterPhone;
            mPhoneTextField.InitValidatableField(German.Chat.Registration.InputField.Phone);
            mPhoneTextField.mEditText.InputType = InputTypes.ClassPhone;
            mPhoneTextField.mEditText.SetImeActionLabel(German.Button.Next, ImeAction.Next);
            mPhoneTextField.mEditText.ImeOptions = ImeAction.Next;
            // Keyboard Next hides the keyboard, then clicks the country field if no valid country
            // is set yet, and otherwise runs the same handler as the Next button.
            mPhoneTextField.mEditText.EditorAction += (sender, args) =>
            {
                if (args.ActionId == ImeAction.Next)
                {
                    HideKeyboardForView(mPhoneTextField.mEditText);
                    if (!mCountryTextField.IsValid)
                    {
                        mCountryTextField.PerformClick();
                    }
                    else
                    {
                        OnNextClick(sender, args);
                    }
                }
                // Handled is set for every editor action, not only Next, so the default IME
                // handling never runs for this field.
                args.Handled = true;
            };
            // Only digits and the plus sign can be typed, so spaces, dashes and brackets are
            // rejected.
            mPhoneTextField.mEditText.KeyListener = DigitsKeyListener.GetInstance("0123456789+");
            // Re-checks the Next button on every text change.
            mPhoneTextField.mEditText.TextChanged += (sender, e) => UpdateNextButtonState();

            view.FindViewById<TextView>(Resource.Id.phone_explanation).Text = German.Chat.Registration.InputField.PhoneExplanation;
            description1.Text = German.Chat.Verification.Explanation;
            description2.Text = German.Chat.Verification.ExplanationCountry;
            description3.Text = German.Chat.Verification.ExplanationSecurity;

            mNextButton.Text = German.Button.Next;
            mNextButton.Click += OnNextClick;

            InitCountry();
            // Sets the initial button state. Next starts enabled only if the view model already
            // holds a country and the field already has seven or more characters.
            UpdateNextButtonState();
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            //if we restore this view after backward step
            if (mViewModel.SelectedCountry != null)
            {
                mCountryTextField.SetText(mViewModel.SelectedCountry.countryName);
            }

            if (mViewModel.UserPhone != null)
            {
                mPhoneTextField.SetText(mViewModel.UserPhone);
            }
        }

        private async void OnNextClick(object sender, EventArgs args)
        {
            if (!Utils.Utils.HasNetworkConnection(Activity))
            {
                Snackbar.Make(View, Mobile.Core.Tools.CommonResources.Message.CantConnect, Snackbar.LengthLong).Show();
                return;
            }

            // The phone is stored before the request, so OnResume can restore it even if sending
            // the code fails.
            mViewModel.UserPhone = mPhoneTextField.mEditText.Text;

            SetLoading(true);
            // A null result counts as failure. The alert then shows the view model's ErrorMessage,
            // or a generic message when none is set.
            PhoneConfirmationRequest result = await mViewModel.SendVerificationCode(mPhoneTextField.mEditText.Text);
            SetLoading(false);

            if (result != null)
            {
                // Requires the parent fragment to implement IChatCallback; ChatCallback returns
                // null otherwise.
                ChatCallback().ShowCodeVerificationScreen(mViewModel);
            }
            else
            {
                new AlertDialog.
                    Builder(Context).
                    SetTitle(Common.Alert.Error).
                    SetMessage(mViewModel.ErrorMessage == null ? German.Chat.Registration.ErrorMessages.SomethingWrongTryAgain : mViewModel.ErrorMessage).
                    SetPositiveButton(Common.Button.Ok, (a, b) => { }).
                    Create().
                    Show();
            }
        }

        /// <summary>
        /// The passed view loses focus, but the keyboard is hidden through the phone field's window
        /// token, which serves any view in the same window.
        /// </summary>
        private void HideKeyboardForView(View view)
        {
            view.ClearFocus();
            InputMethodManager imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(mPhoneTextField.WindowToken, 0);
        }

        private void SetLoading(bool enabled)
        {
            if (enabled)
            {
                // The loading text is passed as the fragment tag for the progress dialog.
                mProgressDialogFrg?.Show(ChildFragmentManager, German.Loading);
            }
            else
            {
                mProgressDialogFrg?.Dismiss();
            }
        }

        private void UpdateNextButtonState()
        {
            // Length counts the plus sign too. For example, "+4930123" has 8 characters and
            // enables Next once a country is chosen, while "123456" has 6 and keeps it disabled.
            mNextButton.Enabled = mPhoneTextField.mEditText.Text.Length >= 7 && mViewModel.SelectedCountry != null;
        }

        /// <summary>
        /// Builds a popup list anchored to the country field and filled from CountryAdapter.
        /// Picking a row writes the country name into the field, closes the popup, stores the
        /// country in the view model and re-checks the Next button. The popup is also dismissed
        /// when the field leaves the window.
        /// </summary>
        private void InitCountry()
        {
            Android.Support.V7.Widget.ListPopupWindow popupList = new Android.Support.V7.Widget.ListPopupWindow(Activity);

            CountryAdapter adapter = new CountryAdapter(Activity);
            ItemSelectedListener listener = new ItemSelectedListener()
            {
                OnItemSelectedAction = (pos) =>
                {
                    mCountryTextField.SetText(adapter.GetItem(pos).countryName);
                    popupList.Dismiss();
                    mViewModel.SelectedCountry = adapter.GetItem(pos);
                    UpdateNextButtonState();
                }
            };
            popupList.SetAdapter(adapter);
            popupList.AnchorView = mCountryTextField;
            popupList.SetOnItemClickListener(listener);
            mCountryTextField.InitValidatableField(German.Chat.Registration.InputField.Country);
            mCountryTextField.SetClick((sender, args) => popupList.Show());
            mCountryTextField.ViewDetachedFromWindow += (sender, args) => popupList.Dismiss();
        }

        private IChatCallback ChatCallback()
        {
            return ParentFragment as IChatCallback;
        }

        /// <summary>
        /// Java.Lang.Object is the base needed to implement a Java listener interface in Xamarin.
        /// Each item click is forwarded to OnItemSelectedAction, which must be assigned before any
        /// click.
        /// </summary>
        class ItemSelectedListener : Java.Lang.Object, AdapterView.IOnItemClickListener
        {
            public delegate void OnItemSelectedDel(int pos);

            public OnItemSelectedDel OnItemSelectedAction;

            public void OnItemClick(AdapterView parent, View view, int position, long id)
            {
                OnItemSelectedAction(position);
            }
        }
    }
}
