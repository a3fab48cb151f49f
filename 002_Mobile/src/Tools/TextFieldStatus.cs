/*
 * Describes a text field's look in one state: an image-name part and a placeholder color. Each
 * factory method builds a new instance; sign-in and sign-up states use the app's PrimaryCorporate
 * color, while wrong and correct use fixed red and light green.
 */
namespace Mobile.Tools
{
    public class TextFieldStatus
    {
        #region Public Fields
        public readonly string ImagePathComponent;
        public readonly Color PlaceholderColor;
        #endregion

        #region Constructors
        public TextFieldStatus(string imagePathComponent, Color placeholderColor)
        {
            ImagePathComponent = imagePathComponent;
            PlaceholderColor = placeholderColor;
        }
        #endregion

        /// <summary>
        /// Reads the color from Application.Current on each call rather than caching it.
        /// </summary>
        public static TextFieldStatus SignInNormalStatus() => new TextFieldStatus("signin_normal", Application.Current.Colors.PrimaryCorporate);

        public static TextFieldStatus SignInFocusStatus() => new TextFieldStatus("signin_focus", Application.Current.Colors.PrimaryCorporate);

        public static TextFieldStatus SignUpNormalStatus() => new TextFieldStatus("signup_normal", Application.Current.Colors.PrimaryCorporate);

        public static TextFieldStatus SignUpFocusStatus() => new TextFieldStatus("signup_focus", Application.Current.Colors.PrimaryCorporate);

        public static TextFieldStatus WrongStatus() => new TextFieldStatus("wrong", Colors.Red);

        public static TextFieldStatus CorrectStatus() => new TextFieldStatus("correct", Colors.GreenLight);
    }
}
