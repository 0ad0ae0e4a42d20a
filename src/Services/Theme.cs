using System;
using System.IO;
using System.Windows;

namespace MasterCleaner.Services
{
    public static class Theme
    {
        public static readonly string[] Names = { "Light", "Dark", "Blue" };
        public static string Current { get; private set; } = "Light";

        private static string PrefFile => Path.Combine(AppPaths.PrefsDir, "theme.txt");

        public static void LoadSaved()
        {
            try { if (File.Exists(PrefFile)) Apply(File.ReadAllText(PrefFile).Trim(), save: false); }
            catch { }
        }

        /// <summary>Swaps the app-wide palette in one place. Index 0 of the merged dictionaries
        /// is the theme dictionary — it is replaced by index, not Add()ed a second time.</summary>
        public static void Apply(string name, bool save = true)
        {
            if (Array.IndexOf(Names, name) < 0) return;
            Application.Current.Resources.MergedDictionaries[0] = new ResourceDictionary
            {
                Source = new Uri("Themes/" + name + ".xaml", UriKind.Relative),
            };
            Current = name;
            if (save) try { File.WriteAllText(PrefFile, name); } catch { }
        }
    }
}
