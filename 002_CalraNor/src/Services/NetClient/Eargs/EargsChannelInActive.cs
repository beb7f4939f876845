/*
 * Event data for a disconnected channel, carrying a log message and the channel itself.
 */
using DotNetty.Transport.Channels;
using System;

namespace CalraNor.Services.NetClient.Eargs
{
    public class EargsChannelInActive  : EventArgs
    {
        public String Message { get; set; }
        public IChannel ClientChannel { get; set; }

        public EargsChannelInActive() { }
    }
}
