using System;
using System.IO;
using BraviNo.Core.DataAccess;

namespace BraviNo.Rest.DataAccess
{
    /// <summary>
    /// Creates the main database from Schema.sql, shipped inside this assembly, when it has no
    /// tables yet.
    /// </summary>
    internal static class MainDatabase
    {
        internal static void ensure(string connectionString)
        {
            var db = new TableModel(connectionString, "sqlite_master", typeof(object));
            if (Convert.ToInt32(db.Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'")) > 0)
            {
                return;
            }
            using (var stream = typeof(MainDatabase).Assembly.GetManifestResourceStream("BraviNo.Rest.DataAccess.Schema.sql"))
            using (var reader = new StreamReader(stream))
            {
                db.Execute(reader.ReadToEnd());
            }
        }
    }
}
