/*
 * Models each junk location of the PC as a CleanTarget that can measure and delete its files. The
 * Recycle Bin is handled through shell32 instead of the file system. All builds the list for this
 * system, Measure sets Size, and Clean deletes what it can, tallies what actually went, then
 * measures again. Windows Update downloads are cleared with the update service stopped for the
 * duration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace MasterCleaner.Services
{
    /// <summary>
    /// Totals for one Clean call, counting only the files that were actually removed.
    /// </summary>
    public class CleanOutcome
    {
        public long Bytes { get; set; }
        public int Files { get; set; }
    }

    /// <summary>One place where a Windows PC gathers junk. Files in use are skipped.</summary>
    public class CleanTarget
    {
        readonly string[] folders;
        /// <summary>
        /// File name mask for GetFiles. "*" also lets Clean remove emptied subfolders; a narrower
        /// mask leaves folders alone.
        /// </summary>
        readonly string pattern;

        public CleanTarget(string name, bool defaultOn, string pattern, params string[] folders)
        {
            Name = name;
            DefaultOn = defaultOn;
            this.pattern = pattern;
            this.folders = folders;
        }

        public string Name { get; }
        public bool DefaultOn { get; }
        public bool IsRecycleBin { get; private set; }
        /// <summary>The Windows Update service holds these files: it is stopped while they go.</summary>
        public bool StopUpdateService { get; private set; }
        public bool Selected { get; set; }
        public long Size { get; private set; }

        /// <summary>The junk places of this PC. Never throws: a place that this system does
        /// not have is left out.</summary>
        public static List<CleanTarget> All()
        {
            var list = new List<CleanTarget>();
            try
            {
                string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // GetFolderPath gives an empty string for a folder this system lacks, so the
                // targets built on it are left out.
                if (windows != "")
                {
                    list.Add(new CleanTarget("Windows temporary files", true, "*", Path.Combine(windows, "Temp")));
                    list.Add(new CleanTarget("Windows Update downloads", true, "*", Path.Combine(windows, "SoftwareDistribution", "Download")) { StopUpdateService = true });
                }
                list.Add(new CleanTarget("Your temporary files", true, "*", Path.GetTempPath()));
                if (local != "" && common != "")
                {
                    list.Add(new CleanTarget("Crash dumps and error reports", true, "*", Path.Combine(local, "CrashDumps"),
                        Path.Combine(common, "Microsoft", "Windows", "WER", "ReportArchive"), Path.Combine(common, "Microsoft", "Windows", "WER", "ReportQueue")));
                    list.Add(new CleanTarget("Thumbnail cache", false, "thumbcache_*.db", Path.Combine(local, "Microsoft", "Windows", "Explorer")));
                }
                // This target has no folders and no mask, so Measure and Clean use the shell's
                // Recycle Bin calls instead of Walk.
                list.Add(new CleanTarget("Recycle Bin", true, null) { IsRecycleBin = true });
            }
            catch (Exception ex) { AppPaths.Log("targets: " + ex.Message); }
            return list;
        }

        public void Measure()
        {
            Size = IsRecycleBin ? QueryRecycleBin()[0] : Walk(null).Sum(f => f.Length);
        }

        public CleanOutcome Clean()
        {
            var outcome = new CleanOutcome();
            if (IsRecycleBin)
            {
                var bin = QueryRecycleBin();
                // The counts are read before emptying; if emptying fails, the outcome stays at
                // zero.
                if (EmptyRecycleBin()) { outcome.Bytes = bin[0]; outcome.Files = (int)bin[1]; }
                Size = 0;
                return outcome;
            }

            // A service that is already disabled is neither stopped nor restarted. The finally
            // starts the service again only when this call stopped it, even if deleting throws.
            bool stop = StopUpdateService && !WindowsUpdateControl.IsOff;
            if (stop) WindowsUpdateControl.Stop();
            try
            {
                var subfolders = new List<string>();
                foreach (var f in Walk(subfolders))
                {
                    try
                    {
                        // Length is read before the delete, and the totals grow only after Delete
                        // succeeds, so a locked file adds nothing.
                        long length = f.Length;
                        // Clears read-only and similar attributes that would make Delete fail.
                        f.Attributes = FileAttributes.Normal;
                        f.Delete();
                        outcome.Bytes += length;
                        outcome.Files++;
                    }
                    catch { }   // in use
                }
                // Subfolders are removed longest path first so children go before parents, e.g.
                // C:\T\a\b before C:\T\a. A folder that still holds a locked file stays.
                if (pattern == "*")
                    foreach (var d in subfolders.OrderByDescending(d => d.Length))
                        try { Directory.Delete(d); } catch { }   // not empty or in use
            }
            finally { if (stop) WindowsUpdateControl.Start(); }
            // Measures again so Size shows what was left behind, such as files in use.
            Measure();
            return outcome;
        }

        /// <summary>The matching files under the folders; `subfolders`, when given, gets the
        /// folders below them. Links are not followed out of the folders.</summary>
        List<FileInfo> Walk(List<string> subfolders)
        {
            var found = new List<FileInfo>();
            // Folders that do not exist are dropped here. The stack gives a depth-first walk.
            var pending = new Stack<string>(folders.Where(Directory.Exists));
            while (pending.Count > 0)
            {
                var dir = new DirectoryInfo(pending.Pop());
                try
                {
                    found.AddRange(dir.GetFiles(pattern));
                    foreach (var sub in dir.GetDirectories())
                        if ((sub.Attributes & FileAttributes.ReparsePoint) == 0)
                        {
                            pending.Push(sub.FullName);
                            subfolders?.Add(sub.FullName);
                        }
                }
                catch { }   // no access
            }
            return found;
        }

        // ---- Recycle Bin ----

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHQueryRecycleBin(string rootPath, IntPtr info);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern int SHEmptyRecycleBin(IntPtr hwnd, string rootPath, int flags);

        /// <summary>
        /// Combined as 7 when emptying: no prompt, no progress window, no sound.
        /// </summary>
        const int NoConfirmation = 1, NoProgressUI = 2, NoSound = 4;

        /// <summary>Bytes and items in the Recycle Bins of all drives, or zeros.</summary>
        static long[] QueryRecycleBin()
        {
            // SHQUERYRBINFO: a DWORD then two 64-bit counts, packed on 32-bit Windows.
            int at = IntPtr.Size == 8 ? 8 : 4;
            // 24 bytes fits the larger 64-bit layout: the 4-byte size padded to 8, then two 8-byte
            // counts.
            IntPtr info = Marshal.AllocHGlobal(24);
            try
            {
                // The size field: 24 on 64-bit, 20 on 32-bit.
                Marshal.WriteInt32(info, at + 16);
                // A null root means every drive, and 0 is success. The two counts are bytes, then
                // items.
                if (SHQueryRecycleBin(null, info) == 0)
                    return new[] { Marshal.ReadInt64(info, at), Marshal.ReadInt64(info, at + 8) };
            }
            catch (Exception ex) { AppPaths.Log("recycle bin: " + ex.Message); }
            finally { Marshal.FreeHGlobal(info); }
            return new long[2];
        }

        static bool EmptyRecycleBin()
        {
            // A null root empties the bins of all drives; any non-zero result is reported as a
            // failure.
            try { return SHEmptyRecycleBin(IntPtr.Zero, null, NoConfirmation | NoProgressUI | NoSound) == 0; }
            catch (Exception ex) { AppPaths.Log("recycle bin: " + ex.Message); return false; }
        }
    }
}
