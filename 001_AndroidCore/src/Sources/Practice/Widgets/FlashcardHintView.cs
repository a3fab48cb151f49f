/*
 * A LinearLayout that shows one flashcard hint. The constructor sorts the hint model into a
 * HintType, then Init inflates the hint layout and fills the title, the details text, translation
 * rows or an image, depending on that type. Init is asynchronous and the constructor does not
 * await it, so rows for a translation hint appear only once their view model has loaded.
 * SetDetails hides the translations container and SetTranslations shows it again, so the order of
 * these calls decides which one stays visible. When the view is detached, the image view's
 * background bitmap is recycled.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Core.Sources.Utils;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Core.ViewModel.Practice;
using Mobile.Tools;
using Android.Runtime;

namespace Android.Core.Sources.Practice.Widgets
{
	public class FlashcardHintView : LinearLayout
	{
		private TextView mTitle;
		private TextView mDetails;
		private ImageView mImage;
		private LinearLayout mTranslationsContainer;
		readonly IHintViewModel mHintModel;
		private readonly HintType mHintType;

		public FlashcardHintView(Context context, IHintViewModel model) : base(context)
		{
			mHintModel = model;
			// The type must be set before Init runs, because Init and SetDetails branch on it.
			mHintType = DefineHintType(model);
			Init();
		}

		/// <summary>
		/// The two translation subtypes are tested only inside the IDefinitionHintViewModel branch.
		/// Any other definition hint maps to Definition, and a model that matches no case maps to
		/// None.
		/// </summary>
		public static HintType DefineHintType(IHintViewModel hint)
		{
			if (hint is IDefinitionHintViewModel)
			{
				if (hint is TranslationHintViewModel)
					return HintType.Translation;

				if (hint is ExternalTranslationHintViewModel)
					return HintType.ExternalTranslation;

				return HintType.Definition;
			}

			if (hint is ImageHintViewModel)
				return HintType.Image;

			return HintType.None;
		}

		public HintType GetHintType()
		{
			return mHintType;
		}

		private async Task Init()
		{
			View.Inflate(Context, Resource.Layout.flashcard_displayed_hint, this);
			mImage = FindViewById<ImageView>(Resource.Id.flashcard_hint_details_image);
			// Non-image hints drop the image view from the layout and null the field.
			// OnDetachedFromWindow relies on that null to skip bitmap cleanup.
			if (mHintType != HintType.Image)
			{
				RemoveView(mImage);
				mImage = null;
			}

			mTranslationsContainer = FindViewById<LinearLayout>(Resource.Id.flashcard_translations_container);
			mTitle = FindViewById<TextView>(Resource.Id.flashcard_hint_name);
			mDetails = FindViewById<TextView>(Resource.Id.flashcard_hint_details);

			mTitle.Visibility = ViewStates.Visible; //force to set visible for all hint types because visibility is sticky and can be reused one hint for a few cards
			FontsUtil.applyCustomFont(mTitle, FontsUtil.BaufraDemibold);
			FontsUtil.applyCustomFont(mDetails, FontsUtil.BaufraDemibold);

			//Support for multiple symbols in the top text and font size
			FontsUtil.SetDefinitionTitleFontSize(mTitle);
			FontsUtil.SetGapDefinitionPracticeValueFontSize(mDetails);

			mTitle.SetTextColor(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
			// The uppercased Name is only a fallback title. Definition hints overwrite it below.
			// SetDetails("") also clears the text and hides the translations container.
			SetHintTitle(mHintModel.Name?.ToUpper());
			SetDetails("");

			if (mHintModel is IDefinitionHintViewModel)
			{
				SetHintTitle((mHintModel as IDefinitionHintViewModel).Title?.ToUpper());
				var externalModel = mHintModel as ExternalTranslationHintViewModel;
				var translationsModel = mHintModel as TranslationHintViewModel;
				var hint = (IDefinitionHintViewModel)mHintModel;
				// Both translation kinds get empty details text, because their content is shown as
				// translation rows instead.
				var definition = translationsModel != null || externalModel != null ? "" : hint.Definition;
				SetDetails(definition);

				if (externalModel != null)
				{
					// An empty Title counts as an error. The row is then drawn without a flag, and
					// SetDetails picks the smaller base8dp text size.
					SetTranslations(externalModel.Definition, externalModel.Flag, string.IsNullOrEmpty(externalModel.Title));
					var translationServiceImg = FindViewById<ImageView>(Resource.Id.translation_service_image);
					if (!string.IsNullOrEmpty(externalModel.Title))
						ImageUtils.SetAdjustedBitmapFromFileOrFromCache(translationServiceImg, externalModel.TranslationServiceImage, false, true, null);
					translationServiceImg.Visibility = string.IsNullOrEmpty(externalModel.Title) ? ViewStates.Gone : ViewStates.Visible;
					var translationsServiceFlag = FindViewById<ImageView>(Resource.Id.translation_service_flag);
					translationsServiceFlag.SetImageDrawable(ImageUtils.GetFlagDrawableByFilePathName(externalModel.Flag, translationsServiceFlag.Context));
					// The external title replaces the uppercased one set above and is not
					// uppercased itself.
					SetHintTitle(externalModel.Title);
				}

				if (translationsModel != null)
					SetTranslations(await translationsModel.GetTranslationsViewModel());
			}
			else if (mHintType == HintType.Image)
			{
				var imageModel = mHintModel as ImageHintViewModel;
				// Image hints show no title, only the picture.
				mTitle.Visibility = ViewStates.Gone;
				if (imageModel != null && mImage != null)
				{
					mImage.Visibility = ViewStates.Visible;
					// ShowImage is async void and is not awaited, so the bitmap is set whenever
					// the file task finishes.
					ShowImage(imageModel.LoadImageAsync());
				}
			}
		}

		private void SetHintTitle(string name)
		{
			mTitle.Text = name;
		}

		private void SetDetails(string details)
		{
			mDetails.Text = details;
			mTranslationsContainer.Visibility = ViewStates.Gone;
			if (mHintType == HintType.ExternalTranslation)
			{
				var model = mHintModel as ExternalTranslationHintViewModel;
				var resId = string.IsNullOrEmpty(model.Title) ? Resource.Dimension.base8dp : Resource.Dimension.translation_text_size;

				var px = Context.Resources.GetDimension(resId);
				mDetails.SetTextSize(Android.Util.ComplexUnitType.Px, px);
			}
		}

		/// <summary>
		/// A null task clears the image and returns. Otherwise the details text and translation
		/// rows are cleared first, and the bitmap is loaded from the file path once the task
		/// completes.
		/// </summary>
		private async void ShowImage(Task<File> image)
		{
			if (image == null)
			{
				mImage.SetImageBitmap(null);
				mImage.SetImageDrawable(null);
				return;
			}
			mTranslationsContainer.Visibility = ViewStates.Gone;
			mDetails.Text = "";
			mImage.Visibility = ViewStates.Visible;
			await image;
			var path = image.Result.Path;
			ImageUtils.SetAdjustedBitmapFromFileOrFromCache(mImage, path, true, false, null);
		}

		/// <summary>
		/// Rebuilds the rows from scratch and skips entries with an empty Description. The details
		/// text is hidden and the container shown even when no row gets added.
		/// </summary>
		public void SetTranslations(TranslationsViewModel translationsViewModel)
		{
			mTranslationsContainer.RemoveAllViews();
			for (int i = 0; i < translationsViewModel.ViewModels.Count; i++)
			{
				var item = translationsViewModel.ViewModels[i];
				if (string.IsNullOrEmpty(item.Description)) continue;
				var view = LayoutInflater.FromContext(mTranslationsContainer.Context)
										 .Inflate(Resource.Layout.sense_translation_item, mTranslationsContainer, false);
				var language = view.FindViewById<TextView>(Resource.Id.language);
				var imageView = view.FindViewById<ImageView>(Resource.Id.language_flag);
				language.Text = item.Description;
				FontsUtil.applyCustomFont(language, FontsUtil.BaufraDemibold);
				FontsUtil.SetDefinitionPracticeValueFontSize(language);
				imageView.SetImageDrawable(ImageUtils.GetFlagDrawableByFilePathName(item.FlagImageFile.Path, mTranslationsContainer.Context));
				mTranslationsContainer.AddView(view);
			}
			mDetails.Visibility = ViewStates.Gone;
			mTranslationsContainer.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// A row is inflated only while the container is empty, so repeated calls never add a
		/// second row.
		/// </summary>
		private void SetTranslations(string definition, string flag, bool error = false)
		{
			mTranslationsContainer.Visibility = ViewStates.Visible;
			if (mTranslationsContainer.ChildCount != 0)
				return;
			InflateTranslationItem(definition, flag, error);
		}

		private void InflateTranslationItem(string definition, string flag, bool error)
		{
			var view = View.Inflate(Context, Resource.Layout.sense_translation_item, null);
			var language = view.FindViewById<TextView>(Resource.Id.language);
			var imageView = view.FindViewById<ImageView>(Resource.Id.language_flag);
			language.Text = definition;
			FontsUtil.applyCustomFont(language, FontsUtil.BaufraDemibold);
			FontsUtil.SetDefinitionPracticeValueFontSize(language);

			// The flag name is resolved to a file path before its drawable is looked up.
			var imageFile = Mobile.Tools.File.FromPath(flag).Path;

			imageView.SetImageDrawable(error ? null : ImageUtils.GetFlagDrawableByFilePathName(imageFile, Context));
			mTranslationsContainer.AddView(view);
		}

		/// <summary>
		/// The bitmap is taken from the image view's Background, not its image. The view's image is
		/// cleared before that bitmap is recycled.
		/// </summary>
		protected override void OnDetachedFromWindow()
		{
			base.OnDetachedFromWindow();
			// prevent memory leaks for images
			if (mImage == null)
				return;

			var drawable = mImage.Background as BitmapDrawable;
			var bmp = drawable?.Bitmap;

			mImage.SetImageBitmap(null);
			mImage.SetImageBitmap(null);
			bmp?.Recycle();
		}

		/// <summary>
		/// The numeric values are set explicitly. None is returned for models that are neither
		/// definition nor image hints.
		/// </summary>
		public enum HintType
		{
			Definition = 0,
			Translation = 1,
			ExternalTranslation = 2,
			Image = 3,
			None = 4
		}
	}
}
