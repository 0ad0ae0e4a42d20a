/*
 * Shared static fields for app-wide objects. Targets is filled from CleanTarget.All() when the
 * class is first used, and the other fields start null.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace MasterCleaner.Services
{
    public static class AppState
    {
        public static AppSettings Settings;
        public static LicenseService License;
        public static ReferralService Referral;
        public static ScanResult LastScan;
        public static List<CleanTarget> Targets = CleanTarget.All();
    }
}
