/*
 * Holds a license key, license, signature and trial/last-seen UTC timestamps as plain strings.
 */
namespace MasterCleaner.Services
{
    public class LicenseData
    {
        public string Key { get; set; }
        public string License { get; set; }
        public string Signature { get; set; }
        public string TrialStartUtc { get; set; }
        public string LastSeenUtc { get; set; }
    }
}
