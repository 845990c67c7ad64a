/*
 * Checks for and locates game updates on a file server. The static constructor takes the server
 * from the UPDATE_SERVER environment variable, else a built-in address. DownloadLatestVersion must
 * run first, because the parameterless DownloadInfo and both download-location methods build their
 * paths from the version string it caches. Every network call is a blocking WebClient request
 * whose errors pass to the caller.
 */
using System;
using System.Text;
using System.Net;
using Evrotra.Sonanoka;

namespace Evrotra.Sonanoka {
    internal static class SonanokaVersion
    {
        public const string VersionString = "1.1.0";
        private static readonly Version Version;
        private static string Server;
        private static string Latest;
        private static string CachedVersion;

        static SonanokaVersion()
        {
            Version = new Version(VersionString);
            Server = Environment.GetEnvironmentVariable("UPDATE_SERVER") ?? "https://files.example/sonanoka/";
            Latest = Server + "latest";
        }

        public static string DownloadLatestVersion()
        {
            using (var wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                var ver = wc.DownloadString(Latest);
                // Line breaks are stripped so the text can serve as a path segment and be parsed
                // by Version.
                var pure = ver.Replace("\r", String.Empty).Replace("\n", String.Empty);
                CachedVersion = pure;
                return pure;
            }
        }

        public static bool IsLatest(string ver)
        {
            var v = new Version(ver);
            // True when the given version is not newer than the running one; a malformed string
            // makes the Version constructor throw.
            return v <= Version;
        }

        public static string DownloadInfo()
        {
            return DownloadInfo(CachedVersion);
        }

        public static string DownloadInfo(string v)
        {
            using (var wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                return wc.DownloadString(Server + v + "/info");
            }
        }

        public static string GetDownloadLocationOld()
        {
            // Builds the address only, without contacting the server.
            return Server + CachedVersion + "/location";
        }

        public static string GetDownloadLocation()
        {
            using (var wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                return wc.DownloadString(Server + CachedVersion + "/update").Replace("\r", String.Empty).Replace("\n", String.Empty);
            }
        }
    }
}
