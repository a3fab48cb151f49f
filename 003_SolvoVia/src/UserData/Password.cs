/*
 * Holds a stored password hash, an optional case-sensitive hash and the raw password, and checks a
 * candidate password against the stored hashes. Instances come from the branding via Create, from
 * CreateFromHash, from FromRawHash, or from JSON through the single-hash constructor, which also
 * fills rawPassword through rawPasswordForJson. Both hashes are upper-cased when set, and
 * VerifyPassword compares them ignoring case.
 */
using SolvoVia.Common;
using SolvoVia.Configuration;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace SolvoVia.UserData {
    public class Password {
        public readonly string passwordHash;
        public readonly string caseSensitivePasswordHash;

        /// <summary>
        /// The raw password is exposed for JSON only through rawPasswordForJson, and written out
        /// only when Platform.isMobile is true.
        /// </summary>
        [Transient] private string rawPasswordImpl;

        public string rawPassword {
            get { return rawPasswordImpl; }
            private set { rawPasswordImpl = value; }
        }

        [JsonConstructor, UsedImplicitly]
        private Password(string passwordHash) {
            // A null hash leaves passwordHash null, so isEmpty reports true.
            if (passwordHash != null) {
                this.passwordHash = passwordHash.ToUpper();
            }
        }

        private Password(string passwordHash, [CanBeNull] string caseSensitivePasswordHash_,
            [CanBeNull] string rawPassword_) : this(passwordHash) {
            if (caseSensitivePasswordHash_ != null) {
                caseSensitivePasswordHash = caseSensitivePasswordHash_.ToUpper();
            }
            rawPassword = rawPassword_;
        }

        [JsonProperty("rawPassword"), UsedImplicitly]
        private string rawPasswordForJson {
            // Needed for development of the editor to store the passwords in a textfile
            get { return Platform.isMobile ? rawPassword : null; }
            // On reading JSON any value is accepted, including null, whatever the platform.
            set { rawPassword = value; }
        }

        public static Password CreateFromHash(string passwordHash, [CanBeNull] string caseSensitivePasswordHash, [CanBeNull] string rawPassword_) {
            return new Password(passwordHash, caseSensitivePasswordHash, rawPassword_);
        }

        /// <summary>
        /// Needed for tests.
        /// </summary>
        public Password() { }

        public static Password FromRawHash(string hash) {
            return new Password(hash);
        }

        /// <summary>
        /// The hash is computed by the branding, so the hashing scheme follows publisherBranding.
        /// </summary>
        public static Password Create(string email, string rawPassword, PublisherBranding publisherBranding) {
            return publisherBranding.CreatePassword(email, rawPassword);
        }

        public bool isEmpty { get { return string.IsNullOrEmpty(passwordHash); } }

        public bool VerifyPassword(Password attemptedPassword) {
            // Both sides must be non-empty, or the result is false. Only the attempt's
            // passwordHash is used, and it matches if it equals either this passwordHash or this
            // caseSensitivePasswordHash.
            return SolvoVia.Common.AlpDebug.Verify(!isEmpty && !attemptedPassword.isEmpty) && (
                   string.Equals(passwordHash, attemptedPassword.passwordHash, System.StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(caseSensitivePasswordHash, attemptedPassword.passwordHash, System.StringComparison.OrdinalIgnoreCase));
        }

        public override string ToString() {
            return passwordHash;
        }
    }
}
