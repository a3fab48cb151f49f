using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Core.Sources.Widgets;
using Android.Widget;
using MobileBackend.UserData;
using SolvoVia.TeacherSupportApi;
using Xunit;
using Xunit.Abstractions;
using Tab = Android.Core.Sources.Models.Tab;

namespace App.Tests
{
    /// <summary>The chat with a teacher, walked from the chat tab as a new user does.</summary>
    public class ChatTests
    {
        readonly ITestOutputHelper output;
        public ChatTests(ITestOutputHelper output) { this.output = output; }

        static int Id(string name) => (int)typeof(Android.Core.Resource.Id).GetField(name).GetValue(null);

        /// <summary>The topics the web shop sold to the app's account, as this test sets them on the server.</summary>
        static void Bought(params TeacherSupportFeature[] features)
        {
            var userId = ((SolvoVia.UserData.UserProfileData)UserProfile.Retrieve()).registrationData.userId;
            lock (Phone.sampleServer) Phone.sampleServer.data.FindUser(userId).teacherSupport = features.ToList();
        }

        static void Topics()
        {
            PurchaseTests.Home();
            Phone.TapTab(Tab.CHAT);
            while (Phone.Until(() => Phone.Shown("topic_list") ?? Phone.Shown("tutorial_start_btn")) is var next && next.Id != Id("topic_list"))
                Phone.Tap(next);
            Assert.Contains("Englisch", Phone.Until(() => Phone.Texts().Contains("Englisch") ? Phone.Texts() : null));
        }

        static void Reg(string idName, string text)
        {
            var field = (RegEditText)Phone.View(idName);
            Host.Run(() => field.mEditText.Text = text);
        }

        /// <summary>Taps the row of the shown popup list that reads text.</summary>
        static void TapPopupItem(string text)
        {
            var showing = (System.Collections.Generic.List<PopupWindow>)typeof(PopupWindow).GetField("Showing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            var row = Phone.Until(() => showing.SelectMany(p => All(p.ContentView)).OfType<TextView>().FirstOrDefault(t => t.Text == text));
            Host.Run(() =>
            {
                Android.Views.View item = row;
                while (!(item.Parent is AdapterView))
                    item = (Android.Views.View)item.Parent;
                ((AdapterView)item.Parent).PerformItemClick(item, ((AdapterView)item.Parent).GetPositionForView(item), 0);
            });
        }

        static System.Collections.Generic.IEnumerable<Android.Views.View> All(Android.Views.View view) => new[] {view}.Concat(view is Android.Views.ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => All(g.GetChildAt(i))) : new Android.Views.View[0]);

        void Show(string step) => output.WriteLine($"== {step}: {Host.CurrentActivity?.GetType().Name}\n{Phone.Texts()}");

        [Fact]
        public void Chat_ANewUsersTopicIsNotBooked_TheTopicOffersTheShopInsteadOfTheChat()
        {
            Phone.Start();
            Topics();
            Bought();

            Phone.Tap("bg_layout");

            var message = (TextView)Phone.View("chat_dialog_message");
            Assert.Equal(Mobile.Tools.Localized.German.Chat.Alert.ChatTopicBlocked, Host.Run(() => message.Text));
            Phone.Tap("chat_dialog_negative_button");
            Assert.Empty(Host.Dialogs);
            Assert.NotNull(Phone.View("topic_list"));
        }

        [Fact]
        public void Chat_ABoughtTopic_RegistersThePhoneSendsAndShowsTheTeachersReply()
        {
            PurchaseTests.Home();
            Bought(new TeacherSupportFeature(new ChatTopic("English"), TeacherSupportType.Chat));
            try
            {
                Topics();
                Phone.Tap("bg_layout");
                Phone.Tap("chat_button_chat");
                Reg("phone_number", "+491701234567");
                var country = Phone.View("country");
                Host.Run(() => country.PerformClick());
                TapPopupItem("Germany");
                Phone.Tap("register_phone_next");
                var code = Phone.Until(() => Regex.Match(File.ReadAllText(Path.Combine(Phone.server.dataFolder, "messaging", "messaging.log")), @"Code for \+491701234567 by \w+: (\d+)") is var m && m.Success ? m.Groups[1].Value : null);
                Reg("phone_verification_number", code);
                Phone.Tap("verify_code_next");
                Phone.Tap("chat_dialog_positive_button");
                Phone.Type("chat_edit_message", "Hello, how do I say Apfel?");
                Phone.Tap("send_button");
                Phone.Until(() => Phone.Texts().Contains("Hello, how do I say Apfel?") ? "" : null);
                Assert.StartsWith("Sent message", Phone.messaging.Execute("reply +491701234567 Apfel is apple."));
                Phone.Until(() => Phone.Texts().Contains("Apfel is apple.") ? "" : null);
                Show("replied");
            }
            finally
            {
                Bought();
            }
        }
    }
}
