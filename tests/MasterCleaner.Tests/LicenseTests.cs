using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using MasterCleaner.Services;
using Xunit;

namespace MasterCleaner.Tests
{
    public class LicenseTests : ProgramTest
    {
        [Fact]
        public void A_new_install_is_in_trial_and_the_licence_server_refusal_keeps_it_there()
        {
            var license = AppState.License;
            Assert.Equal(LicenseStatus.Trial, license.Status);
            Assert.Equal(AppState.Settings.TrialDays, license.TrialDaysLeft);

            var result = license.Activate("ABCD-EFGH-1234");

            Assert.False(result.Item1);
            Assert.Contains("লাইসেন্স দেওয়া হয় না", result.Item2);
            Assert.Equal(LicenseStatus.Trial, license.Status);
        }

        [Fact]
        public void Redeeming_another_machines_code_counts_a_friend_for_its_owner()
        {
            var owner = AppState.Referral;
            Assert.True(owner.Refresh().Item1);
            Assert.Equal(0, owner.Friends);

            // From here, services built in this test read and write the friend-pc folder, as if on
            // a second PC.
            UseMachine("friend-pc");
            var friend = new ReferralService(AppState.Settings, "FRND-0000-0000-0001");
            // The code is lowercased, so redeeming must match codes regardless of case for this to
            // pass.
            var redeem = friend.Redeem(owner.Code.ToLowerInvariant());
            Assert.True(redeem.Item1, redeem.Item2);

            UseMachine("this-pc");
            owner.Refresh();
            Assert.Equal(1, owner.Friends);
            // One friend raises the count but gives no bonus days.
            Assert.Equal(0, owner.BonusDays);
        }

        [Fact]
        public void A_short_key_or_code_gets_its_message_without_a_server()
        {
            // Nothing is expected to answer on port 1, so both messages must come from local
            // checks on the input.
            Start(s => s.LicenseApiUrl = s.ReferralApiUrl = "http://localhost:1/");
            Assert.Equal("সঠিক লাইসেন্স কি লিখুন।", AppState.License.Activate(" abc ").Item2);
            Assert.Equal("বন্ধুর রেফার কোড লিখুন।", AppState.Referral.Redeem("ab").Item2);
        }

        [Fact]
        public void A_licence_or_bonus_without_the_servers_signature_is_not_accepted()
        {
            string id = AppState.License.MachineId;
            string licence = Sign(new { v = 1, product = AppState.Settings.ProductCode, machine_id = id, plan = "Lifetime" }, out string licenceSig);
            string bonus = Sign(new { v = 1, kind = "referral_bonus", machine_id = id, bonus_days = 30 }, out string bonusSig);
            string json = new JavaScriptSerializer().Serialize(new { ok = true, license = licence, signature = licenceSig });
            string referral = new JavaScriptSerializer().Serialize(new { ok = true, code = "ABC123", friends = 3, bonus, signature = bonusSig });
            // Both services now reach servers that return these forged but well-formed answers to
            // every request.
            Start(s => { s.LicenseApiUrl = Answering(json); s.ReferralApiUrl = Answering(referral); });

            Assert.False(AppState.License.Activate("ABCD-EFGH-1234").Item1);
            // The result is ignored; only the bonus days it may have stored are checked below.
            AppState.Referral.Refresh();

            Assert.Equal(LicenseStatus.Trial, AppState.License.Status);
            Assert.False(AppState.License.WasLicensed);
            Assert.Equal(0, AppState.Referral.BonusDays);
            Assert.Equal(AppState.Settings.TrialDays, AppState.License.TrialDaysLeft);
        }

        /// <summary>Signed right, but with a key that is not the server's.</summary>
        static string Sign(object payload, out string signature)
        {
            // The returned licence is the base64 of these exact JSON bytes, so the signature
            // covers exactly what the service would decode.
            var bytes = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(payload));
            // A new 2048-bit key is made on each call and thrown away at dispose, so no verifier
            // holds its public half.
            using (var rsa = new RSACryptoServiceProvider(2048))
                signature = Convert.ToBase64String(rsa.SignData(bytes, "SHA256"));
            return Convert.ToBase64String(bytes);
        }

        [Fact]
        public void A_clock_set_back_locks_the_app()
        {
            var license = AppState.License;
            // Reflection reaches the private stored state, since no public member sets the
            // last-seen time.
            var data = (LicenseData)typeof(LicenseService).GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(license);
            // Three days ahead in round-trip format, so the current clock now reads as earlier
            // than the last time the app was seen.
            data.LastSeenUtc = DateTime.UtcNow.AddDays(3).ToString("o");
            typeof(LicenseService).GetMethod("Save", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(license, null);

            // New services reload the saved state, as a restart would.
            Start();

            Assert.Equal(LicenseStatus.Expired, AppState.License.Status);
            Assert.False(AppState.License.CanUse);
        }
    }
}
