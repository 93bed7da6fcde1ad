using System;
using System.Text;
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
        /// Indents JSON text and keeps every value exactly as written; text that is not one JSON
        /// value throws JsonReaderException.
        /// </summary>
        public string PrettyPrint(string json)
        {
            JToken.Parse(json);
            var sb = new StringBuilder();
            int depth = 0;
            char quote = '\0';
            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];
                if (quote != '\0')
                {
                    sb.Append(c);
                    if (c == '\\') sb.Append(json[++i]);
                    else if (c == quote) quote = '\0';
                }
                else if (c == '"' || c == '\'') { quote = c; sb.Append(c); }
                else if (c == '{' || c == '[')
                {
                    // An empty object or array stays on one line.
                    int next = i + 1;
                    while (char.IsWhiteSpace(json[next])) next++;
                    if (json[next] == (c == '{' ? '}' : ']')) { sb.Append(c).Append(json[next]); i = next; }
                    else NewLine(sb.Append(c), ++depth);
                }
                else if (c == '}' || c == ']') NewLine(sb, --depth).Append(c);
                else if (c == ',') NewLine(sb.Append(c), depth);
                else if (c == ':') sb.Append(": ");
                else if (!char.IsWhiteSpace(c)) sb.Append(c);
            }
            return sb.ToString();
        }

        static StringBuilder NewLine(StringBuilder sb, int depth)
        {
            return sb.Append(Environment.NewLine).Append(' ', depth * 2);
        }
    }
}
