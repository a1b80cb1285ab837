// Stand-in for the engine's Application paths, SystemInfo and the crash reports left by earlier runs.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string deviceModel => $"{RuntimeInformation.ProcessArchitecture} {System.Environment.MachineName}";
    }

    /// <summary>
    /// One report per file in ~/appstore/CrashReports, read afresh on each access.
    /// </summary>
    public sealed class CrashReport
    {
        private readonly string file;

        private CrashReport(string file)
        {
            this.file = file;
            time = File.GetLastWriteTime(file);
        }

        public readonly DateTime time;

        public static CrashReport[] reports
        {
            get
            {
                var folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "appstore", "CrashReports");
                return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(f => new CrashReport(f)).OrderBy(r => r.time).ToArray() : new CrashReport[0];
            }
        }

        public void Remove() => File.Delete(file);
    }
}
