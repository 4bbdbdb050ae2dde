using System;
using System.Security.Cryptography;
using System.Text;

namespace UIApplication.Models.DownloadUtils
{
    /// <summary>
    /// Utility class for running SHA256 hash checks.
    /// </summary>
    public class SHA256HashCheck
    {
        /// <summary>
        /// One shared instance; hashing with it from several threads at once is not safe.
        /// </summary>
        static SHA256 _SHA256 = SHA256.Create();

        /// <summary>
        /// Computes a SHA256 hash on string type data.
        /// </summary>
        /// <param name="input">String which needs to be hashed.</param>
        /// <returns>Hashed input string.</returns>
        public static string ComputeStringHash(string input)
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            // Gives uppercase hex; comparisons ignore case, so stored hashes may use either case.
            return Convert.ToHexString(_SHA256.ComputeHash(inputBytes));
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
        /// Computes a SHA256 hash on a file.
        /// </summary>
        /// <param name="fileStream">FileStream of file that needs to be checked.</param>
        /// <returns>Hashed input file.</returns>
        public static string ComputeFileHash(FileStream fileStream)
        {
            // A new instance per call, unlike the shared string hasher.
            using (var sha256 = SHA256.Create())
            {
                // Reads from the stream's current position to its end.
                var hashValue = sha256.ComputeHash(fileStream);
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
            // Exactly 64 hex characters, the length of a SHA256 digest.
            const string validHashPattern = "^[a-fA-F0-9]{64}$";
            return validHashPattern;
        }

    }

    public enum HashType
    {
        SHA256,
        SHA512
    };

}
