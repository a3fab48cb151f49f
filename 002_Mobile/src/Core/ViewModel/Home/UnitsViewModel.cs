/*
 * Lists the units of one Subject for selection and activation, built on ListViewModel. FetchModels
 * exposes the subject's units, InitializeViewModels prefetches data for each UnitViewModel created
 * so far, and GetViewModel returns those prefetched instances with their selection flag applied.
 * Selection is kept as a set of IndexPaths apart from the view models, so it survives view model
 * recreation and is cleared after a bulk activation. Book-level text and cover data come from a
 * BookPurchaseViewModel built for the subject.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mobile.Tools;
using Mobile.Core.ViewModel.Home;
using MobileBackend.ExerciseContent;
using MobileBackend.UserData;
using SolvoVia.UserData;
using SolvoVia.Content;
using static SolvoVia.Dictionaries;
using Mobile.Core.Tools;
using MobileBackend.Common;
using Mobile.Core.Model;

namespace Mobile.Core.ViewModel.Home
{
	public class UnitsViewModel : ListViewModel<IUnit,UnitViewModel>
	{
		#region Fields

		private Subject Subject {get; set;}
		private bool IsUnitSpecificPracticeEnabled {get; set;}
		HashSet<IndexPath> SelectedIndexPaths = new HashSet<IndexPath> ();
		List<UnitViewModel> FetchedUnitViewModels = new List<UnitViewModel>();

		#endregion

		/// <summary>
		/// This constructor leaves Subject and CoursebookViewModel null, so FetchModels and the
		/// book-related properties depend on the Subject constructor.
		/// </summary>
		public UnitsViewModel ()
		{}

		public UnitsViewModel (Subject model)
		{
			Subject = model;
			CoursebookViewModel = new BookPurchaseViewModel (new CoursebookDescription (Subject), IndexPath.Zero);
			IsUnitSpecificPracticeEnabled = UserProfile.publisherBranding.config.practiceWorkflow.isUnitSpecificPracticeAvailable;
		}

		protected override Task<List<IUnit>> FetchModels ()
		{
			return Task.FromResult (Subject.units.Select (unit => (IUnit)unit).ToList ());
		}

		public async Task InitializeViewModels()
		{
			// Captures the view models the base class currently holds and awaits FetchData on all
			// of them concurrently; GetViewModel reuses only instances captured here.
			FetchedUnitViewModels = ViewModels;
			await Task.WhenAll(FetchedUnitViewModels.Select(x => x.FetchData()));
		}

		public override UnitViewModel GetViewModel (IndexPath indexPath)
		{
			var vm = base.GetViewModel (indexPath);

			// A prefetched instance with the same IndexPath replaces the fresh base one, so its
			// loaded data is kept; otherwise the base view model is returned unfetched.
			var fetchedViewModel = FetchedUnitViewModels.FirstOrDefault(x => x.IndexPath == indexPath);
			if(fetchedViewModel != null)
			{
				vm = fetchedViewModel;
			}

			// Selection is applied again on every lookup because it is stored in
			// SelectedIndexPaths, not in the view model.
			vm.IsSelected = SelectedIndexPaths.Contains (indexPath);

			return vm;
		}

		#region View

		public BookPurchaseViewModel CoursebookViewModel;

		public string HeaderTitle
		{
			get {return CoursebookViewModel.Title;}
		}

		public string Title
		{
			get {return Subject.fullTitle;}
		}

		public File ImageDefaultFile 
		{
			get { return File.FromPath ("Images/Covers/no_cover"); }
		}

		public File BackgroundImageDefaultFile
		{
			get {return File.FromPath ("Images/Covers/no_cover_background");}
		}

        [Obsolete("Use Task <File> CoverImageFile () instead")]
		public File CoverImageFile
		{
			get {return File.FromPath (CoursebookViewModel.CoverBackgroundImage);}
		}

        [Obsolete("Use Task <File> CoverImageFile () instead")]
		public File CoverFullImageFile
		{
			get {return File.FromPath (CoursebookViewModel.CoverImage);}
		}

        [Obsolete("Use Task <File> CoverImageFile () instead")]
		public File BackgroundFullImageFile
		{
			get { return File.FromPath (CoursebookViewModel.CoverBackgroundImage); }
		}

		public string DifficultyLevelDescription
		{
			get {return CoursebookViewModel.LevelsDescription;}
		}

		public string UnitsAndWordsDescription
		{
			get {return CoursebookViewModel.WordsCountDescription;}
		}

		public bool IsAnySelected
		{
			get {return SelectedIndexPaths.Count > 0;}
		}

		public bool IsLastSelected
		{
			// Looks only at section 0; e.g. with 5 units this checks row 4.
			get {return SelectedIndexPaths.Contains (IndexPath.Create(0, Models.Count()-1));}
		}

		public CoursebookDescription GetCoursebookDescription
		{
			get
			{
				return new CoursebookDescription (Subject);
			}
		}

		public bool IsEnabled
		{
			get { 
				return CoursebookViewModel.IsAvailable;
			}
		}

		public void Toggle(IndexPath indexPath)
		{
			if(SelectedIndexPaths.Contains(indexPath))
			{
				SelectedIndexPaths.Remove(indexPath);
			}
			else
			{
				SelectedIndexPaths.Add(indexPath);
			}
		}

		public void DeselectAll()
		{
			SelectedIndexPaths.Clear();
		}

		public async Task DeactivateAsync(IndexPath indexPath)
		{
			// Models that are not Unit instances are ignored.
			var unit = GetModel(indexPath) as Unit;
			if(unit != null)
			{
				await unit.Deactivate();
			}
		}

		public async Task ActivateAsync(IndexPath indexPath)
		{
			var unit = GetModel(indexPath) as Unit;
			if(unit != null)
			{
				await unit.Activate ();
			}
		}

		public async Task ActivateSelectedAsync()
		{
			// Activations run concurrently, and the selection is cleared only after all of them
			// finish; if one throws, the exception propagates and the selection stays in place.
			await Task.WhenAll(SelectedIndexPaths.Select((x) => (GetModel(x) as Unit).Activate()));
			SelectedIndexPaths.Clear();
		}

		public bool CanEdit(IndexPath indexPath)
		{
			// Only units that are already active can be edited.
			return GetModel(indexPath).isActive;
		}

		public async Task<bool> CanStartPractice()
		{
			return await LearningItemProgress.GetDueProgressesCount() > 0;
		}

        public Task<File> GetCoverImageFile()
        {
            // If the download task faulted, t.Result rethrows its exception wrapped in an
            // AggregateException, so the returned task faults too.
            return MobileResourceDownload.GetCover(Subject)
                                         .ContinueWith((t) => File.FromPath(t.Result));
        }

        public Task<File> GetBackgroundImageFile()
        {
            return MobileResourceDownload.GetBackground(Subject)
                                         .ContinueWith((t) => File.FromPath(t.Result));
        }
		#endregion
	}
}
