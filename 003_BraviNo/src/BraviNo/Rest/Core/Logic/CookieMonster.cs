/*
 * Reads and writes stored cookies through one shared DAO built from the configured connection
 * string, treating URL, name and path together as a cookie's identity. getCookie and upsertCookie
 * match on that exact triple, while deleteCookiesOf first reduces its argument to a base URL and
 * removes rows whose stored URL equals it. upsertCookie2 forwards to upsertCookie with the flag
 * always present.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using BraviNo.Core.DataAccess;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Core.Config;
using BraviNo.Core.Extensions;

namespace BraviNo.Rest.Core.Logic
{
    public static class CookieMonster
    {
        internal static BraviNo.Rest.DataAccess.CookieDAO cookieDao = new BraviNo.Rest.DataAccess.CookieDAO(AppConfig.connectionString);

        public static CookieDTO getCookie(string url, string name, string path)
        {
            return cookieDao.FetchBy(d =>
                string.Equals(d.Name, name) &&
                string.Equals(d.Path, path) &&
                string.Equals(d.Url, url)).FirstOrDefault();
        }

        public static int upsertCookie(string url, string name, string path, string cookie, FSharpOption<bool> includeInRequest)
        {
            // Used only when inserting: with no option, a new cookie is stored with
            // IncludeInRequest false.
            var fIncludeInRequest = includeInRequest != null ? includeInRequest.Value : false;
            var matches = cookieDao.FetchBy(d =>
                string.Equals(d.Name, name) &&
                string.Equals(d.Path, path) &&
                string.Equals(d.Url, url));

            if (matches.Count() == 0)
            {
                return cookieDao.Insert(new CookieDTO
                {
                    Name = name,
                    Path = path,
                    Cookie = cookie,
                    Url = url,
                    IncludeInRequest = fIncludeInRequest
                });
            }
            else
            {
                // If several rows share the triple, only the first is updated and the others stay
                // as they are.
                var ent = matches.First();
                ent.Cookie = cookie;
                ent.IncludeInRequest = includeInRequest != null ? includeInRequest.Value : ent.IncludeInRequest;
                return cookieDao.Update(ent);
            }
        }

        public static CookieDTO[] getCurrentCookies()
        {
            return cookieDao.FetchAll().ToArray();
        }

        public static int upsertCookie2(string url, string name, string path, string cookie, bool includeInRequest)
        {
            return upsertCookie(url, name, path, cookie, FSharpOption<bool>.Some(includeInRequest));
        }

        public static void deleteCookiesOf(string url)
        {
            // Rows match only if their stored URL equals this base URL, and a string the Uri
            // constructor cannot parse throws before anything is deleted.
            var baseUrl = new Uri(url).GetBaseUrl();
            foreach (var stored in cookieDao.FetchBy(d => string.Equals(d.Url, baseUrl)))
            {
                cookieDao.DeleteByID(stored.ID);
            }
        }
    }
}
