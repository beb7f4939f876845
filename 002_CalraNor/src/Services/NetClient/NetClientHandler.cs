/*
 * Forwards each DotNetty channel event (activation, deactivation, inbound message, end of a read
 * batch and exceptions) to a NetClientManager, passing along the channel. Every override does
 * nothing when no manager was given. Every override catches any exception thrown by the manager
 * and logs it, so the exception does not propagate back into the pipeline. Inbound messages go
 * only to the manager and are not passed further down the pipeline.
 */
using System;
using DotNetty.Buffers;
using DotNetty.Transport.Channels;
using CalraNor.Common.Log;
using System.Reflection;

namespace CalraNor.Services.NetClient
{
    internal class NetClientHandler : ChannelHandlerAdapter
    {
        /// <summary>
        /// Set once by the constructor; a null value turns every event into a no-op.
        /// </summary>
        NetClientManager manager;

        public NetClientHandler(NetClientManager manager)
        {
            this.manager = manager;
        }

        public override void ChannelActive(IChannelHandlerContext context)
        {
            try
            {
                if (manager == null) return;
                var channel = context.Channel;
                manager.OnChannelActive(channel);
            }
            catch (Exception ex)
            {
                // Reflection gives the name of the running override, for example "ChannelRead", so
                // each log entry names the event that failed.
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                string errMsg = "Catch an exception : " + ex.Message;
                Logger.LogError(methodName, errMsg);
            }
        }
        public override void ChannelInactive(IChannelHandlerContext context)
        {
            try
            {
                if (manager == null) return;
                var channel = context.Channel;
                manager.OnChannelInactive(channel);
            }
            catch (Exception ex)
            {
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                string errMsg = "Catch an exception : " + ex.Message;
                Logger.LogError(methodName, errMsg);
            }
        }

        public override void ChannelRead(IChannelHandlerContext context, object message)
        {
            try
            {
                if (manager == null) return;
                var channel = context.Channel;
                manager.OnChannelMessage(channel, message);
            }
            catch (Exception ex)
            {
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                string errMsg = "Catch an exception : " + ex.Message;
                Logger.LogError(methodName, errMsg);
            }
        }
        public override void ChannelReadComplete(IChannelHandlerContext context)
        {
            try
            {
                if (manager == null) return;
                var channel = context.Channel;
                manager.OnChannelReadCompleted(channel);
            }
            catch (Exception ex)
            {
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                string errMsg = "Catch an exception : " + ex.Message;
                Logger.LogError(methodName, errMsg);
            }
        }
        public override void ExceptionCaught(IChannelHandlerContext context, Exception exception)
        {
            try
            {
                if (manager == null) return;
                var channel = context.Channel;
                manager.OnChannelException(channel, exception);
                // The channel is closed only after the manager has seen the exception. CloseAsync
                // is not awaited, so a failure during close never reaches this catch.
                context.CloseAsync();
            }
            catch (Exception ex)
            {
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                string errMsg = "Catch an exception : " + ex.Message;
                Logger.LogError(methodName, errMsg);
            }
        }
    }
}
