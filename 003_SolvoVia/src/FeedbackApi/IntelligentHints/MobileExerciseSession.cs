/*
 * Tracks a running exercise's star counts, used hints and server data, while the response class
 * carries the exercise created for a session.
 */
using System.Collections.Generic;
using SolvoVia.ExerciseContent;

namespace SolvoVia.FeedbackApi.IntelligentHints
{
    public class MobileExerciseSession

    {
        public int starsThatCanBeEarned
        {
            get
            {
                // The result is not clamped: with filledStars 2 and greyStars 1 it is
                // MAXIMUM_STARS minus 3, and it goes below zero if the two exceed the maximum.
                return FeedbackApiResult.MAXIMUM_STARS - filledStars - greyStars;
            }
        }

        
        public int filledStars;
        public int greyStars;
        public readonly HashSet<HintType> usedHints = new HashSet<HintType>();
        public readonly OpaqueServerData serverData;
    }

    public class CreateExerciseSessionResponse
    {
        public readonly MobileExercise exercise;
    }

}
