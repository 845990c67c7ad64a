/*
 * Serves a copy of the stubs/update-server files over HTTP with Python on loopback at UpdatePort,
 * where SceneTest's static constructor points UPDATE_SERVER, before the selector starts. The
 * served files also give the expected texts: info for the entry's description, update for the
 * download address; a test may rewrite latest first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Evrotra.Sonanoka.Tests
{
    /// <summary>S4: the selector asks the update server's stand-in, served by python3 on loopback.</summary>
    public class NewsTests : SceneTest
    {
        readonly Process Server;

        public NewsTests()
        {
            // Walks up from the test binaries until a folder holds stubs/update-server, then
            // copies its tree, paths kept, into server/; the base constructor made the test folder
            // current, so --directory server finds it.
            var source = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(source, "stubs", "update-server"))) source = Path.GetDirectoryName(source);
            foreach (var f in Directory.GetFiles(Path.Combine(source, "stubs", "update-server"), "*", SearchOption.AllDirectories))
            {
                var to = Path.Combine(Dir, "server", Path.GetRelativePath(Path.Combine(source, "stubs", "update-server"), f));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            Server = Process.Start(new ProcessStartInfo("python3", "-m http.server --bind 127.0.0.1 " + UpdatePort + " --directory server") { RedirectStandardError = true, RedirectStandardOutput = true });
            // Polls every 100 ms until a connection succeeds, failing after 100 tries.
            for (int i = 0; ; i++)
            {
                try { new TcpClient("127.0.0.1", UpdatePort).Dispose(); break; }
                catch (SocketException) { Assert.True(i < 100, "no update server"); Thread.Sleep(100); }
            }
        }

        public override void Dispose()
        {
            // The server stops before the base Dispose deletes the folder it serves.
            Server.Kill();
            Server.WaitForExit();
            base.Dispose();
        }

        [Fact]
        public void ANewerVersionAddsTheNewsEntryWhoseButtonOpensTheDownload()
        {
            Start("ChartSelector２");
            Select(File.ReadAllText("server/1.2.0/info"));
            Assert.Contains("\"更新案内\"", Run("show Canvas"));
            Assert.Contains("OpenURL " + File.ReadAllText("server/1.2.0/update").Trim(), Run("click DownloadButton"));
        }

        [Fact]
        public void NoNewsEntryWhenTheLatestIsNotNewer()
        {
            // A latest of 1.1.0 is expected not to count as newer.
            File.WriteAllText("server/latest", "1.1.0\n");
            Start("ChartSelector２");
            Assert.DoesNotContain("更新案内", Run("show Canvas"));
        }
    }
}
