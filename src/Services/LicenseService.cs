using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using Microsoft.Win32;

namespace MasterCleaner.Services
{
    // Trial/licence gate.
    //
    // Trial days are counted from the earlier of two stores:
    //   - a protected value under HKLM
    //   - a protected file in the app's data folder
    // The last time seen only moves forward, so setting the system clock back
    // locks the app.
    //
    // A licence returned by the server is a signed token bound to this PC's
    // MachineId and the product, with an optional expiry date.
    public class LicenseService
    {
        const string RegPath = @"SOFTWARE\LANDAREX\MasterCleaner";
        static readonly byte[] Entropy = Encoding.UTF8.GetBytes("DRAROVAN-MasterCleaner-4");

        readonly AppSettings settings;
        readonly string file = Path.Combine(AppPaths.DataDir, "license.dat");
        LicenseData data;
        SignedLicense verified;            // parsed, signature-checked licence or null

        public string MachineId { get; } = BuildMachineId();

        public LicenseService(AppSettings settings)
        {
            this.settings = settings;
            Load();
        }

        public LicenseStatus Status
        {
            get
            {
                var now = DateTime.UtcNow;
                // A clock rolled back much further than it can legitimately drift keeps
                // only the lock-out.
                if (Parse(data.LastSeenUtc) is DateTime seen && now < seen.AddDays(-1))
                    return LicenseStatus.Expired;

                if (verified != null)
                {
                    if (Parse(verified.expires_at) is DateTime exp && exp <= now)
                        return LicenseStatus.Expired;
                    return LicenseStatus.Licensed;
                }
                return TrialDaysLeft > 0 ? LicenseStatus.Trial : LicenseStatus.Expired;
            }
        }

        public bool CanUse { get { return Status != LicenseStatus.Expired; } }

        public int? DaysLeft
        {
            get
            {
                if (verified == null || !(Parse(verified.expires_at) is DateTime exp)) return null;
                return Math.Max(0, (int)Math.Ceiling((exp - DateTime.UtcNow).TotalDays));
            }
        }

        // True while a verified licence is installed, whether or not it has expired.
        // Only used to word the “licence ended” message; it does not change what the app can do.
        public bool WasLicensed { get { return verified != null; } }

        public int TrialDaysLeft
        {
            get
            {
                var first = Parse(data.TrialStartUtc) ?? DateTime.UtcNow;
                return Math.Max(0, settings.TrialDays + (AppState.Referral?.BonusDays ?? 0)
                    - (int)(DateTime.UtcNow - first).TotalDays);
            }
        }

        public string Label
        {
            get
            {
                switch (Status)
                {
                    case LicenseStatus.Trial:
                        return $"Free trial: {TrialDaysLeft} days left";
                    case LicenseStatus.Licensed:
                        if (Parse(verified.expires_at) is DateTime exp)
                        {
                            int left = Math.Max(0, (int)(exp - DateTime.UtcNow).TotalDays);
                            return $"License: {verified.plan} ({left} days left)";
                        }
                        return $"License: {verified.plan} (lifetime)";
                    default:
                        return verified != null ? "License expired" : "Free trial ended";
                }
            }
        }

        // Records the newest time seen, so the clock cannot be rolled back.
        public void Touch()
        {
            var now = DateTime.UtcNow;
            if (Parse(data.LastSeenUtc) is DateTime seen && now <= seen) return;
            data.LastSeenUtc = Iso(now);
            Save();
        }

        public string BuyLink
        {
            get { return settings.BuyUrl + (settings.BuyUrl.Contains("?") ? "&" : "?") + "pc=" + MachineId; }
        }

        // Redeems a licence key. Returns (ok, message-to-show).
        public Tuple<bool, string> Activate(string key)
        {
            key = (key ?? "").Trim();
            if (key.Length < 6) return Tuple.Create(false, "সঠিক লাইসেন্স কি লিখুন।");

            string json = Call(new Dictionary<string, string> { ["key"] = key }, out string error);
            if (json == null) return Tuple.Create(false, error);
            return Accept(json, key);
        }

