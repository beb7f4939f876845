/*
 * Event data for a connected channel, carrying a log message and the channel.
 */
using DotNetty.Transport.Channels;
using System;

namespace CalraNor.Services.NetClient.Eargs
{
    public class EargsChannelActive : EventArgs
    {
        public String Message { get; set; }
        public IChannel ClientChannel { get; set; }
        public EargsChannelActive() { }

    }
}
