/*
 * Maps plain C# row types onto SQLite tables by reflection. TableModel holds a converted
 * connection string, a table name and a row type. It builds SQL from the row type's properties,
 * converts values to and from the database, and opens a new connection for each operation. DAO<T>
 * derives the table name from T and forwards fetching, inserting, updating, deleting, table
 * creation and VACUUM to its TableModel. Table and column names are written into the SQL in
 * brackets, while values are always bound as parameters.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace BraviNo.Core.DataAccess
{
    /// <summary>
    /// DAO&lt;T&gt;.Update and Delete cast rows to this to read their key; a row type without it
    /// throws InvalidCastException there.
    /// </summary>
    public interface IDataTransferObject
    {
        int ID { get; }
    }

    /// <summary>
    /// One SQLite table seen through a row type: each public read-write property of the row type is
    /// the column of the same name, and ID is the key. SQL arguments bind to @0, @1, ...
    /// </summary>
    [Serializable]
    public class TableModel
    {
        internal string connectionString;
        internal string tableName;
        internal Type rowType;

        public TableModel(string connectionString, string tableName, Type rowType)
        {
            // Stored already converted, so every connection opened later uses the
            // Microsoft.Data.Sqlite form.
            this.connectionString = ToSqlite(connectionString);
            this.tableName = tableName;
            this.rowType = rowType;
        }

        public string TableName => tableName;

        /// <summary>
        /// Accepts the program's "Version=3,uri=file://name.db3" form as well as a Microsoft.Data.Sqlite
        /// connection string. The program's form opens the file afresh each time (no pooling), so each
        /// connection reads the current schema.
        /// </summary>
        public static string ToSqlite(string connectionString)
        {
            // Parts are split on both commas and semicolons; the first part that begins with uri=,
            // in any case, is used.
            var uri = connectionString.Split(',', ';')
                .Select(p => p.Trim())
                .FirstOrDefault(p => p.StartsWith("uri=", StringComparison.OrdinalIgnoreCase));
            if (uri == null)
            {
                return connectionString;
            }
            var file = uri.Substring(4);
            if (file.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                file = file.Substring(7);
            }
            return new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString();
        }

        /// <summary>
        /// Read-only and write-only properties are left out, so they never become columns.
        /// </summary>
        internal IEnumerable<PropertyInfo> Columns =>
            rowType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite);

        public DbConnection OpenConnection()
        {
            var conn = new SqliteConnection(connectionString);
            conn.Open();
            return conn;
        }

        internal static DbCommand CreateCommand(string sql, DbConnection conn, object[] args)
        {
            // With no connection a bare SqliteCommand is made, to be attached later, as Insert and
            // the transactional Execute do.
            var cmd = conn == null ? new SqliteCommand() : (DbCommand)conn.CreateCommand();
            cmd.CommandText = sql;
            // A null args array adds no parameters.
            for (int i = 0; i < (args?.Length ?? 0); i++)
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@" + i;
                p.Value = ToDb(args[i]);
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        internal static object ToDb(object value)
        {
            // Null is stored as SQL NULL and an enum by its name, so FromDb has to accept a name
            // as well as a number.
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is Enum)
            {
                return value.ToString();
            }
            return value;
        }

        internal static object FromDb(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
            {
                // NULL becomes the default (0, false) for a plain value type, and null for
                // nullable and reference types.
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (target.IsEnum)
            {
                // An enum is read from its stored name, or from an integer when the column holds a
                // number.
                return value is string s ? Enum.Parse(target, s) : Enum.ToObject(target, Convert.ToInt64(value));
            }
            if (target == typeof(DateTime))
            {
                // Dates stored as text are parsed with the invariant culture.
                return value is string d ? DateTime.Parse(d, CultureInfo.InvariantCulture) : Convert.ToDateTime(value);
            }
            if (target == typeof(bool) && value is string b)
            {
                // The text 1 is true; any other text is left to bool.Parse, which accepts only
                // true or false.
                return b == "1" || bool.Parse(b);
            }
            // Everything else is converted to the property's type, for example a long read from an
            // INTEGER column becomes an int.
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        public virtual int Execute(string sql, params object[] args)
        {
            using (var conn = OpenConnection())
            using (var cmd = CreateCommand(sql, conn, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the commands in one transaction and gives the rows they changed.
        /// </summary>
        public virtual int Execute(IEnumerable<DbCommand> commands)
        {
            // All commands share one connection and transaction; if one throws, Commit is never
            // reached and disposing the transaction rolls back the earlier ones.
            using (var conn = OpenConnection())
            using (var tx = conn.BeginTransaction())
            {
                var count = 0;
                foreach (var cmd in commands)
                {
                    cmd.Connection = conn;
                    cmd.Transaction = tx;
                    count += cmd.ExecuteNonQuery();
                    // Each command is disposed once it has run, so the caller's commands cannot be
                    // reused.
                    cmd.Dispose();
                }
                tx.Commit();
                return count;
            }
        }

        public virtual object Scalar(string sql, params object[] args)
        {
            using (var conn = OpenConnection())
            using (var cmd = CreateCommand(sql, conn, args))
            {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Each row as an object of the row type, its columns copied onto the properties of the same
        /// name.
        /// </summary>
        public List<object> Query(string sql, params object[] args)
        {
            // Columns match properties without regard to case; result columns with no property are
            // skipped, and properties with no column keep the value the constructor gave them.
            var columns = Columns.ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
            var rows = new List<object>();
            using (var conn = OpenConnection())
            using (var cmd = CreateCommand(sql, conn, args))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The row type needs a public parameterless constructor.
                    var row = Activator.CreateInstance(rowType);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        if (columns.TryGetValue(reader.GetName(i), out var p))
                        {
                            p.SetValue(row, FromDb(reader.GetValue(i), p.PropertyType));
                        }
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>
        /// An INSERT of every column but ID, with no connection yet.
        /// </summary>
        public DbCommand CreateInsertCommand(object o)
        {
            // A property named exactly ID is skipped so that SQLite assigns it; with Name and Age
            // this builds INSERT INTO [t] ([Name], [Age]) VALUES (@0, @1).
            var columns = Columns.Where(p => p.Name != "ID").ToList();
            var sql = string.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", tableName,
                string.Join(", ", columns.Select(p => "[" + p.Name + "]")),
                string.Join(", ", columns.Select((p, i) => "@" + i)));
            return CreateCommand(sql, null, columns.Select(p => p.GetValue(o)).ToArray());
        }

        /// <summary>
        /// Inserts the row and gives its new ID, which is also set on the row.
        /// </summary>
        public virtual int Insert(object o)
        {
            // The id is read on the same connection, since last_insert_rowid is kept per
            // connection.
            using (var conn = OpenConnection())
            using (var cmd = CreateInsertCommand(o))
            {
                cmd.Connection = conn;
                cmd.ExecuteNonQuery();
                // The insert command is reused for this query, with its parameters cleared.
                cmd.CommandText = "SELECT last_insert_rowid()";
                cmd.Parameters.Clear();
                var id = Convert.ToInt32(cmd.ExecuteScalar());
                // The new id is written back only when the row type has an int property named ID.
                Columns.FirstOrDefault(p => p.Name == "ID" && p.PropertyType == typeof(int))?.SetValue(o, id);
                return id;
            }
        }

        public virtual int Update(object o, int id)
        {
            var columns = Columns.Where(p => p.Name != "ID").ToList();
            // The key comes after the other columns: with Name and Age this is UPDATE [t] SET
            // [Name] = @0, [Age] = @1 WHERE [ID] = @2, and id is appended last to match.
            var sql = string.Format("UPDATE [{0}] SET {1} WHERE [ID] = @{2}", tableName,
                string.Join(", ", columns.Select((p, i) => "[" + p.Name + "] = @" + i)), columns.Count);
            return Execute(sql, columns.Select(p => p.GetValue(o)).Concat(new object[] { id }).ToArray());
        }

        public virtual int Delete(int id)
        {
            return Execute(string.Format("DELETE FROM [{0}] WHERE [ID] = @0", tableName), id);
        }

        /// <summary>
        /// CREATE TABLE IF NOT EXISTS with ID as the key and a column for each other property.
        /// </summary>
        public int CreateTable()
        {
            var columns = Columns.Where(p => p.Name != "ID").Select(p =>
            {
                var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                // int, long and bool map to INTEGER, DateTime to TIMESTAMP, double to REAL and any
                // other type to VARCHAR, nullable forms included.
                var sqlType = t == typeof(int) || t == typeof(long) || t == typeof(bool) ? "INTEGER"
                    : t == typeof(DateTime) ? "TIMESTAMP" : t == typeof(double) ? "REAL" : "VARCHAR";
                return string.Format("[{0}] {1}", p.Name, sqlType);
            });
            // An existing table is left unchanged, so a property added later gets no column here.
            return Execute(string.Format("CREATE TABLE IF NOT EXISTS [{0}] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, {1})",
                tableName, string.Join(", ", columns)));
        }
    }

    /// <summary>
    /// Data access for the table of one DTO type. The table is named after the type without its
    /// "DTO" suffix unless TableName says otherwise.
    /// </summary>
    [Serializable]
    public class DAO<T> where T : class, new()
    {
        public DAO(string connectionString)
        {
            ConnectionString = connectionString;
            // TableName is read here for the table model and again by each FetchAll, while Insert,
            // Update and Delete use the name stored now.
            Table = new TableModel(connectionString, TableName, typeof(T));
        }

        public string ConnectionString { get; }

        public TableModel Table { get; set; }

        /// <summary>
        /// OrderDTO gives the table name Order; a name that does not end in DTO, matched
        /// case-sensitively, is used whole.
        /// </summary>
        public virtual string TableName =>
            typeof(T).Name.EndsWith("DTO") ? typeof(T).Name.Substring(0, typeof(T).Name.Length - 3) : typeof(T).Name;

        public IEnumerable<T> FetchAll()
        {
            // Rows are returned in ID order.
            return Table.Query(string.Format("SELECT * FROM [{0}] ORDER BY [ID]", TableName)).Cast<T>().ToList();
        }

        public IEnumerable<T> FetchBy(Func<T, bool> filter)
        {
            // Every row is read first and the filter then runs in memory.
            return FetchAll().Where(filter).ToList();
        }

        public virtual int Insert(T t)
        {
            return Table.Insert(t);
        }

        public virtual int Update(T t)
        {
            return Table.Update(t, ((IDataTransferObject)t).ID);
        }

        public int Delete(T t)
        {
            return Table.Delete(((IDataTransferObject)t).ID);
        }

        public int DeleteByID(int id)
        {
            return Table.Delete(id);
        }

        public int CreateTable()
        {
            return Table.CreateTable();
        }

        public int CompressDB()
        {
            // VACUUM rebuilds the whole database file, not only this table.
            return Table.Execute("VACUUM");
        }
    }
}
