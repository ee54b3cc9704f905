using System.Security.Cryptography;
using System.Text;

namespace P7DataCenter.Helpers
{
    /// <summary>
    /// Hashes the practitioners' passwords as they are stored in the base.
    /// </summary>
    public static class PasswordEncyripter
    {
        /// <summary>
        /// Returns the MD5 hash of the text, in upper-case hexadecimal.
        /// </summary>
        public static string CalculateMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
