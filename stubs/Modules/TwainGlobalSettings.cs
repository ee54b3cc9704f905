// Stand-in for Vintasoft TWAIN (the scanner SDK), which is not served here: its registration with the licensee and key.
namespace Vintasoft.WpfTwain
{
    public class TwainGlobalSettings
    {
        /// <summary>
        /// Whether the SDK is registered: only with a licensee, a mail and a key, which ship empty.
        /// </summary>
        public static bool IsRegistered { get; private set; }

        public void Register(string userName, string mailAddress, string key)
        {
            IsRegistered = !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(mailAddress) && !string.IsNullOrEmpty(key);
        }
    }
}
