/*
 * A plain string-to-object dictionary; the class adds no members.
 */
using System.Collections.Generic;

namespace BraviNo.Rest.Sdk
{
    public class UserScriptVars : Dictionary<string, object>
    {
        public UserScriptVars()
        {

        }
    }
}
