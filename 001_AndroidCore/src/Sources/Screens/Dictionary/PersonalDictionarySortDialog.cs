using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Core.Sources.Utils;
using Android.OS;
using Android.Views;
using Android.Widget;
using Mobile.Home;
using Mobile.Tools;
using MobileBackend.DictionaryApi;

namespace Android.Core.Sources.Screens.Dictionary
{
    /// <summary>
    /// Dialog for the personal dictionary's sort order: one row per sort type, where tapping the
    /// selected row again flips its direction. OK stores the choice in the profile and raises
    /// OkClicked; Cancel, Back or a tap outside put back the rows as they were when the dialog
    /// opened.
    /// </summary>
    public class PersonalDictionarySortDialog : Android.Support.V4.App.DialogFragment
    {
        public event Action OkClicked;

        /// <summary>
        /// Must be fetched and set before the dialog is shown, because OnCreateDialog builds the
        /// rows from its SortByModels.
        /// </summary>
        public PersonalDictionarySortViewModel ViewModel { get; set; }

        private readonly List<TextView> mRows = new List<TextView>();
        /// <summary>
        /// The rows' selection and direction when the dialog opened, restored when it is cancelled.
        /// </summary>
        private List<Tuple<bool, SortingOrder>> mStartState;

        public PersonalDictionarySortDialog()
        {
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            mStartState = ViewModel.SortByModels.Select(item => Tuple.Create(item.Selected, item.SortingOrder)).ToList();

            var padding = (int)(16 * Resources.DisplayMetrics.Density);
            var list = new LinearLayout(Activity);
            list.Orientation = Orientation.Vertical;
            list.SetPadding(0, padding / 2, 0, 0);
            mRows.Clear();
            foreach (var item in ViewModel.SortByModels)
            {
                var row = new TextView(Activity);
                row.SetPadding(padding, padding, padding, padding);
                row.Click += (sender, args) =>
                {
                    ViewModel.SelectItem(item);
                    ReloadRows();
                };
                mRows.Add(row);
                list.AddView(row);
            }
            ReloadRows();

            return new AlertDialog.Builder(Activity)
                .SetTitle(FontsUtil.getFontStyledString(Localized.Home.PersonalDictionary.SortByTitle, FontsUtil.BaufraDemibold))
                .SetView(list)
                .SetPositiveButton(Localized.Common.Button.Ok, (sender, args) =>
                {
                    mStartState = null;
                    ViewModel.ApplySorting();
                    OkClicked?.Invoke();
                })
                .SetNegativeButton(Localized.Common.Button.Cancel, (sender, args) => RestoreStartState())
                .Create();
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            RestoreStartState();
            base.OnCancel(dialog);
        }

        /// <summary>
        /// The selected row is blue and shows its direction with an arrow, for example
        /// "Alphabetically ↑" for ascending.
        /// </summary>
        private void ReloadRows()
        {
            for (var i = 0; i < mRows.Count; i++)
            {
                var item = ViewModel.SortByModels[i];
                var row = mRows[i];
                row.Text = item.Selected
                    ? item.Title + (item.SortingOrder == SortingOrder.ASCENDING ? " \u2191" : " \u2193")
                    : item.Title;
                row.SetTextColor(item.Selected ? Resources.GetColor(Resource.Color.primary_blue) : Android.Graphics.Color.Black);
                FontsUtil.applyCustomFont(row, item.Selected ? FontsUtil.BaufraDemibold : FontsUtil.BaufraRegular);
            }
        }

        private void RestoreStartState()
        {
            if (mStartState == null)
            {
                return;
            }

            for (var i = 0; i < mStartState.Count; i++)
            {
                ViewModel.SortByModels[i].Selected = mStartState[i].Item1;
                ViewModel.SortByModels[i].SortingOrder = mStartState[i].Item2;
            }
            mStartState = null;
        }
    }
}
