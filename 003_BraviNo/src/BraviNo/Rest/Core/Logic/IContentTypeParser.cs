/*
 * Read-only view of a parsed content type: its type, subtype, parameters as a string dictionary,
 * and the raw text.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace BraviNo.Rest.Core.Logic
{
    public interface IContentTypeParser
    {
        string Type { get; }
        string Subtype { get; }
        Dictionary<string, string> Parameters { get; }
        string Raw { get; }
    }
}
