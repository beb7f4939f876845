/*
 * Runs a DotNetty TCP server and keeps a table of connected peers, each wrapped as a
 * JsonServerClient. CreateServer and ShutDown queue their work on the thread pool and return at
 * once, so the bind may still be pending, and IsConnected still false, right after CreateServer.
 * RunServerAsync builds an accept group and an I/O group. It gives each accepted connection a
 * pipeline with optional length-prefix framing and a NetServerHandler that holds this manager,
 * then binds the port. OnChannelActive, OnChannelInactive and OnChannelMessage update the peer
 * table under a lock, log, and raise the matching public event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using CalraNor.Common;
using CalraNor.Common.Log;
using DotNetty.Buffers;
using DotNetty.Codecs;
using DotNetty.Handlers.Logging;
using DotNetty.Handlers.Tls;
using DotNetty.Transport.Bootstrapping;
using DotNetty.Transport.Channels;
using DotNetty.Transport.Channels.Sockets;
using CalraNor.Services.NetServer.Eargs;
using System.Threading;
using CalraNor.Common.Net;
using CalraNor.Services.NetServer.Tools;

namespace CalraNor.Services.NetServer
{
    public class NetServerManager
    {
        //通道事件
        public event EventHandler<EargsChannelRecv> ChannelRecvEvent;
        /// <summary>
        /// Each event is raised only when it has at least one subscriber, and always outside the
        /// table lock.
        /// </summary>
        public event EventHandler<EargsChannelActive> ChannelActiveEvent;
        public event EventHandler<EargsChannelInActive> ChannelInActiveEvent;

        /// <summary>
        /// Both groups are created anew on every RunServerAsync and are stopped either by
        /// CloseServer or by a failed bind.
        /// </summary>
        private IEventLoopGroup mBossGroup;       // accept
        private IEventLoopGroup mWorkerGroup;     // io
        private IChannel mBoundChannel;           // bind channel

        //客户端通道
        private Dictionary<string, NetChannel> clientsDict = new Dictionary<string, NetChannel>();
        /// <summary>
        /// Returns the same dictionary that OnChannelActive and OnChannelInactive change under
        /// lock, not a copy; JsonContentServer.ShutDown copies its values with ToList before
        /// iterating.
        /// </summary>
        public Dictionary<string, NetChannel> Channels { get { return clientsDict; } }

        //绑定端口
        private int bindPort;

        public string ServerAddress { get; set; }

        public int ServerPort { get; set; }

        //检查连接状态
        public bool IsConnected()
        {
            // Null until a bind succeeds, and null again after CloseServer closes it.
            if (mBoundChannel == null)
                return false;
            return mBoundChannel.Active;
        }

        //创建服务端
        public void CreateServer(int port,int headerSize)
        {
            // A port below 1 is ignored without logging, so no server starts and IsConnected stays
            // false.
            if (port < 1)
                return;
            bindPort = port;
            ServerPort = port;
            // headerSize travels as the work item's boxed state; StartServer unboxes it and falls
            // back to 0, meaning no framing.
            ThreadPool.QueueUserWorkItem(new WaitCallback(StartServer), headerSize);
        }
        //关闭服务端
        public void ShutDown()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(DoShutDown), null);
        }
        //通道连接成功
        public void OnChannelActive(IChannel channel)
        {
            // The key is the channel id's long text, so every connection gets its own entry even
            // when two come from the same address.
            string remoteIp = channel.Id.AsLongText();
            // Peers connect and disconnect on different event-loop threads, so changes are locked.
            lock (clientsDict)
            {
                // An existing entry with the same key is replaced by a new wrapper around this
                // channel.
                if (clientsDict.ContainsKey(remoteIp))
                {
                    clientsDict.Remove(remoteIp);
                }
                var tClient = new JsonServerClient(channel);
                clientsDict.Add(remoteIp,tClient);
            }
            string logName = "NetServerManager.OnChannelActive";
            string logInfo = "Channel-["+channel.Id.AsShortText()+"] Connected.";
            Logger.LogInfo(logName, logInfo);
            EargsChannelActive cArgs = new EargsChannelActive();
            cArgs.Message = "Channel-"+remoteIp+"active";
            cArgs.ConnectionChannel = channel;
            DoTriggerChannelActiveEvent(cArgs);
        }
        //通道连接断开
        public void OnChannelInactive(IChannel channel)
        {
            string remoteIp = channel.Id.AsLongText();
            lock (clientsDict)
            {
                if (clientsDict.ContainsKey(remoteIp))
                {
                    clientsDict.Remove(remoteIp);
                }
            }
            string logName = "NetServerManager.OnChannelInactive";
            string logInfo = "Channel-["+channel.Id.AsShortText()+"] Disconnected.";
            Logger.LogInfo(logName, logInfo);
            EargsChannelInActive cArgs = new EargsChannelInActive();
            cArgs.Message = "Channel-" + remoteIp + "inactive";
            cArgs.ConnectionChannel = channel;
            DoTriggerChannelInActiveEvent(cArgs);
        }
        //通道接收到数据
        public void OnChannelMessage(IChannel channel, object message)
        {
            // Logs use the short id text, while the table is keyed by the long text.
            string clientKey = channel.Id.AsShortText();
            // With framing on, this is one frame with its length prefix already stripped. For
            // example, with headerSize 2 a 5-byte body arrives as 7 bytes on the wire and reaches
            // here as 5.
            IByteBuffer buffer = message as IByteBuffer;
            int bLen = buffer.ReadableBytes;
            byte[] recvContent = new byte[bLen];
            // Copies ReadableBytes bytes starting at absolute index 0 and leaves the buffer's
            // reader index unchanged.
            buffer.GetBytes(0, recvContent);
            // The whole payload is decoded as UTF-8 only for the log; the event receives the raw
            // bytes.
            string recvDescript = System.Text.Encoding.UTF8.GetString(recvContent);
            string logName = "NetServerManager.OnChannelMessage";
            string logInfo = "Channel-["+clientKey+"] Read Bytes-["+recvDescript+"]";
            Logger.LogInfo(logName, logInfo);
            EargsChannelRecv rArgs = new EargsChannelRecv();
            rArgs.Message = "Channel-"+clientKey+"receive message";
            rArgs.Content = recvContent;
            rArgs.ConnectionChannel = channel;
            DoTriggerChannelRecvEvent(rArgs);
        }
        //通道接收消息完成
        public void OnChannelReadCompleted(IChannel channel)
        {
        }
        //通道出现错误
        public void OnChannelException(IChannel channel, Exception exception)
        {
            string methodName = "OnChannelException";
            string exMsg = "Catch an exception : "+exception.Message;
            // Only logged, at debug level; this method does not close the channel.
            Logger.LogDebug(methodName,exMsg);
        }

        private async void DoShutDown(object state)
        {
            await CloseServer();
        }


        /// <summary>
        /// Runs on a thread-pool thread queued by CreateServer; this method is async void, so
        /// nothing waits for it.
        /// </summary>
        private async void StartServer(object dataObj)
        {
            int headerSize = 0;
            if (dataObj is int)
            {
                headerSize = (int)dataObj;
            }
            await RunServerAsync(headerSize);
            // A failed bind has been logged as an error and is not reported as a success.
            if (mBoundChannel == null)
                return;
            string logName = "NetServerManager.StartServer";
            string logInfo = "Start Frame Serve Bind To [" + bindPort.ToString() + "] Successed";
            Logger.LogInfo(logName, logInfo);
        }

        private async Task CloseServer()
        {
            try
            {
                // Throws if the server never bound, since mBoundChannel is still null; the finally
                // block still stops both groups, when they were made.
                await mBoundChannel.CloseAsync();
                mBoundChannel = null;
            }
            catch (Exception ex)
            {
                Logger.LogError("", "Catch an Exception : "+ex.Message);
            }
            finally
            {
                // Quiet period 100 ms, timeout 1 s: each group waits up to a second for pending
                // tasks before it stops. A port below 1 never made them.
                if (mBossGroup != null && mWorkerGroup != null)
                    await Task.WhenAll(
                       mBossGroup.ShutdownGracefullyAsync(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1)),
                       mWorkerGroup.ShutdownGracefullyAsync(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1)));
            }
        }

        /// <summary>
        /// The accept group has one thread; the I/O group uses DotNetty's default thread count.
        /// </summary>
        private async Task RunServerAsync(int headerSize)
        {
            mBossGroup = new MultithreadEventLoopGroup(1);
            mWorkerGroup = new MultithreadEventLoopGroup();
            try
            {
                var bootstrap = new ServerBootstrap();
                bootstrap.Group(mBossGroup, mWorkerGroup);
                bootstrap.Channel<TcpServerSocketChannel>();
                // Up to 100 pending connections can queue before they are accepted.
                bootstrap.Option(ChannelOption.SoBacklog, 100)
                    .Handler(new LoggingHandler("SRV-LSTN"))
                    .ChildHandler(new ActionChannelInitializer<IChannel>(channel =>
                    {
                        IChannelPipeline pipeline = channel.Pipeline;
                        pipeline.AddLast(new LoggingHandler("SRV-CONN"));
                        // Framing is added only for 2 or 4. Any other value, such as 0 or 3, sends
                        // and receives raw bytes with no message boundaries.
                        if(headerSize == 2 || headerSize == 4)
                        {
                            // Prefixes each outbound message with its length in headerSize bytes,
                            // big-endian by default; a 5-byte body with header 2 goes out as 00 05
                            // followed by the body.
                            pipeline.AddLast("framing-enc", new LengthFieldPrepender(headerSize));
                            // Reads the length from offset 0 with no adjustment and strips the
                            // header from the delivered frame. Frames over ushort.MaxValue (65535)
                            // bytes are rejected even when the header is 4 bytes.
                            pipeline.AddLast("framing-dec", new LengthFieldBasedFrameDecoder(ushort.MaxValue, 0, headerSize, 0, headerSize));
                        }
                        //业务服务处理
                        pipeline.AddLast("frame-server-handler", new NetServerHandler(this));
                    }));
                // Binds on all interfaces; on failure mBoundChannel stays null, the error is
                // logged and the groups are stopped again.
                mBoundChannel = await bootstrap.BindAsync(bindPort);
            }
            catch (Exception ex)
            {
                Logger.LogError("", "Catch an Exception : " + ex.Message);
                await Task.WhenAll(
                       mBossGroup.ShutdownGracefullyAsync(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1)),
                       mWorkerGroup.ShutdownGracefullyAsync(TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1)));
            }
        }

        private void DoTriggerChannelRecvEvent(EargsChannelRecv args)
        {
            if (ChannelRecvEvent != null)
            {
                EventHandlerTrigger.TriggerEvent(ChannelRecvEvent,this,args);
            }
        }

        private void DoTriggerChannelActiveEvent(EargsChannelActive args)
        {
            if (ChannelActiveEvent != null)
            {
                EventHandlerTrigger.TriggerEvent(ChannelActiveEvent, this, args);
            }
        }

        private void DoTriggerChannelInActiveEvent(EargsChannelInActive args)
        {
            if (ChannelInActiveEvent != null)
            {
                EventHandlerTrigger.TriggerEvent(ChannelInActiveEvent, this, args);
            }
        }
    }
}
