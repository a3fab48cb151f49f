/*
 * Keeps the user's chosen dictionary topics for a selectable list of all topics. The selection is
 * loaded from the stored user profile when the view model is built. Taps toggle it in memory, and
 * SaveSelectedModels writes it back to the profile. FetchModels supplies the full topic list that
 * the list view model shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MobileBackend.DictionaryApi;
using Mobile.Core.Model;
using Mobile.Core.Tools;
using MobileBackend.UserData;
using SolvoVia.UserData;
using SolvoVia.Common;

namespace Mobile.Dictionary
{
	using Core.ViewModel;
	public class DictionaryTopicsViewModel : ListViewModel<DictionaryTopic>
	{
		public List<DictionaryTopic> SelectedModels { get; private set; }

		public DictionaryTopicsViewModel()
		{
			// The starting selection comes from the profile, so topics saved earlier show as
			// selected before any list data is fetched.
			this.SelectedModels = UserProfile.Retrieve().dictionaryTopics
				.Select(topicEnum => DictionaryTopic.Create(topicEnum)).ToList();
		}

		/// <summary>
		/// The topic list is built synchronously on the calling thread; the returned task only
		/// hands back the finished list.
		/// </summary>
		protected override Task<List<DictionaryTopic>> FetchModels()
		{
			var topics = DictionaryApi.GetTopics()
				.Select(topicEnum => DictionaryTopic.Create(topicEnum)).ToList();
			
			return Task.Factory.StartNew(() => { return topics; });
		}

		/// <summary>
		/// Toggles selection: a selected topic is removed and an unselected one is added.
		/// Membership uses List.Contains, so it relies on DictionaryTopic's equality.
		/// </summary>
		public void SelectOrDeselectModel(IndexPath indexPath) 
		{
			if (this.IsSelected(indexPath))
			{
				this.SelectedModels.Remove(this.GetModel(indexPath));
			}
			else
			{
				this.SelectedModels.Add(this.GetModel(indexPath));
			}
		}

		public bool IsSelected(IndexPath indexPath) 
			=> this.SelectedModels.Contains(GetModel(indexPath));

		public void SaveSelectedModels()
		{
			var user = UserProfile.Retrieve();
			// Only each topic's Type is persisted, and ToHashSet collapses duplicates. The profile
			// must then be stored for the change to last.
			user.dictionaryTopics = SelectedModels.Select(topic => topic.Type).ToHashSet<SolvoVia.Dictionary.SubjectDomain>();
			user.Store();
		}
	}
}
