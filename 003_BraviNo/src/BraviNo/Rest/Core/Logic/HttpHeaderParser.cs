/*
 * Parses raw header text into a name-to-value dictionary, with one entry for each line that holds
 * a colon after a non-blank token. A repeated name keeps its first value, and each later duplicate
 * posts an error message box on the RestBus.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.Core.Logic
{
    public static class HttpHeaderParser
    {
        public static Dictionary<string, string> parse(string all)
        {
            List<Match> matches = Regex.Matches(all, "\\S+\\s*:.+$", RegexOptions.Multiline).Cast<Match>().ToList();
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (Match match in matches)
            {
                // Splitting only at the first colon keeps colons inside values, so "Host: a:80"
                // gives the name "Host" and the value " a:80" with its leading space kept.
                string[] parts = match.Value.Split(new char[1] { ':' }, 2);
                string name = parts[0].Trim();
                // Names compare case-sensitively, so "Host" and "host" both stay.
                if (dictionary.ContainsKey(name))
                {
                    MessageBoxMessage message = new MessageBoxMessage("HttpheaderParser");
                    message.Level = Level.Error;
                    message.Message = $"Duplicate {name} HTTP header detected!  Chosen value is \"{dictionary[name].Trim()}\"";
                    RestBus.send<MessageBoxMessage>(message);
                }
                else
                {
                    dictionary.Add(name, parts[1]);
                }
            }
            return dictionary;
        }
    }
}
