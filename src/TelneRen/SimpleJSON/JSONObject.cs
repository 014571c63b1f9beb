using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelneRen.SimpleJSON
{
    /// <summary>
    /// A JSON object whose values are set by key; Json.NET's JObject does the work.
    /// </summary>
    public class JSONObject
    {
        internal readonly JObject token = new JObject();

        public JToken this[string key]
        {
            get { return token[key]; }
            set { token[key] = value; }
        }

        public override string ToString()
        {
            return token.ToString(Formatting.None);
        }
    }
}
