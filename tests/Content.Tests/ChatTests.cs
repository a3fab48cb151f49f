using Android.App;
using Android.Widget;
using Xunit;
using Tab = Android.Core.Sources.Models.Tab;

namespace App.Tests
{
    /// <summary>The chat with a teacher, walked from the chat tab as a new user does.</summary>
    public class ChatTests
    {
        static int Id(string name) => (int)typeof(Android.Core.Resource.Id).GetField(name).GetValue(null);

        [Fact]
        public void Chat_ANewUsersTopicIsNotBooked_TheTopicOffersTheShopInsteadOfTheChat()
        {
            PurchaseTests.Home();
            Phone.TapTab(Tab.CHAT);
            while (Phone.Until(() => Phone.Shown("topic_list") ?? Phone.Shown("tutorial_start_btn")) is var next && next.Id != Id("topic_list"))
                Phone.Tap(next);
            Assert.Contains("Englisch", Phone.Texts());

            Phone.Tap("bg_layout");

            var message = (TextView)Phone.View("chat_dialog_message");
            Assert.Equal(Mobile.Tools.Localized.German.Chat.Alert.ChatTopicBlocked, Host.Run(() => message.Text));
            Phone.Tap("chat_dialog_negative_button");
            Assert.Empty(Host.Dialogs);
            Assert.NotNull(Phone.View("topic_list"));
        }
    }
}
