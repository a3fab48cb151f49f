/*
 * Contract for a badge info alert: an image and a default image, name and descriptions, level text
 * and colour, and whether the badge is unlocked.
 */
using Mobile.Tools;

namespace Mobile.Statistics
{
	public interface IBadgeInfoAlertViewModel
	{
		File Image { get; }

		string Name { get; }

		string Description { get; }

		string LevelText { get; }

		Color LevelColor { get; }

		string ShortDescription { get; }

		bool Unlocked { get; }

		File DefaultImage { get; }
	}
}
