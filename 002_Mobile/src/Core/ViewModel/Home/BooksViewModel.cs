/*
 * Lists books (Subjects) for the home screen, and the list type given at construction chooses
 * which subjects are loaded. FetchModels supplies the subjects that the ListViewModel base holds
 * as BookViewModels in ViewModels. The other members query those loaded view models for active
 * books, the first entry and covers, so their answers reflect only the data already fetched.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Configuration;
using Mobile.Core.Tools;
using Mobile.Tools;
using MobileBackend.DictionaryApi;
using MobileBackend.ExerciseContent;
using MobileBackend.UserData;
using Mobile.Home;

namespace Mobile.Core.ViewModel.Home
{
	public class BooksViewModel : ListViewModel<Subject, BookViewModel>
	{
		public enum BooksListType
		{
			All,
			ActivatedOnly,
			CourseBooksOnly,
			WordListOnly
		}

		private readonly BooksListType listType;
		private readonly string CustomerSubjectId = "consumer_coursebook";

		public BooksViewModel (BooksListType type)
		{
			listType = type;
		}

		/// <summary>
		/// Only ActivatedOnly reads asynchronously; the other cases read synchronously and wrap the
		/// result in a completed task. An unknown value falls through to All.
		/// </summary>
		protected override Task<List<Subject>> FetchModels ()
		{
			switch (listType)
			{
				case BooksListType.ActivatedOnly:
					return Subject.ReadActivated ();
				case BooksListType.CourseBooksOnly:
					return Task.FromResult<List<Subject>> (Subject.ReadAllRegular ());
				case BooksListType.WordListOnly:
					return Task.FromResult<List<Subject>> (Subject.ReadAllGeneralWordList ());
				case BooksListType.All:
				default:
					return Task.FromResult<List<Subject>> (Subject.ReadAll());
			}
		}
			
		/// <summary>
		/// Downloads covers one book at a time, in list order. The first exception ends the loop
		/// silently, so the books after that one keep their previous Cover.
		/// </summary>
		public async Task DownloadCovers()
		{
			try
			{
				for (var i = 0; i <  ViewModels.Count; i++)
				{
					var vm = ViewModels [i];
					var cover = await ViewModels [i].CoverImageFile ();
					vm.Cover = cover;
				}
			}
			catch (System.Exception)
			{
				
			}
		}

		/// <summary>
		/// Null when there are no sections or the first section is empty.
		/// </summary>
		public BookViewModel FirstViewModel
		{
			get { return (GetSectionsCount () > 0 && GetRowsCount (0) > 0) ? GetViewModel (IndexPath.Zero) : null; }
		} 

		public bool IsAnyBookActive
		{
			get{ 
				return ActivatedBooksCount > 0; 
			}
		}

		public int ActivatedBooksCount
		{
			get{ 
				return ViewModels.Count(viewModel => viewModel.Model.isActive); 
			}

		}

		public BookViewModel ActivatedBookViewModel
		{
			get{ 
				// Returns the first loaded book whose model is active, or null when the list is
				// empty or no book is active.
				return (GetSectionsCount () > 0 && GetRowsCount (0) > 0) ? ViewModels.FirstOrDefault(viewModel => viewModel.Model.isActive) : null; 
			}
		}

		/// <summary>
		/// Compares a fresh count of all subjects with the active books among those loaded; for
		/// example, 5 subjects with 5 active gives true.
		/// </summary>
		public bool AllCoursebooksSelected
		{
			get{ 
				return Subject.ReadAll().ToList().Count == ActivatedBooksCount; 
			}
		}
		public bool OnlyGeneralGroupAvailable
		{
			get{
				// True only when the current target's branding has exactly one subject group.
				return SubjectGroupExt.ReadAll (PublisherBranding.Get (Application.Current.GetTarget.value)).Count () == 1;
			}
		}
		/// <summary>
		/// Builds a menu-state group list, fetches it, and returns the model at flat index 0.
		/// </summary>
		public async Task<GroupBooksViewModel.GroupBookViewModel> GetSingleGroupDetailsViewModel()
		{
			var generalGroupVM = new GroupBooksViewModel (GroupBooksViewModel.State.Menu);
			await generalGroupVM.FetchAsync ();
			return generalGroupVM.GetModel (IndexPath.CreateFlat(0));
		}
	}
}