        // Asks the server whether a licence has been issued for this PC without a key,
        // for example after an online payment. On success it is installed with no need
        // to copy anything.
        public Tuple<bool, string> CheckOnline()
        {
            var json = Call(new Dictionary<string, string> { ["action"] = "check" }, out string error);
            if (json == null) return Tuple.Create(false, error);

            // The server answers "ok": false with a reason when there is nothing to do,
            // which is a normal outcome rather than an error.
            try
            {
                var doc = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
                bool ok = doc.TryGetValue("ok", out var o) && o is bool && (bool)o;
                if (!ok) return Tuple.Create(false, "এই পিসির জন্য এখনো কোনো লাইসেন্স পাওয়া যায়নি। পেমেন্ট করে থাকলে একটু পরে আবার দেখুন।");

                var found = Verify(doc.TryGetValue("license", out var lic) ? Convert.ToString(lic) : null,
                                   doc.TryGetValue("signature", out var sig) ? Convert.ToString(sig) : null);
                // A renewal moves the expiry forward and is accepted. A token that does not
                // extend the active licence, or any token while a lifetime licence is active,
                // is reported as already active.
                if (found != null && verified != null && Status == LicenseStatus.Licensed
                    && (!(Parse(verified.expires_at) is DateTime have)
                        || Parse(found.expires_at) is DateTime gets && gets <= have))
                    return Tuple.Create(false, "আপনার লাইসেন্স আগে থেকেই চালু আছে।");
            }
            catch (Exception x)
            {
                AppPaths.Log("check parse: " + x.Message);
            }
            return Accept(json, null);
        }

        // Posts to the licensing server. Returns the response body, or null with the
        // reason in `error`. Any reply the server sends, even a refusal with a message
        // such as an expired key, is a valid answer as far as this client is concerned.
        string Call(IDictionary<string, string> fields, out string error)
        {
            error = null;
            if (string.IsNullOrWhiteSpace(settings.LicenseApiUrl))
            {
                // No server configured in this build: say so rather than failing silently.
                error = "অনলাইন অ্যাক্টিভেশন এখনো চালু হয়নি। WhatsApp-এ যোগাযোগ করুন: " + settings.WhatsAppDisplay;
                return null;
            }
            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                fields["machine_id"] = MachineId;
                fields["product"] = settings.ProductCode;
                fields["app_version"] = typeof(LicenseService).Assembly.GetName().Version.ToString();

                var json = new JavaScriptSerializer().Serialize(fields);
                var req = (HttpWebRequest)WebRequest.Create(settings.LicenseApiUrl);
                req.Method = "POST";
                req.ContentType = "application/json";
                req.Timeout = 20000;
                var bytes = Encoding.UTF8.GetBytes(json);
                using (var s = req.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
                return ReadBody(req);
            }
            catch (WebException wex) when (wex.Response != null)
            {
                // The server answers non-200 codes with a JSON reason in the body.
                using (var sr = new StreamReader(wex.Response.GetResponseStream(), Encoding.UTF8))
                    return sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                AppPaths.Log("license server: " + ex.Message);
                error = "ইন্টারনেট সংযোগ পাওয়া যায়নি। অ্যাক্টিভেশনের জন্য ইন্টারনেট লাগবে, সংযোগ দিয়ে আবার চেষ্টা করুন।";
                return null;
            }
        }

        // Reads a server reply, verifies its signature and stores the licence.
        Tuple<bool, string> Accept(string text, string key)
        {
            try
            {
                var doc = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(text);
                string message = doc.TryGetValue("message", out var m) && m != null ? Convert.ToString(m) : null;
                bool ok = doc.TryGetValue("ok", out var o) && o is bool && (bool)o;
                if (!ok)
                    return Tuple.Create(false, message ?? "এই কি দিয়ে অ্যাক্টিভেট করা যায়নি।");

                var licenseText = doc.TryGetValue("license", out var l) ? Convert.ToString(l) : null;
                var signatureText = doc.TryGetValue("signature", out var s) ? Convert.ToString(s) : null;

                var signed = Verify(licenseText, signatureText);
                if (signed == null)
                {
                    AppPaths.Log("activate: server answer failed signature check");
                    return Tuple.Create(false, "সার্ভারের উত্তর যাচাই করা যায়নি। WhatsApp-এ যোগাযোগ করুন: " + settings.WhatsAppDisplay);
                }
                if (key != null) data.Key = key;      // an online check has no key to store
                data.License = licenseText;
                data.Signature = signatureText;
                verified = signed;
                Save();
                return Tuple.Create(true, message ?? "অ্যাক্টিভেশন সম্পন্ন হয়েছে। ধন্যবাদ!");
            }
            catch (Exception ex)
            {
                AppPaths.Log("activate parse: " + ex);
                return Tuple.Create(false, "অ্যাক্টিভেশনে সমস্যা হয়েছে। WhatsApp-এ যোগাযোগ করুন: " + settings.WhatsAppDisplay);
            }
        }

