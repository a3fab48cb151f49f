/*
 * Shows the panel that follows a practice answer: a message line, a continue button, a less-often
 * button and an embedded hint view. ReloadData has to run before either button is pressed, because
 * both handlers call into the ViewModel it stores. It also resets the shared guard and chooses
 * between the question state and the continue state. Each handler awaits one ViewModel call and
 * then raises ProceedExercise, so the host moves on only after that call has finished.
 */
using System;
using Android.Content;
using Android.Core.Sources.Utils;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using SolvoVia.Common;
using Mobile.Core.ViewModel.Practice;
using Mobile.Tools;

namespace Android.Core.Sources.Practice.Widgets {
	public class IntelligentFeedbackView: LinearLayout {

		public EventHandler<EventArgs> ProceedExercise;
		/// <summary>
		/// This is handed to the hint view only at the end of ReloadData, so assign it before
		/// reloading; a later assignment reaches the hint view only on the next reload.
		/// </summary>
		public Action OnFeedbackPressed;
		public Action OnContinuePressed;
		public Action OnShowLessPressed;

		private Context mContext;
		private TextView FeedbackMessageTextView;
		public FeedbackViewModel ViewModel { get; private set; }
		private ShadowButton ContinueButton;
		private ShadowButton ShowLessButton;
		private IntelligentHintView IntelligentHintView;

		public IntelligentFeedbackView(Context context) : base(context) {
			Initialize(context);
		}

		public IntelligentFeedbackView(Context context, IAttributeSet attrs) : base(context, attrs) {
			Initialize(context);
		}

		public IntelligentFeedbackView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
			Initialize(context);
		}

		void Initialize(Context context) {
			LayoutInflater inflater = LayoutInflater.From(context);
			inflater.Inflate(Resource.Layout.IntelligentFeedbackView, this, true);
			mContext = context;
			InitializeViews();
		}

		private void InitializeViews() {
			FeedbackMessageTextView = FindViewById<TextView>(Resource.Id.feedback_message_text);
			FontsUtil.applyCustomFont(FeedbackMessageTextView, FontsUtil.BaufraMedium);

			ContinueButton = FindViewById<ShadowButton>(Resource.Id.continue_button);
			ContinueButton.AddBrandingGradient();
			ContinueButton.Click += ContinueButtonPressed;

			ShowLessButton = FindViewById<ShadowButton>(Resource.Id.less_often_button);
			ShowLessButton.AddWhiteColor();
			ShowLessButton.Click += ShowLessButtonPressed;

			IntelligentHintView = FindViewById<IntelligentHintView>(Resource.Id.intelligent_hint_view);
		}

		/// <summary>
		/// Both button handlers share this one guard, and each ReloadData resets it, so the two
		/// buttons gate each other rather than each being gated on its own.
		/// </summary>
		CallOnceGuard callOnce = new CallOnceGuard();

		public void ReloadData(FeedbackViewModel viewModel) {
			callOnce.Reset();

			ViewModel = viewModel;
			ShowLessButton.Text = Mobile.Tools.Localized.Practice.Feedback.LessOftenButtonTitle;
            ContinueButton.Text = Mobile.Tools.Localized.Practice.Continue;
			IntelligentHintView.ReloadData(viewModel.GetIntelligentHintViewModel);
			if (ViewModel.AskToProceedEnabled) {
				SetQuestionState();
			} else {
				SetContinueState();
			}
			IntelligentHintView.OnFeedbackPressed = OnFeedbackPressed;
		}

		/// <summary>
		/// Because the handler is async void, the await hands control back to the UI loop, and
		/// ProceedExercise fires only once ContinuePractice has completed.
		/// </summary>
		private async void ContinueButtonPressed(object sender, EventArgs e) {
			if (!callOnce.ShouldCall()) {
				return;
			}

			await ViewModel.ContinuePractice();
			ProceedExercise?.Invoke(this, EventArgs.Empty);
		}

		private async void ShowLessButtonPressed(object sender, EventArgs e) {
			if (!callOnce.ShouldCall()) {
				return;
			}

			await ViewModel.UserKnewLearningItem();
			ProceedExercise?.Invoke(this, EventArgs.Empty);
		}

		private void SetQuestionState() {
			FeedbackMessageTextView.Text = Localized.Practice.FeedbackKnowWordQuestion;
			ShowLessButton.Visibility = ViewStates.Visible;
		}

		private void SetContinueState() {
			FeedbackMessageTextView.Text = string.Empty;
			// Invisible rather than Gone keeps the button's space in the layout, so the panel does
			// not change height between the question and continue states.
			ShowLessButton.Visibility = ViewStates.Invisible;
		}
	}
}
