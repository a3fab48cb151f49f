/*
 * Hosts a horizontal, snapping list of hints and turns taps on them into hint activation, cost
 * charging and changes on the practice screen. A tap goes through OnItemClick, which may first
 * show a confirmation dialog for a paid hint, and then through SelectHint. SelectHint turns off
 * conflicting hints, toggles the chosen one and calls the IUserInputProvider to change the answer
 * text, keyboard, picture or four-option dialog. The adapter, the hints view model and a details
 * panel taken from PracticeActivity are shared by these methods. OnCreateView must run before any
 * hint is selected, and InputProvider and HintsViewModel are assigned from outside.
 */
using System;
using System.Threading.Tasks;
using Android.Core.Sources;
using Android.Core.Sources.Base;
using Android.Core.Sources.Practice.Widgets;
using Android.Core.Sources.Screens;
using Android.Core.Sources.Screens.Home.RecyclerViewUtils;
using Android.Core.Sources.Screens.Practice;
using Android.Core.Sources.Utils;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Mobile.Core.Tools;
using Mobile.Core.ViewModel.Practice;
using Mobile.Tools;
using Object = Java.Lang.Object;

namespace Android.Core.Sources.Practice.Hints
{
	using HintViewModelFactory = Mobile.Core.ViewModel.Practice.HintViewModelFactory;

	public class HintPanelFragment : FragmentDisp
	{
		/// <summary>
		/// Callbacks through which hint selection reaches the answer field, keyboard, media and
		/// dialogs, none of which this fragment owns; SmallHeight and IsGiveup decide some of the
		/// calls SelectHint makes.
		/// </summary>
		public interface IUserInputProvider
		{
			void UpdateEditText(string textReplacement);
			void DisableKeyboardKeys(System.Collections.Generic.IEnumerable<char> allowedKeys);
			void RestoreKeyboardLayout();
			void PlaySound(AudioHintViewModel model);
			void ShowPicture(Task<Mobile.Tools.File> image, bool activated);
			void ShowFourOptionsDialog(MultipleChoiceHintViewModel model, ShowFourOptionsDialogDelegate callback);
			void UseHintCost(IHintViewModel model);
			void HideFourOptionPanel();
			void HideKeyboardIfSmallHeight();
			void OnSpecificHintSelected(IHintViewModel hint);
			void ClearAllFlashcardHints();
			bool SmallHeight { get; }
			bool IsGiveup { get; }
		}

		/// <summary>
		/// Receives the chosen option's index; OnSelectedOneOptionFromHint has this shape and is
		/// the one passed in.
		/// </summary>
		public delegate void ShowFourOptionsDialogDelegate(MultipleChoiceHintViewModel model, int selectedIndex);

		private RecyclerView mRecyclerView;
		private HintsAdapter mAdapter;
		public HintsViewModel HintsViewModel;
		private HintDetailsPanel mHintDetailsPanel;

		public IUserInputProvider InputProvider;
		private SnappyLayoutManager mHintsLayoutManager;

		public HintPanelFragment() : base()
		{
			// Configures the prefix and suffix the hint view model factory uses when naming hint
			// resources.
			HintViewModelFactory.ConfigureHintResourceNames("hint_", "_alert");
		}

		/// <summary>
		/// Uses mAdapter, so it may be called only after OnCreateView has run.
		/// </summary>
		public void UpdateHintsViewModel(HintsViewModel model)
		{
			HintsViewModel = model;
			mAdapter.UpdateHintsViewModel(model);
		}

		public bool HasGiveUpHint => mAdapter != null && mAdapter.HasGiveUpHint;
		/// <summary>
		/// Null whenever the adapter is missing or holds no give-up hint.
		/// </summary>
		public GiveUpHintViewModel GiveUpHintModel => HasGiveUpHint ? mAdapter.GiveUpHintModel : null;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.hint_panel_frg, container, false);

			mRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.hint_panel);
			mHintsLayoutManager = new SnappyLayoutManager(Activity, LinearLayoutManager.Horizontal, false);

			mRecyclerView.SetLayoutManager(mHintsLayoutManager);
			mRecyclerView.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;

			// The adapter is built from whatever HintsViewModel holds at this point, so the model
			// should be assigned before the view is created.
			mAdapter = new HintsAdapter(Activity, HintsViewModel);

			mRecyclerView.SetAdapter(mAdapter);
			mRecyclerView.HasFixedSize = true;
			// Item spacing is derived from the adapter's item width.
			mRecyclerView.AddItemDecoration(new SpacesItemDecoration(mAdapter.GetItemWidth()));
			mAdapter.ItemClick += OnItemClick;

			// The details panel comes from the host, so the cast requires a PracticeActivity; the
			// panel starts hidden.
			mHintDetailsPanel = ((PracticeActivity)Activity).CreateHintDetailsPanel();
			mHintDetailsPanel.Visibility = ViewStates.Gone;

			return view;
		}

		public View GetMiddleItemView()
		{
			// Picks the middle item: with 5 items the index is 2, and with 4 items it is also 2,
			// the right one of the two middle items.
			var index = mHintsLayoutManager.ItemCount / 2;
			var viewHolder = (ViewGroup)mHintsLayoutManager.FindViewByPosition(index);
			var view = viewHolder?.FindViewById(Resource.Id.hint_image);

			// Falls back to the whole item, then to the list itself, when the item is not laid out
			// or has no hint image, so after OnCreateView the result is not null.
			if (view == null) view = viewHolder;
			if (view == null) view = mRecyclerView;

			return view;
		}

		public override void OnAttach(Android.Content.Context context)
		{
			base.OnAttach(context);
			(Activity as PracticeActivity)?.RefreshHintPanelFrgObjects(this);
		}

		public override void OnDetach()
		{
			base.OnDetach();
			// After detach the details panel and view model are null, so selection methods must
			// not run until they are set again.
			mHintDetailsPanel = null;
			HintsViewModel = null;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			mHintDetailsPanel = null;
		}

		public void DeactivateAllHints()
		{
			try {
				foreach (var hintView in HintsViewModel.ActivatedHints) {
					HintsViewModel.ToggleHintActivation(hintView);
					// Toggling an activated hint turns it off; the adapter is refreshed after each
					// one.
					mAdapter.NotifyDataSetChanged();
				}

				mHintDetailsPanel.Visibility = ViewStates.Gone;
				InputProvider.ClearAllFlashcardHints();
			} catch (Exception e) {
				// Any exception during the reset is only written to the console.
				Console.WriteLine("DeactivateAllHints error " + e.Message + " : " + e.StackTrace);
			}
		}

		/// <summary>
		/// Callback from the four-option dialog: stores the choice, closes the option panel and
		/// toggles the multiple-choice hint once more after the toggle SelectHint already made.
		/// </summary>
		private void OnSelectedOneOptionFromHint(MultipleChoiceHintViewModel model, int selectedindex)
		{
			model.SelectOption(selectedindex);
			InputProvider.HideFourOptionPanel();
			HintsViewModel.ToggleHintActivation(model);
			mAdapter.NotifyDataSetChanged();
		}

		private void OnItemClick(object sender, int position)
		{
			// Positions outside 0 to HintsCount minus 1 are ignored.
			if (position < 0 || position >= HintsViewModel.HintsCount) {
				Console.WriteLine("WRONG index of hint model, skip click");
				return;
			}

			var model = HintsViewModel.GetViewModel(IndexPath.CreateFlat(position));
			// A paid hint that is not yet confirmed and that the view model allows to activate
			// goes through a description dialog first. It is selected only when the user chooses
			// to use it, and Confirmed then skips the dialog on later taps. Free, confirmed or
			// non-activatable hints are selected at once.
			if (!model.IsFree && !model.Confirmed && (HintsViewModel.CanActivate(model))) {
				var dialog = new HintDescriptionDialog(model);
				dialog.OnUseHint += (o, a) =>
				{
					model.Confirmed = true;
					SelectHint(model, false);
				};
				dialog.Show(ChildFragmentManager, null);
			} else {
				SelectHint(model, false);
			}

			// This runs right after the tap, before any dialog is answered, so it applies to
			// first-letter hints even while the dialog is still open.
			if (Context is PracticeActivity && model is FirstLetterHintViewModel) {
				(Context as PracticeActivity).Model.SubmitAnswerJustPressed = false;
			}
		}

		private void SelectHint(IHintViewModel model, bool forced)
		{
			if (model == null) return;

			// unselect hints with similar behaviour as model
			for (int i = 0; i < HintsViewModel.HintsCount; i++) {
				var anotherHint = HintsViewModel.GetViewModel(IndexPath.CreateFlat(i));

				// Another hint is turned off when it is active, is not the chosen one, and either
				// both are definition hints or it is multiple choice while the chosen one is not a
				// definition hint; choosing an image or audio hint turns nothing off. For example,
				// choosing a first-letter hint turns off an active multiple-choice hint but leaves
				// an active definition hint on.
				var sameTypeDefinitionHints = anotherHint is IDefinitionHintViewModel && model is IDefinitionHintViewModel;
				var videoExceptionInSameType = anotherHint is MultipleChoiceHintViewModel
					&& !(model is IDefinitionHintViewModel);
				var modelAllowExceptionInSameType = model is ImageHintViewModel || model is AudioHintViewModel;

				var condition = sameTypeDefinitionHints || videoExceptionInSameType;
				if (anotherHint.IsActivated && anotherHint != model
				    && condition && !modelAllowExceptionInSameType) {
					HintsViewModel.ToggleHintActivation(anotherHint);
				}
			}

			// Cost is charged only on first use; tapping an already used hint charges nothing.
			if (!model.IsUsed) {
				InputProvider.UseHintCost(model);
			}

			// Image hints are not toggled; their current activation state is passed to ShowPicture
			// as it stands.
			if (!(model is ImageHintViewModel)) {
				HintsViewModel.ToggleHintActivation(model);
			}

			if (model is IDefinitionHintViewModel || model is ImageHintViewModel)
				InputProvider.OnSpecificHintSelected(model);

			if (model is MultipleChoiceHintViewModel && InputProvider.IsGiveup) {
				InputProvider.UpdateEditText("");
			}

			// A multiple-choice selection never changes this default, so it is logged under the
			// definition event.
			FirebaseEventsLoggingHelper.FirebaseEvent hintEvent = FirebaseEventsLoggingHelper.FirebaseEvent.DefinitionHintSelected;

			if (model is ImageHintViewModel) {
				var imageModel = model as ImageHintViewModel;
				InputProvider.ShowPicture(imageModel.LoadImageAsync(), model.IsActivated);
				hintEvent = FirebaseEventsLoggingHelper.FirebaseEvent.ImageHintSelected;
			}
			else if (model is MultipleChoiceHintViewModel) {
				mHintDetailsPanel.Visibility = ViewStates.Gone;
				var mcModel = model as MultipleChoiceHintViewModel;
				InputProvider.ShowFourOptionsDialog(mcModel, OnSelectedOneOptionFromHint);
			} else if (model is IDefinitionHintViewModel) {
				InputProvider.HideKeyboardIfSmallHeight();
				mHintDetailsPanel.Visibility = ViewStates.Visible;
				// External translation is tested first, so it wins if a model matches both types.
				hintEvent = (model is ExternalTranslationHintViewModel)
					? FirebaseEventsLoggingHelper.FirebaseEvent.ExternalTranslationHintSelected
					: (model is TranslationHintViewModel)
						? FirebaseEventsLoggingHelper.FirebaseEvent.TranslationHintSelected
						: FirebaseEventsLoggingHelper.FirebaseEvent.DefinitionHintSelected;
			} else if (model is FirstLetterHintViewModel) {
				var letter = ((FirstLetterHintViewModel)model).FirstLetter;
				InputProvider.UpdateEditText(letter);
				if (InputProvider.SmallHeight) {
					mHintDetailsPanel.Visibility = ViewStates.Gone;
				}
				hintEvent = FirebaseEventsLoggingHelper.FirebaseEvent.FirstLetterHintSelected;
			} else if (model is HighlightHintViewModel) {
				var hlModel = model as HighlightHintViewModel;
				InputProvider.DisableKeyboardKeys(hlModel.Keys);
				if (InputProvider.SmallHeight) {
					mHintDetailsPanel.Visibility = ViewStates.Gone;
				}
				hintEvent = FirebaseEventsLoggingHelper.FirebaseEvent.KeyboardHintSelected;
			} else if (model is AudioHintViewModel) {
				mAdapter.InitAudioPlayback(model);
				// Undoes a toggle-off from above, so an audio hint stays active: a tap on an
				// active one toggles it off and then straight back on.
				if (!model.IsActivated) HintsViewModel.ToggleHintActivation(model);
				hintEvent = FirebaseEventsLoggingHelper.FirebaseEvent.AudioHintSelected;
			}

			// Selections made through ForcedUseHint are not logged.
			if (!forced) {
				FirebaseEventLogger.LogEvent(hintEvent);
			}

			// When the toggle turned the hint off, its effects on the details panel, answer text,
			// keyboard or option panel are undone.
			if (!model.IsActivated) {
				DeactivateHintDetails(model);
			}

			mAdapter.NotifyDataSetChanged();
			mRecyclerView.RequestLayout();
		}

		public void ForcedUseHint(IHintViewModel model)
		{
			// Same as UseHint but without event logging; a null model makes SelectHint return at
			// once.
			Log.Debug(Tag, "## FORCED DEFAULT HINT: " + model?.Model.name);
			SelectHint(model, true);
		}

		public void UseHint(IHintViewModel model)
		{
			SelectHint(model, false);
		}

		private void DeactivateHintDetails(IHintViewModel model)
		{
			// Each check stands alone, so a model matching several types undoes every matching
			// effect.
			if (model is IDefinitionHintViewModel) {
				mHintDetailsPanel.Visibility = ViewStates.Gone;
			}

			if (model is FirstLetterHintViewModel) {
				InputProvider.UpdateEditText("");
			}

			if (model is HighlightHintViewModel) {
				InputProvider.RestoreKeyboardLayout();
			}

			if (model is MultipleChoiceHintViewModel) {
				InputProvider.HideFourOptionPanel();
			}
		}

		public HintsAdapter GetHintsAdapter()
		{
			return mAdapter;
		}
	}
}
