/*
 * Event data for a disconnected peer, carrying a log text and its channel.
 */
using DotNetty.Transport.Channels;
using System;

namespace CalraNor.Services.NetServer.Eargs
{
    public class EargsChannelInActive : EventArgs
    {
        public string Message { get; set; }

        public IChannel ConnectionChannel { get; set; }
    }
}
