using System;
using System.Security.Cryptography;
using System.Text;

namespace UIApplication.Models.DownloadUtils
{
    /// <summary>
    /// Utility class for running SHA512 hash checks.
    /// </summary>
    public class SHA512HashCheck
    {
        /// <summary>
        /// One shared instance; hashing with it from several threads at once is not safe.
        /// </summary>
        static SHA512 _SHA512 = SHA512.Create();
        
        /// <summary>
        /// Computes a SHA512 hash on string type data.
        /// </summary>
        /// <param name="input">String which needs to be hashed.</param>
        /// <returns>Hashed input string.</returns>
        public static string ComputeStringHash(string input)
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            return Convert.ToHexString(_SHA512.ComputeHash(inputBytes));
        }

        /// <summary>
        /// Checks if input string matches a specified hash.
        /// </summary>
        /// <param name="input">String which needs to be hashed.</param>
        /// <param name="expected">Expected hash that hashed input is checked with.</param>
        /// <returns>True if hashes match, false if not.</returns>
        public static bool ValidateStringHash(string input, string expected)
        {
            return ComputeStringHash(input).Equals(expected, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Computes a SHA512 hash on a file.
        /// </summary>
        /// <param name="fileStream">FileStream of file that needs to be checked.</param>
        /// <returns>Hashed input file.</returns>
        public static string ComputeFileHash(FileStream fileStream)
        {
            using (var sha512 = SHA512.Create())
            {
                // Reads from the stream's current position to its end, so the stream should be at
                // the start.
                var hashValue = sha512.ComputeHash(fileStream);
                return BitConverter
                    .ToString(hashValue)
                    .Replace("-", "")
                    .ToLowerInvariant();
            }
        }

        /// <summary>
        /// Checks if input file matches a specified hash.
        /// </summary>
        /// <param name="fileStream">FileStream of file that needs to be checked.</param>
        /// <param name="expected">Expected hash that hashed input is checked with.</param>
        /// <returns>True if hashes match, false if not.</returns>
        public static bool ValidateFileChecksum(FileStream fileStream, string expected)
        {
            return ComputeFileHash(fileStream).Equals(expected, StringComparison.OrdinalIgnoreCase);
        }
        
        
        public static string RegexHashPattern() {
            // Exactly 128 hex characters, the length of a SHA512 digest.
            const string validHashPattern = "^[a-fA-F0-9]{128}$";
            return validHashPattern;
        }

    }
}
