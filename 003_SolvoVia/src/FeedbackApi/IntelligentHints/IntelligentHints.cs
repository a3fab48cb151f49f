/*
 * Defines hint kinds, answer-feedback categories and an internal interface that turns a student's
 * answer in a session into a hint.
 */
using SolvoVia.Nlp;

namespace SolvoVia.FeedbackApi.IntelligentHints
{
    public enum HintType
    {
        FIRST_LETTER = 0,
        HIGHLIGHT_LETTERS = 1,
        WORD_AUDIO = 2,
        PICTURE = 3
    }

    internal interface IntelligentHintApi
    {
        IntelligentHint SubmitAnswer(MobileExerciseSession session, Word studentAnswer);
    }

    public enum IntelligentHintType
    {
        CORRECT_ANSWER = 0,
        SPELLING = 1,
        GRAMMAR = 2,
        SEMANTIC = 3,
        FLUENCY = 4
    }
}
