/*
 * Wraps one accepted server-side channel as a NetChannel. It records the peer's address and port
 * at construction and sends text or bytes back over that channel. Both send methods check the
 * input and connection state, then call CommitResponse with needClose false. CommitResponse wraps
 * the bytes in an unpooled buffer, writes and flushes them, and closes the channel if asked.
 * Create, Init and SetAutoConnect do nothing on this side.
 */
using CalraNor.Common;
using CalraNor.Common.Log;
using CalraNor.Common.Net;
using DotNetty.Transport.Channels;
using System;
using System.Net;
using System.Text;
using DotNetty.Codecs;
using DotNetty.Buffers;
using DotNetty.Handlers.Logging;
using DotNetty.Handlers.Tls;
using DotNetty.Transport.Bootstrapping;
using DotNetty.Transport.Channels.Sockets;

namespace CalraNor.Services.NetServer.Tools
{
    public class JsonServerClient : NetChannel
    {
        /// <summary>
        /// These hold the remote peer's address and port, taken from the accepted channel.
        /// </summary>
        private string serverIp;
        private int serverPort;
        public string ServerIp { get { return serverIp; } }
        public int ServerPort { get { return serverPort; } }

        /// <summary>
        /// Returns one of two display strings depending on IsConnected.
        /// </summary>
        public string IsConnect { get { if (IsConnected()) { return "已连接"; } else { return "断开"; } } }

        IChannel channel = null;

        public JsonServerClient(IChannel channel)
        {
            this.channel = channel;
            try
            {
                var remote = channel.RemoteAddress;
                var remoteAddress = (IPEndPoint)remote;
                // Maps IPv4-mapped IPv6 addresses back to dotted IPv4 form; a real IPv6 address stays.
                var ipAddr = remoteAddress.Address.IsIPv4MappedToIPv6 ? remoteAddress.Address.MapToIPv4() : remoteAddress.Address;
                serverIp = ipAddr.ToString();
                serverPort = remoteAddress.Port;
            }
            catch (Exception)
            {
                serverIp = "0.0.0.0";
                serverPort = 0;
            }
        }
        public override void Create()
        {
        }

        public override void Init()
        {
        }

        public override bool IsConnected()
        {
            if (channel == null)
                return false;
            return channel.Active;
        }

        public override void SendByteContent(byte[] content)
        {
            // Null or empty content returns without logging, unlike the not-connected case.
            if (content == null || content.Length == 0)
            {
                return;
            }
            //检查连接状态
            if(!IsConnected())
            {
                string methodName = "JsonServerClient.SendByteContent";
                string logStr = "Socket is not connect, SendRequest error";
                Logger.LogError(methodName, logStr);
                return;
            }
            try
            {
                // CommitResponse is async void and catches its own send errors, so this catch only
                // sees exceptions raised before its first await.
                CommitResponse(content,false);
            }
            catch (Exception ex)
            {
                string methodName = "JsonServerClient.SendJsonContent";
                string logInfo = "SCK发送请求时捕获异常:" + ex.Message;
                Logger.LogError(methodName, logInfo);
            }
        }

        public override void SendJsonContent(string content)
        {
            if (content == null || content.Length <= 0)
            {
                return;
            }
            //检查连接状态
            if(!IsConnected())
            {
                string methodName = "JsonServerClient.SendJsonContent";
                string logStr = "Socket is not connect, SendRequest error";
                Logger.LogError(methodName, logStr);
                return;
            }
            try
            {
                CommitResponse(content,false);
            }
            catch (Exception ex)
            {
                string methodName = "JsonServerClient.SendJsonContent";
                string logInfo = "SCK发送请求时捕获异常:" + ex.Message;
                Logger.LogError(methodName, logInfo);
            }
        }

        public override void SetAutoConnect(bool flag)
        {

        }

        public async void CommitResponse(string content, bool needClose)
        {
            // SendJsonContent never passes null here, since it returns on null or empty text
            // first.
            byte[] responseBuffer = Encoding.UTF8.GetBytes(content);
            try
            {
                if (channel != null && content != null)
                {
                    IByteBuffer responseMessage = Unpooled.WrappedBuffer(responseBuffer);
                    await channel.WriteAndFlushAsync(responseMessage);
                    // The channel closes only after the flush completes; both send methods pass
                    // false.
                    if (needClose)
                    {
                        await channel.CloseAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                string methodName = "NetServerManager.CommitResponse";
                string logInfo = "Send Error : " + ex.Message;
                // Send failures are logged at info level and are not reported to the caller.
                Logger.LogInfo(methodName, logInfo);
            }
        }
        public async void CommitResponse(byte[] content, bool needClose)
        {
            try
            {
                if (channel != null && content != null)
                {
                    // WrappedBuffer wraps the caller's array without copying it, so that array
                    // should stay unchanged until the write completes.
                    IByteBuffer responseMessage = Unpooled.WrappedBuffer(content);
                    await channel.WriteAndFlushAsync(responseMessage);
                    if (needClose)
                    {
                        await channel.CloseAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                string methodName = "NetServerManager.CommitResponse";
                string logInfo = "Send Error : " + ex.Message;
                Logger.LogInfo(methodName, logInfo);
            }
        }

        public override void ShutDown()
        {
            // An inactive or missing channel is left alone.
            if (!IsConnected())
                return;
            // Closing starts but is not awaited, so the method returns before the channel is
            // closed.
            channel.CloseAsync();
        }
    }
}
