using System;
using System.Collections.Generic;
using System.Linq;

using Dependencies;

using BraviNo.Core.DataAccess;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.DataAccess;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace BraviNo.Rest.Core.Logic
{
    /// <summary>
    /// Provides functions for searching, creating, updating, and deleting the target Uri history.
    /// </summary>
    public static class UriHistoryCop
    {
        internal static UriHistoryDAO HistoryDao => UriHistoryServices.UriHistoryDao;

        /// <summary>
        /// Records a request to the address; an earlier record of the same address is replaced, so
        /// the history lists each address once at its latest use.
        /// </summary>
        public static int save(Uri uri)
        {
            foreach (var old in HistoryDao.FetchBy(d => d.Uri == uri.AbsoluteUri))
            {
                HistoryDao.Delete(old);
            }
            return HistoryDao.Insert(new UriHistoryDTO { Uri = uri.AbsoluteUri });
        }

        /// <summary>
        /// Gets the history of Uri strings that were requested, limited to the input parameter.
        /// </summary>
        /// <param name="limit">Number of records to limit the result to.</param>
        /// <returns>An enumerable of 'UriHistoryDTO' type of all target Uri requests in the system.</returns>
        public static IEnumerable<UriHistoryDTO> getTop(int limit)
        {
            // Records are sorted newest first before duplicates are dropped, so DistinctBy keeps
            // each URI's newest record. For example, with IDs 1 "a", 2 "b", 3 "a", the kept "a"
            // has ID 3, and a limit of 2 gives "a" then "b".
            return SeqModule
                .DistinctBy(FSharpFunc<UriHistoryDTO, string>.FromConverter(d => d.Uri), HistoryDao.FetchAll().OrderByDescending(d => d.ID))
                .Take(limit);
        }
    }
}
