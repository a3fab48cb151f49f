using System;

namespace SolvoVia
{
    public static class ExerciseTypeExtension
    {
        public static Boolean KeyboardEnabled(this UiExerciseType et)
        {
            // Gap exercises and both sense-card variants take typed answers, so only these types
            // enable the keyboard.
            return et == UiExerciseType.GAP_EXERCISE ||
                et == UiExerciseType.SENSE_CARD_NORMAL || et == UiExerciseType.SENSE_CARD_EASY;
        }

        public static Boolean IsSenseCardExercise(this UiExerciseType et)
        {
            // SENSE_CARD_PRESENTATION counts as a sense card here even though it does not enable
            // the keyboard.
            return et == UiExerciseType.SENSE_CARD_PRESENTATION || et == UiExerciseType.SENSE_CARD_EASY || et == UiExerciseType.SENSE_CARD_NORMAL;
        }
    }
}
