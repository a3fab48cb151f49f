/// <summary>
/// Stage event handler.
/// </summary>
using System;
namespace Mobile.Core.ViewModel.Intro
{
	public static class StageEventHandler  
	{
        /// <summary>
        /// The delegate is copied to a local before the null check, so the call never runs on a
        /// reference that was cleared after the check passed.
        /// </summary>
        public static void OnChanged(EventHandler<StageEventArgs> eventHandler, object sender, StageEventArgs args)
		{
			var handler = eventHandler;
			if (null != handler)
			{
				handler (sender, args);
			}
		}
	}

	/// <summary>
	/// Carries two flags for a stage: whether its input has been filled and whether that input is
	/// valid.
	/// </summary>
	public class StageEventArgs : EventArgs
	{
		public bool IsFilledInput { get; set; }
		public bool IsValid { get; set; }

		public StageEventArgs(bool filled, bool valid)
		{
			IsFilledInput = filled;
			IsValid = valid;
		}
	}

	public class FieldStateEventArgs : EventArgs
	{
		public FloatingTextFieldState State { get; private set; }
		public SignUpFieldType FieldType { get; private set; }

		public FieldStateEventArgs(FloatingTextFieldState state, SignUpFieldType fieldType)
		{
			State = state;
			FieldType = fieldType;
		}
	}
}
