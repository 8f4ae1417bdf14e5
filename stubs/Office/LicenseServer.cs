// Stand-in for the vendor's licence server that the About dialog asks to activate a key.
// The vendor's server is not reachable from here, so this one always refuses.
namespace Licensing
{
    public static class LicenseServer
    {
        /// <summary>
        /// Asks the server to activate the key. Always false: no key is ever accepted.
        /// </summary>
        public static bool Activate(string key)
        {
            return false;
        }
    }
}
