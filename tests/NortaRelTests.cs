/*
 * Each test starts a local Python DDNS stub on a free port and makes it the default web proxy. The
 * stub's stdout lines are gathered into a blocking queue, which the tests read with timeouts. The
 * tests cover the service's interval-driven updates through reflection, the UpdateDDNS replies,
 * and INI section lookup.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using BellelixDDNS;
using Xunit;

namespace NortaRel.Tests
{
    public class NortaRelTests : IDisposable
    {
        private readonly Process server;
        private readonly BlockingCollection<string> updates = new BlockingCollection<string>();

        public NortaRelTests()
        {
            // Port 0 lets the OS choose a free port, and the listener is stopped so that the stub
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The user:pass argument is what the stub accepts, so UpdateDDNS with "wrong" as the
            // password is expected to fail.
            server = Process.Start(new ProcessStartInfo("python3", "\"" + StubPath() + "\" " + port + " user:pass")
                { UseShellExecute = false, RedirectStandardOutput = true });
            server.OutputDataReceived += (s, e) => { if (e.Data != null) updates.Add(e.Data); };
            server.BeginOutputReadLine();
            // Polls every 100 ms until the stub accepts a connection; the filter lets the 51st
            // failed attempt throw, after about 5 s.
            for (int i = 0; ; i++)
                try { new TcpClient("127.0.0.1", port).Close(); break; }
                catch (SocketException) when (i < 50) { System.Threading.Thread.Sleep(100); }
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        /// <summary>
        /// CallerFilePath is this source file's path, so the stub is found relative to the source
        /// tree rather than the build output.
        /// </summary>
        private static string StubPath([CallerFilePath] string file = "") =>
            Path.Combine(Path.GetDirectoryName(file), "..", "stubs", "ddns_server.py");

        public void Dispose() => server.Kill();

        [Fact]
        public void StartThenEverySecondTickUpdatesHost()
        {
            // With int=2, the first update call is expected to send nothing and the second to send
            // one update.
            File.WriteAllText("BellelixDDNS_setup.ini", "[CONF]\nuser=user\npass=pass\nhost=dvr.example\nint=2\n");
            var service = new NortaRel();
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // OnStart and update are non-public, so they are invoked through reflection; update
            // gets two null arguments.
            typeof(NortaRel).GetMethod("OnStart", flags).Invoke(service, new object[] { new string[0] });
            MethodInfo update = typeof(NortaRel).GetMethod("update", flags);

            update.Invoke(service, new object[] { null, null });
            Assert.False(updates.TryTake(out _, 1000));
            update.Invoke(service, new object[] { null, null });
            Assert.True(updates.TryTake(out string line, 10000));
            Assert.Equal("update dvr.example 127.0.0.1", line);
        }

        [Fact]
        public void UpdateDDNSReturnsServerAnswerOrError()
        {
            Assert.Equal("good 127.0.0.1", NortaRel.UpdateDDNS("h.example", "user", "pass", "test"));
            // Sending the same address a second time is expected to return "nochg" instead of
            // "good".
            Assert.Equal("nochg 127.0.0.1", NortaRel.UpdateDDNS("h.example", "user", "pass", "test"));
            Assert.StartsWith("Hiba: ", NortaRel.UpdateDDNS("h.example", "user", "wrong", "test"));
        }

        [Fact]
        public void IniReadsKeyOfNamedSectionOnly()
        {
            var ini = new IniWR { path = Path.GetTempFileName() };
            // The OTHER section and the lower-case header with padded key check that only the
            // named section counts, with trimming and case-insensitive matching.
            File.WriteAllText(ini.path, "[OTHER]\nuser=wrong\n[conf]\n USER = right \n");
            Assert.Equal("right", ini.IniReadValue("CONF", "user"));
            Assert.Equal("", ini.IniReadValue("CONF", "pass"));
        }
    }
}
