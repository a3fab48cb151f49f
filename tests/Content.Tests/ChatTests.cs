/*
 * UI tests of the chat tab. Topics brings the app home, opens the chat tab, and taps through any
 * tutorial until the German topic name appears. Bought sets the account's teacher-support topics
 * directly in the in-process sample server. The first test buys nothing and expects the
 * blocked-topic dialog. The second buys English, registers the phone with the code from the
 * messaging log, and exchanges text and photos with the teacher through messaging commands. Its
 * finally clears the purchase again.
 */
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

        /// <summary>
        /// Looks up a resource id by field name through reflection; GetField returns null for an
        /// unknown name, so GetValue then throws.
        /// </summary>
        static int Id(string name) => (int)typeof(Android.Core.Resource.Id).GetField(name).GetValue(null);

        /// <summary>The topics the web shop sold to the app's account, as this test sets them on the server.</summary>
        static void Bought(params TeacherSupportFeature[] features)
        {
            var userId = ((SolvoVia.UserData.UserProfileData)UserProfile.Retrieve()).registrationData.userId;
            // The server object is locked while the user's list is replaced; calling Bought with
            // no features clears the list.
            lock (Phone.sampleServer) Phone.sampleServer.data.FindUser(userId).teacherSupport = features.ToList();
        }

        static void Topics()
        {
            PurchaseTests.Home();
            Phone.TapTab(Tab.CHAT);
            // Taps whatever is shown, such as tutorial buttons on a first visit, until the topic
            // list itself appears.
            while (Phone.Until(() => Phone.Shown("topic_list") ?? Phone.Shown("tutorial_start_btn")) is var next && next.Id != Id("topic_list"))
                Phone.Tap(next);
            Assert.Contains("Englisch", Phone.Until(() => Phone.Texts().Contains("Englisch") ? Phone.Texts() : null));
        }

        static void Reg(string idName, string text)
        {
            var field = (RegEditText)Phone.View(idName);
            // The text is written to the inner EditText on the UI-thread path, not typed.
            Host.Run(() => field.mEditText.Text = text);
        }

        /// <summary>The last chat row of holder type T whose picture is shown, or null (on the UI thread).</summary>
        static Android.Views.View PictureRow<T>() where T : Android.Support.V7.Widget.RecyclerView.ViewHolder =>
            Phone.Shown("messages_list") is Android.Support.V7.Widget.RecyclerView list
                ? Enumerable.Range(0, list.ChildCount).Select(i => list.GetChildViewHolder(list.GetChildAt(i))).OfType<T>().Select(h => h.ItemView)
                    .LastOrDefault(row => row.FindViewById<ImageView>(Id("message_imageview")).Drawable != null)
                : null;

        /// <summary>
        /// Logs the step name, the current activity and the shown texts to the test output.
        /// </summary>
        void Show(string step) => output.WriteLine($"== {step}: {Host.CurrentActivity?.GetType().Name}\n{Phone.Texts()}");

        [Fact]
        public void Chat_ANewUsersTopicIsNotBooked_TheTopicOffersTheShopInsteadOfTheChat()
        {
            Phone.Start();
            Topics();
            // Clears any topic a previous test may have bought, so the topic is locked.
            Bought();

            Phone.Tap("bg_layout");

            var message = (TextView)Phone.View("chat_dialog_message");
            // The dialog must show the German localized blocked-topic text.
            Assert.Equal(Mobile.Tools.Localized.German.Chat.Alert.ChatTopicBlocked, Host.Run(() => message.Text));
            Phone.Tap("chat_dialog_negative_button");
            Assert.Empty(Host.Dialogs);
            Assert.NotNull(Phone.View("topic_list"));
        }

        [Fact]
        public void Chat_ABoughtTopic_RegistersThePhoneSendsAndShowsTheTeachersReply()
        {
            PurchaseTests.Home();
            // The purchase is in place before the topic list is opened.
            Bought(new TeacherSupportFeature(new ChatTopic("English"), TeacherSupportType.Chat));
            try
            {
                Topics();
                Phone.Tap("bg_layout");
                Phone.Tap("chat_button_chat");
                Reg("phone_number", "+491701234567");
                var country = Phone.View("country");
                // The country picker opens on click, and Germany is chosen from its popup.
                Host.Run(() => country.PerformClick());
                Phone.TapPopupItem("Germany");
                Phone.Tap("register_phone_next");
                // Polls the messaging log in the server's data folder until a code for this number
                // appears.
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

                // A photo from the gallery: a 1x1 PNG the device keeps, picked when the app asks for a picture.
                var png = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim).AbsolutePath, "apple.png");
                // The DCIM folder may not exist on the device, so it is created first.
                Directory.CreateDirectory(Path.GetDirectoryName(png));
                File.WriteAllBytes(png, System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
                Phone.Tap("picture_button");
                var choices = Phone.Until(() => Host.Dialogs.OfType<AlertDialog>().LastOrDefault()?.ListView);
                // Clicks the dialog entry whose text is the German localized library action.
                Host.Run(() => choices.PerformItemClick(null, Enumerable.Range(0, choices.Count).First(i => choices.GetItemAtPosition(i).ToString() == Mobile.Tools.Localized.German.Chat.Actions.Library), 0));
                // Answers the app's pending picture request with the file's URI; true means the
                // answer was taken.
                Assert.True(Host.Answer(Result.Ok, new Android.Content.Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(png)))));
                // Waits for the log line naming where the service stored the photo, then compares
                // those bytes with the file.
                var stored = Phone.Until(() => Regex.Match(File.ReadAllText(Path.Combine(Phone.server.dataFolder, "messaging", "messaging.log")), @"from \+491701234567 .*: photo (\S+);") is var p && p.Success ? p.Groups[1].Value : null);
                Assert.Equal(File.ReadAllBytes(png), File.ReadAllBytes(stored));
                Phone.Until(() => PictureRow<Android.Core.OutgoingImageMessageViewHolder>());

                // The teacher's photo shows in the chat and opens in the preview.
                Assert.StartsWith("Sent message", Phone.messaging.Execute("photo +491701234567 " + png));
                // Waits for a teacher photo row with a loaded picture and taps it to open the
                // preview.
                Phone.Tap(Phone.Until(() => PictureRow<Android.Core.IncomingImageMessageViewHolder>()));
                var preview = (ImageView)Phone.View("image_preview");
                // The preview bitmap must be one pixel wide, like the file sent.
                Assert.Equal(1, Phone.Until(() => (preview.Drawable as Android.Graphics.Drawables.BitmapDrawable)?.Bitmap).Width);
                Show("photos");
            }
            finally
            {
                // Clears the purchase even when the test fails, so other tests see no bought
                // topic.
                Bought();
            }
        }
    }
}
