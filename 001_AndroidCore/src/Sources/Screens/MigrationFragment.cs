/*
 * Shows a migration prompt whose texts can switch between four languages through flag buttons.
 * localizedMap ties each flag ImageButton to a Language, and OnLanguageChange reads it to update
 * selectedLanguage, the highlighted selectedButton and every label from the view model.
 * OnCreateView ends by selecting English, which fills the texts. Migrate opens the view model's
 * URL in a viewing activity, and Cancel only invokes the OnDismiss callback that the host assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using static SolvoVia.Dictionaries;
using Mobile.Tools;
using Mobile.ViewModel;

namespace Android.Core.Sources.Screens
{
	public class MigrationFragment : FragmentDisp
	{
		private Button cancelButton;
		private Button migrateButton;
		private TextView titleLabel;
		private TextView descriptionLabel;
		private UserMigrationViewModel viewModel;

		/// <summary>
		/// English is the default both here and in the constructor, and again when OnCreateView
		/// selects the English flag.
		/// </summary>
		private Language selectedLanguage = Language.ENGLISH;
		private ImageButton selectedButton;

		/// <summary>
		/// Keys are the flag buttons; OnLanguageChange also uses the map to reject clicks from
		/// views it does not contain.
		/// </summary>
		private Dictionary<ImageButton, Language> localizedMap;

		/// <summary>
		/// Set by the host; when it is null, Cancel does nothing.
		/// </summary>
		public Action OnDismiss { get; set; }

		public MigrationFragment(UserMigrationViewModel viewModel)
		{
			this.viewModel = viewModel;
			selectedLanguage = Language.ENGLISH;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View root = inflater.Inflate(Resource.Layout.migration_layout, container, false);

			cancelButton = root.FindViewById<Button>(Resource.Id.cancel_migration_button);
			FontsUtil.applyCustomFont(cancelButton, FontsUtil.BaufraDemibold);

			cancelButton.Click += (s, a) =>
			{
				this.OnCancel();
			};

			cancelButton.SetBackgroundResource(Resource.Drawable.blue_filled_frame);
			cancelButton.SetTextColor(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());

			if (!viewModel.showCancelButton)
			{
				// Invisible rather than Gone keeps the button's space in the layout.
				cancelButton.Visibility = ViewStates.Invisible;
			}

			migrateButton = root.FindViewById<Button>(Resource.Id.migrate_button);
			FontsUtil.applyCustomFont(migrateButton, FontsUtil.BaufraDemibold);

			migrateButton.Click += (s, a) =>
			{
				this.OnMigrate();
			};
			migrateButton.SetBackgroundResource(Resource.Drawable.wizard_button_background);
			migrateButton.SetTextColor(Android.Graphics.Color.White);

			titleLabel = root.FindViewById<TextView>(Resource.Id.title_migration_label);
			FontsUtil.applyCustomFont(titleLabel, FontsUtil.BaufraDemibold);

			descriptionLabel = root.FindViewById<TextView>(Resource.Id.description_migration_label);
			FontsUtil.applyCustomFont(descriptionLabel, FontsUtil.BaufraDemibold);

			localizedMap = new Dictionary<ImageButton, Language>();
			localizedMap.Add(root.FindViewById<ImageButton>(Resource.Id.english_button), Language.ENGLISH);
			localizedMap.Add(root.FindViewById<ImageButton>(Resource.Id.spanish_button), Language.SPANISH);
			localizedMap.Add(root.FindViewById<ImageButton>(Resource.Id.polish_button), Language.POLISH);
			localizedMap.Add(root.FindViewById<ImageButton>(Resource.Id.turkish_button), Language.TURKISH);

			foreach (var key in localizedMap.Keys)
			{
				key.SetBackgroundColor(Android.Graphics.Color.White);

				key.Click += (s, a) =>
				{
					this.OnLanguageChange(s);
				};
				// This background resource replaces the white color set just above, so each flag
				// starts unselected.
				key.SetBackgroundResource(ImageUtils.GetDrawableIdByName("flag_button_background", Context));
			}

			// If no English button is found, null is passed, the method returns early and the
			// labels keep their layout text.
			OnLanguageChange(localizedMap.Where(p => p.Value == Language.ENGLISH).Select(p => p.Key).FirstOrDefault());

			return root;
		}

		private void OnMigrate()
		{
			// The URL is the same whichever language is selected; only the button texts vary with
			// the language.
			var uri = Android.Net.Uri.Parse(viewModel.GetMigrationButtonUrl());
			var intent = new Intent(Intent.ActionView, uri);
			StartActivity(intent);
		}

		private void OnCancel()
		{
			this.OnDismiss?.Invoke();
		}

		/// <summary>
		/// Ignores anything that is not a mapped flag. Otherwise it resets the previously selected
		/// flag, updates all four texts and highlights the new flag. For example, tapping Polish
		/// after English un-highlights English and shows the Polish texts.
		/// </summary>
		private void OnLanguageChange(Object obj)
		{
			var button = obj as ImageButton;

			if (button == null || !localizedMap.ContainsKey(button))
			{
				return;
			}

			selectedLanguage = localizedMap[button];

			if (selectedButton != null)
			{
				selectedButton.SetBackgroundResource(ImageUtils.GetDrawableIdByName("flag_button_background", Context));
			}

			migrateButton.Text = viewModel.GetMigrationButtonText(selectedLanguage);
			titleLabel.Text = viewModel.GetTitle(selectedLanguage);
			cancelButton.Text = viewModel.GetCancelButtonText(selectedLanguage);
			descriptionLabel.Text = viewModel.GetDescription(selectedLanguage);

			selectedButton = button;
			selectedButton.SetBackgroundResource(ImageUtils.GetDrawableIdByName("flag_button_background_selected", Context));
		}
	}
}
