/*
 * Shows the image, audio, translation and definition hints for the current practice exercise in
 * one scrolling vertical view built from an inflated layout. All three constructors run
 * Initialize, which finds the child views and styles the two section headers once. Reload stores
 * the practice view model and rebuilds the sections in order: image, audio, translations,
 * definition. It then scrolls back to the top. Audio plays from the button click or from PlaySound
 * and posts its UI work to the PracticeActivity's UI thread, so Reload must run before playback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Core.Sources.Practice.Widgets;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Widgets;
using Android.Graphics;
using Android.Net;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using static SolvoVia.CoreFeedbackApi;
using SolvoVia.Dictionary;
using static SolvoVia.Dictionaries;
using Java.IO;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Core.ViewModel.Practice;
using Mobile.Tools;
using static Mobile.Tools.Localized;
using File = Mobile.Tools.File;

namespace Android.Core.Sources.Practice.Hints
{
    public class VerticalHintContainerView : LinearLayout
    {
        /// <summary>
        /// Set only by Reload and null until then; PlaySound and the audio click both read it.
        /// </summary>
        PracticeViewModel viewModel;

        ImageView ImageView;
        AudioPlaybackBtn AudioButton;
        TextView LabelTranslation;
        LinearLayout TranslationsHolder;
        LinearLayout TranslationsContainer;
        LinearLayout DefinitionContainer;
        TextView DefinitionValueTextView;
        TextView LabelDefinition;
        public ScrollableView NestedScrollView { get; private set; }

        Context mContext;

        PracticeViewModel.ScrollButtonState scrollState;

        /// <summary>
        /// Stroke width that SetUpAudio passes to the audio button's paint.
        /// </summary>
        const int audioBorderWidth = 4;

        public VerticalHintContainerView(Context context) : base(context)
        {
            Initialize(context);
        }

        public VerticalHintContainerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public VerticalHintContainerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// A null model leaves the view and the stored model unchanged. The image and translation
        /// steps are awaited, so each finishes before the next starts. The scroll reset runs only
        /// after every section is filled.
        /// </summary>
        public async Task Reload(PracticeViewModel viewModel)
        {
            if (viewModel == null)
            {
                return;
            }

            this.viewModel = viewModel;

            await SetUpImage();
            SetUpAudio();
            await SetUpTranslation();
            SetUpDefinition();

            NestedScrollView.SmoothScrollTo(0, 0);
        }

        /// <summary>
        /// Reuses the click handler with null arguments, so it does nothing when the stored model
        /// has no audio hint.
        /// </summary>
        public void PlaySound()
        {
            AudioPlaybackOnClick(null, null);
        }

        /// <summary>
        /// Inflates the layout and attaches it with this view as root, then caches the child views.
        /// Both headers get localized text, the primary corporate color and a custom font. The
        /// definition value gets the same font with the practice value size.
        /// </summary>
        void Initialize(Context context)
        {
            mContext = context;
            LayoutInflater.From(context).Inflate(Resource.Layout.vertical_hints_container, this, true);

            AudioButton = FindViewById<AudioPlaybackBtn>(Resource.Id.audio_btn);
            ImageView = FindViewById<ImageView>(Resource.Id.image);
            NestedScrollView = FindViewById<ScrollableView>(Resource.Id.scroll);

            TranslationsContainer = FindViewById<LinearLayout>(Resource.Id.translation_container);
            TranslationsHolder = FindViewById<LinearLayout>(Resource.Id.translation_holder);
            LabelTranslation = FindViewById<TextView>(Resource.Id.label_translation);
            LabelTranslation.Text = Mobile.Tools.Localized.Dictionary.TranslationTableHeader;
            LabelTranslation.SetTextColor(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
            FontsUtil.applyCustomFont(LabelTranslation, FontsUtil.BaufraDemibold);
            FontsUtil.SetDefinitionTitleFontSize(LabelTranslation);

            DefinitionContainer = FindViewById<LinearLayout>(Resource.Id.definition_container);
            DefinitionValueTextView = FindViewById<TextView>(Resource.Id.definition);
            LabelDefinition = FindViewById<TextView>(Resource.Id.label_definition);
            LabelDefinition.Text = Mobile.Tools.Localized.Dictionary.DefinitionTableHeader;
            LabelDefinition.SetTextColor(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
            FontsUtil.applyCustomFont(LabelDefinition, FontsUtil.BaufraDemibold);
            FontsUtil.SetDefinitionTitleFontSize(LabelDefinition);

            FontsUtil.applyCustomFont(DefinitionValueTextView, FontsUtil.BaufraDemibold);
            FontsUtil.SetDefinitionPracticeValueFontSize(DefinitionValueTextView);
        }

        /// <summary>
        /// Plays only when the model has an audio hint and the context is a PracticeActivity; in
        /// every other case the click is ignored.
        /// </summary>
        void AudioPlaybackOnClick(object sender, EventArgs eventArgs)
        {
            if (viewModel.AudioHintViewModel != null)
            {
                Context context = mContext;
                if (context is PracticeActivity activity)
                {
                    activity.RunOnUiThread(async () =>
                    {
                        try
                        {
                            // The callback receives the audio file and gives the button its file
                            // URI. Then, on the UI thread, it switches the button to the white
                            // background and starts playback. A TextToSpeeh built on this context
                            // is passed as the second argument.
                            await viewModel.AudioHintViewModel.PlayAudio(
                                (audioFile) =>
                                {
                                    AudioButton.setSoundUri(Android.Net.Uri.FromFile(new Java.IO.File(audioFile.Path)));
                                    activity.RunOnUiThread(() =>
                                    {
                                        AudioButton.SetBackgroundResource(0);
                                        AudioButton.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.white_button));
                                        AudioButton?.playSound();
                                    });
                                },
                                new TextToSpeeh(mContext),
                                null);
                        }
                        catch (Exception exp)
                        {
                            // Any exception from PlayAudio shows the handled-exception dialog and
                            // puts the button into its error state, both on the UI thread.
                            activity.RunOnUiThread(() =>
                            {
                                Utils.Utils.ShowExceptionHandledDlg(exp, activity);
                                AudioButton?.HandleError();
                            });
                        }
                    });
                }
            }
        }

        async Task SetUpTranslation()
        {
            // Rows from the previous reload are removed first so they don't pile up. When there is
            // no translation hint, only the label is hidden and the container keeps its previous
            // visibility.
            TranslationsHolder.RemoveAllViews();
            
            if (viewModel.TranslationHintViewModel == null)
            {
                LabelTranslation.Visibility = ViewStates.Gone;
                return;
            }

            // A null hint model gives the TranslationsViewModel a null list; otherwise the list
            // comes from the hint model. The translations are fetched for the current exercise
            // sense, with English as the language.
            List<Translation> translations = viewModel.TranslationHintViewModel?.Model == null
                ? null
                : TranslationHintExtentions.GetTranslations(viewModel.TranslationHintViewModel.Model);
            var translationsViewModel = new TranslationsViewModel(viewModel.GetCurrentExerciseSense.sense, Language.ENGLISH, translations);
            await translationsViewModel.FetchAsync();
            for (var i = 0; i < translationsViewModel.ViewModels.Count; i++)
            {
                TranslationViewModel translation = translationsViewModel.ViewModels[i];
                // Only entries that have a description get a row. For example, three view models
                // with one empty description give two rows.
                if (string.IsNullOrEmpty(translation.Description))
                {
                    continue;
                }

                // Inflated with attachToRoot false so the holder supplies the layout params, and
                // the row is added explicitly below.
                View translationLayout = LayoutInflater.FromContext(mContext).Inflate(
                    Resource.Layout.sense_translation_item, TranslationsHolder, false);

                TextView languageView = translationLayout.FindViewById<TextView>(Resource.Id.language);
                ImageView imageView = translationLayout.FindViewById<ImageView>(Resource.Id.language_flag);

                languageView.Text = translation.Description;
                FontsUtil.applyCustomFont(languageView, FontsUtil.BaufraDemibold);
                FontsUtil.SetDefinitionPracticeValueFontSize(languageView);
                imageView.SetImageDrawable(
                    ImageUtils.GetFlagDrawableByFilePathName(translation.FlagImageFile.Path,mContext));
                // Rows are appended in order, so skipped entries leave no gaps.
                TranslationsHolder.AddView(translationLayout);
            }

            // The label and the container are shown only when at least one row was added. For
            // example, if every description is empty, both are hidden.
            LabelTranslation.Visibility = TranslationsHolder.ChildCount > 0 ? ViewStates.Visible : ViewStates.Gone;
            TranslationsContainer.Visibility = LabelTranslation.Visibility;
        }

        /// <summary>
        /// The text, the label and the container all depend on whether a definition hint exists. A
        /// null hint clears the text and hides both.
        /// </summary>
        void SetUpDefinition()
        {
            DefinitionValueTextView.Text = viewModel.DefinitionHintViewModel?.Definition;
            LabelDefinition.Visibility = viewModel.DefinitionHintViewModel == null ? ViewStates.Gone : ViewStates.Visible;
            DefinitionContainer.Visibility = viewModel.DefinitionHintViewModel == null ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Uses the first image hint among the default hints. If one exists, its file is loaded and
        /// the image is shown; otherwise the view is hidden with an animation. Any exception is
        /// written to the console, and the view is hidden without animation.
        /// </summary>
        async Task SetUpImage()
        {
            try
            {
                var hintModel = viewModel.DefaultHints.FirstOrDefault(x => x is ImageHintViewModel) as ImageHintViewModel;
                if (hintModel != null)
                {
                    File imageFile = await hintModel.LoadImageAsync();
                    ImageView.Visibility = ViewStates.Visible;
                    ImageUtils.SetAdjustedBitmapFromFileOrFromCache(ImageView, imageFile.Path, true, true, () => { });
                }
                else
                {
                    ImageUtils.SetVisibilityWithAnimation(ImageView, false, () => { });
                }
            }
            catch (Exception exception)
            {
                System.Console.WriteLine(exception);
                ImageView.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Restyles the button on every reload. The background is cleared and then set to the
        /// circle border, and the stop drawable and color filters are applied. Visibility depends
        /// on whether an audio hint exists.
        /// </summary>
        void SetUpAudio()
        {
            AudioButton.SetBackgroundResource(0);
            AudioButton.SetStopResource(Resource.Drawable.hint_audio_selected);
            AudioButton.SetBackgroundResource(Resource.Drawable.circle_audio_border);
            AudioButton.Visibility = (viewModel.AudioHintViewModel == null) ? ViewStates.Gone : ViewStates.Visible;
            AudioButton.SetColorFilter(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(),
                PorterDuff.Mode.SrcIn);
            // The sound helper is null when the context is not an InitializerActivity.
            AudioButton.SetSoundHelper((mContext as InitializerActivity)?.GetSoundHelper());
            // Removing the handler before adding it keeps exactly one subscription across repeated
            // reloads, so each click plays once.
            AudioButton.Click -= AudioPlaybackOnClick;
            AudioButton.Click += AudioPlaybackOnClick;
            AudioButton.SetStopColorFilter(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
            AudioButton.SetPaintStrokeWidth(audioBorderWidth);
            // When playback ends, the circle border background is restored on the UI thread,
            // replacing the white background set when playback started.
            AudioButton.OnEndPlayback = (o, e) =>
            {
                (mContext as PracticeActivity)?.RunOnUiThread(() =>
                {
                    AudioButton.SetBackgroundResource(Resource.Drawable.circle_audio_border);
                });
            };
        }
    }
}
