/*
 * Runs the language step of the intro flow on top of a LanguagesViewModel in registration mode.
 * SaveUserData stores the chosen languages for a signed-in user, or registers a new empty account
 * otherwise. SaveUserDataAsync downloads resources for each selected language in turn.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Model;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Core.Tools;
using static SolvoVia.Dictionaries;
using MobileBackend.UserData;
using Mobile.Tools;
using Mobile.Downloads;
using MobileBackend.Common;
using System.IO;

namespace Mobile.Intro
{
	public class IntroLanguageSelectionViewModel
	{
		public LanguagesViewModel LanguagesViewModel { get; set; }

		public IntroLanguageSelectionViewModel()
		{
			LanguagesViewModel = new LanguagesViewModel(LanguagesViewModelMode.Registration);
		}

		/// <summary>
		/// The submit button appears only with at least two selected languages, which SaveUserData
		/// needs for the index 1 lookup.
		/// </summary>
		public bool SubmitButtonVisible { get => LanguagesViewModel.SelectedModels.Count > 1; }

		public async Task SaveUserDataAsync(Action<Exception> onError)
		{
			for (int i = 0; i < LanguagesViewModel.SelectedCount; i++)
			{
				// Downloads run one after another. Each call also sets the user languages to
				// English plus that language.
				await LanguagesViewModel.SelectedModels[i].DownloadAndSave(onError, null);
			}
		}

		public async Task<Error> SaveUserData()
		{
			var existingUser = UserProfile.Retrieve();
			if (existingUser != null && existingUser.isLoggedIn)
			{
				// A signed-in user just gets the selected languages stored, and no registration
				// happens.
				UserProfile.SetUserLanguages(LanguagesViewModel.SelectedModels.Select(l => l.Type));
				return null;
			}

			var signResult = await UserProfile.RegisterUser(
				UserProfile.CreateEmptyRegistrationData()
					.SetNativeLanguage(LanguagesViewModel.SelectedModels[1].Type));
			if (signResult.success)
			{
				return null;
			}
			else if (signResult.errorMessage != null)
			{
				return SignError.Create(signResult.errorMessage);
			}
			else
			{
				return SignError.User.RegistrationFailed;
			}
		}
	}
}