        static string ReadBody(HttpWebRequest req)
        {
            using (var resp = (HttpWebResponse)req.GetResponse())
            using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                return sr.ReadToEnd();
        }

        // Checks the signature and the fields the server put in the token.
        SignedLicense Verify(string licenseB64, string signatureB64)
        {
            var payload = Signed.Verify(licenseB64, signatureB64);
            if (payload == null) return null;
            try
            {
                var l = new JavaScriptSerializer().Deserialize<SignedLicense>(payload);
                if (l == null) return null;
                if (l.machine_id != MachineId) return null;
                if (l.product != settings.ProductCode) return null;
                return l;
            }
            catch (Exception ex)
            {
                AppPaths.Log("license parse: " + ex.Message);
                return null;
            }
        }

        // ---------------- storage ----------------

        void Load()
        {
            data = ReadFile() ?? new LicenseData();
            verified = Verify(data.License, data.Signature);

            var reg = Parse(ReadRegistry());
            var existing = Parse(data.TrialStartUtc);
            // Use the earliest start available so losing one store cannot extend the trial.
            var start = reg == null ? (existing ?? DateTime.UtcNow)
                      : existing == null ? reg.Value
                      : (reg.Value < existing.Value ? reg.Value : existing.Value);
            data.TrialStartUtc = Iso(start);
            Save();
        }

        void Save()
        {
            try
            {
                var json = new JavaScriptSerializer().Serialize(data);
                var plain = Encoding.UTF8.GetBytes(json);
                File.WriteAllBytes(file, ProtectedData.Protect(plain, Entropy, DataProtectionScope.LocalMachine));

                using (var k = Registry.LocalMachine.CreateSubKey(RegPath))
                {
                    var trial = ProtectedData.Protect(Encoding.UTF8.GetBytes(data.TrialStartUtc), Entropy, DataProtectionScope.LocalMachine);
                    k.SetValue("s", Convert.ToBase64String(trial));
                }
            }
            catch (Exception ex) { AppPaths.Log("license save: " + ex.Message); }
        }

        LicenseData ReadFile()
        {
            try
            {
                if (!File.Exists(file)) return null;
                var blob = File.ReadAllBytes(file);
                var plain = ProtectedData.Unprotect(blob, Entropy, DataProtectionScope.LocalMachine);
                return new JavaScriptSerializer().Deserialize<LicenseData>(Encoding.UTF8.GetString(plain));
            }
            catch (Exception ex) { AppPaths.Log("license read: " + ex.Message); return null; }
        }

        static string ReadRegistry()
        {
            try
            {
                using (var k = Registry.LocalMachine.OpenSubKey(RegPath))
                {
                    var v = k?.GetValue("s") as string;
                    if (v == null) return null;
                    var plain = ProtectedData.Unprotect(Convert.FromBase64String(v), Entropy, DataProtectionScope.LocalMachine);
                    return Encoding.UTF8.GetString(plain);
                }
            }
            catch { return null; }
        }

        static string BuildMachineId()
        {
            string guid = "";
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var k = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    guid = Convert.ToString(k?.GetValue("MachineGuid"));
            }
            catch { }
            using (var sha = SHA256.Create())
            {
                var bytes = Encoding.UTF8.GetBytes("DRAROVAN|" + guid + "|" + Environment.MachineName);
                var hash = BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "");
                hash = hash.Substring(0, 16);
                return hash.Substring(0, 4) + "-" + hash.Substring(4, 4) + "-" + hash.Substring(8, 4) + "-" + hash.Substring(12, 4);
            }
        }

        static string Iso(DateTime utc) { return utc.ToString("o", CultureInfo.InvariantCulture); }

        static DateTime? Parse(string s)
        {
            if (string.IsNullOrEmpty(s)) return null;
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d) ? d : (DateTime?)null;
        }

        // Mirrors the JSON the server signs.
        public class SignedLicense
        {
            public int v { get; set; }
            public string product { get; set; }
            public string machine_id { get; set; }
            public string plan { get; set; }
            public string tier { get; set; }
            public string expires_at { get; set; }   // null = lifetime
            public string issued_at { get; set; }
        }

    }
}
