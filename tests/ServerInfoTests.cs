using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using Xunit;

namespace fblib.Tests
{
    /// <summary>
    /// Runs ServerInfo against vsftpd on 127.0.0.1 serving tests/ftp (tests/run.sh starts it).
    /// </summary>
    public class ServerInfoTests
    {
        static readonly string Port = Environment.GetEnvironmentVariable("FLASHBIOS_FTP_PORT") ?? "2121";
        static readonly string ConfigIni = Path.Combine(Board.Folder, "config.ini");

        static string Served([CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source), "ftp");

        static void WriteConfig(string defaultLine, string directory = "/")
        {
            File.WriteAllText(ConfigIni,
                "[SERVER]\n0=Local test server\n1=Second test server\n" + defaultLine +
                $"\n[0]\nAddress=127.0.0.1:{Port}\nDirectory={directory}\nUsername=anonymous\nPassword=\n" +
                $"[1]\nAddress=127.0.0.1:{Port}\nDirectory=/none\nUsername=anonymous\nPassword=\n");
        }

        [Fact]
        public void UpdateFromServerListsConnectsAndDownloads()
        {
            WriteConfig("default=1");
            string downloaded = Path.Combine(Board.Folder, "tb123456.1");
            File.Delete(downloaded);
            var si = new ServerInfo();

            si.GetServerInfo(out List<string> servers, out int iDefault);
            Assert.Equal(new[] { "Local test server", "Second test server" }, servers);
            Assert.Equal(1, iDefault);

            Assert.True(si.ConnectServer(0));
            si.GetServerInfo(out _, out iDefault);
            Assert.Equal(0, iDefault);

            si.GetModelInfo(Board.PartNumber, out string model, out List<string> versions);
            Assert.Equal("Test Board A", model);
            Assert.Equal(new[] { "F1 2026/01/05", "F2 2026/06/20" }, versions);

            si.DownloadBiosFromInternet(Board.PartNumber, 1);
            Assert.Equal(File.ReadAllBytes(Path.Combine(Served(), "tb123456.1")), File.ReadAllBytes(downloaded));
        }

        [Fact]
        public void ServerErrorsAreReportedToTheFrame()
        {
            WriteConfig("");
            var si = new ServerInfo();

            si.GetServerInfo(out _, out int iDefault);
            Assert.Equal(-1, iDefault);
            Assert.False(si.ConnectServer(-1));

            Assert.True(si.ConnectServer(0));
            si.GetModelInfo("XX000000", out string model, out List<string> versions);
            Assert.Equal("", model);
            Assert.Null(versions);
            Assert.Throws<WebException>(() => si.DownloadBiosFromInternet(Board.PartNumber, 7));

            Assert.Throws<WebException>(() => si.ConnectServer(1));
        }
    }
}
