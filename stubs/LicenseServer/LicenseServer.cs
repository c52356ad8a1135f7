/*
 * Stand-in for the vendor's licence server, which the licence check reports to (PhoneHome). The
 * real server cannot be reached here; this stand-in makes no network call and refuses every key,
 * so a key it is asked about is never confirmed.
 */
namespace Ixvatro.Utility.LicenseKeys
{
    /// <summary>
    /// The licence server (stand-in: refuses every key).
    /// </summary>
    public static class LicenseServer
    {
        /// <summary>
        /// Asks the server at notifyUri to confirm the key; true when it does. The stand-in
        /// always answers false.
        /// </summary>
        public static bool Confirm(string notifyUri, string licenseKeyText)
        {
            return false;
        }
    }
}
