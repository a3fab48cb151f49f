/*
 * Sets a wrapped view's visibility unless a replaceable lock function returns true; with no view,
 * setting does nothing.
 */
using System;
using Android.Views;

namespace Android.Core.Sources.Practice.Hints
{
	public class HintDetailsPanel
	{
		private readonly View view;

		private Func<bool> VisibilityChangeLocked { get; set; }

		public HintDetailsPanel() { }

		public HintDetailsPanel(View view)
		{
			this.view = view;

			//we could not set initial function (it can be set lately) - always false
			VisibilityChangeLocked = () => false;
		}

		public ViewStates Visibility
		{
			set
			{
				// A null lock, as left by the parameterless constructor, counts as unlocked.
				if (VisibilityChangeLocked?.Invoke() != true && view != null) {
					view.Visibility = value;
				}
			}
		}

		public void SetVisibilityLockFunction(Func<bool> visibilityChangeLocked)
		{
			VisibilityChangeLocked = visibilityChangeLocked;
		}
	}
}
