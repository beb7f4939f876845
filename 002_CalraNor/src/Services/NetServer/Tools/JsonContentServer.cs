/*
 * Wraps one NetServerManager for a fixed port and header size. The constructor creates the manager
 * and calls Create right away, so binding begins in the background during construction. The Add
 * methods subscribe handlers to the manager's events and ignore a null handler. ShutDown closes
 * every peer channel first and then the server.
 */
using DotNetty.Buffers;
using DotNetty.Transport.Channels;
using CalraNor.Services.NetServer;
using CalraNor.Services.NetServer.Eargs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalraNor.Services.NetServer.Tools
{
    public class JsonContentServer
    {
        private int headerSize;
        private int serverPort;
        public int ServerPort { get { return serverPort; } }

        private NetServerManager netServer = null;

        public JsonContentServer(int port,int headerSize)
        {
            serverPort = port;
            this.headerSize = headerSize;
            Init();
            Create();
        }

        public Dictionary<string, CalraNor.Common.Net.NetChannel> GetClients()
        {
            if (netServer == null)
                return null;
            return netServer.Channels;
        }

        public void Create()
        {
            // IsConnected is false while the first bind is still pending, so a call made then
            // queues another start.
            if (IsConnected())
                return;
            if (netServer == null)
                return;
            netServer.CreateServer(serverPort,headerSize);
        }

        /// <summary>
        /// Replaces the manager, which drops any handlers already added to the previous one.
        /// </summary>
        public void Init()
        {
            netServer = new NetServerManager();
        }

        public bool IsConnected()
        {
            if (netServer == null)
                return false;
            return netServer.IsConnected();
        }

        public void ShutDown()
        {
            // Does nothing unless the bind has completed, so a pending or failed server is not
            // shut down here.
            if (!IsConnected())
                return;
            if (netServer == null)
                return;
            // ToList copies the peers first, so entries removed by channels closing during the
            // loop do not change the collection being enumerated.
            foreach (var client in netServer.Channels.Values.ToList())
            {
                client.ShutDown();
            }
            netServer.ShutDown();
        }

        public void AddRecvEvent(EventHandler<EargsChannelRecv> handler)
        {
            if (netServer == null || handler == null)
                return;
            netServer.ChannelRecvEvent += handler;
        }

        public void AddActiveEvent(EventHandler<EargsChannelActive> handler)
        {
            if (netServer == null || handler == null)
                return;
            netServer.ChannelActiveEvent += handler;
        }

        public void AddInActionEvent(EventHandler<EargsChannelInActive> handler)
        {
            if (netServer == null || handler == null)
                return;
            netServer.ChannelInActiveEvent += handler;
        }
    }
}
