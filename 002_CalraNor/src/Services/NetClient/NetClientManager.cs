/*
 * Wraps a DotNetty TCP client for one server address. Init builds the Bootstrap and event loop
 * group, and CreateClient then connects asynchronously; the NetClientHandler at the end of each
 * pipeline is given this manager. The public On* methods record the connected channel in
 * ClientChannel and raise ChannelActiveEvent, ChannelInActiveEvent or ChannelRecvEvent. Sends,
 * closes and the Connected/IsConnected checks all go through that single ClientChannel, and
 * ShutDown stops the event loop group. Failures inside Init, ShutDown and the async helpers are
 * logged through Logger rather than thrown.
 */
using DotNetty.Buffers;
using DotNetty.Transport.Bootstrapping;
using DotNetty.Transport.Channels;
using DotNetty.Transport.Channels.Sockets;
using CalraNor.Services.NetClient.Eargs;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using CalraNor.Common.Log;
using System.Reflection;
using DotNetty.Handlers.Logging;
using DotNetty.Transport.Channels.Groups;
using CalraNor.Common;

namespace CalraNor.Services.NetClient
{
    public class NetClientManager
    {
        /// <summary>
        /// Null until InitBootstrap succeeds. CreateClientAync relies on it, so Init must run
        /// before CreateClient; otherwise the connect attempt only logs an error.
        /// </summary>
        private Bootstrap bootstrap;
        public event EventHandler<EargsChannelRecv> ChannelRecvEvent;
        public event EventHandler<EargsChannelActive> ChannelActiveEvent;
        public event EventHandler<EargsChannelInActive> ChannelInActiveEvent;

        /// <summary>
        /// Set only in OnChannelActive and never cleared here. After a disconnect it still holds
        /// the closed channel, and Active is what reports the loss.
        /// </summary>
        public IChannel ClientChannel { get; set; }

        public bool Connected { get { return ClientChannel != null && ClientChannel.Active; } }
        public string ServerIp { get; set; }
        public int ServerPort { get; set; }

        /// <summary>
        /// Owns the I/O threads the bootstrap runs on; ShutDown releases them.
        /// </summary>
        private IEventLoopGroup group;

