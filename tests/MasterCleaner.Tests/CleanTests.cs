/*
 * Checks scanning, cleaning and the scheduled clean against junk folders built with the Junk and
 * Targets helpers, whose byte sizes the assertions trace.
 */
using System.Collections.Generic;
using System.IO;
using MasterCleaner.Services;
using Xunit;

namespace MasterCleaner.Tests
{
    public class CleanTests : ProgramTest
    {
        [Fact]
        public void Scan_reports_the_junk_of_the_default_targets_a_lower_score_and_a_clean_issue()
        {
            var tidy = SystemScanner.Scan(Targets(Junk("empty")));
            // A 20 MB target that is off by default: it is measured but kept out of the junk
            // total.
            var offByDefault = new CleanTarget("Not by default", false, "*", Junk("kept", 20 << 20));
            var junky = Targets(Junk("temp", 6 << 20, 6 << 20));
            junky.Add(offByDefault);

            var r = SystemScanner.Scan(junky);

            // Two 6 MB files give 12 MB; the 20 MB target adds nothing.
            Assert.Equal(12L << 20, r.JunkBytes);
            Assert.Equal(20L << 20, offByDefault.Size);
            Assert.True(r.Score < tidy.Score);
            Assert.Contains(r.Issues, i => i.Action == "clean");
            Assert.DoesNotContain(tidy.Issues, i => i.Action == "clean");
        }

        [Fact]
        public void Clean_removes_the_files_and_reports_their_bytes_and_count()
        {
            string dir = Junk("temp", 1000, 2000, 3000);
            var target = Targets(dir)[0];

            var outcome = target.Clean();

            Assert.Equal(6000, outcome.Bytes);
            Assert.Equal(3, outcome.Files);
            Assert.Empty(Directory.GetFileSystemEntries(dir));
            // The files go but the folder stays, and the measured size drops to 0.
            Assert.True(Directory.Exists(dir));
            Assert.Equal(0, target.Size);
        }

        [Fact]
        public void Auto_clean_skips_small_junk_and_an_ended_trial_else_cleans()
        {
            string dir = Junk("temp", 6 << 20, 6 << 20);
            AppState.Targets = Targets(dir);

            // A 20 MB threshold with 12 MB of junk skips the clean and leaves both files.
            AutoCleanService.TurnOn(6, 20);
            AutoCleanService.Run();
            var cfg = AutoCleanService.Load();
            Assert.Equal("skipped: only 12 MB", cfg.LastResult);
            Assert.NotNull(cfg.LastRunUtc);
            Assert.Equal(2, Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Length);

            // With TrialDays 0 the licence refuses even with a 0 MB threshold.
            Start(s => s.TrialDays = 0);
            AutoCleanService.TurnOn(6, 0);
            AutoCleanService.Run();
            Assert.Equal("skipped: license", AutoCleanService.Load().LastResult);
            Assert.Equal(2, Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Length);

            Start();
            // The saved 0 MB threshold from the last TurnOn still applies, so this run cleans.
            AutoCleanService.Run();
            cfg = AutoCleanService.Load();
            Assert.Equal("cleaned", cfg.LastResult);
            // 12 << 20 is 12,582,912 bytes, the two files together.
            Assert.Equal(12L << 20, cfg.LastFreedBytes);
            Assert.Empty(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
        }
    }
}
