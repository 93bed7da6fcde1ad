/*
 * Stores and queries text snippets grouped by a type string, such as `scriptType`, through the
 * shared DAO in `SnippetDaoHolder`. Reads filter the DAO's results by exact, case-sensitive type.
 * `upsert` identifies a snippet by name within its type.
 */
using BraviNo.Rest.DataAccess;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Dependencies;

namespace BraviNo.Rest.Core.Logic
{
    public static class SnippetCop
    {
        internal static SnippetDAO SnippetDao { get { return SnippetDaoHolder.SnippetDao; } }

        /// <summary>
        /// The snippet type of pre-request scripts.
        /// </summary>
        public static readonly string scriptType = "script";

        public static int insert(SnippetDTO dto)
        {
            return SnippetDao.Insert(dto);
        }

        public static IEnumerable<SnippetDTO> getAll(string snipType)
        {
            return SnippetDao.FetchAll().Where(s => string.Equals(s.SnippetType, snipType));
        }
        public static SnippetDTO getOne(string snipType, string snipID)
        {
            // Blank ids are rejected before querying. A valid id with no match returns null.
            if (string.IsNullOrWhiteSpace(snipID))
            {
                throw new Exception("snipID is invalid");
            }
            return SnippetDao.FetchBy(f => string.Equals(f.Name, snipID) && string.Equals(f.SnippetType, snipType)).FirstOrDefault();
        }
        public static void clear(string snipType)
        {
            var filtered = getAll(snipType).Where(l => string.Equals(l.SnippetType, snipType));
            // The matches are copied into a list before any deletion, so rows are not deleted
            // while the DAO's results are still being read.
            filtered.ToList().ForEach(l => SnippetDao.Delete(l));
        }
        /// <summary>
        /// If a snippet with this name exists in the type, only the first match's `Snippet` text is
        /// replaced and the other fields of `dto` are ignored. Otherwise `dto` is inserted
        /// unchanged, and its own `SnippetType` is stored, not `snipType`. Returns the DAO's
        /// result.
        /// </summary>
        public static int upsert(string snipType, SnippetDTO dto)
        {
            IEnumerable<SnippetDTO> filtered = getAll(snipType).Where(s => string.Equals(s.Name, dto.Name));
            // `Count` and `FirstOrDefault` each enumerate the query, so `getAll` is evaluated
            // twice.
            if (filtered.Count() >= 1)
            {
                SnippetDTO last = filtered.FirstOrDefault();
                last.Snippet = dto.Snippet;
                return SnippetDao.Update(last);
            }
            else
            {
                return SnippetDao.Insert(dto);
            }
        }
    }
}
