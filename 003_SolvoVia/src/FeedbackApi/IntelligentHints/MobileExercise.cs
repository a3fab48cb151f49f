/*
 * Holds a mobile exercise as its UI exercise type, its sentence words and an int named gapword.
 */
using System.Collections.Immutable;
using SolvoVia.Common;
using SolvoVia.Nlp;
using JetBrains.Annotations;

namespace SolvoVia.FeedbackApi.IntelligentHints
{
    public class MobileExercise
    {
        public readonly UiExerciseType exerciseType;
        public readonly SentenceWord[] exercise;
        public readonly int gapword;
    }
}
