/*
 * Offers string and byte helpers for MD5 hashing and Base64 conversion, turning expected failures
 * into a null result (or an empty array for byte hashing) instead of an exception.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Shark.Utilities
{
    public static class Cryptor
    {
        /// <summary>
        /// One shared hasher serves every call, so each use of it is wrapped in a lock on this
        /// instance.
        /// </summary>
        private static MD5CryptoServiceProvider _MD5 = new MD5CryptoServiceProvider();

        public static string ToMD5(this string text)
        {
            try
            {
                // The hash is written as lowercase hex with the dashes removed, so bytes that
                // BitConverter shows as "0A-1B" become "0a1b"; null text throws inside GetBytes
                // and is returned as null.
                lock (_MD5) return BitConverter.ToString(_MD5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty).ToLowerInvariant();
            }
            catch (CryptographicException) { return null; }
            catch (ObjectDisposedException) { return null; }
            catch (ArgumentNullException) { return null; }
        }

        public static string ToBase64(string text)
        {
            try { return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)); }
            catch (ArgumentNullException) { return null; }
            catch (EncoderFallbackException) { return null; }
        }

        public static byte[] ToMD5(byte[] data)
        {
            try { lock (_MD5) return _MD5.ComputeHash(data); }
            catch (CryptographicException) { return new byte[0]; }
        }

        public static string MD5ToString(byte[] data)
        {
            // A null array raises ArgumentNullException, which derives from ArgumentException and
            // so also yields null.
            try { return BitConverter.ToString(data).Replace("-", string.Empty).ToLowerInvariant(); }
            catch (ArgumentException) { return null; }
        }

        public static string Base64ToString(string text)
        {
            // Input that is not valid Base64 raises FormatException and returns null.
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(text)); }
            catch (ArgumentNullException) { return null; }
            catch (DecoderFallbackException) { return null; }
            catch (FormatException) { return null; }
        }
    }
}
