/*
 * Shows a pattern's senses as sections, one per group the pattern returns, all under one
 * dictionary segment. FetchModels replaces the cached group list and flattens its senses into one
 * model list. Section titles, section types, sections, link names and SectionIndex all read that
 * cache, so they reflect the last fetch and are empty before one. No tab list is offered, the
 * dictionary always reports unlocked and non-empty, and filtering by any index just reloads the
 * current models.
 */
using System;
using System.Collections.Generic;
using SolvoVia.Dictionary;
using MobileBackend.DictionaryApi;
using System.Linq;
using System.Threading.Tasks;
using MobileBackend.UserData;
using SolvoVia.Common;
using static SolvoVia.Dictionaries;
using Mobile.Tools;

namespace Mobile.Core.ViewModel.Dictionary
{
	public class SingleTabSensesViewModel : SensesViewModel
	{
		public SingleTabSensesViewModel (UiPattern pattern) : base (pattern)
		{			
		}

		/// <summary>
		/// Section indexes used by the section methods are positions in this list, in the order the
		/// pattern returned the groups.
		/// </summary>
		List<UiPattern.UiSensesGroup> pv_groupedModel = new List<UiPattern.UiSensesGroup> ();

		public override
		string TitleForHeaterInSection (int section)
		{
			return pv_groupedModel [section].title;
		}

		protected override
		Task<List<UiPattern.UiSense>> FetchModels ()
		{
			FetchedSenseViewModels.Clear ();
			try
			{
				pv_groupedModel = Pattern.GetUiSensesGroup ();

			}
			catch
			{
				// If the group lookup throws, the view shows no sections and the exception goes no
				// further.
				pv_groupedModel = new List<UiPattern.UiSensesGroup> ();
			}
			var models = new List<UiPattern.UiSense> ();

			foreach (var senses in from g in pv_groupedModel select g.uiSenses) {
				models.AddRange (senses);
			}

			return Task.FromResult (models);
		}


		public override
		List<List<UiPattern.UiSense>> GetSections (List<UiPattern.UiSense> models)
		{	
			// The models argument is ignored. Sections come from the cached groups, so they line
			// up with the section titles and types.
			return (from g in pv_groupedModel
			        select g.uiSenses
			       ).ToList ();
		}


		public override
		UiPattern.UiSensesGroup.GroupType SectionType (int sectionIndex)
		{
			return pv_groupedModel.ElementAt (sectionIndex).type;
		}


		public override async Task FetchSenses ()
		{
			await base.FetchSenses ();	
		}


		public List<string> WordPOSes {
			get {
				return (from g in pv_groupedModel where !string.IsNullOrEmpty (g.linkName) select g.linkName)
					.ToList ();
			}
		}

		public int SectionIndex (string linkText)
		{
			// Returns the first group whose link name contains the trimmed text, or -1 if none
			// does. For example, " Noun " is matched as "Noun", and the match is case-sensitive.
			return pv_groupedModel.FindIndex (group => group.linkName.Contains (linkText.Trim ()));
		}


		public override List<System.Tuple<string, int>> GetTabList ()
		{
			return null;
		}

		public override bool IsDictionaryUnlocked {
			get {
				return true;
			}
		}

		public override bool IsDictionaryEmpty {
			get {
				return false;
			}
		}

		public override int GetInitSelectedIndex {
			get {
				return 0;
			}
		}

		public override
		void Filter (int index)
		{
			Reload (Models);
		}

		protected override
		void Init ()
		{
		
			SegmentesForUIDictionarySensesFeature = new List<DictionaryForUISensesFeature> () {
				new DictionaryForUISensesFeature (DictionaryName.Essential)
			};
		}

		protected override
		int GetSensesCount (DictionaryName origin)
		{
			// The origin is ignored. The count is all loaded models, because there is only one
			// segment.
			return this.Models.Count;
		}
	}
}
