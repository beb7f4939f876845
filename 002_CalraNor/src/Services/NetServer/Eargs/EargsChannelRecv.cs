/*
 * Event data for received bytes, carrying a log text, the raw content and the sending channel.
 */
using DotNetty.Transport.Channels;
using System;

namespace CalraNor.Services.NetServer.Eargs
{
    public class EargsChannelRecv : EventArgs
    {
        public string Message { get; set; }

        public byte[] Content { get; set; }

        public IChannel ConnectionChannel { get; set; }
    }
}
