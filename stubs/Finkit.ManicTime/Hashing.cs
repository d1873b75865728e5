// Stand-in for the maker's shared hash helper: the migrator's folder and group keys are hashes
// of their tag names.
using System.Security.Cryptography;
using System.Text;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class Helper
    {
        /// <summary>SHA-256 of the UTF-8 bytes, as lower-case hex.</summary>
        public static string CalculateSHA256Hash(string text)
        {
            using (var sha = SHA256.Create())
            {
                var builder = new StringBuilder();
                foreach (var b in sha.ComputeHash(Encoding.UTF8.GetBytes(text)))
                    builder.Append(b.ToString("x2"));
                return builder.ToString();
            }
        }
    }
}
