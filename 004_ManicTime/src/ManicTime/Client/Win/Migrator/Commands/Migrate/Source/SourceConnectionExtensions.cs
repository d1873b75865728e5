using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
    /// <summary>
    /// The query helpers the reader calls on its source connection, under each name the reader
    /// files use. Values are bound through Dapper (an array parameter expands an IN list). Rows
    /// come lazily as object arrays with DBNull turned into null and each value typed by its
    /// declared SQL Server Compact column type.
    /// </summary>
    internal static class SourceConnectionExtensions
    {
        public static void OpenAndWait(this SqlCeConnection connection) => connection.Open();

        public static T ExecuteScalar<T>(this SqlCeConnection connection, string sql, object param = null) =>
            Dapper.SqlMapper.ExecuteScalar<T>(connection, sql, param);

        public static T ExecuteScalar<T>(this SqlCeConnection connection, string sql, params KeyValuePair<string, object>[] parameters) =>
            Dapper.SqlMapper.ExecuteScalar<T>(connection, sql, ToParameters(parameters));

        public static IEnumerable<object[]> ExecuteReader(this SqlCeConnection connection, string sql, object param = null)
        {
            using (var reader = Dapper.SqlMapper.ExecuteReader(connection, sql, param))
            {
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    for (var i = 0; i < row.Length; i++)
                        row[i] = ReadValue(reader, i);
                    yield return row;
                }
            }
        }

        public static IEnumerable<object[]> ReadRows(this SqlCeConnection connection, string sql) => connection.ExecuteReader(sql);

        public static IEnumerable<object[]> GetResultsList(this SqlCeConnection connection, string sql) => connection.ExecuteReader(sql);

        public static IEnumerable<object[]> ExecuteQuery(this SqlCeConnection connection, string sql, params KeyValuePair<string, object>[] parameters) =>
            connection.ExecuteReader(sql, ToParameters(parameters));

        public static IEnumerable<object[]> Query(this SqlCeConnection connection, string sql, params KeyValuePair<string, object>[] parameters) =>
            connection.ExecuteQuery(sql, parameters);

        public static IEnumerable<T> NotNull<T>(this IEnumerable<T> source) => source ?? Array.Empty<T>();

        public static T As<T>(this object value) => (T)value;

        public static T AsOrDefault<T>(this object value, T defaultValue) => value == null ? defaultValue : (T)value;

        public static string AsText(this object value) => value?.ToString();

        private static Dapper.DynamicParameters ToParameters(KeyValuePair<string, object>[] parameters)
        {
            var result = new Dapper.DynamicParameters();
            foreach (var parameter in parameters)
                result.Add(parameter.Key, parameter.Value);
            return result;
        }

        private static object ReadValue(IDataReader reader, int i)
        {
            if (reader.IsDBNull(i)) return null;
            var type = reader.GetDataTypeName(i).ToLowerInvariant();
            if (type == "int" || type == "smallint" || type == "tinyint") return reader.GetInt32(i);
            if (type == "bigint") return reader.GetInt64(i);
            if (type == "bit") return reader.GetBoolean(i);
            if (type == "datetime") return reader.GetDateTime(i);
            if (type == "float" || type == "real") return reader.GetDouble(i);
            if (type.StartsWith("image") || type.StartsWith("varbinary") || type.StartsWith("binary")) return (byte[])reader.GetValue(i);
            return reader.GetValue(i);
        }
    }
}
