/*
 * Formats a byte count with 1024-based units, showing one decimal only for GB.
 */
using Microsoft.Win32;

namespace MasterCleaner.Services
{
    public static class Format
    {
        public static string Bytes(long bytes)
        {
            if (bytes >= 1024L * 1024 * 1024) return (bytes / (1024.0 * 1024 * 1024)).ToString("0.0") + " GB";
            if (bytes >= 1024L * 1024) return (bytes / (1024.0 * 1024)).ToString("0") + " MB";
            // Rounding can reach the next unit's threshold: 1,048,575 bytes gives 1024 KB.
            if (bytes >= 1024) return (bytes / 1024.0).ToString("0") + " KB";
            return bytes.ToString() + " B";
        }
    }
}
