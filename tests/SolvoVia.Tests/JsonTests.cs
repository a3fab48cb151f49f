using System.Linq;
using Newtonsoft.Json.Linq;
using SolvoVia.Common;
using SolvoVia.UserData;
using Xunit;
using static SolvoVia.CoreFeedbackApi;

namespace SolvoVia.Tests
{
    /// <summary>
    /// The app's JSON settings (SolvoVia.Common.Json): what the app stores and sends.
    /// </summary>
    public class JsonTests
    {
        const string sessionJson = "{\"sessionId\":\"s-1\",\"filledStars\":3,\"greyStars\":1,\"attemptCount\":1,\"availableHints\":["
            + "{\"$type\":\"SolvoVia.CoreFeedbackApi+PictureHint, SolvoVia\",\"imageFileName\":\"cat.png\",\"name\":\"Picture\"},"
            + "{\"$type\":\"SolvoVia.CoreFeedbackApi+FirstLetterHint, SolvoVia\",\"firstLetters\":\"c\",\"cost\":3,\"name\":\"First letter\"}]}";

        const string registrationJson = "{\"userId\":\"u-1\",\"name\":\"ann\",\"login\":\"ann@example.org\",\"firstName\":\"Ann\",\"lastName\":\"Lee\",\"nativeLanguage\":\"GERMAN\",\"doubleOptIn\":true}";

        public JsonTests()
        {
            _ = TestPlatform.Root;
        }

        [Fact]
        public void ExerciseSessionSurvivesJsonRoundTrip()
        {
            var json = Json.Serialize(Json.Deserialize<ExerciseSession>(sessionJson));
            var back = Json.Deserialize<ExerciseSession>(json);

            Assert.Equal(json, Json.Serialize(back));
            Assert.Equal(("s-1", 3, 1, 1), (back.sessionId, back.filledStars, back.greyStars, back.attemptCount));
            Assert.Equal("cat.png", Assert.IsType<PictureHint>(back.availableHints[0]).imageFileName);
            Assert.Equal("c", Assert.IsType<FirstLetterHint>(back.availableHints[1]).firstLetters);
            Assert.Equal(3, back.availableHints[1].cost);
        }

        [Theory]
        [InlineData("SolvoVia.CoreFeedbackApi+PictureHint, SolvoVia")]
        [InlineData("SolvoVia.FeedbackApi+PictureHint, SolvoVia")] // the hints' older home, still in stored data
        public void StoredTypeNamesBindToTheirClasses(string typeName)
        {
            var session = Json.Deserialize<ExerciseSession>("{\"availableHints\":[{\"$type\":\"" + typeName + "\",\"imageFileName\":\"cat.png\"}]}");

            Assert.Equal("cat.png", Assert.IsType<PictureHint>(session.availableHints.Single()).imageFileName);
        }

        [Fact]
        public void DiffCarriesOnlyChangedMembersAndUpdatesAnOldCopy()
        {
            var old = Json.Deserialize<UserProfileData.RegistrationData>(registrationJson);
            var updatedJson = registrationJson.Replace("\"Lee\"", "\"Li\"").Replace("\"ann\"", "\"annie\"");
            var updated = Json.Deserialize<UserProfileData.RegistrationData>(updatedJson);

            var diff = Json.CreateDiff(old, updated);
            var copy = Json.Deserialize<UserProfileData.RegistrationData>(registrationJson);
            Json.PopulateFromDiff(copy, diff);

            Assert.Equal(new[] { "lastName", "name" }, JObject.Parse(diff).Properties().Select(p => p.Name).OrderBy(n => n));
            Assert.Equal(Json.Serialize(updated), Json.Serialize(copy));
        }
    }
}
