/*
 * Defines small serializable types: the authentication modes, a timestamped value point, and an
 * x/y point. It also defines a user account whose credentials are set once in the constructor and
 * read through get-only properties.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.FSharp.Core;

namespace BraviNo.Rest.Core
{
    [Serializable]
    public enum AuthMode
    {
        /// <summary>
        /// Names matter: ClientAuthModeCop stores these modes as strings via ToString and matches
        /// them back by exact name.
        /// </summary>
        Anonymous,
        Basic,
        Windows
    }
    [Serializable]
    public class DatePoint
    {
        internal DateTime Timestamp;
        internal double value;
    }
    [Serializable]
    public class XyPoint
    {
        internal double xValue;
        internal double yValue;
    }
}

namespace BraviNo.Rest.Core.Config
{
    [Serializable]
    public class UserAccount
    {
        internal String user;
        internal String password;
        internal String domain;

        public UserAccount(string user, string password, string domain)
        {
            this.user = user;
            this.password = password;
            this.domain = domain;
        }

        public string Username { get { return this.user; } }
        public string Password { get { return this.password; } }
        public string Domain { get { return this.domain; } }
    }
}