        /// <summary>
        /// Guard that makes CreateClient ignore calls while an earlier connect attempt is still
        /// pending.
        /// </summary>
        private bool otherTryToConnect = false;
        /// <summary>
        /// Stores the address only; nothing is built or connected until Init and CreateClient.
        /// </summary>
        public NetClientManager(string serverIp,int serverPort)
        {
            this.ServerIp = serverIp;
            this.ServerPort = serverPort;
        }
        /// <summary>
        /// 初始化
        /// </summary>
        public void Init(int headerSize)
        {
            try
            {
                InitBootstrap(headerSize);
            }
            catch (Exception e)
            {
                String name = MethodBase.GetCurrentMethod().Name;
                String info = "Catch an exception : " + e.Message;
                Logger.LogError(name, info);
            }
        }
        /// <summary>
        /// 关闭
        /// </summary>
        public void ShutDown()
        {
            try
            {
                // Returns at once. The group is shut down in the background, and the continuation
                // logs when that ends, even if it failed.
                Task task = CloseBootstrapAsync();
                task.ContinueWith((t) =>
                {
                    Logger.LogDebug("NetClientManager.ShutDown", "ShutDown NetClientManager Now");
                });
            }
            catch (Exception e)
            {
                String name = MethodBase.GetCurrentMethod().Name;
                String info = "Catch an exception : " + e.Message;
                Logger.LogError(name, info);
            }
        }
        /// <summary>
        /// 创建链接
        /// </summary>
        public void CreateClient()
        {
            if (otherTryToConnect)
            {
                return;
            }
            otherTryToConnect = true;
            Task task = CreateClientAync(ServerIp, ServerPort);
            task.ContinueWith((t) =>
            {
                // CreateClientAync catches its own errors, so this continuation runs after success
                // and failure alike and always reopens the guard.
                otherTryToConnect = false;
                Logger.LogDebug("NetClientManager.CreateClient", "Create Net Client.");
            });
        }
        /// <summary>
        /// 关闭链接
        /// </summary>
        public void CloseClient()
        {
            // No-op when not connected, since CloseClientAsync checks IsConnected first.
            Task task = CloseClientAsync();
            task.ContinueWith((t) =>
            {
                Logger.LogDebug("NetClientManager.CloseClient", "Close Net Client.");
            });
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        public void CommitResponse(string content, bool needClose)
        {
            try
            {
                // Text is sent as UTF-8 bytes. A null string makes GetBytes throw, which the outer
                // catch logs.
                Byte[] bytes = Encoding.UTF8.GetBytes(content);
                Task task = CommitResponseAsync(bytes, needClose);
                task.ContinueWith((t) =>
                {
                    try
                    {
                        // Runs after the write and any close finish. When needClose was true the
                        // channel is closed by now, so a message that was sent is logged by this
                        // inactive branch.
                        if (ClientChannel == null || !ClientChannel.Active)
                        {
                            Logger.LogInfo("CommitResponse", "Channel Inactive Send Content-[" + content + "]");
                            return;
                        }
                        String key = ClientChannel.Id.AsShortText();
                        Logger.LogInfo("CommitResponse", "Channel-[" + key + "] Send Content-[" + content + "]");

                    }
                    catch (Exception e)
                    {
                        Logger.LogError("CommitResponse", "Exception-[" + e.Message);
                    }
                });
            }
            catch (Exception e)
            {
                Logger.LogError("CommitResponse For String", "Catch an exception : " + e.Message);
            }

        }
        /// <summary>
        /// Unlike the string overload there is no outer try, and the log lines show the array's
        /// type name rather than its bytes.
        /// </summary>
        public void CommitResponse(byte[] content, bool needClose)
        {
            Task task = CommitResponseAsync(content, needClose);
            task.ContinueWith((t) =>
            {
                try
                {
                    if (ClientChannel == null || !ClientChannel.Active)
                    {
                        Logger.LogInfo("CommitResponse", "Channel Inactive Send Content-[" + content?.ToString() + "]");
                        return;
                    }
                    String key = ClientChannel.Id.AsShortText();
                    Logger.LogInfo("CommitResponse", "Channel-[" + key + "] Send Content-[" + content?.ToString() + "]");

                }
                catch (Exception e)
                {
                    Logger.LogError("CommitResponse", "Exception-[" + e.Message);
                }
            });
        }
        /// <summary>
        /// 某个客户端连接成功
        /// </summary>
        public void OnChannelActive(IChannel channel)
        {
            String acievekey = channel.Id.AsLongText();
            String shortkey = channel.Id.AsShortText();
            // The newest active channel replaces any earlier one, so later sends and closes target
            // it.
            ClientChannel = channel;

            EargsChannelActive args = new EargsChannelActive();
            args.Message = "Channel-[" + shortkey + "] Connected";
            args.ClientChannel = channel;
            DoTriggerChannelActiveEvent(args);
            String strLogName = "NetClientManager.OnChannelActive";
            Logger.LogInfo(strLogName, args.Message);
        }
        /// <summary>
        /// 某个客户端连接断开
        /// </summary>
        public void OnChannelInactive(IChannel channel)
        {
            // ClientChannel is left unchanged here; only subscribers and the log learn of the
            // disconnect.
            String acievekey = channel.Id.AsLongText();
            String shortkey = channel.Id.AsShortText();

            EargsChannelInActive args = new EargsChannelInActive();
            args.Message = "Channel-[" + shortkey + "] Disconnected";
            args.ClientChannel = channel;
            DoTriggerChannelInActiveEvent(args);
            String strLogName = "NetClientManager.OnChannelInactive";
            Logger.LogInfo(strLogName, args.Message);
        }
        /// <summary>
        /// 客户端链接接收消息
        /// </summary>
        public void OnChannelMessage(IChannel channel, object message)
        {
            String acievekey = channel.Id.AsShortText();
            // The pipeline delivers IByteBuffer messages, and the bytes are copied into a new
            // array so subscribers get a plain array apart from the buffer.
            IByteBuffer byteBuffer = message as IByteBuffer;
            int count = byteBuffer.ReadableBytes;
            byte[] content = new byte[count];
            // Copies ReadableBytes bytes from absolute index 0 without moving the reader index.
            // With 2- or 4-byte framing the decoder has already stripped the length header, so
            // Content is just the body.
            byteBuffer.GetBytes(0, content);
            EargsChannelRecv args = new EargsChannelRecv();
            args.Message = "Channel-" + acievekey + "receive message";
            args.Content = content;
            args.ClientChannel = channel;
            DoTriggerChannelRecvEvent(args);
        }
        /// <summary>
        /// 客户端链接读取完成
        /// </summary>
        public void OnChannelReadCompleted(IChannel channel)
        {

        }
        /// <summary>
        /// 处理通道异常
        /// </summary>
        public void OnChannelException(IChannel channel, Exception exception)
        {
            // Only logged at debug level; the channel is not closed here.
            string name = "OnChannelException";
            string info = "Catch an exception : " + exception.Message;
            Logger.LogDebug(name, info);
        }
        /// <summary>
        /// 判断链接是否存在
        /// </summary>
        public bool IsConnected
        {
            get
            {

                return ClientChannel != null && ClientChannel.Active;
            }
        }
        /// <summary>
        /// 初始化 Netty Bootstrap
        /// </summary>
        private void InitBootstrap(int headerSize)
        {
            try
            {
                // Uses DotNetty's default thread count for the loop group.
                group = new MultithreadEventLoopGroup();
                bootstrap = new Bootstrap();
                bootstrap.Group(group)
                    .Channel<TcpSocketChannel>()
                    .Option(ChannelOption.TcpNodelay, true)
                    .Handler(new ActionChannelInitializer<ISocketChannel>(channel =>
                    {
                        IChannelPipeline pipeline = channel.Pipeline;
                        pipeline.AddLast(new LoggingHandler());
                        // Only 2 and 4 enable length framing. Any other headerSize, for example 0,
                        // leaves the stream unframed, so each read passes on whatever bytes
                        // arrived, with no message boundaries.
                        if (headerSize == 2 || headerSize==4)
                        {
                            // Outgoing messages get a big-endian length prefix of headerSize
                            // bytes: 5 bytes sent with headerSize 2 go out as 00 05 followed by
                            // the 5 bytes.
                            pipeline.AddLast("framing-enc", new DotNetty.Codecs.LengthFieldPrepender(headerSize));
                            // Reads the length at offset 0, adds no adjustment and strips the
                            // header bytes, so the handler sees only bodies; frames longer than
                            // 65535 bytes in total are rejected.
                            pipeline.AddLast("framing-dec", new DotNetty.Codecs.LengthFieldBasedFrameDecoder(65535, 0, headerSize, 0, headerSize));
                        }
                        pipeline.AddLast("frame-client-handler", new NetClientHandler(this));
                    }));
            }
            catch (Exception e)
            {
                String name = MethodBase.GetCurrentMethod().Name;
                String info = "Catch an exception : " + e.Message;
                Logger.LogError(name, info);
            }
        }
        /// <summary>
        /// 关闭 Bootstrap
        /// </summary>
        private async Task CloseBootstrapAsync()
        {
            try
            {
                // Waits a 100 ms quiet period with a 1 s cap. If Init never ran, group is null and
                // the resulting exception is logged here.
                await group.ShutdownGracefullyAsync(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1));
            }
            catch (Exception ex)
            {
                string name = MethodBase.GetCurrentMethod().Name;
                string info = "Catch an exception : " + ex.Message;
                Logger.LogError(name, info);
            }
        }
        /// <summary>
        /// 异步创建客户端连接
        /// </summary>
        private async Task CreateClientAync(string serverHost, int serverPort)
        {
            try
            {
                // Parse accepts only a literal IP address, so a host name throws FormatException.
                // That and any connect failure are logged, and the returned task never faults.
                IPAddress host = IPAddress.Parse(serverHost);
                IPEndPoint endPoint = new IPEndPoint(host, serverPort);
                await bootstrap.ConnectAsync(endPoint);
            }
            catch (Exception ex)
            {
                string name = "NetServerManager.CreateClientAync";
                string info = "Connect Error : " + ex.Message;
                Logger.LogError(name, info);
            }
        }
        /// <summary>
        /// 关闭
        /// </summary>
        private async Task CloseClientAsync()
        {
            if (IsConnected)
            {
                await ClientChannel.CloseAsync();
            }
        }
        /// <summary>
        /// 异步回复消息
        /// </summary>
        private async Task CommitResponseAsync(byte[] content, bool needClose)
        {
            try
            {
                // Nothing is sent, and nothing is logged here, when there is no active channel or
                // content is null.
                if (ClientChannel != null && ClientChannel.Active && content != null)
                {
                    IByteBuffer sendBuffer = Unpooled.WrappedBuffer(content);
                    await ClientChannel.WriteAndFlushAsync(sendBuffer);
                    // With needClose the channel is closed only after the flush completes, so the
                    // message goes out first.
                    if (needClose)
                    {
                        await ClientChannel.CloseAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                string name = "NetServerManager.CommitResponseAsync";
                string info = "Send Error : " + ex.Message;
                Logger.LogError(name, info);
            }
        }
        /// <summary>
        /// TriggerChannnelRecvEvent 
        /// </summary>
        private void DoTriggerChannelRecvEvent(EargsChannelRecv args)
        {
            // Handlers run synchronously on the thread that called the On* method, so a slow or
            // throwing subscriber affects that caller.
            if (ChannelRecvEvent != null)
            {
                EventHandlerTrigger.TriggerEvent(ChannelRecvEvent, this, args);
            }
        }
        /// <summary>
        /// TriggerChannelActiveEvent
        /// </summary>
        private void DoTriggerChannelActiveEvent(EargsChannelActive args)
        {
            if (ChannelActiveEvent != null)
            {
                EventHandlerTrigger.TriggerEvent(ChannelActiveEvent, this, args);
            }
        }
        /// <summary>
        /// TriggerChannelInactiveEvent
        /// </summary>
        private void DoTriggerChannelInActiveEvent(EargsChannelInActive args)
        {
            if (ChannelInActiveEvent != null)
            {
                EventHandlerTrigger.TriggerEvent(ChannelInActiveEvent, this, args);
            }
        }
    }
}
