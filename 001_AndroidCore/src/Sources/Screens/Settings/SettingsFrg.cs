/*
 * Builds and drives the settings screen. OnCreateView inflates one layout and passes it to a
 * series of Init methods. Each one fills a section's labels, fonts and visibility from the
 * settings view models and wires click handlers that save choices or push other fragments. Four
 * list popups are kept in fields so that CheckHidePopup, the root touch listener and the
 * UserVisibleHint setter can close whichever one is open. Most row handlers call CheckHidePopup
 * first and stop if it closed something. Labels that later callbacks refresh are stored in fields
 * during OnCreateView, so those callbacks depend on it having run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using SolvoVia.Dictionary;
using MobileBackend;
using Java.Lang;
using Mobile.Core.Model;
using Mobile.Core.Tools;
using Mobile.Core.ViewModel;
using Mobile.Core.ViewModel.Settings;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Settings;
using Mobile.Tools;
using Mobile.ViewModel;
using Mobile.Onboarding;
using MobileBackend.UserData;
using Android.Core.Sources.Base;
using Android.Core.Sources.Tutorial;
using Android.Core.Sources.Utils;
using static Android.Core.Sources.Utils.CallbackWrapers;
using Android.Core.Sources.Widgets;
using SolvoVia.UserData;
using Mobile.Intro;
using Android.Core.Sources.Screens.Dictionary;
using Application = Mobile.Tools.Application;
using OnItemClickListener = Android.Core.Sources.Utils.CallbackWrapers.OnItemClickListener;
using ListPopupWindow = Android.Support.V7.Widget.ListPopupWindow;

namespace Android.Core.Sources.Screens.Settings
{
	using Utils = Android.Core.Sources.Utils.Utils;

	public class SettingsFrg: FragmentDisp
	{
		/// <summary>
		/// Instance view model that supplies most label texts and receives the statistics toggle
		/// and logout. Autoplay audio, vibration and subscription-status visibility go through
		/// static SettingsViewModel members instead.
		/// </summary>
		public SettingsViewModel mSettings= new SettingsViewModel();
		/// <summary>
		/// Read only once, in InitPracticeBlock, to decide whether the reminder label gets the
		/// daily prefix.
		/// </summary>
		public NotificationTimeViewModel mNotificationTimeModel= new NotificationTimeViewModel ();

		TextView mLabelMaxCards;
		TextView dailyAtLabel;
		TextView labelUserName;
		TextView labelCurrentLang;
		TextView labelCurrentPrefEng;
		ProgressBar mProgressBar;

		/// <summary>
		/// Built once per view in InitPracticeBlock. The default-hint, audio-profile and
		/// preferred-English popups are rebuilt on every tap of their row, so their fields always
		/// hold the latest instance, and only that one can be dismissed.
		/// </summary>
		ListPopupWindow mCardsInSessionPopup;
		ListPopupWindow preferableEnglishPopup;
		BookPurchaseViewModel mPurchaseModel;
		TextView mSubsrcriptionLabel;
		ListPopupWindow mDefaultHintPopupWindow;
		ListPopupWindow mAudioProfilePopupWindow;

		const char dot = '.';
		LinearLayout rootView;

		/// <summary>
		/// Null whenever the hosting activity is not a MainActivity, which is why the handlers that
		/// need it check for null or use ?. first.
		/// </summary>
		MainActivity MainActivity => Activity as MainActivity;

		/// <summary>
		/// Keeps the version name up to the second dot. For example, "3.12.4" has dots at 1 and 4
		/// and yields "3.12". A name with only one dot, such as "3.12", or with no dot at all,
		/// makes the second IndexOf return -1, and the method returns an empty string.
		/// </summary>
		public static string GetAppVersion(Context ctx)
		{
			PackageInfo pInfo = ctx.PackageManager.GetPackageInfo(ctx.PackageName, 0);

			int nFirstDot = pInfo.VersionName.IndexOf('.');
			int nSecondDot = pInfo.VersionName.IndexOf('.', nFirstDot + 1);
			if (nSecondDot > 0)
				return pInfo.VersionName.Substring(0, nSecondDot);
			else
				return string.Empty;
		}

		/// <summary>
		/// When the fragment stops being the visible page, every open popup is closed so that none
		/// stays floating above whatever is shown next. Becoming visible again only updates the
		/// base hint.
		/// </summary>
		public override bool UserVisibleHint
		{
			set
			{
				base.UserVisibleHint = value;
				if (!value)
				{
					if (mDefaultHintPopupWindow != null && mDefaultHintPopupWindow.IsShowing)
					{
						mDefaultHintPopupWindow.Dismiss();
					}

					if (mAudioProfilePopupWindow != null && mAudioProfilePopupWindow.IsShowing)
					{
						mAudioProfilePopupWindow.Dismiss();
					}

					if (mCardsInSessionPopup != null && mCardsInSessionPopup.IsShowing)
					{
						mCardsInSessionPopup.Dismiss();
					}

					if (preferableEnglishPopup != null && preferableEnglishPopup.IsShowing)
					{
						preferableEnglishPopup.Dismiss();
					}
				}
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			HasOptionsMenu = true;
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			// We don't actually have a menu here, so clear anything
			// that's been created by superclasses of whhatever impementation
			// we're given.
			menu.Clear();
			base.OnCreateOptionsMenu(menu, inflater);
		}

		/// <summary>
		/// The Init calls store label fields that later callbacks use: labelCurrentLang
		/// (InitUserInfoBlock), dailyAtLabel (InitPracticeBlock) and mSubsrcriptionLabel
		/// (InitPurchasesBlock). mProgressBar is looked up before InitPurchasesBlock wires the
		/// restore handler that shows and hides it.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View rootView = inflater.Inflate(Resource.Layout.settings_frg, container, false);
			mProgressBar = rootView.FindViewById<ProgressBar>(Resource.Id.progressbar);
			this.rootView = rootView.FindViewById<LinearLayout>(Resource.Id.settings_container);
			// Passes CheckHidePopup to the touch wrapper so that a touch on the container's
			// background can close an open popup.
			this.rootView.SetOnTouchListener(new TouchListener(CheckHidePopup));
			InitUserInfoBlock(rootView);
			InitClassBlock(rootView);
			InitTutorialBlock(rootView);
			InitPracticeBlock(rootView);
			InitDefaultHintField(rootView);
			InitAudioProfileField(rootView);
			InitContactUs(rootView);
			InitStatus(rootView);
			InitShareBlock(rootView);
			InitPurchasesBlock(rootView);

			return rootView;
		}

		/// <summary>
		/// Checks the popups in a fixed order and dismisses only the first one showing. It returns
		/// true when it closed something. Row handlers then return early, so the first tap outside
		/// a popup only closes it and does not also trigger the tapped row.
		/// </summary>
		private bool CheckHidePopup()
		{
			var dismissed = (mCardsInSessionPopup != null && mCardsInSessionPopup.IsShowing ? mCardsInSessionPopup :
							mDefaultHintPopupWindow != null && mDefaultHintPopupWindow.IsShowing ? mDefaultHintPopupWindow :
							mAudioProfilePopupWindow != null && mAudioProfilePopupWindow.IsShowing ? mAudioProfilePopupWindow :
							preferableEnglishPopup != null && preferableEnglishPopup.IsShowing ? preferableEnglishPopup : null);

			dismissed?.Dismiss();
			return dismissed != null;
		}

		/// <summary>
		/// Returning from a pushed screen may have changed the user language, so the label is
		/// re-read from mSettings instead of keeping the value set in OnCreateView.
		/// </summary>
		public override void DidAppearFromBackStack()
		{
			base.DidAppearFromBackStack();
			labelCurrentLang.Text = mSettings.UserLanguage;
		}

		void InitPracticeBlock(View view)
		{
			TextView labelPractice = view.FindViewById<TextView>(Resource.Id.labelPractice);
			labelPractice.SetTextColor(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
			labelPractice.applyCustomFont(FontsUtil.BaufraDemibold);
			labelPractice.Text = Mobile.Tools.Localized.Settings.Practice;

			CheckedTextView checkAutoplayAudio = view.FindViewById<CheckedTextView>(Resource.Id.checkAutoplayAudio);
			checkAutoplayAudio.applyCustomFont(FontsUtil.BaufraMedium);
			checkAutoplayAudio.Text = Mobile.Tools.Localized.Settings.PlayAudioAutomatically;

			// CheckedTextView does not toggle itself on click. The handler below flips Checked by
			// hand and writes the new state straight to the static setting, with no confirmation
			// step.
			checkAutoplayAudio.Checked = SettingsViewModel.AllowAutomaticAudio;

			checkAutoplayAudio.Click += (a, b) =>
			    {
				    if (CheckHidePopup())
				    {
					    return;
				    }

				    checkAutoplayAudio.Checked = !checkAutoplayAudio.Checked;
				    SettingsViewModel.AllowAutomaticAudio = checkAutoplayAudio.Checked;
			    };
			TextView labelCardsPerSession = view.FindViewById<TextView>(Resource.Id.labelCardsPerSession);
			labelCardsPerSession.applyCustomFont(FontsUtil.BaufraMedium);
			labelCardsPerSession.Text = Mobile.Tools.Localized.Settings.CardsPerSession;
			mLabelMaxCards = view.FindViewById<TextView>(Resource.Id.labelMaxCards);
			mLabelMaxCards.applyCustomFont(FontsUtil.BaufraRegular);

			mLabelMaxCards.Text = mSettings.CardInSessionMessage;
			var panelCardsPerSession = view.FindViewById<View>(Resource.Id.panelCardsPerSession);
			var wiidth = Utils.GetScreenWidth(Activity);

			// Half the screen width wide. A height of -2 is the Android wrap-content value, so the
			// list sizes itself to its items.
			mCardsInSessionPopup = new ListPopupWindow(Activity)
			{
				AnchorView = labelCardsPerSession,
				Width = wiidth / 2,
				Height = -2,
				Modal = true
			};
			mCardsInSessionPopup.SetAdapter(new CardsInSessionAdapter(Activity)
			{
				ItemClick = (a, b) =>
				{
					mCardsInSessionPopup.Dismiss();
					mLabelMaxCards.Text = mSettings.CardInSessionMessage;
				}
			});
			panelCardsPerSession.Click += (object a, EventArgs b) =>
				{
					if (CheckHidePopup())
					{
						return;
					}

					mCardsInSessionPopup.Show();
				};
			var checkAllowVibration = view.FindViewById<CheckedTextView>(Resource.Id.checkAllowVibration);
			checkAllowVibration.Text = Mobile.Tools.Localized.Settings.Vibrate;
			checkAllowVibration.Checked = SettingsViewModel.AllowVibration;
			checkAllowVibration.applyCustomFont(FontsUtil.BaufraMedium);
			checkAllowVibration.Click += (object sender, EventArgs args) =>
				{
					if (CheckHidePopup())
					{
						return;
					}

					checkAllowVibration.Checked = !checkAllowVibration.Checked;
					SettingsViewModel.AllowVibration = checkAllowVibration.Checked;
				};
			TextView setPracticeReminderLabel = view.FindViewById<TextView>(Resource.Id.setPracticeReminderLabel);
			setPracticeReminderLabel.Text = Mobile.Tools.Localized.Settings.PracticeReminder;
			setPracticeReminderLabel.applyCustomFont(FontsUtil.BaufraMedium);
			setPracticeReminderLabel.Click += (object sender, EventArgs args) =>
				{
					if (CheckHidePopup())
					{
						return;
					}

					// SetNotificationTimeFrg is pushed with this fragment as its target, and the
					// reminder label is updated through UpdateNotificationTimeLabel.
					ShowNotificationTimeChangeFragment();
				};
			dailyAtLabel = view.FindViewById<TextView>(Resource.Id.dailyAtLabel);
			dailyAtLabel.applyCustomFont(FontsUtil.BaufraRegular);
			// The label's first state uses the notification model's active flag, read when the
			// view is built.
			UpdateNotificationTimeLabel(mNotificationTimeModel.IsNotificationActive);
		}

		void InitClassBlock(View view)
		{
			var panelClassroom = view.FindViewById(Resource.Id.classroom_container);
			// When joining a class is not allowed, the whole section is hidden and no handlers are
			// wired. The check runs once per OnCreateView.
			if (!mSettings.CanJoinClass)
			{
				panelClassroom.Visibility = ViewStates.Gone;
				return;
			}
			panelClassroom.Visibility = ViewStates.Visible;

			var labelClassroom = view.FindViewById<TextView>(Resource.Id.labelClassroom);
			labelClassroom.Text = Mobile.Tools.Localized.Settings.ClassroomHeader;
			labelClassroom.applyCustomFont(FontsUtil.BaufraDemibold);
			var setupClassroom = view.FindViewById<TextView>(Resource.Id.labelSetupClassrooms);
			setupClassroom.Text = Mobile.Tools.Localized.Settings.ClassroomTitle;
			setupClassroom.applyCustomFont(FontsUtil.BaufraMedium);
			setupClassroom.Click += (object a, EventArgs b) =>
				{
					if (CheckHidePopup())
					{
						return;
					}

					NavigationActivity.PushFragment(new Classes.MyClassesFrg());
				};
		}

		void InitShareBlock(View view)
		{
			TextView labelShare = view.FindViewById<TextView>(Resource.Id.labelShare);
			labelShare.SetTextColor(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
			labelShare.applyCustomFont(FontsUtil.BaufraDemibold);
			labelShare.Text = Mobile.Tools.Localized.Settings.Share;
			var panelShare = view.FindViewById<TextView>(Resource.Id.labelTellFriend);
			panelShare.applyCustomFont(FontsUtil.BaufraMedium);
			panelShare.Text = Mobile.Tools.Localized.Settings.TellAFriend;
			panelShare.Click += (object a, EventArgs b) =>
				{
					// The handler ignores its sender and arguments, so nulls are passed.
					OnShareFeaturePanelOnClick(null, null);
				};
			// The share row is always wired. ShareEnabled only decides whether its container is
			// shown.
			view.FindViewById<LinearLayout>(Resource.Id.shareView).Visibility =
				(mSettings.ShareEnabled ? ViewStates.Visible : ViewStates.Gone);
		}

		void OnShareFeaturePanelOnClick(object sender, EventArgs args)
		{
			// Subject and body come from the publisher branding config. The message/rfc822 type
			// limits the chooser to apps that handle email.
			var email = new Intent(Intent.ActionSend);
			email.PutExtra(Intent.ExtraSubject, UserProfile.publisherBranding.config.mobile.shareFeature.prefilledEmailSubject);
			email.PutExtra(Intent.ExtraText, UserProfile.publisherBranding.config.mobile.shareFeature.prefilledEmailBody);
			email.SetType("message/rfc822");
			try
			{
				StartActivity(email);
			}
			catch (ActivityNotFoundException e)
			{
				Toast.MakeText(Activity, Localized.Common.Error.NoEmailApp, ToastLength.Short).Show();
			}
		}

		void InitPurchasesBlock(View view)
		{
			TextView labelPurchases = view.FindViewById<TextView>(Resource.Id.labelPurchases);
			labelPurchases.SetTextColor(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
			labelPurchases.Text = Mobile.Tools.Localized.Settings.Purchases;
			labelPurchases.applyCustomFont(FontsUtil.BaufraDemibold);

			TextView labelPurchaseStatus = view.FindViewById<TextView>(Resource.Id.labelPurchaseStatus);
			labelPurchaseStatus.applyCustomFont(FontsUtil.BaufraMedium);
			labelPurchaseStatus.Text = Mobile.Tools.Localized.Settings.Status;
			mSubsrcriptionLabel = view.FindViewById<TextView>(Resource.Id.labelSubscription);
			mSubsrcriptionLabel.applyCustomFont(FontsUtil.BaufraMedium);
			var statusContainer = view.FindViewById<LinearLayout>(Resource.Id.purchaseStatusContainer);
			statusContainer.Visibility = SettingsViewModel.ShowSubscriptionStatus ? ViewStates.Visible : ViewStates.Gone;

			// One listener instance is shared by the status label and its container, so taps on
			// either count toward the same five-tap window.
			var touchListener = new CheatTouchListener();
			labelPurchaseStatus.SetOnTouchListener(touchListener);
			statusContainer.SetOnTouchListener(touchListener);
			// After five quick taps, a MigrationFragment is presented over the screen, and
			// dismissing it pops the navigation stack.
			touchListener.OnShow = () =>
			{
				var viewModel = new UserMigrationViewModel();
				var migrationFrg = new MigrationFragment(viewModel);
				migrationFrg.OnDismiss = () => NavigationActivity.Pop();
				NavigationActivity.PresentFragment(migrationFrg);
			};

			TextView labelRestorePurchases = view.FindViewById<TextView>(Resource.Id.labelRestorePurchases);
			labelRestorePurchases.applyCustomFont(FontsUtil.BaufraMedium);
			labelRestorePurchases.Text = Mobile.Tools.Localized.Settings.RestorePurchases;
			labelRestorePurchases.Click += async (object sender, EventArgs args) =>
			    {
				    if (CheckHidePopup())
				    {
					    return;
				    }

				    // A null MainActivity means the handler does nothing, not even showing the
				    // progress bar.
				    if (MainActivity == null)
				    {
					    return;
				    }

				    // The progress bar stays visible for the whole awaited restore. The
				    // subscription label is refreshed only after the restore finishes, so it shows
				    // the status after restoring.
				    mProgressBar.Visibility = ViewStates.Visible;

				    await MainActivity.RestorePurchases(false, true, true);

				    mProgressBar.Visibility = ViewStates.Gone;

				    UpdatePurchasesLabel();
				};

			UpdatePurchasesLabel();
		}

		void InitTutorialBlock(View view)
		{
			var panelTutorial = view.FindViewById<LinearLayout>(Resource.Id.panelTutorial);
			// The tutorial section exists only while optimized onboarding is enabled. Otherwise
			// the panel is hidden and none of its handlers are wired.
			if (!Mobile.Tools.Preferences.IsOptimizedOnboardingEnabled())
			{
				panelTutorial.Visibility = ViewStates.Gone;
				return;
			}

			var labelTutorial = view.FindViewById<TextView>(Resource.Id.labelTutorial);
			labelTutorial.SetTextColor(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
			labelTutorial.Text = Localized.Settings.TutorialSectionHeader;
			labelTutorial.applyCustomFont(FontsUtil.BaufraDemibold);

			var resetTutorial = view.FindViewById<TextView>(Resource.Id.labelResetTutorial);
			resetTutorial.Text = Localized.Settings.ResetTutorial;
			resetTutorial.applyCustomFont(FontsUtil.BaufraMedium);
			resetTutorial.Click += (object a, EventArgs b) =>
				{
					if (CheckHidePopup())
					{
						return;
					}
					// The first button only closes the dialog. The second calls
					// OnboardingManager.ResetTutorial with no further confirmation.
					var alertMsg = Utils.CreateDialog(Activity, null, Localized.Settings.ResetTutorialMessage,
						(sender, args) => ((Dialog)sender).Dismiss(),
						Mobile.Core.Tools.CommonResources.ButtonText.No,
						(c, d) => OnboardingManager.ResetTutorial(),
						Localized.Settings.ResetTutorialAlertButtonTitle);

					// The title feature must be turned off before the dialog is shown.
					// AdjustDialogStyleAndShow is the call that shows it.
					alertMsg.RequestWindowFeature((int)WindowFeatures.NoTitle);
					Utils.AdjustDialogStyleAndShow(alertMsg, Activity);
				};

			var showIntro = view.FindViewById<TextView>(Resource.Id.labelShowIntro);
			showIntro.Text = Localized.Settings.ShowTutorialAgain;
			showIntro.applyCustomFont(FontsUtil.BaufraMedium);
			showIntro.Click += (object a, EventArgs b) =>
				{
					// Passing true to GetIntent starts the tutorial activity from settings rather
					// than from first launch.
					StartActivity(TutorialAct.GetIntent(true, Activity));
				};
		}

		void InitTechInfo(TextView buildInfo)
		{
			var techInfo = new AndroidTechnicalInfo(buildInfo.Context);

			buildInfo.Text = techInfo.InfoString;
		}

		void InitDefaultHintField(View view)
		{
			var defaultHintModel = new DefaultHintViewModel();
			var defaultActivationHintContainer = view.FindViewById<View>(Resource.Id.default_activation_hint_container);
			var defaultActivationHintTitle = view.FindViewById<TextView>(Resource.Id.default_activation_hint_title);
			var defaultActivationHintLabel = view.FindViewById<TextView>(Resource.Id.default_activation_hint_label);
			// The initial label comes from the stored user profile's defaultHint, not from
			// DefaultHintViewModel. Later selections update it from the model.
			var commonSettings = HintSettingItem.Factory(((UserProfileData)UserProfile.Retrieve()).defaultHint);
			defaultActivationHintTitle.Text = Localized.Settings.DefaultHint;
			defaultActivationHintLabel.Text = commonSettings.Title;
			defaultActivationHintTitle.applyCustomFont(FontsUtil.BaufraMedium);
			defaultActivationHintLabel.applyCustomFont(FontsUtil.BaufraRegular);

			defaultActivationHintContainer.Click += delegate
			    {
				    if (CheckHidePopup())
				    {
					    return;
				    }

				    // Width is 300 dp, converted to pixels for the current display so it has the
				    // same physical size on every density.
				    mDefaultHintPopupWindow = new ListPopupWindow(Activity)
				    {
					    AnchorView = defaultActivationHintContainer,
					    Width = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 300, Resources.DisplayMetrics),
					    Modal = true
				    };
				    mDefaultHintPopupWindow.SetOnItemClickListener(new OnItemClickListener((parent, view1, position, id) => 
						{
							// The popup's position is turned into a flat IndexPath. The choice is
							// saved first, and the label then reads the title for that same index.
							defaultHintModel.SaveDefaultHint(IndexPath.CreateFlat(position));
							defaultActivationHintLabel.Text = defaultHintModel.GetTitle(IndexPath.CreateFlat(position));
							mDefaultHintPopupWindow.Dismiss();
						}));
				    List<string> titles = defaultHintModel.GetTitles();
				    mDefaultHintPopupWindow.SetAdapter(new SettingsArrayAdapter(Activity, Android.Resource.Layout.SimpleListItem1, titles));
				    mDefaultHintPopupWindow.Show();
			    };
		}

		void InitAudioProfileField(View view)
		{
			var model = new AudioProfileLanguageViewModel();
			var container = view.FindViewById<View>(Resource.Id.audio_profile_container);
			var title = view.FindViewById<TextView>(Resource.Id.audio_profile_title);
			var label = view.FindViewById<TextView>(Resource.Id.audio_profile_label);

			// This check is the opposite of the one in InitUserInfoBlock. When
			// ShowPrefferableEnglish is true, the preferred-English row shows and this
			// audio-profile row is hidden. When it is false, the reverse happens, so only one of
			// the two rows appears.
			if (mSettings.ShowPrefferableEnglish)
			{
				container.Visibility = ViewStates.Gone;
				return;
			}

			title.Text = Localized.Settings.AudioProfileLanguage;
			label.Text = ((UserProfileData)UserProfile.Retrieve()).audioProfileLanguage.Name();

			title.applyCustomFont(FontsUtil.BaufraMedium);
			label.applyCustomFont(FontsUtil.BaufraRegular);

			container.Click += delegate
			    {
				    if (CheckHidePopup())
				    {
					    return;
				    }

				    mAudioProfilePopupWindow = new ListPopupWindow(Activity)
				    {
					    AnchorView = container,
					    Modal = true,
					    Width = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 300, Resources.DisplayMetrics)
				    };
						mAudioProfilePopupWindow.SetOnItemClickListener(new OnItemClickListener((parent, view1, position, id) =>
					{
						// Saves by raw position, then reads the title through a flat IndexPath of
						// the same position so the label matches the stored choice.
						model.SaveSelectedAudioProfile(position);
						label.Text = model.TitleAt(IndexPath.CreateFlat(position));
						mAudioProfilePopupWindow.Dismiss();
					}));
				    var titles = model.GetTitles();
				    mAudioProfilePopupWindow.SetAdapter(new SettingsArrayAdapter(Activity, Android.Resource.Layout.SimpleListItem1, titles));
				    mAudioProfilePopupWindow.Show();
			    };
		}

		void InitUserInfoBlock(View view)
		{
			#region labels
			TextView labelUserInfo = view.FindViewById<TextView>(Resource.Id.labelUserInfo);
			labelUserInfo.SetTextColor(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
			labelUserInfo.applyCustomFont(FontsUtil.BaufraDemibold);
			labelUserInfo.Text = Mobile.Tools.Localized.Settings.UserInformation;

			TextView labelLanguage = view.FindViewById<TextView>(Resource.Id.labelLanguage);
			labelLanguage.applyCustomFont(FontsUtil.BaufraMedium);
			labelLanguage.Text = Mobile.Tools.Localized.Settings.MotherTonque;

			((View)labelLanguage.Parent).Click += (object sender, EventArgs args) =>
				{
					if (CheckHidePopup())
					{
						return;
					}

					// The dialog's selection callback re-reads UserLanguage into labelCurrentLang.
					// Its second callback opens the purchase screen.
					SelectDictLangsDialog(view);
				};

			labelCurrentLang = view.FindViewById<TextView>(Resource.Id.labelCurrentLang);
			labelCurrentLang.applyCustomFont(FontsUtil.BaufraMedium);
			labelCurrentLang.Text = mSettings.UserLanguage;

			TextView labelPrefEng = view.FindViewById<TextView>(Resource.Id.labelPreferredEnglish);
			labelPrefEng.applyCustomFont(FontsUtil.BaufraMedium);
			labelPrefEng.Text = Mobile.Tools.Localized.Settings.PrefferedEnglish;
			Utils.GetScreenWidth(Activity);
			((View)labelPrefEng.Parent).Click += (sender, args) =>
				{
				    if (CheckHidePopup())
				    {
					    return;
				    }

				    preferableEnglishPopup = new ListPopupWindow(Activity)
				    {
				        AnchorView = labelPrefEng,
				        Width = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 300, Resources.DisplayMetrics),
				        Height = -2,
				        Modal = true
				    };

				    // A fresh view model on every tap. Its PrefferableEnglishModels list feeds
				    // both the popup titles and the click handler, so a clicked position indexes
				    // the same entry whose name was shown.
				    var prefferedEnglishViewModel = new PrefferableEnglishViewModel();

				    preferableEnglishPopup.SetOnItemClickListener(new OnItemClickListener((parent, view1, position, id) =>
				    {
				        prefferedEnglishViewModel.SelectPrefferableEnglish(position);
				        labelCurrentPrefEng.Text = prefferedEnglishViewModel.PrefferableEnglishModels[position].Name;
				        preferableEnglishPopup.Dismiss();
				    }));

				    var titles = prefferedEnglishViewModel.PrefferableEnglishModels.Select(x => x.Name).ToList();
				    preferableEnglishPopup.SetAdapter(new SettingsArrayAdapter(Activity, Android.Resource.Layout.SimpleListItem1, titles));
				    preferableEnglishPopup.Show();
				};

			labelCurrentPrefEng = view.FindViewById<TextView>(Resource.Id.labelPreferredEnglishValue);
			labelCurrentPrefEng.applyCustomFont(FontsUtil.BaufraMedium);
			labelCurrentPrefEng.Text = mSettings.PrefferedEnglish;

			// The row is wired either way. Hiding its panel is what keeps it out of reach when
			// preferred English is off.
			if (!mSettings.ShowPrefferableEnglish)
			    view.FindViewById<LinearLayout>(Resource.Id.panelPreferedEnglish).Visibility = ViewStates.Gone;

			TextView labelUserName = view.FindViewById<TextView>(Resource.Id.labelCurrentEmail);
			labelUserName.applyCustomFont(FontsUtil.BaufraMedium);
			labelUserName.Text = mSettings.LogoutSubtitle;
			TextView labelRegisterOrLogout = view.FindViewById<TextView>(Resource.Id.labelRegistrationOrLogout);
			labelRegisterOrLogout.applyCustomFont(FontsUtil.BaufraMedium);
			// When logout is allowed, the row shows the account subtitle and opens the logout
			// dialog. Otherwise the subtitle is hidden, and the row offers login or registration
			// only if RegistrationNeeded is true.
			if (mSettings.AllowLogout)
			{
				labelRegisterOrLogout.Text = Localized.Settings.LogoutTitle;
				labelRegisterOrLogout.Visibility = ViewStates.Visible;
				labelUserName.Visibility = ViewStates.Visible;
				((View)labelRegisterOrLogout.Parent).Click += (object sender, EventArgs args) =>
					{
					    if (CheckHidePopup())
					    {
					        return;
					    }

					    ShowLogoutDialog();
					};
			}
			else
			{
				labelRegisterOrLogout.Text = Localized.Settings.LoginOrRegister;
				labelRegisterOrLogout.Visibility = mSettings.RegistrationNeeded ? ViewStates.Visible : ViewStates.Gone;
				labelUserName.Visibility = ViewStates.Gone;
				((View)labelRegisterOrLogout.Parent).Click += (sender, args) =>
					{
						if (CheckHidePopup())
						{
							return;
						}

						MainActivity?.StartRegistrationActivity();
					};
			}

			#endregion
		}

        void InitStatus(View view)
		{
			TextView labelAppStatus = view.FindViewById<TextView>(Resource.Id.labelAppStatus);
			labelAppStatus.SetTextColor(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
			labelAppStatus.applyCustomFont(FontsUtil.BaufraDemibold);
			labelAppStatus.Text = Mobile.Tools.Localized.Settings.AppStatus;
			TextView labelVersion = view.FindViewById<TextView>(Resource.Id.labelVersion);
			labelVersion.applyCustomFont(FontsUtil.BaufraMedium);
			labelVersion.Text = Localized.Settings.Version;
			TextView labelVersionValue = view.FindViewById<TextView>(Resource.Id.labelVersionValue);
			labelVersionValue.applyCustomFont(FontsUtil.BaufraMedium);
			// Shows only the first two version parts from GetAppVersion, which can be an empty
			// string.
			labelVersionValue.Text = GetAppVersion(Context);
			TextView buildInfo = view.FindViewById<TextView>(Resource.Id.cheat_build_info);
			buildInfo.applyCustomFont(FontsUtil.BaufraMedium);
			// buildInfo is filled with the technical info string here, whatever its visibility.
			// The five-tap handler below only shows or hides it.
			InitTechInfo(buildInfo);

			var touchListener = new CheatTouchListener();
			buildInfo.SetOnTouchListener(touchListener);
			labelVersion.SetOnTouchListener(touchListener);
			// Each burst of five taps toggles visibility. Revealing the info also copies its text
			// to the clipboard and confirms with a toast. Hiding it copies nothing.
			touchListener.OnShow = () =>
			{
				if (buildInfo.Visibility == ViewStates.Gone)
				{
					buildInfo.Visibility = ViewStates.Visible;
					Utils.CopyToClipBoard(buildInfo.Context, buildInfo.Text);
					Toast.MakeText(buildInfo.Context, "Build Info copied to Clipboard", ToastLength.Short).Show();
				}
				else
				{
					buildInfo.Visibility = ViewStates.Gone;
				}
			};

			TextView labelWhatsNew = view.FindViewById<TextView>(Resource.Id.labelWhatsNew);
			labelWhatsNew.Text = Localized.Settings.WhatsNew;
			labelWhatsNew.applyCustomFont(FontsUtil.BaufraMedium);
			labelWhatsNew.Click += (a, b) =>
				{
					NavigationActivity.PushFragment(AboutHtmlFrg.getInstance(SettingsViewModel.AboutTableItem.WhatsNewItem()));
				};
			TextView labelLicense = view.FindViewById<TextView>(Resource.Id.labelCopyright);
			labelLicense.Text = Localized.Settings.Copyright;
			labelLicense.applyCustomFont(FontsUtil.BaufraMedium);

			labelLicense.Click += (object a, EventArgs b) =>
				{
					NavigationActivity.PushFragment(AboutHtmlFrg.getInstance(SettingsViewModel.AboutTableItem.ImpressumItem(null), GetCopyrigthDataString()));
				};
		}

		void InitContactUs(View view)
		{
			TextView labelContact = view.FindViewById<TextView>(Resource.Id.labelContact);
			labelContact.SetTextColor(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
			labelContact.applyCustomFont(FontsUtil.BaufraDemibold);
			labelContact.Text = Mobile.Tools.Localized.Settings.Contact;
			TextView labelSurvey = view.FindViewById<TextView>(Resource.Id.labelTakeSurvay);
			labelSurvey.Text = Localized.Settings.TakeOurSurvey;
			labelSurvey.applyCustomFont(FontsUtil.BaufraMedium);
			labelSurvey.Click += (a, b) =>
				{
					NavigationActivity.PushFragment(new SurveyFrg());
				};

			var checkSendUsage = view.FindViewById<CheckedTextView>(Resource.Id.checkSendUsage);
			checkSendUsage.applyCustomFont(FontsUtil.BaufraMedium);
			checkSendUsage.Text = Localized.Settings.SendStatistics;
			checkSendUsage.Checked = mSettings.AllowCollectStatistics;
			checkSendUsage.Click += (object a, EventArgs b) =>
				{
				    if (CheckHidePopup())
				    {
				        return;
				    }

				    checkSendUsage.Checked = !checkSendUsage.Checked;
					// Unlike autoplay and vibration, this toggle writes to the instance mSettings.
					mSettings.AllowCollectStatistics = checkSendUsage.Checked;
				};
			// Uses the same id as checkSendUsage, so the visibility below applies to that checkbox
			// itself.
			var panelSendUsageStat = view.FindViewById<View>(Resource.Id.checkSendUsage);
			panelSendUsageStat.Visibility = mSettings.ShowSendUsageStatistics ? ViewStates.Visible : ViewStates.Gone;

			TextView labelContactUs = view.FindViewById<TextView>(Resource.Id.labelContactUs);
			labelContactUs.Text = Localized.Settings.Support;
			labelContactUs.applyCustomFont(FontsUtil.BaufraMedium);
			labelContactUs.Click += (s, e) =>
				{
					NavigationActivity.PushFragment(new SupportFrg());
				};
		}

		string GetCopyrigthDataString()
		{
			var aboutTxt = StreamConvert.ToByteArray(mSettings.GetCopyright());
			return Encoding.Default.GetString(aboutTxt);
		}

		void UpdatePurchasesLabel()
		{
			mSubsrcriptionLabel.Text = mSettings.SubscriptionStatus;
		}

		void OpenDictDetailsOrFullFeaturesFrg()
		{
			// Handed to the language dialog as its second callback. It always opens the purchase
			// screen for the Essential dictionary.
			FeatureScreenProvider.OpenPurchaseScreen(new DictionaryDescription(DictionaryName.Essential),
		                                                          NavigationActivity);
		}

		void SelectDictLangsDialog(View view)
		{
			var dlg = new LanguageSelectionDialog(new LanguagesViewModel(LanguagesViewModelMode.Regular), (sender, model) => labelCurrentLang.Text = mSettings.UserLanguage, OpenDictDetailsOrFullFeaturesFrg);
			dlg.Show(FragmentManager, null);
		}

		void ShowLogoutDialog()
		{
			var dlg = new CustomFontDialog(MainActivity);
			dlg.SetDialogTitle(Localized.Settings.LogoutTitle);
			dlg.SetDialogMessage(Localized.Settings.LogoutMessage);
			// Yes is bound to the negative button and No to the positive one. After Logout
			// finishes, the host starts registration and finishes itself. Any exception, from
			// Logout or the restart, is shown in a dialog and the screen stays open.
			dlg.SetNegativeButton(Mobile.Core.Tools.CommonResources.ButtonText.Yes, async (a, b) =>
			{
				try
				{
					await mSettings.Logout();
					MainActivity?.StartRegistrationActivityAndFinishCurrentActivity();
				}
				catch (System.Exception e)
				{
					Utils.ShowExceptionHandledDlg(e, Activity);
				}
			});

			// A null listener means No just closes the dialog.
			dlg.SetPositiveButton(Mobile.Core.Tools.CommonResources.ButtonText.No, null);

			dlg.Show();
		}

		void ShowNotificationTimeChangeFragment()
		{
			var frg = new SetNotificationTimeFrg();
			// Request code 100 identifies this fragment as the target of the time picker.
			frg.SetTargetFragment(this, 100);
			NavigationActivity.PushFragment(frg);
		}

		/// <summary>
		/// Always makes the label visible. With isActive true, the text is the daily-reminder
		/// prefix, a space, then ReminderTime. With isActive false, it is just ReminderTime.
		/// </summary>
		public void UpdateNotificationTimeLabel(bool isActive)
		{
			dailyAtLabel.Visibility = ViewStates.Visible;
			dailyAtLabel.Text = (isActive ? Localized.Settings.DailyReminderAt + " " : "") + mSettings.ReminderTime;
		}

		/// <summary>
		/// Fires OnShow on the fifth touch-down that falls within 3000 ms of the first touch of a
		/// burst. OnShow must be assigned before that fifth tap. Both uses set it right after
		/// attaching the listener.
		/// </summary>
		class CheatTouchListener : Java.Lang.Object, View.IOnTouchListener 
		{
			const int MaxTouches = 5;
			const int TimeSpan = 3000;

			int count;
			long startMillis;

			public System.Action OnShow {get;set;}

			public bool OnTouch(View v, MotionEvent ev)
			{
				if (ev.Action == MotionEventActions.Down)
				{
					var now = JavaSystem.CurrentTimeMillis();
					// A startMillis of zero marks the very first touch. For example, touches at 0,
					// 500, 1000, 1500 and 2000 ms give counts 1 to 5 and fire OnShow on the last
					// one. A sixth touch at 2500 reaches 6 and fires nothing. The first touch
					// after 3000 ms starts a new burst at count 1.
					if (startMillis == 0 || now - startMillis > TimeSpan)
					{
						startMillis = now;
						count = 1;
					}
					else
					{
						count++;
					}

					Log.Debug("CheatTouch", "## Count: " + count);
					// OnShow runs only when the count equals exactly five, so extra taps inside
					// the same window never trigger it again.
					if (count == MaxTouches)
					{
						OnShow();
					}
					// Consuming the down event means the view's own click handling does not run
					// for these touches. Other event types return false and are left to the view.
					return true;
				}
				return false;
			}
		}
	}
}
