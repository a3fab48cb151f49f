// Stand-in for Xamarin.Android (Mono.Android): Java.Security. MessageDigest on the BCL's hash algorithms.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Java.Security
{
    public abstract class MessageDigest : Java.Lang.Object
    {
        protected MessageDigest(string algorithm) { Algorithm = algorithm; }

        public string Algorithm { get; }

        public static MessageDigest GetInstance(string algorithm)
        {
            switch ((algorithm ?? "").ToUpperInvariant().Replace("-", ""))
            {
                // Only MD5, SHA-1, SHA-256, SHA-384 and SHA-512 are recognized; other names that
                // Java's standard providers supply, such as SHA-224, throw
                // NoSuchAlgorithmException in this stub.
                case "MD5": return new Impl(algorithm, MD5.Create());
                case "SHA": case "SHA1": return new Impl(algorithm, SHA1.Create());
                case "SHA256": return new Impl(algorithm, SHA256.Create());
                case "SHA384": return new Impl(algorithm, SHA384.Create());
                case "SHA512": return new Impl(algorithm, SHA512.Create());
                default: throw new NoSuchAlgorithmException(algorithm + " MessageDigest not available");
            }
        }

        public abstract void Update(byte[] input);
        public abstract void Update(byte[] input, int offset, int len);
        public abstract void Update(byte input);
        public abstract byte[] Digest();
        public byte[] Digest(byte[] input) { Update(input); return Digest(); }
        public abstract void Reset();

        sealed class Impl : MessageDigest
        {
            readonly HashAlgorithm hash;
            MemoryStream buffer = new MemoryStream();

            public Impl(string algorithm, HashAlgorithm hash) : base(algorithm) { this.hash = hash; }

            public override void Update(byte[] input) => buffer.Write(input, 0, input.Length);
            public override void Update(byte[] input, int offset, int len) => buffer.Write(input, offset, len);
            public override void Update(byte input) => buffer.WriteByte(input);
            public override byte[] Digest()
            {
                var result = hash.ComputeHash(buffer.ToArray());
                Reset();
                return result;
            }
            public override void Reset() => buffer = new MemoryStream();
        }
    }

    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException() { }
        public GeneralSecurityException(string message) : base(message) { }
    }

    public class NoSuchAlgorithmException : GeneralSecurityException
    {
        public NoSuchAlgorithmException() { }
        public NoSuchAlgorithmException(string message) : base(message) { }
    }
}
