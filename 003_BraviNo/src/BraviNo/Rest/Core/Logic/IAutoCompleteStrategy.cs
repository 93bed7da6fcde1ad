/*
 * Contract for an autocomplete source: a Header string plus a Get method returning a
 * string-to-string dictionary.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using Microsoft.FSharp.Core;

namespace BraviNo.Rest.Core.Logic
{
    public interface IAutoCompleteStrategy
    {
        string Header { get; }
        Dictionary<string, string> Get();
    }
}
