/*
 * Converts any object to type T by a JSON round trip with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using CalraNor.Common.Bean;

namespace CalraNor.Common.Utils
{
    class JsonUtil
    {
        public static T CovertDataByObejct<T>(object data)
        {
            if (data == null)
            {
                return default(T);
            }
            else if (data is string)
            {
                // A string is parsed as JSON text rather than serialized, so text holding a JSON
                // object becomes that object instead of a quoted string.
                return CovertDataByString<T>(data.ToString());
            }
            else
            {
                string json = JsonConvert.SerializeObject(data);
                return CovertDataByString<T>(json);
            }
        }
        private static T CovertDataByString<T>(string json)
        {
            if (Util.IsNull(json))
            {
                // When Util.IsNull accepts the text, default(T) is returned without parsing.
                return default(T);
            }
            else
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
        }
    }
}
