/*
 * Item view model for one chat topic. Its title and enabled flags are fixed when it is built, from
 * a subscription that all instances share. That subscription starts empty and only
 * UpdateSubscriptions replaces it. Items therefore show the user's unlocks only if it completed
 * before they were built.
 */
using System;
using SolvoVia.TeacherSupportApi;
using Mobile.Core.ViewModel;
using System.Threading.Tasks;
using SolvoVia.Common;
using Mobile.Core.Tools;
using MobileBackend.TeacherSupportApi;

namespace Mobile.Chat
{
	public class ChatTypeViewModel : IndexedViewModel<ChatTopic>
	{
		/// <summary>
		/// If true, means, that button in UI is clickable
		/// </summary>
		public bool IsEnabled = false;

		public bool IsForumEnabled = false;

		public bool IsCallEnabled = false;

		public bool IsChatEnabled = false;

		public string ImageIOS { get; set; }

		public int ImageAndroid { get; set; }

		public string Text { get; private set; }

		public ChatTypeViewModel(ChatTopic aModel, IndexPath aPath) : base(aModel, aPath)
		{
			Text = GetTopicTitleByTopicId(aModel.value);

			IsEnabled = _subscription.IsChatTopicUnlocked(aModel);
			IsForumEnabled = _subscription.IsFeatureUnlocked(aModel, TeacherSupportType.Forum);
			IsChatEnabled = _subscription.IsFeatureUnlocked(aModel, TeacherSupportType.Chat);
			IsCallEnabled = _subscription.IsFeatureUnlocked(aModel, TeacherSupportType.Call);
		}

		/// <summary>
		/// Unknown ids are returned unchanged, e.g. "Music" stays "Music".
		/// </summary>
		public static string GetTopicTitleByTopicId(string topicId)
		{
			switch (topicId)
			{
				case "Math":
					return "Mathematik";
				case "English":
					return "Englisch";
				case "French":
					return "Französisch";
				case "Latin":
					return "Latein";
				case "German":
					return "Deutsch";
				case "Physics":
					return "Physik";
				case "Chemistry":
					return "Chemie";
				case "Biology":
					return "Biologie";
				default:
					return topicId;
			}
		}

		private static TeacherSupportSubscription _subscription = TeacherSupportSubscription.CreateEmpty();

		public static async Task UpdateSubscriptions()
		{
			_subscription = await ChatClient.GetSubscription();
		}

		public static bool IsTrialEnabled
		{
			get
			{
				return _subscription.isTrialActive;
			}
		}

		public static int TrialDaysLeft
		{
			get
			{
				// Convert.ToInt32 rounds the day span to the nearest whole number, halves to even:
				// 2.5 days gives 2, 2.6 gives 3; after expiry the result is negative.
				return Convert.ToInt32((_subscription.trialExpirationDate - SystemDate.now).TotalDays);
			}
		}
	}
}
