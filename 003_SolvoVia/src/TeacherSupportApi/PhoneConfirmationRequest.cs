/*
 * Holds a pending phone confirmation: number, code hash and registration flag. It becomes complete
 * once a non-blank code is set.
 */
namespace SolvoVia.TeacherSupportApi
{
    public class PhoneConfirmationRequest
    {
        public string code { get; private set; }
        public readonly string phoneNumber;
        public readonly string codeHash;
        public readonly bool isUserRegistered;

        /// <summary>
        /// Null, empty and whitespace-only codes all count as not completed.
        /// </summary>
        public bool isCompleted => !string.IsNullOrWhiteSpace(code);

        public PhoneConfirmationRequest(string phoneNumber, string codeHash, bool isUserRegistered)
        {
            this.phoneNumber = phoneNumber;
            this.codeHash = codeHash;
            this.isUserRegistered = isUserRegistered;
        }

        public void SetPhoneCode(string code_)
        {
            this.code = code_;
        }
    }
}
