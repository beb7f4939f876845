/*
 * A lazily created singleton of JSON helpers. Its field readers return a fallback ("none" or null)
 * and log instead of throwing, and its senders push a JSON string through the clients of a
 * JsonSocketFactory.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalraNor.Common;
using CalraNor.Common.Log;
using CalraNor.Common.Net;
using System.Collections.Generic;

namespace CalraNor.Services.NetClient.Tools
{
    public class JsonContentTools
    {
        // 单例模式
        private static JsonContentTools instance = null;
        public static JsonContentTools Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new JsonContentTools();
                }
                return instance;
            }
        }
        private JsonContentTools() { }

        /// <summary>
        /// 获取响应内容
        /// </summary>
        public string GetElement(string elementName, JObject jsonObj)
        {
            // A missing key or a null jsonObj gives "none". Otherwise token.ToString() returns a
            // string value's raw text, so {"a":"x"} gives x, while an object or array comes back
            // as indented JSON.
            string value = "none";
            try
            {
                JToken token = jsonObj[elementName];
                if (token != null)
                {
                    value = token.ToString();
                }
            }
            catch (System.Exception ee)
            {
                Logger.LogError("JsonHandleTools.GetElement", "Catch an exception:" + ee.Message);
            }
            return value;
        }
        /// <summary>
        /// 获取响应的数据中的Json数组内容
        /// </summary>
        public JArray GetArrayElement(string elementName, JObject jsonObj)
        {
            JArray ret = null;
            try
            {
                // The token is written out and parsed again. A missing key throws on ToString and
                // a non-array value fails the parse, and both yield null.
                string content = jsonObj[elementName].ToString();
                ret = (JArray)JArray.Parse(content);
            }
            catch (System.Exception ee)
            {
                Logger.LogError("JsonHandleTools.GetArrayElement", "Catch an exception:" + ee.Message);
                ret = null;
            }
            return ret;

        }
        /// <summary>
        /// 获取响应的数据中的Json对象内容
        /// </summary>
        public JObject GetObjectElement(string elementName, JObject jsonObj)
        {
            JObject ret = null;
            try
            {
                // Same round trip as GetArrayElement, returning null for a missing key or a value
                // that is not an object.
                string content = jsonObj[elementName].ToString();
                ret = (JObject)JObject.Parse(content);
            }
            catch (System.Exception ee)
            {
                Logger.LogError("JsonHandleTools.GetObjectElement", "Catch an exception:" + ee.Message);
                ret = null;
            }
            return ret;
        }

       
        /// <summary>
        /// 发送Json数据
        /// </summary>
        public void SendMessage(JsonSocketFactory factory,string message)
        {
            Dictionary<string, NetChannel> _socketDict = factory.GetClients();
            // Every registered client gets the message; a disconnected JsonContentClient logs an
            // error and sends nothing.
            foreach (NetChannel channel in _socketDict.Values)
            {
                channel.SendJsonContent(message);
            }
        }
        /// <summary>
        /// 发送Json数据
        /// </summary>
        public void SendMessage(JsonSocketFactory factory,string key,string message)
        {
            // An unknown key sends nothing and reports nothing.
            NetChannel channel= factory.GetClient(key);
            if (channel == null)
            {
                return;
            }
            channel.SendJsonContent(message);
        }
    }
}
