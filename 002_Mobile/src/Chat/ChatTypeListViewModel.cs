/*
 * Lists the offered chat topics as the keys of the configured chatPhones map; the keys are copied
 * on the calling thread, and the list is built in a background task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mobile.ViewModel;
using Mobile.Core.ViewModel;
using MobileBackend.TeacherSupportApi;
using SolvoVia.TeacherSupportApi;
using SolvoVia.Common;
using System.Linq;

namespace Mobile.Chat
{
	public class ChatTypeListViewModel : ListViewModel<ChatTopic,ChatTypeViewModel>
	{
		protected override Task<List<ChatTopic>> FetchModels()
		{
			var allChatTopics = Mobile.Tools.Application.config.mobile.chatFeature.chatPhones.Keys.ToList();
			return Task.Factory.StartNew(()=>
			{
				return new List<ChatTopic>(allChatTopics);
			});
		}
	}
}
