// Stand-in for ServiceStack.OrmLite over SQLite (not served by NuGet), written from its callers: the user
// store opens connections from IDbConnectionFactory and reads/deletes UserAuth rows with Select/Delete.
// Hands on to Microsoft.Data.Sqlite; one table per type, one column per public property, values as parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Data.Sqlite;
using ServiceStack.Data;
using ServiceStack.Text;

namespace ServiceStack.Data
{
    public interface IDbConnectionFactory
    {
        IDbConnection OpenDbConnection();
        IDbConnection CreateDbConnection();
    }
}

namespace ServiceStack.OrmLite
{
    public interface IOrmLiteDialectProvider
    {
        IDbConnection CreateConnection(string connectionString);
    }

    public class SqliteOrmLiteDialectProvider : IOrmLiteDialectProvider
    {
        public static SqliteOrmLiteDialectProvider Instance = new SqliteOrmLiteDialectProvider();

        /// <summary>Takes a plain file path or ":memory:" as well as a full connection string.</summary>
        public IDbConnection CreateConnection(string connectionString)
        {
            if (!connectionString.Contains('='))
                connectionString = new SqliteConnectionStringBuilder { DataSource = connectionString }.ToString();
            return new SqliteConnection(connectionString);
        }
    }

    public static class SqliteDialect
    {
        public static IOrmLiteDialectProvider Provider => SqliteOrmLiteDialectProvider.Instance;
    }

    public class OrmLiteConnectionFactory : IDbConnectionFactory
    {
        public OrmLiteConnectionFactory(string connectionString, IOrmLiteDialectProvider dialectProvider)
        {
            ConnectionString = connectionString;
            DialectProvider = dialectProvider;
        }

        public string ConnectionString { get; set; }
        public IOrmLiteDialectProvider DialectProvider { get; set; }

        public IDbConnection CreateDbConnection() => DialectProvider.CreateConnection(ConnectionString);

        public IDbConnection OpenDbConnection()
        {
            var connection = CreateDbConnection();
            connection.Open();
            return connection;
        }
    }

    public static class OrmLiteExtensions
    {
        private const string IdName = "Id";

