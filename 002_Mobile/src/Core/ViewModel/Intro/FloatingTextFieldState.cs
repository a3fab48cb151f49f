/*
 * Maps a text field's visual state to the icon path and placeholder colour it should show. The
 * Normal, Focus, Wrong and Correct factories each ask TextFieldIconName.IconFactory for a path,
 * built from a base icon name and the state, and pair it with a colour from the application
 * palette. The SingUp and SingIn classes supply base names such as "email_signup" for those calls.
 * Each FloatingTextFieldState is immutable once built.
 */
using System;
using Mobile.Core.Tools;
using Mobile.Core.Model;
using Mobile.Core.Tools.Extentions;
using Mobile.Tools;

namespace Mobile.Core.ViewModel.Intro
{
    public class FloatingTextFieldState
    {
        public readonly string ImagePath;
        public readonly Color PlaceholderColor;

        /// <summary>
        /// The constructor copies both values into readonly fields. ImagePath can be null, because
        /// IconFactory returns null for a null or empty base name.
        /// </summary>
        public FloatingTextFieldState(string rightImagePath, Color placeholderColor)
        {
            ImagePath = rightImagePath;
            PlaceholderColor = placeholderColor;
        }

        /// <summary>
        /// Normal and Focus share the corporate primary placeholder colour, so the two differ only
        /// in their icon.
        /// </summary>
        public static FloatingTextFieldState Normal(string imagePath)
        {
            return new FloatingTextFieldState(TextFieldIconName.IconFactory(TextFieldIconName.State.Normal, imagePath), Application.Current.Colors.PrimaryCorporate);
        }

        public static FloatingTextFieldState Focus(string imagePath)
        {
            return new FloatingTextFieldState(TextFieldIconName.IconFactory(TextFieldIconName.State.Focus, imagePath), Application.Current.Colors.PrimaryCorporate);
        }

        /// <summary>
        /// Wrong takes its colour from the RedLight extension on Color, while Correct below takes
        /// GreenLight from Colors.
        /// </summary>
        public static FloatingTextFieldState Wrong(string imagePath)
        {
            return new FloatingTextFieldState(TextFieldIconName.IconFactory(TextFieldIconName.State.Wrong, imagePath), Color.RedLight());
        }

        public static FloatingTextFieldState Correct(string imagePath)
        {
            return new FloatingTextFieldState(TextFieldIconName.IconFactory(TextFieldIconName.State.Correct, imagePath), Colors.GreenLight);
        }
    }

    public static class TextFieldIconName
    {
        public enum State
        {
            Normal,
            Focus,
            Correct,
            Wrong
        }

        public static string None = "";

        /// <summary>
        /// Each subclass gives base icon names for the email and password fields, and these are
        /// passed as the imagePath argument of the factory methods.
        /// </summary>
        public abstract class SingIcon
        {
            public abstract string Email { get; }
            public abstract string Password { get; }
        }

        public class SingUp : SingIcon
        {
            public override string Email => "email_signup";
            public override string Password => "pass_signup";
        }


        public class SingIn : SingIcon
        {
            public override string Email => "email_signin";
            public override string Password => "pass_signin";
        }

        /// <summary>
        /// Example: Focus with "email_signin" gives "Images/Controller/Sign/email_signin_focus". A
        /// null or empty name returns null and adds no folder or suffix.
        /// </summary>
        public static string IconFactory(State state, string imagePath)
        {
            if (String.IsNullOrEmpty(imagePath))
				return null;

            var iconStateName = "Images/Controller/Sign/";
            iconStateName += imagePath;
            // For Wrong and Correct, the _signin and _signup parts are passed to RemoveSubstrig
            // before the suffix is added. This lets both screens resolve to one shared name, such
            // as the email_wrong and email_correct paths listed in
            // StartUpViewModel.GetIconDescription.
            if ((state == State.Wrong) || (state == State.Correct))
            {
                iconStateName = iconStateName.RemoveSubstrig("_signin");
                iconStateName = iconStateName.RemoveSubstrig("_signup");
            }
            // The switch has no default, so a State value outside the four named members gets no
            // suffix at all.
            switch (state)
            {
                case State.Normal:
                    iconStateName += "_normal";
                    break;
                case State.Focus:
                    iconStateName += "_focus";
                    break;
                case State.Correct:
                    iconStateName += "_correct";
                    break;
                case State.Wrong:
                    iconStateName += "_wrong";
                    break;
            }
          
            return iconStateName;
        }
    }
}
