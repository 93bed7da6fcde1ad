/*
 * Reads per-target request settings through RequestSettingsCop, turns them into typed values with
 * fixed defaults, and supplies predicates that pick cookies, Windows and basic credentials, and
 * client certificates. The predicates subclass FSharpFunc so they can be passed as F# function
 * values, and each keeps the value it compares against in a field.
 */
using System;
using Microsoft.FSharp.Core;
using BraviNo.Core.Extensions;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;

namespace Dependencies
{
    internal static class RequestSettingResolver
    {
        internal static int GetTimeout(string appliesTo)
        {
            RequestSetupDTO setting = RequestSettingsCop.getSetting("Timeout", appliesTo);
            if (setting == null)
            {
                return 0;
            }
            int ret = 0;
            // No Timeout setting gives 0, and so does text that TryParse rejects, such as "abc",
            // because TryParse leaves ret at 0 on failure.
            int.TryParse(setting.ItemValue, out ret);
            return ret;
        }

        internal static bool GetFollowRedirects(string appliesTo)
        {
            RequestSetupDTO setting = RequestSettingsCop.getSetting("FollowRedirects", appliesTo);
            if (setting == null)
            {
                return true;
            }
            // Without a setting, redirects are followed. Otherwise Convert.ToBoolean accepts
            // "true" or "false" in any letter case and throws FormatException on other text such
            // as "1" or "yes".
            return Convert.ToBoolean(setting.ItemValue);
        }

        internal static int? GetMaxRedirects(string appliesTo)
        {
            // Null means no setting or a blank one (the client's own limit); any other unparsable
            // value gives zero.
            RequestSetupDTO setting = RequestSettingsCop.getSetting("MaxRedirects", appliesTo);
            if (setting == null || string.IsNullOrWhiteSpace(setting.ItemValue))
            {
                return null;
            }
            int ret = 0;
            // "12" gives 12, while "99999999999" overflows Int32 and also ends as 0.
            int.TryParse(setting.ItemValue, out ret);
            return new int?(ret);
        }

        internal sealed class CookieBaseUrlFilter : FSharpFunc<CookieDTO, bool>
        {
            public ClientConfig config;

            public override bool Invoke(CookieDTO c2)
            {
                // A cookie passes only when it is flagged for inclusion and its Url equals, by
                // ordinal comparison, the base URL of config.targetUrl. The Uri is rebuilt on
                // every call, so a targetUrl that is not an absolute URI makes each call throw.
                return c2.IncludeInRequest && c2.Url == new Uri(config.targetUrl).GetBaseUrl();
            }
        }

        internal sealed class WindowsAuthUriFilter : FSharpFunc<WindowsAuthDTO, bool>
        {
            public Uri uri;

            internal WindowsAuthUriFilter(Uri uri)
            {
                this.uri = uri;
            }

            public override bool Invoke(WindowsAuthDTO d)
            {
                return d.Scope == uri.Host + ":" + uri.Port.ToString();
            }
        }

        internal sealed class WindowsAuthDefaultFilter : FSharpFunc<WindowsAuthDTO, bool>
        {
            internal WindowsAuthDefaultFilter()
            {
            }

            public override bool Invoke(WindowsAuthDTO t)
            {
                return t.UseAsDefault;
            }
        }

        internal sealed class WindowsAuthAppliesToFilter : FSharpFunc<WindowsAuthDTO, bool>
        {
            public string appliesTo;

            internal WindowsAuthAppliesToFilter(string appliesTo)
            {
                this.appliesTo = appliesTo;
            }

            public override bool Invoke(WindowsAuthDTO t)
            {
                // The match is exact and case-sensitive.
                return t.AppliesTo == appliesTo;
            }
        }

        internal sealed class BasicAuthUriFilter : FSharpFunc<BasicAuthDTO, bool>
        {
            public Uri uri;

            internal BasicAuthUriFilter(Uri uri)
            {
                this.uri = uri;
            }

            public override bool Invoke(BasicAuthDTO d)
            {
                // Uses the same host:port rule as the Windows filter.
                return d.Scope == uri.Host + ":" + uri.Port.ToString();
            }
        }

        internal sealed class BasicAuthDefaultFilter : FSharpFunc<BasicAuthDTO, bool>
        {
            internal BasicAuthDefaultFilter()
            {
            }

            public override bool Invoke(BasicAuthDTO t)
            {
                return t.UseAsDefault;
            }
        }

        internal sealed class BasicAuthAppliesToFilter : FSharpFunc<BasicAuthDTO, bool>
        {
            public string appliesTo;

            internal BasicAuthAppliesToFilter(string appliesTo)
            {
                this.appliesTo = appliesTo;
            }

            public override bool Invoke(BasicAuthDTO t)
            {
                return t.AppliesTo == appliesTo;
            }
        }

        internal sealed class X509CertAppliesToFilter : FSharpFunc<X509CertDTO, bool>
        {
            public string appliesTo;

            internal X509CertAppliesToFilter(string appliesTo)
            {
                this.appliesTo = appliesTo;
            }

            public override bool Invoke(X509CertDTO d)
            {
                // A certificate qualifies only when it is marked as default and its AppliesTo is
                // the target or the literal "Global". A non-default certificate is never picked,
                // even on an exact match.
                return d.UseAsDefault && (d.AppliesTo == appliesTo || d.AppliesTo == "Global");
            }
        }
    }
}
