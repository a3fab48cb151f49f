/*
 * Enumerates the five sign-up form fields, from first name through password confirmation.
 */
namespace Mobile.Core.ViewModel.Intro
{
    public enum SignUpFieldType
    {
        FirstName,
        LastName,
        Email,
        Password,
        ConfirmPassword,
    }
}
