using System;
using System.Security.Cryptography;
using System.Text;
using SolvoVia.Configuration;
using Xunit;

namespace SolvoVia.Tests
{
    /// <summary>
    /// The password hash that sign-up sends (PublisherBranding.CreatePassword), chosen by the
    /// registration type in the branding configuration that the app downloads.
    /// </summary>
    public class PasswordTests
    {
        // The app reads the downloaded branding JSON (the mobile path); sections it lacks are only
        // logged, so a file with just the registration section will do.
        static PublisherBranding Branding(string registrationType)
        {
            var name = "Test" + registrationType;
            TestPlatform.WriteResource(new Common.ResourceName(PublisherBranding.PUBLISHER_CONFIGURATIONS_PATH + name + ".json"),
                "{\"branding\":{\"registration\":{\"isRegistrationNeeded\":true,\"registrationType\":\"" + registrationType + "\"}}}");
            return PublisherBranding.Get(name);
        }

        // The app hashes a string's UTF-8 bytes followed by one zero byte (ToUtfBytes), and the
        // hashes already stored on the server were made that way.
        static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text + "\0");

        [Theory]
        [InlineData("NORMAL")]
        [InlineData("PHASE6")]
        public void SignUpHashFollowsTheRegistrationType(string registrationType)
        {
            var password = Branding(registrationType).CreatePassword("Ann@Example.org", "s3cret");

            if (registrationType == "PHASE6")
            {
                Assert.Equal(Convert.ToHexString(MD5.HashData(Bytes("s3cret"))), password.passwordHash);
                Assert.Null(password.caseSensitivePasswordHash);
                Assert.Equal("s3cret", password.rawPassword);
            }
            else
            {
                Assert.Equal(Convert.ToHexString(SHA256.HashData(Bytes("s3cret:ann@example.org"))), password.passwordHash);
                Assert.Equal(Convert.ToHexString(SHA256.HashData(Bytes("s3cret:Ann@Example.org"))), password.caseSensitivePasswordHash);
                Assert.Null(password.rawPassword);
            }
        }
    }
}
