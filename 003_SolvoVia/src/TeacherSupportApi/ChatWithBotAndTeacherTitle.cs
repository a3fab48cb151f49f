/*
 * Encodes a chat title as "topic|first last|studentId" and parses the topic and student id back
 * out of that string with a regular expression.
 */
using System.Text.RegularExpressions;
using SolvoVia.Common;
using Newtonsoft.Json;

namespace SolvoVia.TeacherSupportApi
{
    public class ChatWithBotAndTeacherTitle : StringHungarianBase<ChatWithBotAndTeacherTitle>
    {
        /// <summary>
        /// Group 1 is the word characters before the first pipe, and group 2 is the digits after
        /// the last pipe; the middle part may contain anything. For example, "Math|A B|42" yields
        /// the topic "Math" and the id 42.
        /// </summary>
        const string pattern = @"^(\w+)\|.*\|(\d+)$";

        public ChatTopic chatTopic
        {
            get
            {
                var match = Regex.Match(value, pattern);
                AlpDebug.Verify(match.Success);
                // Groups includes group 0 (the whole match), so a successful match has exactly 3
                // groups.
                AlpDebug.Verify(match.Groups.Count == 3);
                var subjectGroup = match.Groups[1];
                return new ChatTopic(subjectGroup.Value);
            }
        }

        public int studentId
        {
            get
            {
                var match = Regex.Match(value, pattern);
                AlpDebug.Verify(match.Success);
                AlpDebug.Verify(match.Groups.Count == 3);
                var studentIdGroup = match.Groups[2];
                // int.Parse throws OverflowException if the digit run exceeds the int range.
                return int.Parse(studentIdGroup.Value);
            }
        }

        public ChatWithBotAndTeacherTitle(string value) : base(value) { }

        public ChatWithBotAndTeacherTitle(ChatTopic chatTopic, string studentFirstName, string studentLastName, int studentId) : base($"{chatTopic}|{studentFirstName} {studentLastName}|{studentId}")
        {
        }
    }
}
