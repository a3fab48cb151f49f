/*
 * Lists the results of confirming a phone number with its code.
 */
namespace MobileBackend.TeacherSupportApi
{
	public enum PhoneConfirmationResult
	{
		OK,
		PhoneNumberInvalid,
		PhoneCodeEmpty,
		PhoneCodeExpired,
		PhoneCodeInvalid
	}
}
