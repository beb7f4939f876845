/*
 * Tests the TCP JSON content server and the client factory over loopback. The tests cover payload
 * exchange in both directions, logging of a failed bind, and length-prefixed sends. Each test
 * takes a port from Wait.FreePort, polls for connection and delivery state, and shuts down the
 * factory before the server in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CalraNor.Common.Log;
using CalraNor.Common.Log.Eargs;
using CalraNor.Common.Net;
using CalraNor.Services.NetClient.Tools;
using CalraNor.Services.NetServer.Tools;
using Xunit;

namespace Tests
{
    public class NetTests : ConfiguredTest
    {
        [Fact]
        public void FramedServerAndClientExchangePayloads()
        {
            int port = Wait.FreePort();
            // Server and client get the same second argument here. The length-prefix test passes 0
            // to both and then receives the prefix bytes raw.
            JsonContentServer server = new JsonContentServer(port, 4);
            JsonSocketFactory factory = new JsonSocketFactory();
            try
            {
                string serverGot = null, clientGot = null;
                // The receive handler is attached before any client connects. It runs on a network
                // thread.
                server.AddRecvEvent((s, e) => serverGot = Encoding.UTF8.GetString(e.Content));
                Assert.True(Wait.Until(server.IsConnected));

                NetChannel client = factory.CreateClient("c", "127.0.0.1", port, false, 4);
                factory.AddHandler((s, e) => clientGot = Encoding.UTF8.GetString(e.Content));
                // Waits until the client reports a connection and the server lists exactly one
                // client, so the reply below has a target.
                Assert.True(Wait.Until(() => client.IsConnected() && server.GetClients().Count == 1));

                client.SendJsonContent("hello");
                Assert.True(Wait.Until(() => serverGot != null));
                Assert.Equal("hello", serverGot);

                // The reply goes out through the server's channel for its single connected client.
                server.GetClients().Values.First().SendJsonContent("world");
                Assert.True(Wait.Until(() => clientGot != null));
                Assert.Equal("world", clientGot);
            }
            finally
            {
                factory.ShutDown();
                server.ShutDown();
            }
        }

        [Fact]
        public void FailedBindIsLoggedAsAnErrorAndNotAsASuccess()
        {
            int port = Wait.FreePort();
            // Holding the port with a separate listener makes the server's bind fail.
            TcpListener holder = new TcpListener(IPAddress.Any, port);
            List<string> lines = new List<string>();
            EventHandler<EargsLogMessage> handler = (s, e) => { lock (lines) lines.Add(e.Message); };
            Logger.Instance.OnLogMessageEvent += handler;
            holder.Start();
            try
            {
                // Log lines reach the handler only while the log task runs.
                Wait.StartLogging();
                JsonContentServer server = new JsonContentServer(port, 0);
                // Locked because the handler adds lines from the log thread.
                Assert.True(Wait.Until(() => { lock (lines) return lines.Any(l => l.Contains("Catch an Exception")); }));
                // The groups then take up to a second to stop; no success line may follow.
                Assert.False(Wait.Until(() => { lock (lines) return lines.Any(l => l.Contains("Bind To [" + port + "] Successed")); }, 3000));
                // After the failed bind the server never reports a connection.
                Assert.False(server.IsConnected());
            }
            finally
            {
                Logger.Instance.OnLogMessageEvent -= handler;
                // The port is released only after the server has given up on it.
                holder.Stop();
            }
        }

        [Fact]
        public void SendContentWithLengthPrefixesBigEndianLengthOrSendsNothing()
        {
            int port = Wait.FreePort();
            JsonContentServer server = new JsonContentServer(port, 0);
            JsonSocketFactory factory = new JsonSocketFactory();
            try
            {
                List<byte> received = new List<byte>();
                server.AddRecvEvent((s, e) => { lock (received) received.AddRange(e.Content); });
                Assert.True(Wait.Until(server.IsConnected));
                NetChannel client = factory.CreateClient("c", "127.0.0.1", port, false, 0);
                Assert.True(Wait.Until(client.IsConnected));

                // Traced against the expected bytes: a length of 4 prefixes the 2-byte payload
                // with 00 00 00 02, a length of 3 sends nothing, and a length of 0 sends the
                // payload with no prefix.
                client.SendContentWithLength(new byte[] { 0xAA, 0xBB }, 4);
                client.SendContentWithLength(new byte[] { 0x01 }, 3);
                client.SendContentWithLength(new byte[] { 0xCC }, 0);

                byte[] expected = { 0, 0, 0, 2, 0xAA, 0xBB, 0xCC };
                // Waits for at least the expected count, then compares exactly, so any stray bytes
                // from the size-3 send would fail the test.
                Assert.True(Wait.Until(() => { lock (received) return received.Count >= expected.Length; }));
                lock (received) Assert.Equal(expected, received.ToArray());
            }
            finally
            {
                factory.ShutDown();
                server.ShutDown();
            }
        }
    }
}
