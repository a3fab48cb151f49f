/*
 * Runs the dictionary and classroom services through the app's client singletons against the
 * shared test server, which each test awaits first. Translation passes Language.NULL as the
 * source, so the server has to detect it. In the expected texts, words such as "I", "in" and "the"
 * stay as written.
 */
using System.Threading.Tasks;
using MobileBackend.UserData;
using SolvoVia.ClassroomApi;
using SolvoVia.Dictionary;
using SolvoVia.Synchronization;
using SolvoVia.Web;
using Xunit;
using static SolvoVia.Dictionaries;

namespace Server.Tests
{
    /// <summary>
    /// Text translation and classes, through the app's clients.
    /// </summary>
    public class ServiceTests
    {
        [Theory]
        [InlineData("I eat bread in the kitchen.", Language.GERMAN, "I essen Brot in the Küche.", Language.ENGLISH)]
        [InlineData("Das Haus hat ein Fenster.", Language.ENGLISH, "Das House hat ein Window.", Language.GERMAN)]
        public async Task TranslateText_GoesWordByWordThroughTheContent_FindingTheSourceLanguage(string text, Language target, string translated, Language detected)
        {
            await TestServer.Started();

            var result = await IDictionaryService.instance.TranslateText(text, Language.NULL, target);

            Assert.Equal(translated, result.translatedText);
            Assert.Equal(detected, result.detectedSourceLanguage);
            Assert.Equal(target, result.translationLanguage);
        }

        [Fact]
        public async Task Classroom_IsFoundByItsToken_AndRefusesUnknownUsers()
        {
            await TestServer.Started();
            var profile = UserProfile.Retrieve();

            // The padded lower-case token still finds the class, while SAMPLE2 yields null rather
            // than an error, so lookup tolerates spaces and case.
            var classroom = await IClassroomStudentService.instance.GetClassroom(" sample1 ", profile);
            // A freshly generated user id that the server does not know makes the join fail with
            // an RpcClientException whose UI message is OOPS.
            var error = await Assert.ThrowsAsync<RpcClientException>(() => IClassroomStudentService.instance.JoinClassroom(classroom.id, UserId.GenerateNew(), profile));

            Assert.Equal("Everyday English, evening class", classroom.classroomName);
            Assert.Null(await IClassroomStudentService.instance.GetClassroom("SAMPLE2", profile));
            Assert.Equal(RpcClientException.UiMessage.OOPS, error.uiMessage);
        }
    }
}
