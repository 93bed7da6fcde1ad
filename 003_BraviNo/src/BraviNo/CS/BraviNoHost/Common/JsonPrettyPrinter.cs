using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraviNo.CS.BraviNoHost.Common
{
    /// <summary>
    /// The formatting choice handed to JsonPrettyPrinter; indented output is the only one.
    /// </summary>
    public class JsonPPStrategyContext
    {
    }

    public class JsonPrettyPrinter
    {
        readonly JsonPPStrategyContext context;

        public JsonPrettyPrinter(JsonPPStrategyContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Indents JSON text; text that is not JSON throws JsonReaderException.
        /// </summary>
        public string PrettyPrint(string json)
        {
            return JToken.Parse(json).ToString(Formatting.Indented);
        }
    }
}
