/*
 * Shows the sign-up form that follows the email step: first and last name, password and its
 * confirmation, with the carried-in email displayed. Field errors go through togglers held by the
 * RegistrFragmentValidator base class. The next button stays disabled until validation passes.
 * Submitting locks the inputs, copies them into the view model, and then, depending on config,
 * either signs up at once, or moves to language choice, or shows a thank-you screen while sign-up
 * runs before starting the resource download. LinkClickableSpan is a span that forwards clicks to
 * an assigned delegate.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using SolvoVia.Common;
using Mobile.Core.ViewMode.Intro;
using Mobile.Core.ViewModel.Intro;
using Mobile.Core.Tools;
using Mobile.Tools;
using Uri = Android.Net.Uri;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Widgets;
using static Android.Core.Sources.Utils.FontsUtil;
using static Mobile.Tools.Localized;

namespace Android.Core.Sources.Screens.Registration
{
	using Utils = Android.Core.Sources.Utils.Utils;

	public class SignupFrg : RegistrFragmentValidator
	{
		/// <summary>
		/// Set only by the one-argument constructor; the parameterless constructor leaves it null.
		/// </summary>
		private readonly SignupViewModel viewModel;

		/// <summary>
		/// Assigned only inside the config branch of InitPolicyNewsLetter, so UpdateViewModel
		/// checks it for null.
		/// </summary>
		private Android.Support.V7.Widget.SwitchCompat newsLetterSwitcher;

		private TextView emailTextView;

		public SignupFrg()
		{
		}

		public SignupFrg(SignupViewModel viewModel)
		{
			this.viewModel = viewModel;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// The screen type is set before anything else, so that validation in the base class
			// treats this as sign-up.
			ScrType = ScreenType.SignUp;

			View view = inflater.Inflate(Resource.Layout.create_acc_frg_1, container, false);

			RegistrationProgressHelper.SetRegistrationProgressStep(view, 1);

			InitPolicyNewsLetter(view);

			waitProgress = view.FindViewById<FrameLayout>(Resource.Id.progress);
			firstNameTv = view.FindViewById<EditText>(Resource.Id.acc_firstname);
			lastNameTv = view.FindViewById<EditText>(Resource.Id.acc_lastname);
			emailTextView = view.FindViewById<TextView>(Resource.Id.acc_email);
			passwordTv = view.FindViewById<EditText>(Resource.Id.acc_pass);
			confirmPasswordTv = view.FindViewById<EditText>(Resource.Id.acc_pass_confirm);

			ImageButton closeButton = view.FindViewById<ImageButton>(Resource.Id.close_button);
			closeButton.Click += (s, e) =>
			{
				Activity.OnBackPressed();
			};

			InitValidatableField(firstNameTv, Profile.FirstName);
			InitValidatableField(lastNameTv, Profile.LastName);

			// The password hint comes from the mobile config rather than from localized strings.
			string hintTxt = Application.mobileConfig.registration.passwordHint;
			InitValidatableField(passwordTv, hintTxt);

			InitValidatableField(confirmPasswordTv, Autorization.SignUp.ConfirmPassword);

			nextStepButt = view.FindViewById<TextView>(Resource.Id.acc_next_step);
			// With a native language already known, no language step follows, so the button reads
			// Finish.
			nextStepButt.Text = viewModel.HasNativeLanguage ? Autorization.SignUp.Finish : Autorization.SignUp.Next;
			
			nextStepButt.applyCustomFont(BaufraDemibold, Resources.GetColor(Resource.Color.white));
			nextStepButt.ApplyFontSize(Resource.Dimension.base14_text);
			emailTextView.SetRegistrationValueFontSize();
			// The click locks the button and the fields before NextStep runs. NextStep unlocks
			// them on every path it takes.
			nextStepButt.Click += (a, b) =>
			{
				ShowWaitProgress(true);
				DisableField(new[] { nextStepButt, lastNameTv, firstNameTv, passwordTv, confirmPasswordTv }, true);
				nextStepButt.Clickable = false;
				NextStep();
			};

			firstNameErrorTv = view.FindViewById<TextView>(Resource.Id.firstname_valid_text);
			lastNameErrorTv = view.FindViewById<TextView>(Resource.Id.lastname_valid_text);
			passwordErrorTv = view.FindViewById<TextView>(Resource.Id.password_valid_text);
			passwordConfirmErrorTv = view.FindViewById<TextView>(Resource.Id.confimed_pass_valid_text);

			// One toggler is created per field, in form order.
			errorTogglers.Add(CreateErrorToggler(firstNameTv, firstNameErrorTv, FieldErrorToggler.FieldType.FirstName));
			errorTogglers.Add(CreateErrorToggler(lastNameTv, lastNameErrorTv, FieldErrorToggler.FieldType.LastName));
			errorTogglers.Add(CreateErrorToggler(passwordTv, passwordErrorTv, FieldErrorToggler.FieldType.Password));
			errorTogglers.Add(CreateErrorToggler(confirmPasswordTv, passwordConfirmErrorTv, FieldErrorToggler.FieldType.ConfirmedPassword));

			emailTextView.Text = viewModel.Email;
			// Disabled until the validators pass, since every field starts empty.
			SetNextButtonEnabled(false);

			return view;
		}

		/// <summary>
		/// Moves focus from first name to last name, then to password, then to confirmation. Only
		/// the last field passes on to the base handling.
		/// </summary>
		protected override void OnEditingEnded(EditText et)
		{
			if (et == firstNameTv)
			{
				lastNameTv.RequestFocus();
			}
			if (et == lastNameTv)
			{
				passwordTv.RequestFocus();
			}
			if (et == passwordTv)
			{
				confirmPasswordTv.RequestFocus();
			}
			if (et == confirmPasswordTv)
			{
				base.OnEditingEnded(et);
			}
		}

		private void InitPolicyNewsLetter(View root)
		{
			// The terms and newsletter rows are each shown or hidden by their own config flag.
			root.FindViewById(Resource.Id.terms_conditions_lay).Visibility = Application.mobileConfig.registration.agbEnabled ? ViewStates.Visible : ViewStates.Gone;
			root.FindViewById(Resource.Id.newsletter_lay).Visibility = Application.mobileConfig.registration.newsletterEnabled ? ViewStates.Visible : ViewStates.Gone;

			//show terms conditions when chat feature present
			if (Application.mobileConfig.registration.agbEnabled || Application.mobileConfig.chatFeature != null)
			{
				TextView termsConditiionsTv = root.FindViewById<TextView>(Resource.Id.terms_conditions_tv);
				TextViewUtil.LinkedText[] termsLinks = new TextViewUtil.LinkedText[]
				{
					new TextViewUtil.LinkedText(Localized.FirstLaunch.Agreement.IAcceptTerms ?? string.Empty, Localized.FirstLaunch.Agreement.TermsAndConditions, SignupViewModel.TermsConditionsURL)
				};
				TextViewUtil.SetFormattedLinkedText(termsConditiionsTv, termsLinks, mActivity);
				termsConditiionsTv.SetRegistrationValueFontSize();


				TextView policyTv = root.FindViewById<TextView>(Resource.Id.policy_tv);
				// The same one-element array is reused, with its entry replaced by the privacy
				// policy link.
				termsLinks[0] = new TextViewUtil.LinkedText(SignupViewModel.PolicyDescription ?? string.Empty, Localized.FirstLaunch.Agreement.PrivacyPolicy, SignupViewModel.PolicyURL);
				TextViewUtil.SetFormattedLinkedText(policyTv, termsLinks, mActivity);
				policyTv.SetRegistrationValueFontSize();

				policySwitcher = root.FindViewById<Android.Support.V7.Widget.SwitchCompat>(Resource.Id.terms_privacy_switcher);
				// Toggling the terms switch revalidates, so accepting the terms can enable the
				// next button.
				policySwitcher.CheckedChange += (a, b) => SetNextButtonEnabled(Validate());

				TextView newsletterTv = root.FindViewById<TextView>(Resource.Id.newsletter_tv);
				newsletterTv.applyCustomFont(BaufraRegular);
				newsletterTv.Text = Autorization.SignUp.Newsletter;
				newsletterTv.SetRegistrationValueFontSize();

				newsLetterSwitcher = root.FindViewById<Android.Support.V7.Widget.SwitchCompat>(Resource.Id.newsletter_switcher);
				// The newsletter starts unchecked, so opting in needs an explicit tap.
				newsLetterSwitcher.Checked = false;
			}
			else
				SolvoVia.Common.AlpDebug.VerifyFails(false);
		}

		async void NextStep()
		{
			View.HideKeyboard(false);

			// With no network, the lock set by the click handler is undone here before returning.
			if (!Utils.HasNetworkConnection(mActivity))
			{
				ShowWaitProgress(false);
				DisableField(new[] { nextStepButt, lastNameTv, firstNameTv, passwordTv, confirmPasswordTv }, false);
				nextStepButt.Clickable = true;
				Utils.HandleNoConnection(Activity, false, CommonResources.Message.CantConnect);
				return;
			}

			UpdateViewModel();

			// One-step sign-up creates the account immediately, then either shows the error or
			// asks the user to click the emailed link.
			if (Application.mobileConfig.registration.oneStepSignupProcess)
			{
				try
				{
					Error err = await viewModel.SignUp();
					if (err != null)
					{
						Toast.MakeText(mActivity, err.Message, ToastLength.Long).Show();
					}
					else
					{
						FirebaseEventLogger.LogEvent(Mobile.Tools.FirebaseEventsLoggingHelper.FirebaseEvent.RegisterIn);

						ShowP6Dialog(Autorization.SignUp.SignUpTitle, Autorization.SignUp.ClickLink);
					}
				}
				catch (System.Exception e)
				{
					Utils.ShowExceptionHandledDlg(e, Activity);
				}
			}
			else
			{
				// The language step appears only when no native language is known and the screen
				// was not opened from settings.
				if (!viewModel.HasNativeLanguage && !mActivity.WasStartedFromSettings)
				{
					mActivity.ShowFragment(new ChooseLangFrg(viewModel));
				}
				else
				{
					// No extra steps for already logged in or for second time use
					mActivity.ShowFragment(new ThankFrg(viewModel));

					Log.Debug("ThankFrg", "## Registering RegViewModel:");

					try
					{
						Error err = await viewModel.SignUp();
						if (err != null)
						{
							// Back from the thank-you screen to the form, which is made editable below.
							mActivity.SupportFragmentManager.PopBackStack();
							Toast.MakeText(mActivity, err.Message, ToastLength.Long).Show();
						}
						else
						{
							FirebaseEventLogger.LogEvent(Mobile.Tools.FirebaseEventsLoggingHelper.FirebaseEvent.RegisterIn);

							// After a successful sign-up there is a 1000 ms pause. The
							// continuation may run off the UI thread, so its work is posted back
							// through RunOnUiThread.
							await System.Threading.Tasks.Task.Delay(1000).ContinueWith(_ =>
							{
								mActivity.RunOnUiThread(() =>
								{
									// The welcome flag is set before DownloadResources, which
									// clears the task.
									Main.Instance.ShowWelcomeScreen = Mobile.Tools.Preferences.IsChatEnabled();
									mActivity.DownloadResources();
								});
							});
						}
					}
					catch (System.Exception e)
					{
						mActivity.SupportFragmentManager.PopBackStack();
						Utils.ShowExceptionHandledDlg(e, Activity);
					}
				}
			}

			// Every path except the no-network return reaches this point and unlocks the form.
			ShowWaitProgress(false);
			DisableField(new[] { nextStepButt, lastNameTv, firstNameTv, passwordTv, confirmPasswordTv }, false);
			nextStepButt.Clickable = true;
		}

		private void UpdateViewModel()
		{
			viewModel.FirstName = firstNameTv.Text;
			viewModel.LastName = lastNameTv.Text;
			viewModel.Email = emailTextView.Text;
			viewModel.Password = passwordTv.Text;
			// The region comes from app state, not from a form field.
			viewModel.TwoLetterIsoRegionName = Main.TwoLetterIsoRegionName;

			if (newsLetterSwitcher != null)
				viewModel.NewsletterEnabled = newsLetterSwitcher.Checked;
		}
	}

	public class LinkClickableSpan : ClickableSpan
	{
		public Action<View> Click;

		/// <summary>
		/// A span with no Click assigned does nothing when tapped.
		/// </summary>
		public override void OnClick(View widget)
		{
			Click?.Invoke(widget);
		}
	}
}
