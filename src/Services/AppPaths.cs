using System;
using System.IO;
using System.Web.Script.Serialization;

namespace MasterCleaner.Services
{
    /// <summary>One stable place for everything the app writes, so a database, a protected
    /// file, or the log can never end up stranded because the exe was moved, renamed, or
    /// installed to a different folder than expected.</summary>
    public static class AppPaths
    {
        /// <summary>An environment variable can point this at another folder; otherwise it
        /// is the shared location under %ProgramData%.</summary>
        public static string DataDir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("MASTERCLEANER_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LANDAREX", "MasterCleaner");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>Same idea as <see cref="DataDir"/> but for per-user preferences such as
        /// the chosen theme.</summary>
        public static string PrefsDir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("MASTERCLEANER_PREFS_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LANDAREX", "MasterCleaner");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>A JSON file of the app's, or a new one when it is missing or unreadable.</summary>
        public static T ReadJson<T>(string path) where T : new()
        {
            try
            {
                if (File.Exists(path)) return new JavaScriptSerializer().Deserialize<T>(File.ReadAllText(path)) ?? new T();
            }
            catch (Exception ex) { Log("read " + Path.GetFileName(path) + ": " + ex.Message); }
            return new T();
        }

        public static void WriteJson(string path, object value)
        {
            try { File.WriteAllText(path, new JavaScriptSerializer().Serialize(value)); }
            catch (Exception ex) { Log("write " + Path.GetFileName(path) + ": " + ex.Message); }
        }

        public static void Log(string text)
        {
            try { File.AppendAllText(Path.Combine(DataDir, "app.log"), DateTime.Now.ToString("s") + "  " + text + Environment.NewLine); }
            catch { }
        }
    }
}
