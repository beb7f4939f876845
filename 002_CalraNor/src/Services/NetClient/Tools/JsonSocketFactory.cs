/*
 * Keeps one NetChannel per caller-chosen key and remembers receive handlers per key. CreateClient
 * builds a JsonContentClient only for a new key and attaches any handlers already stored for that
 * key, so handlers added before a RemoveClient are re-attached when the key is created again.
 * AddHandler both subscribes live clients and records the handler; ClearHandler only forgets the
 * records.
 */
using CalraNor.Common.Net;
using CalraNor.Services.NetClient.Eargs;
using System;
using System.Collections.Generic;

namespace CalraNor.Services.NetClient.Tools
{
    public class JsonSocketFactory
    {
        private Dictionary<string, NetChannel> clients = null;
        private Dictionary<string, List<EventHandler<EargsChannelRecv>>> jsonMessageEvents = null;
        public JsonSocketFactory()
        {
            clients = new Dictionary<string, NetChannel>();
            jsonMessageEvents = new Dictionary<string, List<EventHandler<EargsChannelRecv>>>();
        }

        public NetChannel CreateClient(string key,string ip,int port,bool connAlways,int headerSize)
        {
            // An existing key wins: the new ip, port, connAlways and headerSize are ignored.
            if (clients.ContainsKey(key))
            {
                return clients[key];
            }
            // Construction already starts the connection attempt.
            JsonContentClient client = new JsonContentClient(ip, port,connAlways,headerSize);
            if (jsonMessageEvents.ContainsKey(key))
            {
                List<EventHandler<EargsChannelRecv>> handlers = jsonMessageEvents[key];
                foreach (EventHandler<EargsChannelRecv> handler in handlers)
                {
                    client.AddRecvEvent(handler);
                }
            }
            clients.Add(key, client);
            return client;
        }
        public Dictionary<string, NetChannel> GetClients()
        {
            return clients;
        }
        public NetChannel GetClient(string key)
        {
            if (clients.ContainsKey(key))
            {
                return clients[key];
            }
            return null;
        }
        public void RemoveClient(string key)
        {
            if (clients.ContainsKey(key))
            {
                // The channel is closed before removal, and the key's stored handlers are kept for
                // a later CreateClient.
                clients[key].ShutDown();
                clients.Remove(key);
            }
        }
        public void ShutDown()
        {
            foreach (NetChannel client in clients.Values)
            {
                client.ShutDown();
            }
            // Stored handlers survive, so recreating a key re-attaches them.
            clients.Clear();
        }
        /// <summary>
        /// 向某个事件中添加handler
        /// </summary>
        private void AddJsonEventToMap(string key, EventHandler<EargsChannelRecv> handler)
        {
            // The key must exist or the indexer throws KeyNotFoundException; both callers ensure
            // that.
            NetChannel channel = clients[key];
            if (!(channel is JsonContentClient))
            {
                // Other channel types neither get the handler nor have it recorded.
                return;
            }
            (channel as JsonContentClient).AddRecvEvent(handler);

            if (!jsonMessageEvents.ContainsKey(key))
            {
                jsonMessageEvents.Add(key, new List<EventHandler<EargsChannelRecv>>());
            }
            // No duplicate check: adding the same handler twice subscribes it twice, so it runs
            // twice per message.
            jsonMessageEvents[key].Add(handler);
        }
        /// <summary>
        /// 为这个Factory工厂中的所有链接添加一个Json回调
        /// </summary>
        public void AddHandler(EventHandler<EargsChannelRecv> handler)
        {
            // Only keys present now are covered; clients created later under a new key do not
            // receive this handler.
            foreach (string key in clients.Keys)
            {
                AddJsonEventToMap(key, handler);
            }
        }
        /// <summary>
        /// 为这个Factory工厂中的指定链接添加一个Json回调
        /// </summary>
        public void AddHandler(string key,EventHandler<EargsChannelRecv> handler)
        {
            if (!clients.ContainsKey(key))
            {
                return;
            }
            AddJsonEventToMap(key, handler);
        }
        /// <summary>
        /// 消除这个Factory工厂中的所有链接存储的Json回调
        /// </summary>
        public void ClearHandler()
        {
            // Lists are emptied, but handlers already attached to live clients stay subscribed.
            foreach (string key in jsonMessageEvents.Keys)
            {
                jsonMessageEvents[key].Clear();
            }
        }
        /// <summary>
        /// 消除这个Factory工厂中的指定链接中存储的Json回调
        /// </summary>
        public void ClearHandler(string key)
        {
            if (jsonMessageEvents.ContainsKey(key))
            {
                jsonMessageEvents[key].Clear();
            }
        }
    }
}
