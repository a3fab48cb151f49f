using System.Text.RegularExpressions;

namespace Mobile.Tools
{
    public static class Validator
    {
        private static readonly Regex emailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$");

        /// <summary>
        /// A local part, an @ and a domain with at least one dot, without spaces.
        /// </summary>
        public static bool IsEmailValid(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && emailRegex.IsMatch(email.Trim());
        }
    }
}
