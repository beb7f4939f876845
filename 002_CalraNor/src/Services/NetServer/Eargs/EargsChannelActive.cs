/*
 * Event data for a newly connected peer, carrying a log text and its channel.
 */
using DotNetty.Transport.Channels;
using System;

namespace CalraNor.Services.NetServer.Eargs
{
    public class EargsChannelActive :EventArgs
    {
        public string Message { get; set; }

        public IChannel ConnectionChannel { get; set; }
    }
}