        private static PropertyInfo[] Columns(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();

        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// Any int or long property named Id counts as auto-increment, with no attribute needed.
        /// OrmLite needs [AutoIncrement] for that and otherwise inserts the Id value as given.
        /// </summary>
        private static bool IsAutoIncrement(PropertyInfo p) =>
            p.Name == IdName && (p.PropertyType == typeof(int) || p.PropertyType == typeof(long));

        private static string SqlType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum || type == typeof(bool) || type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte))
                return "INTEGER";
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
                return "REAL";
            return "TEXT";
        }

        private static object ToDb(object value, Type type)
        {
            if (value == null) return DBNull.Value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum) return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return (bool)value ? 1L : 0L;
            if (type == typeof(DateTime)) return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            if (SqlType(type) != "TEXT" || type == typeof(string)) return value;
            return JsonSerializer.SerializeToString(value, type);
        }

        private static object FromDb(object value, Type type)
        {
            if (value == null || value is DBNull) return null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(DateTime)) return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (SqlType(type) != "TEXT") return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            return JsonSerializer.DeserializeFromString((string)value, type);
        }

        private static IDbCommand Command(IDbConnection db, string sql, params (string Name, object Value)[] parameters)
        {
            var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            foreach (var (name, value) in parameters)
            {
                var p = cmd.CreateParameter();
                p.ParameterName = name;
                p.Value = value ?? DBNull.Value;
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        public static void CreateTableIfNotExists<T>(this IDbConnection db)
        {
            var columns = Columns(typeof(T)).Select(p => Quote(p.Name) + " " + SqlType(p.PropertyType)
                + (IsAutoIncrement(p) ? " PRIMARY KEY AUTOINCREMENT" : p.Name == IdName ? " PRIMARY KEY" : ""));
            using var cmd = Command(db, $"CREATE TABLE IF NOT EXISTS {Quote(typeof(T).Name)} ({string.Join(", ", columns)})");
            cmd.ExecuteNonQuery();
        }

        public static List<T> Select<T>(this IDbConnection db) where T : new()
        {
            var columns = Columns(typeof(T));
            var rows = new List<T>();
            using var cmd = Command(db, $"SELECT {string.Join(", ", columns.Select(p => Quote(p.Name)))} FROM {Quote(typeof(T).Name)}");
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var row = new T();
                for (int i = 0; i < columns.Length; i++)
                    columns[i].SetValue(row, FromDb(reader.GetValue(i), columns[i].PropertyType));
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// Every row of the table is read and the predicate runs in memory. OrmLite turns the
        /// expression into a SQL WHERE clause and reads only the matching rows.
        /// </summary>
        public static List<T> Select<T>(this IDbConnection db, Expression<Func<T, bool>> predicate) where T : new() =>
            db.Select<T>().Where(predicate.Compile()).ToList();

        public static T SingleById<T>(this IDbConnection db, object id) where T : new()
        {
            var idProperty = typeof(T).GetProperty(IdName);
            // This scans the whole table and compares the Id with the given id as invariant
            // strings, so an id of 5 and one of "5" find the same row. OrmLite queries by Id in
            // SQL.
            return db.Select<T>().FirstOrDefault(row => Equals(Convert.ToString(idProperty.GetValue(row), CultureInfo.InvariantCulture),
                                                                 Convert.ToString(id, CultureInfo.InvariantCulture)));
        }

        /// <summary>Inserts the row; an auto-increment Id is read back into the object and returned.</summary>
        public static long Insert<T>(this IDbConnection db, T obj)
        {
            var columns = Columns(typeof(T)).Where(p => !IsAutoIncrement(p)).ToArray();
            var sql = $"INSERT INTO {Quote(typeof(T).Name)} ({string.Join(", ", columns.Select(p => Quote(p.Name)))}) " +
                      $"VALUES ({string.Join(", ", columns.Select((p, i) => "@p" + i))})";
            using (var cmd = Command(db, sql, columns.Select((p, i) => ("@p" + i, ToDb(p.GetValue(obj), p.PropertyType))).ToArray()))
                cmd.ExecuteNonQuery();
            using var idCmd = Command(db, "SELECT last_insert_rowid()");
            var id = Convert.ToInt64(idCmd.ExecuteScalar(), CultureInfo.InvariantCulture);
            var idProperty = typeof(T).GetProperty(IdName);
            if (idProperty != null && IsAutoIncrement(idProperty))
                idProperty.SetValue(obj, Convert.ChangeType(id, idProperty.PropertyType, CultureInfo.InvariantCulture));
            return id;
        }

        public static int Update<T>(this IDbConnection db, T obj)
        {
            var idProperty = typeof(T).GetProperty(IdName);
            var columns = Columns(typeof(T)).Where(p => p.Name != IdName).ToArray();
            var sql = $"UPDATE {Quote(typeof(T).Name)} SET {string.Join(", ", columns.Select((p, i) => Quote(p.Name) + " = @p" + i))} WHERE {Quote(IdName)} = @id";
            var parameters = columns.Select((p, i) => ("@p" + i, ToDb(p.GetValue(obj), p.PropertyType)))
                                    .Append(("@id", ToDb(idProperty.GetValue(obj), idProperty.PropertyType))).ToArray();
            using var cmd = Command(db, sql, parameters);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>Deletes the row with the object's Id.</summary>
        public static int Delete<T>(this IDbConnection db, T obj)
        {
            var idProperty = typeof(T).GetProperty(IdName);
            using var cmd = Command(db, $"DELETE FROM {Quote(typeof(T).Name)} WHERE {Quote(IdName)} = @id",
                                    ("@id", ToDb(idProperty.GetValue(obj), idProperty.PropertyType)));
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The matching rows are selected in memory and then deleted one statement per row by their
        /// Id, with the affected counts summed. OrmLite sends a single DELETE with a WHERE clause.
        /// </summary>
        public static int Delete<T>(this IDbConnection db, Expression<Func<T, bool>> predicate) where T : new() =>
            db.Select(predicate).Sum(row => db.Delete(row));
    }
}
