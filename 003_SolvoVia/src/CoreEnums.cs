/*
 * Core enums for language level, English dialect, exercise outcome and exercise screen type.
 */
namespace SolvoVia
{
    /// <summary>
    /// None is 0 and A1 to C2 rise from 1 to 6, so comparing the numbers follows level order.
    /// </summary>
    public enum CefrLevel
    {
        None = 0,
        A1 = 1,
        A2 = 2,
        B1 = 3,
        B2 = 4,
        C1 = 5,
        C2 = 6
    }

    public enum EnglishDialect
    {
        AllDialects = 0,
        British = 1,
        American = 2
    }

    public enum ExerciseSessionResult
    {
        USER_KNEW_LEARNING_ITEM = 0,
        USER_DIDNT_KNOW_LEARNING_ITEM = 1
    }

    public enum UiExerciseType
    {
        SENSE_CARD_PRESENTATION = 0,
        SENSE_CARD_EASY = 1,
        SENSE_CARD_NORMAL = 2,
        TAP_THE_WORD = 3,
        GAP_EXERCISE = 4,
        DRAG_AND_DROP = 5,
        MULTIPLE_CHOICE = 6,
        MULTIPLE_CHOICE_AUDIO_PROMPT = 7,
        PICTURE_MULTIPLE_CHOICE = 8
    }
}
