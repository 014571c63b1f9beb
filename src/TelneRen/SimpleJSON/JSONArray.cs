using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelneRen.SimpleJSON
{
    /// <summary>
    /// A JSON array of objects; Json.NET's JArray does the work.
    /// </summary>
    public class JSONArray
    {
        private readonly JArray token = new JArray();

        public void Add(JSONObject item)
        {
            token.Add(item.token);
        }

        public override string ToString()
        {
            return token.ToString(Formatting.None);
        }
    }
}
