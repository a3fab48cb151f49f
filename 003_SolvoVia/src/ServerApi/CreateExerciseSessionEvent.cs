/*
 * Profiling event labeled "id: <learningItemId>, phase: <phase>", for example "id: abc, phase: 2".
 */
using System;
using SolvoVia.Common;

namespace SolvoVia.ServerApi
{
	public class CreateExerciseSessionEvent : ProfilingEvent
	{
		public CreateExerciseSessionEvent(String learningItemId, int phase) : base(String.Format("id: {0}, phase: {1}", learningItemId, phase))
		{
		}
	}
}
