/*
 * Runs a fixed series of PC checks and turns each finding into an Advice carrying Bangla text, a
 * voice id and an optional action. The checks cover licensing via WMI, crash events, memory, CPU,
 * disk space and health, startup count, uptime and disk type. CheckAll calls every check in a set
 * order, logs and skips any that throws, and returns what was found. Due then trims that list
 * against per-advice repeat windows and a daily cap, which it records in AssistantPrefs.
 * Thresholds come from the Rules property. WhatsAppLink builds a chat link carrying a message plus
 * the machine id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace MasterCleaner.Services
{
    /// <summary>
    /// Looks at the PC and decides what to tell the user, in Bangla.
    /// </summary>
    public static class HealthAdvisor
    {
        /// <summary>
        /// One row of the SoftwareLicensingProduct query that Spp makes, reduced to the three
        /// fields the activation checks use.
        /// </summary>
        class SppLicense
        {
            /// <summary>
            /// LicenseStatus as returned by WMI; the checks treat only 1 as licensed.
            /// </summary>
            public int Status;
            /// <summary>
            /// Product description text; IsKms searches it for the KMS client marker.
            /// </summary>
            public string Description;
            /// <summary>
            /// Remaining grace in minutes, 0 when WMI returns null; the activation checks divide it
            /// by 1440 to get whole days.
            /// </summary>
            public long GraceMinutes;
        }

        /// <summary>
        /// ApplicationID filter that Windows passes to Spp.
        /// </summary>
        const string WindowsAppId = "55c92734-d682-4d71-983e-d6ec3f16059f";
        /// <summary>
        /// ApplicationID filter that Office passes to Spp.
        /// </summary>
        const string OfficeAppId = "0ff1ce15-a989-479d-af46-f275c6370663";
        /// <summary>
        /// 2^30 bytes; Ram uses it to build its 7 GB low-memory threshold.
        /// </summary>
        const long GB = 1073741824;

        // Office programs for crash counting.
        static readonly string[] OfficeExes = { "winword.exe", "excel.exe", "powerpnt.exe", "outlook.exe", "msaccess.exe", "onenote.exe" };

        /// <summary>
        /// Win32 call that fills the struct below with physical and virtual memory figures; Ram
        /// uses the load percentage and total physical size.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX buffer);

        /// <summary>
        /// Declared as a sequential class so it marshals by reference, and [In, Out] lets the
        /// native call write back into it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class MEMORYSTATUSEX
        {
            /// <summary>
            /// Must hold the struct size before the call, which is why it is set in the initializer
            /// rather than left at zero.
            /// </summary>
            public uint dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
            /// <summary>
            /// Percentage (0–100) of physical memory in use; Ram compares it against RamUsePct.
            /// </summary>
            public uint dwMemoryLoad;
            public ulong ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile, ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
        }

        /// <summary>
        /// Re-reads settings on every access and falls back to a default AdvisorRules when settings
        /// or their Advisor section is null. Methods that use several thresholds cache it in a
        /// local.
        /// </summary>
        static AdvisorRules Rules => AppState.Settings?.Advisor ?? new AdvisorRules();

        /// <summary>
        /// The order of calls below is also the priority order Due uses when the daily cap cuts the
        /// list. Disk health therefore wins over everything else. Cpu sleeps for about two seconds,
        /// so this method blocks for at least that long.
        /// </summary>
        public static List<Advice> CheckAll()
        {
            var found = new List<Advice>();
            // Runs one check; a null result means nothing to report. An exception is logged under
            // the given name and skipped, so one failing check never stops the rest.
            void Try(Func<Advice> check, string name)
            {
                try { var a = check(); if (a != null) found.Add(a); }
                catch (Exception ex) { AppPaths.Log("advisor " + name + ": " + ex.Message); }
            }
            Try(DiskHealth, "disk health");
            Try(Windows, "windows");
            Try(Office, "office");
            Try(Crashes, "crashes");
            Try(Disk, "disk");
            Try(Ram, "ram");
            Try(Cpu, "cpu");
            Try(StartupApps, "startup");
            Try(Restart, "restart");
            Try(Hdd, "hdd");
            return found;
        }

        /// <summary>
        /// Filter what's worth interrupting the user about right now.
        /// One thing per repeat-window, and at most MaxPerDay a day.
        /// </summary>
        public static List<Advice> Due(AssistantPrefs p, List<Advice> found, DateTime now)
        {
            // Cached once so every advice in this pass is judged by the same thresholds.
            var rules = Rules;
            // Created on demand so first use works without a stored dictionary.
            p.AdviceShown = p.AdviceShown ?? new Dictionary<string, string>();
            // Stored as yyyy-MM-dd, so counting today's entries is a plain string comparison.
            var today = now.ToString("yyyy-MM-dd");
            // Each advice id keeps only its latest shown date. This counts ids shown today, not
            // individual showings.
            var shownToday = p.AdviceShown.Values.Count(v => v == today);
            var picked = new List<Advice>();
            foreach (var a in found)
            {
                // Stops once today's shown ids plus this call's picks reach MaxPerDay. For
                // example, with MaxPerDay 2 and one id already shown today, only one advice can be
                // picked.
                if (shownToday + picked.Count >= rules.MaxPerDay) break;
                // Repeat window per advice id from RepeatDays, defaulting to 3 days when the id or
                // the whole map is missing.
                var repeat = rules.RepeatDays != null && rules.RepeatDays.TryGetValue(a.Id, out var d) ? d : 3;
                // An id never shown, or one whose stored date fails to parse, is always eligible.
                if (p.AdviceShown.TryGetValue(a.Id, out var last) && DateTime.TryParse(last, out var lastDt))
                {
                    // Compares whole days from now.Date. For example, with a 3-day window, advice
                    // shown 2 days ago is skipped and advice shown 3 days ago is picked again.
                    if ((now.Date - lastDt).TotalDays < repeat) continue;
                }
                picked.Add(a);
            }
            // Written only after selection, so advice picked in this pass does not affect the
            // checks for later items.
            foreach (var a in picked) p.AdviceShown[a.Id] = today;
            return picked;
        }

        /// <summary>WhatsApp link that opens a chat with our support number.</summary>
        public static string WhatsAppLink(string text)
        {
            // A null Settings leaves the phone number part of the link empty rather than throwing.
            var s = AppState.Settings;
            // Appends the machine id so the support chat can identify the PC; a null License
            // leaves it blank.
            var msg = text + "\n(Master Cleaner, PC code: " + AppState.License?.MachineId + ")";
            // The whole message, including the newline and parentheses, is percent-escaped so it
            // survives as a single query value.
            return "https://wa.me/" + s?.WhatsApp + "?text=" + Uri.EscapeDataString(msg);
        }

        #region checks

        /// <summary>
        /// Returns every product row for the given ApplicationID that has a partial product key,
        /// meaning a key is installed. The result is empty when no key is installed for that
        /// application.
        /// </summary>
        static List<SppLicense> Spp(string appId)
        {
            // Filled with one SppLicense per matching row.
            var list = new List<SppLicense>();
            var q = "SELECT LicenseStatus, Description, GracePeriodRemaining FROM SoftwareLicensingProduct " +
                    "WHERE ApplicationID='" + appId + "' AND PartialProductKey IS NOT NULL";
            using (var s = new ManagementObjectSearcher(@"root\cimv2", q))
                foreach (ManagementObject mo in s.Get())
                    list.Add(new SppLicense
                    {
                        Status = Convert.ToInt32(mo["LicenseStatus"]),
                        Description = Convert.ToString(mo["Description"]) ?? "",
                        GraceMinutes = Convert.ToInt64(mo["GracePeriodRemaining"] ?? 0L)
                    });
            // The list may be empty; Windows and Office treat that case differently.
            return list;
        }

        /// <summary>
        /// True when the description contains KMSCLIENT, in any letter case.
        /// </summary>
        static bool IsKms(SppLicense l) => l.Description.IndexOf("KMSCLIENT", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Reads PartOfDomain from the first Win32_ComputerSystem row and returns false if there
        /// are no rows.
        /// </summary>
        static bool InDomain()
        {
            using (var s = new ManagementObjectSearcher("SELECT PartOfDomain FROM Win32_ComputerSystem"))
                foreach (ManagementObject mo in s.Get()) return Convert.ToBoolean(mo["PartOfDomain"]);
            // Reached only when the query returns no rows.
            return false;
        }

        // LicenseStatus 1 = licensed.
        static Advice Windows()
        {
            // No licensed rows, including the case where Spp found none at all, leads to the
            // unactivated advice.
            var licensed = Spp(WindowsAppId).Where(l => l.Status == 1).ToList();
            if (licensed.Count == 0)
                return new Advice
                {
                    Id = "windows", Alert = true, VoiceId = "windows_unactivated", Action = "whatsapp", Button = "Activate Windows",
                    WhatsAppText = "আমার পিসির Windows অ্যাক্টিভেট নেই। জেনুইন লাইসেন্স চাই।",
                    Text = "আপনার Windows অ্যাক্টিভেট করা নেই। এতে নিরাপত্তা আপডেট ঠিকমতো আসে না, " +
                           "কিছু ফিচার বন্ধ থাকে, আর হঠাৎ সমস্যায় পড়তে পারেন। Contoso Care থেকে জেনুইন লাইসেন্স নিয়ে এখনই অ্যাক্টিভেট করে নিন।"
                };

            // Warns only when every licensed row is a KMS client and the PC is outside a domain.
            if (licensed.All(IsKms) && !InDomain())
            {
                // Takes the longest remaining grace and truncates it to whole days. For example,
                // 43,200 minutes gives 30 days, and 1,439 minutes gives 0.
                var days = (int)(licensed.Max(l => l.GraceMinutes) / 1440);
                // A grace longer than ActivationWarnDays is not reported yet.
                if (days > Rules.ActivationWarnDays) return null;
                return new Advice
                {
                    Id = "windows", Alert = true, VoiceId = "windows_temporary", Action = "whatsapp", Button = "Get genuine Windows",
                    WhatsAppText = "আমার Windows-এর অ্যাক্টিভেশন সাময়িক, মেয়াদ শেষ হয়ে যাবে। জেনুইন লাইসেন্স চাই।",
                    Text = "আপনার Windows-এর অ্যাক্টিভেশন সাময়িক, আর " + days + " দিন পর শেষ হয়ে যাবে। এ ধরনের অ্যাক্টিভেশন টুলে অনেক সময় ভাইরাসও থাকে। " +
                           "ঝামেলা এড়াতে Contoso Care থেকে জেনুইন লাইসেন্স নিয়ে নিন, একবার নিলেই স্থায়ী।"
                };
            }
            // A licensed row that is not KMS-based, or domain membership, yields no advice.
            return null;
        }

        /// <summary>
        /// True if any listed HKLM key exists, checking Click-to-Run and versioned install roots in
        /// both the native and WOW6432Node views.
        /// </summary>
        static bool OfficeInstalled()
        {
            // The WOW6432Node entries catch 32-bit installs on 64-bit Windows.
            string[] keys = {
                @"SOFTWARE\Microsoft\Office\ClickToRun\Configuration",
                @"SOFTWARE\Microsoft\Office\16.0\Common\InstallRoot",
                @"SOFTWARE\Microsoft\Office\15.0\Common\InstallRoot",
                @"SOFTWARE\Microsoft\Office\14.0\Common\InstallRoot",
                @"SOFTWARE\WOW6432Node\Microsoft\Office\16.0\Common\InstallRoot",
                @"SOFTWARE\WOW6432Node\Microsoft\Office\15.0\Common\InstallRoot",
                @"SOFTWARE\WOW6432Node\Microsoft\Office\14.0\Common\InstallRoot"
            };
            // Each opened key is disposed at once; the first key that exists ends the search.
            foreach (var k in keys)
                using (var rk = Registry.LocalMachine.OpenSubKey(k))
                    if (rk != null) return true;
            return false;
        }

        /// <summary>
        /// Same logic as Windows, with two gates: no detected install, or no key rows in Spp, means
        /// no advice at all.
        /// </summary>
        static Advice Office()
        {
            // Registry detection runs first, so machines without Office skip the WMI query.
            if (!OfficeInstalled()) return null;
            var all = Spp(OfficeAppId);
            // Unlike Windows, an empty result is silent here rather than reported as unlicensed.
            if (all.Count == 0) return null;
            var licensed = all.Where(l => l.Status == 1).ToList();
            if (licensed.Count == 0)
                return new Advice
                {
                    Id = "office", Alert = true, VoiceId = "office_unlicensed", Action = "whatsapp", Button = "Activate Office",
                    WhatsAppText = "আমার পিসির Microsoft Office অ্যাক্টিভেট নেই। জেনুইন Office চাই।",
                    Text = "আপনার Microsoft Office অ্যাক্টিভেট করা নেই। যেকোনো সময় Word-Excel-এ এডিট বন্ধ হয়ে যেতে পারে, জরুরি কাজের মাঝে বিপদে পড়বেন। " +
                           "Contoso Care থেকে জেনুইন Office নিয়ে নিন।"
                };

            // Same KMS and domain test and same day arithmetic as in Windows.
            if (licensed.All(IsKms) && !InDomain())
            {
                var days = (int)(licensed.Max(l => l.GraceMinutes) / 1440);
                if (days > Rules.ActivationWarnDays) return null;
                return new Advice
                {
                    Id = "office", Alert = true, VoiceId = "office_temporary", Action = "whatsapp", Button = "Get genuine Office",
                    WhatsAppText = "আমার পিসির Microsoft Office অ্যাক্টিভেট নেই। জেনুইন Office চাই।",
                    Text = "আপনার Office-এর অ্যাক্টিভেশন সাময়িক, আর " + days + " দিন পর শেষ হবে। তখন ফাইল এডিট করা যাবে না। " +
                           "আগেই Contoso Care থেকে জেনুইন Office নিয়ে নিন।"
                };
            }
            // Reached when some licensed row is not KMS-based, or the PC is in a domain.
            return null;
        }

        // Counts recent crashes and hangs; Office gets its own warning.
        static Advice Crashes()
        {
            // Cached so the query window and the message text use the same CrashDays.
            var rules = Rules;
            // Window length in milliseconds for the XPath timediff filter; for example, 7 days
            // gives 604,800,000.
            var ms = (long)TimeSpan.FromDays(rules.CrashDays).TotalMilliseconds;
            // Selects Application Error and Application Hang events with ID 1000 or 1002 created
            // within the window.
            var q = new EventLogQuery("Application", PathType.LogName,
                "*[System[Provider[@Name='Application Error' or @Name='Application Hang'] and (EventID=1000 or EventID=1002) and TimeCreated[timediff(@SystemTime) <= " + ms + "]]]");
            // Keyed case-insensitively, so differently cased names of the same exe share one
            // count.
            var count = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            using (var reader = new EventLogReader(q))
                for (var ev = reader.ReadEvent(); ev != null; ev = reader.ReadEvent())
                    using (ev)
                    {
                        // The first event property is taken as the executable name; events without
                        // one are skipped.
                        string exe = ev.Properties.Count > 0 ? Convert.ToString(ev.Properties[0].Value) : null;
                        if (string.IsNullOrEmpty(exe)) continue;
                        count[exe] = count.TryGetValue(exe, out var n) ? n + 1 : 1;
                    }

            // OfficeExes is all lowercase, so names are lowered before the lookup. Crashes of all
            // Office programs are added together.
            var officeCrashes = count.Where(c => OfficeExes.Contains(c.Key.ToLowerInvariant())).Sum(c => c.Value);
            // The Office warning takes precedence, so a PC with both Office crashes and other
            // crashes gets only this advice.
            if (officeCrashes >= rules.CrashCount)
                return new Advice
                {
                    Id = "office_crash", Alert = true, VoiceId = "office_problem", Action = "whatsapp", Button = "Fix Office",
                    WhatsAppText = "আমার পিসিতে Office বারবার বন্ধ হয়ে যাচ্ছে বা হ্যাং করছে। ঠিক করতে চাই।",
                    Text = "গত " + rules.CrashDays + " দিনে Office " + officeCrashes + " বার হঠাৎ বন্ধ হয়েছে বা হ্যাং করেছে। " +
                           "ভাঙা বা ক্র্যাক Office-এ এমন হয়, ফাইলও নষ্ট হতে পারে। Contoso Care রিমোটে ঠিক করে দিতে পারে।"
                };

            // Picks the single program with the most events, ignoring this app's own executable.
            // An empty count gives a default pair whose Value is 0.
            var worst = count
                .Where(c => !c.Key.Equals("MasterCleaner.exe", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(c => c.Value).FirstOrDefault();
            // Uses the same CrashCount threshold as the Office total, but it is applied to one
            // program.
            if (worst.Value >= rules.CrashCount)
                return new Advice
                {
                    Id = "app_crash", Alert = true, VoiceId = "app_crash", Action = "whatsapp", Button = "Get help",
                    WhatsAppText = "আমার পিসিতে " + worst.Key + " বারবার বন্ধ হয়ে যাচ্ছে বা হ্যাং করছে।",
                    Text = "গত " + rules.CrashDays + " দিনে " + worst.Key + " " + worst.Value + " বার হঠাৎ বন্ধ হয়েছে বা হ্যাং করেছে। " +
                           "সফটওয়্যার নষ্ট, ড্রাইভারের সমস্যা বা ভাইরাস হতে পারে। Contoso Care রিমোটে দেখে ঠিক করে দেবে।"
                };
            return null;
        }

        /// <summary>
        /// Prefers the file description as a friendly name. Reading MainModule can throw, for
        /// example for processes that cannot be opened, so any failure or blank description falls
        /// back to the process name.
        /// </summary>
        static string AppName(Process p)
        {
            try { var d = p.MainModule?.FileVersionInfo.FileDescription; if (!string.IsNullOrWhiteSpace(d)) return d.Trim(); }
            catch { }
            return p.ProcessName;
        }

        /// <summary>
        /// Reports only when the memory call succeeds and the load is at or above RamUsePct.
        /// </summary>
        static Advice Ram()
        {
            // Its constructor sets dwLength, which the native call requires.
            MEMORYSTATUSEX m = new MEMORYSTATUSEX();
            if (!GlobalMemoryStatusEx(m) || m.dwMemoryLoad < Rules.RamUsePct) return null;

            // Kept in one array so the name lookup below can still use a sample process before
            // they are all disposed.
            var procs = Process.GetProcesses();
            // Sums working sets per process name, so several instances of one program count as a
            // single user. For example, three 300 MB instances give 900 MB. An unreadable working
            // set counts as 0.
            var hog = procs
                .GroupBy(p => p.ProcessName, StringComparer.OrdinalIgnoreCase)
                .Select(g => new { Name = g.Key, Bytes = g.Sum(p => { try { return p.WorkingSet64; } catch { return 0L; } }), Sample = g.First() })
                .OrderByDescending(x => x.Bytes).FirstOrDefault();

            // Machines with under 7 × 2^30 bytes of physical memory also get the upgrade action
            // and button; others get text only.
            var lowRam = m.ullTotalPhys < 7 * GB;
            // Must run before the disposal loop, since AppName reads from the sample process.
            var hogLine = hog == null ? "" : " সবচেয়ে বেশি নিচ্ছে " + AppName(hog.Sample) + " (" + Format.Bytes(hog.Bytes) + ")।";
            foreach (var p in procs) p.Dispose();
            return new Advice
            {
                Id = "ram", VoiceId = "ram_full",
                Action = lowRam ? "whatsapp" : null, Button = lowRam ? "Upgrade RAM" : null,
                WhatsAppText = "আমার পিসির RAM " + Format.Bytes((long)m.ullTotalPhys) + ", পিসি স্লো চলে। RAM বাড়াতে চাই।",
                Text = "আপনার পিসির মেমোরি (RAM) " + m.dwMemoryLoad + "% ভরে গেছে, তাই পিসি ধীর হচ্ছে।" + hogLine +
                       " অপ্রয়োজনীয় প্রোগ্রাম বা ব্রাউজারের ট্যাব বন্ধ করুন।" +
                       (lowRam ? " আপনার RAM মাত্র " + Format.Bytes((long)m.ullTotalPhys) + "; ৮ GB করলে পিসি অনেক স্মুথ চলবে, Contoso Care পরামর্শ দিতে পারে।" : "")
            };
        }

        // Sample CPU twice, otherwise always reads 0.
        static Advice Cpu()
        {
            // Process CPU times are cumulative, so usage is the difference between two snapshots
            // taken about two seconds apart.
            var before = Snapshot();
            var t0 = DateTime.UtcNow;
            Thread.Sleep(2000);
            var after = Snapshot();

            // Total CPU capacity over the interval in milliseconds. For example, 4 cores over
            // 2,000 ms gives 8,000.
            var elapsedMs = (DateTime.UtcNow - t0).TotalMilliseconds * Environment.ProcessorCount;
            // Skips id 0 and processes that started between the snapshots. Keeps only positive
            // deltas, which also covers an id reused by a new process.
            var spent = after.Where(a => a.Key != 0 && before.ContainsKey(a.Key))
                             .Select(a => new { Id = a.Key, Ms = (a.Value - before[a.Key]).TotalMilliseconds })
                             .Where(x => x.Ms > 0).ToList();
            // For example, 6,000 ms spent out of 8,000 available gives 75%.
            var usedPct = 100 * spent.Sum(x => x.Ms) / elapsedMs;
            if (usedPct < Rules.CpuUsePct) return null;

            // When the threshold is passed, the process with the largest delta is named, using the
            // same denominator for its share.
            var hog = spent.OrderByDescending(x => x.Ms).First();
            string name;
            // The process may have exited since the snapshot; any failure uses a generic Bangla
            // phrase instead of a name.
            try { using (var p = Process.GetProcessById(hog.Id)) name = AppName(p); }
            catch { name = "একটা প্রোগ্রাম"; }

            return new Advice
            {
                Id = "cpu", VoiceId = "cpu_busy", Action = "whatsapp", Button = "Get help",
                WhatsAppText = "আমার পিসির প্রসেসর সবসময় ব্যস্ত থাকে, পিসি হ্যাং করে।",
                Text = "আপনার পিসির প্রসেসর " + usedPct.ToString("0") + "% ব্যস্ত, তাই পিসি হ্যাং বা ল্যাগ করছে। " +
                       "সবচেয়ে বেশি চালাচ্ছে " + name + " (" + (100 * hog.Ms / elapsedMs).ToString("0") + "%)। এটা দরকার না হলে বন্ধ করুন। " +
                       "প্রায়ই এমন হলে ভাইরাস বা মাইনার থাকতে পারে, Contoso Care দেখে দিতে পারে।"
            };
        }

        /// <summary>
        /// Maps each process id to its total CPU time. Processes whose time cannot be read are left
        /// out, and every Process object is disposed.
        /// </summary>
        static Dictionary<int, TimeSpan> Snapshot()
        {
            var d = new Dictionary<int, TimeSpan>();
            foreach (var p in Process.GetProcesses())
                using (p)
                    try { d[p.Id] = p.TotalProcessorTime; } catch { }
            return d;
        }

        static Advice Disk()
        {
            // Uses the drive holding the system directory, whatever its letter; the message text
            // always says C.
            var d = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory));
            // For example, 20 GB free out of 200 GB gives 10%.
            var freePct = 100.0 * d.AvailableFreeSpace / d.TotalSize;
            if (freePct >= Rules.DiskFreePct) return null;
            // Reported below DiskFreePct; it becomes an alert only when free space is under 5%.
            return new Advice
            {
                Id = "disk", Alert = freePct < 5, VoiceId = "disk_full", Action = "clean", Button = "Clean now",
                Text = "C ড্রাইভে মাত্র " + Format.Bytes(d.AvailableFreeSpace) + " জায়গা খালি আছে। জায়গা কম থাকলে Windows ধীর হয়, আপডেটও আটকে যায়। " +
                       "এখনই ক্লিন করে নিন; বড় ফাইল অন্য ড্রাইভে সরিয়ে রাখুন।"
            };
        }

        static Advice StartupApps()
        {
            // Advises only when more startup entries are enabled than StartupMax allows.
            var n = Startup.CountEnabled();
            if (n <= Rules.StartupMax) return null;
            return new Advice
            {
                Id = "startup", VoiceId = "startup_many", Action = "app", Button = "Open Master Cleaner",
                Text = n + "টা প্রোগ্রাম Windows-এর সাথে নিজে নিজে চালু হয়। তাই পিসি চালু হতে দেরি হয় আর শুরু থেকেই ধীর থাকে। " +
                       "Master Cleaner-এর Startup পাতায় গিয়ে অদরকারিগুলো বন্ধ করে দিন।"
            };
        }

        /// <summary>
        /// Converts the first LastBootUpTime (a DMTF date string) to local time and measures uptime
        /// against DateTime.Now.
        /// </summary>
        static Advice Restart()
        {
            using (var s = new ManagementObjectSearcher("SELECT LastBootUpTime FROM Win32_OperatingSystem"))
                foreach (ManagementObject mo in s.Get())
                {
                    var days = (DateTime.Now - ManagementDateTimeConverter.ToDateTime(Convert.ToString(mo["LastBootUpTime"]))).TotalDays;
                    // Uptime below RestartDays gives no advice; the day count in the text is
                    // truncated.
                    if (days < Rules.RestartDays) return null;
                    return new Advice
                    {
                        Id = "restart", VoiceId = "restart_needed",
                        Text = "আপনার পিসি " + (int)days + " দিন ধরে একবারও রিস্টার্ট হয়নি। Shut down দিলেও Windows পুরোপুরি বন্ধ হয় না। " +
                               "কাজ সেভ করে একবার Restart দিন, পিসি ঝরঝরে লাগবে।"
                    };
                }
            // Reached only when the query returns no rows.
            return null;
        }

        /// <summary>
        /// Reads the system disk into a fresh ScanResult and advises only on an exact "HDD" match.
        /// </summary>
        static Advice Hdd()
        {
            // DiskHealth reads the disk separately, so CheckAll queries the system disk twice.
            var sys = new ScanResult();
            SystemScanner.ReadSystemDisk(sys);
            if (sys.DiskType != "HDD") return null;
            return new Advice
            {
                Id = "hdd", VoiceId = "hdd_slow", Action = "whatsapp", Button = "Ask about SSD",
                WhatsAppText = "আমার পিসিতে পুরনো হার্ডডিস্ক (HDD)। SSD লাগাতে চাই, পরামর্শ দিন।",
                Text = "আপনার Windows পুরনো হার্ডডিস্কে (HDD) চলছে, পিসি ধীর হওয়ার বড় কারণ এটাই। SSD লাগালে পিসি ৪-৫ গুণ দ্রুত চালু হবে। " +
                       "কোন SSD আপনার পিসিতে লাগবে, Contoso Care জানিয়ে দেবে।"
            };
        }

        // Disk health reads Warning or Bad: back up now.
        static Advice DiskHealth()
        {
            // Only the exact strings "Warning" and "Bad" trigger this alert; any other value,
            // including null, is silent.
            var sys = new ScanResult();
            SystemScanner.ReadSystemDisk(sys);
            if (sys.DiskHealth != "Warning" && sys.DiskHealth != "Bad") return null;
            return new Advice
            {
                Id = "disk_health", Alert = true, VoiceId = "disk_failing", Action = "whatsapp", Button = "Get help now",
                WhatsAppText = "Master Cleaner বলছে আমার হার্ডডিস্ক/SSD নষ্ট হওয়ার পথে। কী করব?",
                Text = "সাবধান! আপনার পিসির ডিস্ক নষ্ট হওয়ার লক্ষণ দেখা যাচ্ছে। জরুরি ফাইল এখনই পেনড্রাইভ বা Google Drive-এ ব্যাকআপ রাখুন। " +
                       "ডিস্ক বদলাতে Contoso Care-র সাথে যোগাযোগ করুন।"
            };
        }

        #endregion
    }
}
