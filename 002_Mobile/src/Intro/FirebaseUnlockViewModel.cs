/*
 * Builds the screen shown after a voucher redemption. It lists one book view model for each
 * unlocked subject, plus a dictionary entry when a dictionary was unlocked. It also supplies the
 * heading text, the decision to show a content selector, and a call that clears the stored
 * redemption once the screen has been shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.ViewModel.Home;
using Mobile.Core.ViewModel.Intro;
using Mobile.Core.Model;
using Mobile.Core.Tools;
using Mobile.Core.Tools.Extentions;
using Mobile.Tools;
using MobileBackend.Common;
using MobileBackend.ExerciseContent;
using MobileBackend.UserData;
using Color = Mobile.Tools.Color;
using File = Mobile.Tools.File;
using static MobileBackend.UserData.UserProfile;
using SolvoVia.Common;


namespace Mobile.Intro
{
	public class FirebaseUnlockViewModel
	{
		VoucherRedemption info;
		public List<BookViewModel> ViewModels;

		public FirebaseUnlockViewModel(VoucherRedemption info)
		{
			this.info = info;
			ViewModels = new List<BookViewModel>();

			// With no redemption the list stays empty.
			if (info == null)
				return;

			var subjects = info.GetSubjects() ?? new Subject[] { };
			if (subjects != null)
			{
				// Books get flat indexes 0 to n-1 in subject order.
				for (var i = 0; i < subjects.Length; i++)
					ViewModels.Add(new BookViewModel(subjects[i], IndexPath.CreateFlat(i)));
			}
			// The dictionary entry takes the next index, subjects.Length. It has no subject model
			// and gets its cover from the redemption.
			if (info.hasUnlockedDictionary)
				ViewModels.Add(new FirebaseDictionaryViewModel(null, IndexPath.CreateFlat(subjects.Length), info.GetDictionaryCover()));
		}

		public void SetFirebaseWasShown() => VoucherRedemption.ResetLastRedemption();

		public bool UnlockedDictionary => info.hasUnlockedDictionary;
		public bool ShowContentSelector
		{
			get
			{
				// Waits synchronously for the activated subjects. The selector is offered only
				// when nothing was unlocked and no subject is active.
				var hasActiveSubject = Subject.ReadActivated().Result.Any(s => s.isActive);
				return !ViewModels.Any() && !hasActiveSubject;
			}
		}

		public string YouHaveUnlocked
		{
			get
			{
				// Any count other than one, including zero, uses the multiple form. For example,
				// three books plus a dictionary give 4.
				if (ViewModels.Count != 1)
				{
					return String.Format(Localized.Home.YouHaveUnlockedMultiple, ViewModels.Count);
				}
				else
				{
					return Localized.Home.YouHaveUnlocked1;
				}
			}
		}

		public class FirebaseDictionaryViewModel : BookViewModel
		{
			readonly Task<string> coverImageFile;

			public FirebaseDictionaryViewModel(Subject model, IndexPath indexPath, Task<string> coverImageFile)
				: base(model, indexPath)
			{
				this.coverImageFile = coverImageFile;
			}

			/// <summary>
			/// Turns the cover path task into a File once the path is ready.
			/// </summary>
			public override Task<File> CoverImageFile() => coverImageFile.ContinueWith(t => File.FromPath(t.Result));
		}

	}
}
