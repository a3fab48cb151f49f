/*
 * Checks the Json helpers on stored exercise data: round trips, type names bound from "$type",
 * diffs applied to an older copy, and value equality after reading. The last test checks
 * CloningVat's copies separately. Every test starts by reading TestPlatform.Root in the
 * constructor. Several tests parse the shared sessionJson more than once to get independent
 * objects.
 */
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
        /// <summary>
        /// Each hint's "$type" names a nested class, so the list deserializes into PictureHint and
        /// FirstLetterHint. Only the second hint carries a cost, 3.
        /// </summary>
        const string sessionJson = "{\"sessionId\":\"s-1\",\"filledStars\":3,\"greyStars\":1,\"attemptCount\":1,\"availableHints\":["
            + "{\"$type\":\"SolvoVia.CoreFeedbackApi+PictureHint, SolvoVia\",\"imageFileName\":\"cat.png\",\"name\":\"Picture\"},"
            + "{\"$type\":\"SolvoVia.CoreFeedbackApi+FirstLetterHint, SolvoVia\",\"firstLetters\":\"c\",\"cost\":3,\"name\":\"First letter\"}]}";

        public JsonTests()
        {
            // The value is discarded; only the access matters, and xUnit repeats it for each test
            // because it builds a new instance per test.
            _ = TestPlatform.Root;
        }

        [Fact]
        public void ExerciseSessionSurvivesJsonRoundTrip()
        {
            // Comparing the second serialization with the first shows that the written form is
            // stable, not just readable.
            var json = Json.Serialize(Json.Deserialize<ExerciseSession>(sessionJson));
            var back = Json.Deserialize<ExerciseSession>(json);

            Assert.Equal(json, Json.Serialize(back));
            Assert.Equal(("s-1", 3, 1, 1), (back.sessionId, back.filledStars, back.greyStars, back.attemptCount));
            Assert.Equal("cat.png", Assert.IsType<PictureHint>(back.availableHints[0]).imageFileName);
            Assert.Equal("c", Assert.IsType<FirstLetterHint>(back.availableHints[1]).firstLetters);
            // cost is read through the list's element type, not the derived class.
            Assert.Equal(3, back.availableHints[1].cost);
        }

        [Theory]
        [InlineData("SolvoVia.CoreFeedbackApi+PictureHint, SolvoVia")]
        [InlineData("SolvoVia.FeedbackApi+PictureHint, SolvoVia")] // the hints' older home, still in stored data
        public void StoredTypeNamesBindToTheirClasses(string typeName)
        {
            // Only "$type" and one member are given; the other members are left unset.
            var session = Json.Deserialize<ExerciseSession>("{\"availableHints\":[{\"$type\":\"" + typeName + "\",\"imageFileName\":\"cat.png\"}]}");

            Assert.Equal("cat.png", Assert.IsType<PictureHint>(session.availableHints.Single()).imageFileName);
        }

        [Fact]
        public void DiffCarriesOnlyChangedMembersAndUpdatesAnOldCopy()
        {
            var old = Json.Deserialize<ExerciseSession>(sessionJson);
            var updated = Json.Deserialize<ExerciseSession>(sessionJson.Replace("\"filledStars\":3", "\"filledStars\":1").Replace("\"attemptCount\":1", "\"attemptCount\":2"));

            var diff = Json.CreateDiff(old, updated);
            var copy = Json.Deserialize<ExerciseSession>(sessionJson);
            Json.PopulateFromDiff(copy, diff);

            // The names are sorted before comparing, so the diff's member order does not matter;
            // the unchanged hints and ids are left out.
            Assert.Equal(new[] { "attemptCount", "filledStars" }, JObject.Parse(diff).Properties().Select(p => p.Name).OrderBy(n => n));
            Assert.Equal((1, 2), (copy.filledStars, copy.attemptCount));
            Assert.Equal(Json.Serialize(updated), Json.Serialize(copy));

            // A member that changes to its default value is carried and applied too.
            var emptied = Json.Deserialize<ExerciseSession>(sessionJson.Replace("\"filledStars\":3", "\"filledStars\":0"));
            // The diff is taken against old (3 to 0), not against copy, which holds 1 at this
            // point; applying it must still set 0.
            Json.PopulateFromDiff(copy, Json.CreateDiff(old, emptied));
            Assert.Equal(0, copy.filledStars);
        }

        [Fact]
        public void ExerciseReadTwiceIsEqualWithEqualHashes()
        {
            const string exerciseJson = "{\"learningItemId\":\"oald-1\",\"words\":[{\"text\":\"cat\",\"separator\":\"\"}],\"options\":[\"cat\",\"dog\"],\"correctOption\":\"cat\"}";

            var first = Json.Deserialize<MultipleChoiceExercise>(exerciseJson);
            var second = Json.Deserialize<MultipleChoiceExercise>(exerciseJson);
            // Only a nested word's text differs, so equality has to look into the words list.
            var other = Json.Deserialize<MultipleChoiceExercise>(exerciseJson.Replace("\"text\":\"cat\"", "\"text\":\"cats\""));

            Assert.Equal(first, second);
            Assert.Equal(first.GetHashCode(), second.GetHashCode());
            Assert.NotEqual(first, other);
        }

        /// <summary>
        /// A readonly field typed as IList holding a List with "apple".
        /// </summary>
        public class WordList { public readonly System.Collections.Generic.IList<string> words = new System.Collections.Generic.List<string> { "apple" }; }

        /// <summary>A copy (CloningVat, as the user data's CopyWith makes) does not share a list that a readonly field holds under an interface type.</summary>
        [Fact]
        public void CloneCopiesAListHeldInAReadonlyInterfaceField()
        {
            var source = new WordList();

            var copy = CloningVat.Clone(source);
            // Changes the source only after cloning, so a shared list would show "pear" in the
            // copy.
            source.words.Add("pear");

            Assert.Equal(new[] { "apple" }, copy.words);
        }
    }
}
