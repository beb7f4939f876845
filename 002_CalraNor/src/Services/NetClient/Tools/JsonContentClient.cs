/*
 * A NetChannel that owns one NetClientManager for a fixed address and header size. The constructor
 * builds the manager, starts connecting and subscribes to ServerTimeTickManager, whose ticks retry
 * the connection while connAlways is set. String and byte sends go out without closing the channel
 * and are dropped with a log line while disconnected. Receive, active and inactive subscriptions
 * are passed straight to the manager's events.
 */
using CalraNor.Bussiness;
using CalraNor.Common;
using CalraNor.Common.Eargs;
using CalraNor.Common.Log;
using CalraNor.Common.Net;
using CalraNor.Services.NetClient.Eargs;
using System;
using System.Net.Sockets;
using System.Reflection;

namespace CalraNor.Services.NetClient.Tools
{
    public class JsonContentClient : NetChannel
    {
        private string serverIp;
        public string ServerIp { get { return serverIp; } }
        private int serverPort;
        public int ServerPort { get { return serverPort; } }
        private bool connAlways = false;
        /// <summary>
        /// Used only by the tick handler, so overlapping ticks cannot both start a reconnect.
        /// </summary>
        private object clientLock = new object();
        /// <summary>
        /// Stays null when Init rejects the address. Connecting and subscribing then do nothing,
        /// and sends only log an error.
        /// </summary>
        private NetClientManager netClient = null;
        private int headerSize;
        

        /// <param name="connAlways">是否强制一直连接</param>
        public JsonContentClient(string ip, int port,bool connAlways,int headerSize)
        {
            this.serverIp = ip;
            this.serverPort = port;
            this.connAlways = connAlways;
            this.headerSize = headerSize;
            // Connecting is asynchronous, so IsConnected can still be false when the constructor
            // returns.
            Init();
            ConnectToServer();
            ServerTimeTickManager.Instance.OnServerTimeTickEvent += ServerTimeTickHandler;
        }

        public override bool IsConnected()
        {
            return netClient != null && netClient.Connected;
        }

        public override void Init()
        {
            try
            {
                // Blank addresses and ports of 10 or less are refused: port 10 fails, port 11
                // passes. The IP text itself is only checked when connecting.
                if (String.IsNullOrWhiteSpace(serverIp) || serverPort <= 10)
                {
                    Logger.LogError("JsonContentClient.Init()", "【JsonContentClient】： Init Error: Invalid Address");
                    return;
                }
                netClient = new NetClientManager(serverIp, serverPort);
                netClient.Init(this.headerSize);
            }
            catch (Exception e)
            {
                Logger.LogError("JsonContentClient.Init()", "【JsonContentClient】： Init Error--ex ： " + e.Message);
            }

        }
        /// <summary>
        /// Without a manager the handler is dropped silently and will never be called.
        /// </summary>
        public void AddRecvEvent(EventHandler<EargsChannelRecv> handler)
        {
            if (netClient == null || handler == null)
            {
                return;
            }
            netClient.ChannelRecvEvent += handler;
        }
        public void AddActiveEvent(EventHandler<EargsChannelActive> handler)
        {
            if (netClient == null || handler == null)
            {
                return;
            }
            netClient.ChannelActiveEvent += handler;
        }
        public void AddInActionEvent(EventHandler<EargsChannelInActive> handler)
        {
            if (netClient == null || handler == null)
            {
                return;
            }
            netClient.ChannelInActiveEvent += handler;
        }
        /// <summary>
        /// 关闭
        /// </summary>
        public override void ShutDown()
        {
            // Only the channel is closed. The manager and its event loop group stay alive, so
            // Create or a later tick can connect again.
            if (!IsConnected())
            {
                return;
            }
            if (netClient == null)
            {
                return;
            }
            netClient.CloseClient();
        }
        /// <summary>
        /// 创建客户端链接
        /// </summary>
        public void ConnectToServer()
        {
            // Repeated calls are harmless, because NetClientManager.CreateClient ignores them
            // while a connect is pending.
            if (IsConnected())
            {
                return;
            }
            if (netClient == null)
            {
                return;
            }
            netClient.CreateClient();
        }
        /// <summary>
        ///  发送请求
        /// </summary>
        public override void SendByteContent(byte[] content)
        {
            // Empty payloads are ignored without a log line, unlike a disconnected channel.
            if (content == null || content.Length == 0)
            {
                return;
            }
            if (!IsConnected())
            {
                Logger.LogError("JsonContentClient.SendByteContent", "Socket is not connect, SendRequest error");
                return;
            }
            try
            {
                // Passing false keeps the channel open. Send errors inside the async path are
                // logged by the manager, so this catch sees only synchronous throws.
                netClient.CommitResponse(content, false);
            }
            catch (Exception ee)
            {
                Logger.LogError("JsonContentClient.SendJsonContent", "SCK发送请求时捕获异常:" + ee.Message);
            }
        }

        public override void SendJsonContent(string content)
        {
            if (content == null || content.Length <= 0)
            {
                return;
            }
            if (!IsConnected())
            {
                Logger.LogError("JsonContentClient.SendJsonContent", "Socket is not connect, SendRequest error");
                return;
            }
            try
            {
                netClient.CommitResponse(content, false);
            }
            catch (Exception ee)
            {
                Logger.LogError("JsonContentClient.SendJsonContent", "SCK发送请求时捕获异常:" + ee.Message);
            }
        }
        /// <summary>
        ///  响应服务器跳动响应
        /// </summary>
        private void ServerTimeTickHandler(object sender, EargsTimeTick e)
        {
            try
            {
                lock (clientLock)
                {
                    //如果是需要一直保持连接，并且当前状态没有连接则尝试重新连接服务器
                    if (connAlways && !IsConnected())
                    {
                        Logger.LogWarn("JsonContentClient.ServerTimeTickHandler", "Server lost connection, try to reconnect.");
                        this.ConnectToServer();
                    }
                }
            }
            catch (Exception ee)
            {
                String name = MethodBase.GetCurrentMethod().Name;
                String info = "Catch an exception : " + ee.Message;
                Logger.LogError(name, info);
            }
        }

        public override void Create()
        {
            ConnectToServer();
        }

        /// <summary>
        /// Takes effect at the next server time tick.
        /// </summary>
        public override void SetAutoConnect(bool flag)
        {
            this.connAlways = flag;
        }
    }
}
