/*
 * Builds a two-level book picker in which each subject group from the current target's publisher
 * branding becomes a GroupBookViewModel, and each subject in a group becomes a BookViewModel.
 * Selection changes stay pending as IsRecentlyAdded and IsRecentlyRemoved flags on the books until
 * SaveActivation turns them into Activate and DeActivate calls. The totals shown to the user are
 * the already activated subjects plus the net pending change. Each group reads these totals and
 * the save action from its parent, so FetchModels on the parent must run first; until then
 * GroupBookViewModels is null.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Mobile.Tools;
using Mobile.Core.ViewModel;
using Mobile.Core.ViewModel.Home;
using Mobile.Core.Tools;
using SolvoVia.Configuration;
using SolvoVia.Content;
using SolvoVia.UserData;
using MobileBackend.Common;
using MobileBackend.UserData;
using MobileBackend.ExerciseContent;


namespace Mobile.Home
{
    public class GroupBooksViewModel : ListViewModel<GroupBooksViewModel.GroupBookViewModel>
    {
        public enum State
        {
            Menu,
            Intro
        }

        const int maxSelectedBooksCount = 10;

        /// <summary>
        /// Net pending change across all groups: additions count +1 and removals count -1. For
        /// example, 2 added and 1 removed gives 1. Null book entries are skipped.
        /// </summary>
        int recentBooksCount
        {
            get
            {
                var returnedValue = 0;
                for (var j = 0; j < GroupBookViewModels.Count; j++)
                {
                    for (var i = 0; i < GroupBookViewModels[j].Books.Count; i++)
                    {
                        var book = GroupBookViewModels[j].Books[i];
                        if (book?.IsRecentlyAdded == true) returnedValue++;
                        if (book?.IsRecentlyRemoved == true) returnedValue--;
                    }
                }
                return returnedValue;
            }
        }

        public State ViewState { get; private set; }
        public List<GroupBookViewModel> GroupBookViewModels { get; private set; }

        /// <summary>
        /// Blocks on the activated-subject query and adds the pending net change, so 3 activated
        /// books plus a net pending change of 1 gives 4.
        /// </summary>
        public int SelectedBooksCount => Subject.ReadActivated().Result.Count() + recentBooksCount;
        public bool NextStepEnabled => SelectedBooksCount > 0;
        public string SelectedBooksCountString
        {
            get
            {
                if (SelectedBooksCount == 0) return "Please select at least one word list";
                return $"{SelectedBooksCount} word list(s) selected";
            }
        }
        /// <summary>
        /// Further picks are offered only while the projected total stays below 10, so the total
        /// reaches at most 10 through this check.
        /// </summary>
        public bool AnotherSelectionEnabled => SelectedBooksCount < maxSelectedBooksCount;

        public GroupBooksViewModel(State state)
        {
            ViewState = state;
        }

        protected override async Task<List<GroupBookViewModel>> FetchModels()
        {
            // All subject groups come from the branding of the running app's target. Each group is
            // wrapped once here, and this list replaces any earlier one.
            var subjectGroups = PublisherBranding.Get(global::Mobile.Tools.Application.Current.GetTarget.value).ReadAll().ToList();

            GroupBookViewModels = new List<GroupBookViewModel>();
            for (var i = 0; i < subjectGroups.Count; i++)
            {
                GroupBookViewModels.Add(new GroupBookViewModel(subjectGroups[i], this));
            }

            return await Task.FromResult(GroupBookViewModels);
        }

        /// <summary>
        /// Pending flags are applied one book at a time and each call is awaited before the next.
        /// Books with neither flag are left as they are, and groups whose Books is null are
        /// skipped.
        /// </summary>
        public async Task SaveActivation()
        {
            foreach (var groupBookViewModel in GroupBookViewModels)
            {
                if (groupBookViewModel.Books == null)
                {
                    continue;
                }
                foreach (var book in groupBookViewModel.Books)
                {
                    if (book?.IsRecentlyAdded == true)
                    {
                        await book.Activate();
                    }
                    else if (book?.IsRecentlyRemoved == true)
                    {
                        await book.DeActivate();
                    }
                }
            }
        }
        /// <summary>
        /// Unlike recentBooksCount, these two counts are not netted against each other; each counts
        /// only its own flag across all groups.
        /// </summary>
        public int GetDeactivatedBooksCount()
        {
            var returnedValue = 0;
            foreach (var groupBook in GroupBookViewModels)
            {
                if (groupBook.Books == null) continue;
                returnedValue += groupBook.Books.Count(arg => arg.IsRecentlyRemoved);
            }
            return returnedValue;
        }
        public int GetActivatedBooksCount()
        {
            var returnedValue = 0;
            foreach (var groupBook in GroupBookViewModels)
            {
                if (groupBook.Books == null) continue;
                returnedValue += groupBook.Books.Count(arg => arg.IsRecentlyAdded);
            }
            return returnedValue;
        }
        /// <summary>
        /// Covers are fetched one group at a time. The first failure ends the loop, so later groups
        /// keep a null Cover.
        /// </summary>
        public async Task DownloadCovers()
        {
            try
            {
                for (var i = 0; i < GroupBookViewModels.Count; i++)
                {
                    var groupBook = GroupBookViewModels[i];
                    var file = await GroupBookViewModels[i].CoverImageFile();
                    groupBook.Cover = file;
                }
            }
            // Don't do anything if a cover image file is not there.
            catch
            {
            }
        }

        /// <summary>
        /// One subject group in the picker. It holds its own books, but takes its totals, limits
        /// and saving from the parent list.
        /// </summary>
        public class GroupBookViewModel : ListViewModel<BookViewModel>
        {
            readonly GroupBooksViewModel parentVM;
            readonly Task<string> getCover;
            readonly int booksCount;

            /// <summary>
            /// Per-group count of active books plus the net pending change. With 2 active, 1 added
            /// and 1 removed, the result is 2, because the removed book is counted as active and
            /// then subtracted.
            /// </summary>
            int selectedBooksCount => Books == null ? 0
                                      : Books.Count(arg => arg.Model.isActive) + recentlySelectedBooksCount;
            int recentlySelectedBooksCount => Books == null ? 0
                                              : Books.Count(arg => arg.IsRecentlyAdded) - Books.Count(arg => arg.IsRecentlyRemoved);
            /// <summary>
            /// These totals cover every group, not only this one.
            /// </summary>
            public int DeactivatedBooksCount => parentVM.GetDeactivatedBooksCount();
            public int ActivatedBooksCount => parentVM.GetActivatedBooksCount();
            public bool IsSingle => parentVM.GroupBookViewModels.Count == 1;

            public List<BookViewModel> Books { get; set; }
            public string Description { get; private set; }
            public string Title { get; private set; }
            public File Cover { get; set; }

            /// <summary>
            /// With 5 books and 2 selected, this gives "5 word list(s) (2 selected)". With none
            /// selected, the part in brackets is left out.
            /// </summary>
            public string BooksCountString => booksCount + " word list(s)" + (selectedBooksCount == 0 ? string.Empty : $" ({selectedBooksCount } selected)");

            /// <summary>
            /// Reading t.Result rethrows a failed download, so awaiting this task fails and the
            /// caller's catch handles it.
            /// </summary>
            public Task<File> CoverImageFile()
            {
                return getCover.ContinueWith(t => File.FromPath(t.Result));
            }

            public string AllSelectedBooksCountString => parentVM.SelectedBooksCountString;
            public bool NextStepEnabled => parentVM.NextStepEnabled;
            public bool AnotherSelectionEnabled => parentVM.AnotherSelectionEnabled;

            public GroupBookViewModel(SubjectGroup subjectGroup, GroupBooksViewModel parentVM)
            {
                Title = subjectGroup.title;
                Description = subjectGroup.description;
                // The cover download starts during construction, so it runs while the list is
                // built, and CoverImageFile only waits for it.
                getCover = MobileResourceDownload.GetCover(subjectGroup);

                this.parentVM = parentVM;

                var subjectsList = subjectGroup.GetSubjects().ToList();

                Books = new List<BookViewModel>();
                for (var i = 0; i < subjectsList.Count; i++)
                {
                    Books.Add(new BookViewModel(subjectsList[i], IndexPath.CreateFlat(i)));
                }

                // The total is fixed here. Later changes to Books do not change the number shown
                // in BooksCountString.
                booksCount = Books.Count;
            }

            protected override Task<List<BookViewModel>> FetchModels()
            {
                return Task.FromResult(Books);
            }

            /// <summary>
            /// Saving from any single group applies the pending changes of every group through the
            /// parent.
            /// </summary>
            public async Task SaveActivation()
            {
                await parentVM.SaveActivation();
            }

            public async Task DownloadCovers()
            {
                try
                {
                    for (var i = 0; i < Books.Count; i++)
                    {
                        var book = Books[i];
                        var file = await Books[i].CoverImageFile();
                        book.Cover = file;
                    }
                }
                // Don't do anything if a cover image file is not there.
                catch
                {
                }
            }
        }
    }
}
