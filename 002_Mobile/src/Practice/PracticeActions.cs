/*
 * Holds the UI actions of a practice screen, grouped by whether they submit an answer.
 */
using Mobile.Core.ViewModel;
using Mobile.Core.Model;
using Mobile.Tools;
using MobileBackend.ExerciseContent;
using MobileBackend.Common;
using MobileBackend.UserData;
using File = Mobile.Tools.File;

namespace Mobile.Practice
{
	public class PracticeActions
	{
		// sending answer
		public UIAction submitActivationAction;
		public UIAction submitAnswerAction;

		// not sending answer
		public UIAction noSubmitAnswerAction;
		public UIAction retypeAction;
		/// <summary>
		/// Starts the exercise.
		/// </summary>
		public UIAction startExercise;

		public UIAction skipActivation;
	}
}
