/*
 * Exposes a host, plus a hash and a public key that are each available as bytes and as a string.
 */
namespace PelteMex
{
    public interface ICertificate
    {
        public string Host { get; }
        public byte[] Hash { get; }
        public string HashString { get; }
        public byte[] PublicKey { get; }
        public string PublicKeyString { get; }

    }
}
