/*
 * Maps an intelligent hint to display values for the practice screen. Every style property
 * branches on whether the hint type is CORRECT_ANSWER. That type gets a coloured message
 * background, a white background, a 22-point font and a distinct text colour. Other types get
 * clear backgrounds, a 16-point font and a neutral text colour. Only the image depends on the
 * individual hint type.
 */
using System;
using SolvoVia.FeedbackApi.IntelligentHints;
using Mobile.Core.ViewModel;
using Mobile.Tools;

namespace Mobile.Practice
{
	public class IntelligentHintViewModel : ViewModel<IntelligentHint>
	{
		public IntelligentHintViewModel(IntelligentHint model) : base(model)
		{

		}

		public string Text
		{
			get
			{
				// Null or empty feedback becomes an empty string, so the view never receives null.
				if (!String.IsNullOrEmpty(Model.feedbackMessage))
				{
					return Model.feedbackMessage;
				}

				return "";
			}
		}

		public Color MessageBackgroundColor
		{
			get
			{
				if (Model.type != IntelligentHintType.CORRECT_ANSWER)
				{
					return Colors.Clear;
				}

				return Color.FromRGB(231, 247, 224, 255);
			}
		}

		public Color BackgroundColor
		{
			get
			{
				if (Model.type != IntelligentHintType.CORRECT_ANSWER)
				{
					return Colors.Clear;
				}

				return Colors.WhiteComplete;
			}
		}

		public float MessageFontSize
		{
			get
			{
				if (Model.type != IntelligentHintType.CORRECT_ANSWER)
				{
					return 16;
				}

				return 22;
			}
		}

		public bool IsCorrectAnswer
		{
			get
			{
				if (Model.type != IntelligentHintType.CORRECT_ANSWER)
				{
					return false;
				}

				return true;
			}
		}

		public Color MessageTextColor
		{
			get
			{
				if (Model.type != IntelligentHintType.CORRECT_ANSWER)
				{
					return Color.FromRGB(85, 85, 85, 255);
				}

				return Color.FromRGB(41, 131, 10, 255);
			}
		}

		public File ImagePath
		{
			get
			{
				// Spelling, grammar, semantic and fluency hints each map to their own image.
				switch (Model.type)
				{
					case IntelligentHintType.SPELLING:
						return File.FromPath("Images/Controller/Practice/Intelligent/btf_spelling");

					case IntelligentHintType.GRAMMAR:
						return File.FromPath("Images/Controller/Practice/Intelligent/btf_grammar");

					case IntelligentHintType.SEMANTIC:
						return File.FromPath("Images/Controller/Practice/Intelligent/btf_meaning");

					case IntelligentHintType.FLUENCY:
						return File.FromPath("Images/Controller/Practice/Intelligent/btf_choice");
				}

				// Any other type, including CORRECT_ANSWER, gets a file built from an empty path.
				return File.FromPath(string.Empty);
			}
		}
	}
}
