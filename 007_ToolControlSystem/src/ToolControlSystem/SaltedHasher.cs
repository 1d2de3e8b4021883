/*
 * Makes a random 16-byte salt as 24 Base64 characters and derives a 44-character hash. An equal
 * value and salt always give an equal hash, so the constants must stay fixed for stored hashes to
 * keep matching.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ToolControlSystem
{
    /// <summary>
    /// Hashes passwords and PINs with a salt (PBKDF2 with SHA-256), as Base64
    /// </summary>
    public static class SaltedHasher
    {
        private const int ITERATIONS = 10000;
        private const int HASH_BYTES = 32;
        private const int SALT_BYTES = 16;

        public static string GetSalt()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(SALT_BYTES));
        }

        public static string GetHash(string value, string salt)
        {
            // Null inputs hash as empty text, and the salt's characters are used rather than its
            // decoded bytes.
            return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(value ?? string.Empty), Encoding.UTF8.GetBytes(salt ?? string.Empty),
                ITERATIONS, HashAlgorithmName.SHA256, HASH_BYTES));
        }
    }
}
