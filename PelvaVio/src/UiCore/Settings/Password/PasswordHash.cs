using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace PelvaVio.UiCore.Settings.Password
{
    /// <summary>
    /// The 35-byte password hash a device keeps: a random 3-byte salt followed by the 32-byte
    /// PBKDF2-SHA256 key of the password with that salt.
    /// </summary>
    public class PasswordHash
    {
        private const int SaltLength = 3;
        private const int KeyLength = 32;
        private const int Iterations = 10000;

        public static byte[] CreateHash(string Password)
        {
            byte[] hash = new byte[SaltLength + KeyLength];
            RandomNumberGenerator.Fill(hash.AsSpan(0, SaltLength));
            DeriveKey(Password, hash).CopyTo(hash, SaltLength);
            return hash;
        }

        /// <summary>
        /// True when Hash (at least 35 bytes) was made from Password. Runs off the caller's thread.
        /// </summary>
        public Task<bool> ValidatePasswordAsnc(string Password, byte[] Hash)
        {
            return Task.Run(() => Hash != null && Hash.Length >= SaltLength + KeyLength
                && CryptographicOperations.FixedTimeEquals(DeriveKey(Password, Hash), Hash.AsSpan(SaltLength, KeyLength)));
        }

        private static byte[] DeriveKey(string Password, byte[] Salted)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(Password ?? ""), Salted.AsSpan(0, SaltLength), Iterations, HashAlgorithmName.SHA256, KeyLength);
        }
    }
}
