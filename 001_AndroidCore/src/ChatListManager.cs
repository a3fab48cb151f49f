/*
 * Holds one lazily created chat list view model for the app and prepares it for a given topic,
 * reporting failure as an error message instead of throwing.
 */
using System.Threading.Tasks;
using SolvoVia.TeacherSupportApi;
using Mobile.Chat;
using Microsoft.AppCenter.Crashes;
using MobileBackend.Common;
using MobileBackend.TeacherSupportApi;

namespace Android.Core
{
    public class ChatListManager
    {
        private static ChatListManager instance = null;

        public ChatListViewModel ViewModel { get; private set; }

        private ChatListManager()
        {
        }

        public static ChatListManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ChatListManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Returns null on success or the exception's message on failure; ViewModel is replaced
        /// before the awaits, so after a failure it still points at the partly set up instance.
        /// </summary>
        public async Task<string> InitChat(ChatTopic aTopic)
        {
            try {
                ViewModel = new ChatListViewModel(aTopic);

                await ViewModel.InitChat();

                await ViewModel.FetchAsync();

                return null;
            }
            catch (System.Exception e) {
                return e.Message;
            }
        }
    }
}
