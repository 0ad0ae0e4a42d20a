/*
 * Tracks this PC's referral code, friend count and trial bonus, and keeps them in a plain JSON
 * file. The constructor loads that file and derives `BonusDays` only from a bonus whose signature
 * `Signed.Verify` accepts and whose payload names this machine. `Refresh` and `Redeem` both go
 * through `Post`, which sends JSON to the referral endpoint and parses the reply. When the reply
 * carries a code, `Post` updates the state, saves it and recomputes `BonusDays`. A network failure
 * or an unusable reply leaves the stored state unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace MasterCleaner.Services
{
    /// <summary>
    /// `Bonus` and `Signature` are kept exactly as received, so they can be verified again on every
    /// load.
    /// </summary>
    public class ReferralState
    {
        public string Code { get; set; }
        public int Friends { get; set; }
        public string Bonus { get; set; }
        public string Signature { get; set; }
        public string LastCheckUtc { get; set; }
    }

    // Sharing a referral code and redeeming another person's code extend the trial.
    // Bonuses come from the server, signed like licences, so editing the local file
    // cannot add days.
    public class ReferralService
    {
        readonly AppSettings settings;
        readonly string @file = Path.Combine(AppPaths.DataDir, "referral.json");
        readonly string machineId;
        ReferralState state;

        public ReferralService(AppSettings settings, string machineId)
        {
            this.settings = settings;
            this.machineId = machineId;
            // A missing file yields null. A corrupt file is logged and also leaves null, and the
            // next line replaces it with empty state.
            try { state = File.Exists(file) ? new JavaScriptSerializer().Deserialize<ReferralState>(File.ReadAllText(file)) : null; }
            catch (Exception ex) { AppPaths.Log("referral load: " + ex.Message); }
            state = state ?? new ReferralState();
            // `BonusDays` is cached. It is recomputed only here and after a `Post` reply that
            // includes a code.
            BonusDays = ReadBonus();
        }

        public bool Available { get { return !string.IsNullOrWhiteSpace(settings.ReferralApiUrl); } }
        public string Code { get { return state.Code; } }
        public int Friends { get { return state.Friends; } }
        public int BonusDays { get; private set; }
        /// <summary>
        /// Stays null until a server reply has supplied a code.
        /// </summary>
        public string Link { get { return string.IsNullOrEmpty(state.Code) ? null : settings.ReferralLinkBase + state.Code; } }

        // Refreshed at most every 12 hours: the code and the friend count barely move.
        public bool ShouldRefresh
        {
            get
            {
                // Refresh is needed when no check time is stored, when it cannot be parsed, or
                // when it is more than 12 hours old. A check at 08:00 UTC makes 20:30 UTC due.
                // Without an API URL the answer is always false.
                return Available && (!DateTime.TryParse(state.LastCheckUtc, CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind, out var last) || DateTime.UtcNow - last > TimeSpan.FromHours(12));
            }
        }

        // Fetches this PC's referral code, friend count and bonus.
        public Tuple<bool, string> Refresh()
        {
            return Post(new Dictionary<string, string> { ["action"] = "status", ["machine_id"] = machineId });
        }

        // Redeems a friend's referral `code`. Returns a message for the user.
        public Tuple<bool, string> Redeem(string code)
        {
            // The code is trimmed and upper-cased, so " ab12 " becomes "AB12". Anything shorter
            // than 4 characters is rejected without a network call.
            code = (code ?? "").Trim().ToUpperInvariant();
            if (code.Length < 4) return Tuple.Create(false, "বন্ধুর রেফার কোড লিখুন।");
            return Post(new Dictionary<string, string> { ["action"] = "redeem", ["machine_id"] = machineId, ["code"] = code });
        }

        Tuple<bool, string> Post(Dictionary<string, string> body)
        {
            if (!Available) return Tuple.Create(false, "রেফার সিস্টেম এখনো চালু হয়নি।");
            string text;
            try
            {
                // OR-ing adds TLS 1.2 to the enabled protocols without removing the others.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                var req = (HttpWebRequest)WebRequest.Create(settings.ReferralApiUrl);
                req.Method = "POST";
                req.ContentType = "application/json";
                req.Timeout = 20000;
                var data = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(body));
                using (var s = req.GetRequestStream()) s.Write(data, 0, data.Length);
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    text = sr.ReadToEnd();
            }
            catch (WebException wex) when (wex.Response != null)
            {
                // An error status that still has a body is read as a normal reply, so the server's
                // JSON refusal and its message reach the parser below.
                using (var sr = new StreamReader(wex.Response.GetResponseStream(), Encoding.UTF8))
                    text = sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                AppPaths.Log("referral: " + ex.Message);
                return Tuple.Create(false, "ইন্টারনেট সংযোগ পাওয়া যায়নি। সংযোগ দিয়ে আবার চেষ্টা করুন।");
            }

            try
            {
                var doc = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(text);
                bool ok = doc.TryGetValue("ok", out var o) && o is bool && (bool)o;
                string message = doc.TryGetValue("message", out var m) && m != null ? Convert.ToString(m) : null;
                // State changes only when the reply includes a code. A reply without one leaves
                // `LastCheckUtc` untouched, so `ShouldRefresh` stays true.
                if (doc.TryGetValue("code", out var c) && c != null)
                {
                    state.Code = Convert.ToString(c);
                    // A missing friend count keeps the old value. A non-numeric one throws and is
                    // handled by the catch below.
                    state.Friends = doc.TryGetValue("friends", out var f) ? Convert.ToInt32(f) : state.Friends;
                    string payload = doc.TryGetValue("bonus", out var b) ? Convert.ToString(b) : null;
                    string sig = doc.TryGetValue("signature", out var s) ? Convert.ToString(s) : null;
                    // The stored bonus is replaced only by a payload that verifies. A missing or
                    // bad one keeps the previous bonus.
                    if (ParseBonus(payload, sig) != null) { state.Bonus = payload; state.Signature = sig; }
                    state.LastCheckUtc = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
                    Save();
                    BonusDays = ReadBonus();
                }
                // `ok` comes from the reply regardless of whether the state was updated. A success
                // without a message returns an empty string.
                return Tuple.Create(ok, message ?? (ok ? "" : "রেফার কোড ব্যবহার করা যায়নি।"));
            }
            catch (Exception ex)
            {
                AppPaths.Log("referral parse: " + ex);
                return Tuple.Create(false, "রেফার সিস্টেমে সমস্যা হয়েছে। পরে আবার চেষ্টা করুন।");
            }
        }

        int ReadBonus()
        {
            return ParseBonus(state.Bonus, state.Signature)?.bonus_days ?? 0;
        }

        // The signature is what stops anyone editing this file to add free days.
        Bonus ParseBonus(string payload, string signature)
        {
            var raw = Signed.Verify(payload, signature);
            if (raw == null) return null;
            try
            {
                var b = new JavaScriptSerializer().Deserialize<Bonus>(raw);
                // The bonus counts only if it is the referral kind, names this machine and has a
                // non-negative day count. Anything else counts as no bonus.
                return b != null && b.kind == "referral_bonus" && b.machine_id == machineId && b.bonus_days >= 0 ? b : null;
            }
            catch { return null; }
        }

        void Save()
        {
            // A failed write is only logged, so the in-memory state can differ from the file until
            // the next successful save.
            try { File.WriteAllText(file, new JavaScriptSerializer().Serialize(state)); }
            catch (Exception ex) { AppPaths.Log("referral save: " + ex.Message); }
        }

        /// <summary>
        /// Shape of the JSON inside the signed bonus payload.
        /// </summary>
        public class Bonus
        {
            public int v { get; set; }
            public string kind { get; set; }
            public string machine_id { get; set; }
            public int bonus_days { get; set; }
            public string issued_at { get; set; }
        }
    }
}
