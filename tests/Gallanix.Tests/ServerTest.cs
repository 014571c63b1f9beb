/*
 * Runs server tests against a local GameServer.Server on a free loopback port, with the game's
 * ServerSettings resource pointed at that port. The constructor picks the port and writes the URL
 * before any server exists; StartServer writes a temporary users file and starts the server on
 * that port, and Dispose stops it. The helpers step engine frames while polling, with a real sleep
 * between frames so network replies can arrive.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gallanix.ServerComms;
using UnityEngine;
using Xunit;

namespace Gallanix.Tests
{
    /// <summary>
    /// Runs the game's server stand-in on a free loopback port, with the game pointed at it.
    /// </summary>
    public abstract class ServerTest : EngineTest, IDisposable
    {
        protected GameServer.Server server;
        private readonly int port;

        protected ServerTest()
        {
            // Binding port 0 lets the OS choose a free port. The listener is stopped again so the
            // server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Resources.Load<ServerSettings>("ServerSettings").serverUrl = "http://127.0.0.1:" + port;
        }

        protected void StartServer()
        {
            string users = Path.GetTempFileName();
            File.WriteAllText(users, "[{\"username\":\"ana\",\"password\":\"sunflower\",\"userId\":1}]");
            server = new GameServer.Server(port, users);
        }

        protected void StopServer()
        {
            // The field is cleared so that a later Dispose after an explicit StopServer does
            // nothing.
            server?.Dispose();
            server = null;
        }

        public void Dispose() => StopServer();

        /// <summary>Steps frames until the condition holds, giving the network real time between them.</summary>
        protected static void Until(Func<bool> condition)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // Polling gives up after 10 s. The condition is checked once more afterwards so that a
            // timeout fails the test.
            while (!condition() && clock.ElapsedMilliseconds < 10000)
            {
                EngineHost.Step(1f / 60f);
                Thread.Sleep(1);
            }
            Assert.True(condition(), "Timed out");
        }

        /// <summary>Asks the server for ana's session until its answer fits.</summary>
        protected static SessionArgs ServerSession(Func<SessionArgs, bool> fits)
        {
            SessionArgs session = null;
            ServerCommsManager.Instance.OnGetSessionSuccess += (s, e) => session = e;
            // At most 20 requests are made. session is reset before each one so that Until waits
            // for a fresh answer, not a stale one.
            for (int i = 0; i < 20 && (session == null || !fits(session)); i++)
            {
                session = null;
                ServerCommsManager.Instance.GetSession("ana", "sunflower");
                Until(() => session != null);
            }
            Assert.True(fits(session));
            return session;
        }

        /// <summary>Checks the connection and waits a while for the answer expected.</summary>
        protected static bool Connect(bool expected = true)
        {
            ConnectivityManager.Instance.CheckConnectivity();
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // The actual state is returned after at most 5 s, so callers can assert on it either
            // way.
            while (ConnectivityManager.Instance.IsConnected() != expected && clock.ElapsedMilliseconds < 5000)
            {
                EngineHost.Step(1f / 60f);
                Thread.Sleep(2);
            }
            return ConnectivityManager.Instance.IsConnected();
        }
    }
}
