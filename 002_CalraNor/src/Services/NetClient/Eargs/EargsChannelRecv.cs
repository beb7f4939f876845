/*
 * Event data for received bytes: a log message, the copied payload and the source channel.
 */
using DotNetty.Transport.Channels;
using System;

namespace CalraNor.Services.NetClient.Eargs
{
    public class EargsChannelRecv : EventArgs
    {
        public String Message { get; set; }
        public Byte[] Content { get; set; }
        public IChannel ClientChannel { get; set; }

        public EargsChannelRecv() { }


    }
}
