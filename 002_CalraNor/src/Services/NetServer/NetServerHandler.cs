/*
 * Adapts DotNetty's per-channel callbacks to calls on NetServerManager, running each call through
 * one guard that logs any exception with the callback's name. None of the overrides passes the
 * event on to later handlers, so the pipeline stops at this handler for connect, disconnect, read
 * and error events.
 */
using System;
using DotNetty.Transport.Channels;
using CalraNor.Common.Log;

namespace CalraNor.Services.NetServer
{
    /// <summary>
    /// Passes each server-side channel callback to the manager, logging exceptions so they do not
    /// propagate into the pipeline; a channel error closes the connection after it is reported.
    /// </summary>
    internal class NetServerHandler : ChannelHandlerAdapter
    {
        private readonly NetServerManager manager;

        public NetServerHandler(NetServerManager manager)
        {
            this.manager = manager;
        }

        public override void ChannelActive(IChannelHandlerContext context)
        {
            Handle("ChannelActive", () => manager.OnChannelActive(context.Channel));
        }

        public override void ChannelInactive(IChannelHandlerContext context)
        {
            Handle("ChannelInactive", () => manager.OnChannelInactive(context.Channel));
        }

        public override void ChannelRead(IChannelHandlerContext context, object message)
        {
            Handle("ChannelRead", () => manager.OnChannelMessage(context.Channel, message));
        }

        public override void ChannelReadComplete(IChannelHandlerContext context)
        {
            Handle("ChannelReadComplete", () => manager.OnChannelReadCompleted(context.Channel));
        }

        public override void ExceptionCaught(IChannelHandlerContext context, Exception exception)
        {
            Handle("ExceptionCaught", () =>
            {
                manager.OnChannelException(context.Channel, exception);
                // The connection is closed only after the manager has been told, so the manager
                // sees the error before the close.
                context.CloseAsync();
            });
        }

        private void Handle(string methodName, Action action)
        {
            // With no manager, every callback does nothing, and on an error the channel is not
            // closed either.
            if (manager == null) return;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace.
                Logger.LogError(methodName, "Catch an exception : " + ex.Message);
            }
        }
    }
}
