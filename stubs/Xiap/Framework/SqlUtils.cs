// Stand-in for the platform's SQL helper. The platform's database (SQL Server) cannot be had
// here: the project's given T-SQL runs unchanged on SQLite (Mono.Data.Sqlite). The connection
// string names the SQLite file; every schema the SQL names is the same file attached under that
// name, and Sql/Schema.sql creates the tables. A stored procedure is Sql/<schema>.<name>.sql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Xiap.Framework.Caching;

namespace Xiap.Framework.Utils
{
    public static class SqlUtils
    {
        private static readonly string[] Schemas = { "Uw", "Claims", "Code", "GL", "Acc", "Stats", "Common", "Metadata", "Accounts" };

        public static SqlParameter CreateSqlParameter(string name, SqlDbType type, object value)
        {
            return new SqlParameter(name, type) { Value = value ?? DBNull.Value };
        }

        /// <summary>Runs the query; the callback runs once, only when there are rows, with the reader on the first row.</summary>
        public static void ExecuteReader(string connectionString, string sql, SqlParameter[] parameters, Action<IDataReader> onRows, int timeout = 30)
        {
            using (var connection = Open(connectionString))
            using (var command = Command(connection, TopToLimit(sql), parameters))
            using (var reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    onRows(reader);
                }
            }
        }

        /// <summary>Runs the procedure's query (Sql/&lt;schema&gt;.&lt;name&gt;.sql) as ExecuteReader does.</summary>
        public static void ExecuteStoredProcedure(string connectionString, string procedureName, SqlParameter[] parameters, Action<IDataReader> onRows, int timeout = 30)
        {
            ExecuteReader(connectionString, Resource(procedureName.Replace("[", string.Empty).Replace("]", string.Empty) + ".sql"), parameters, onRows, timeout);
        }

        /// <summary>Runs a statement on the caller's SQL Server connection.</summary>
        public static int ExecuteNonQuery(SqlConnection connection, string sql, IEnumerable<SqlParameter> parameters, SqlTransaction transaction)
        {
            using (var command = new SqlCommand(sql, connection, transaction))
            {
                command.Parameters.AddRange(parameters.ToArray());
                return command.ExecuteNonQuery();
            }
        }

        private static SqliteConnection Open(string connectionString)
        {
            var builder = new SqliteConnectionStringBuilder(connectionString);
            string file = Path.GetFullPath(XiapStateManager.MapPath(builder.DataSource));
            builder.DataSource = file;
            var connection = new SqliteConnection(builder.ToString());
            connection.Open();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = string.Join(";", Schemas.Select(schema => "ATTACH DATABASE @file AS " + schema)) + ";" + Resource("Schema.sql");
                command.Parameters.Add(new SqliteParameter("@file", file));
                command.ExecuteNonQuery();
            }

            return connection;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, IEnumerable<SqlParameter> parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var parameter in parameters ?? Enumerable.Empty<SqlParameter>())
            {
                string name = parameter.ParameterName.StartsWith("@") ? parameter.ParameterName : "@" + parameter.ParameterName;
                command.Parameters.Add(new SqliteParameter(name, parameter.Value));
            }

            return command;
        }

        /// <summary>SELECT TOP n ... becomes SELECT ... LIMIT n, the one T-SQL form SQLite lacks.</summary>
        private static string TopToLimit(string sql)
        {
            var top = Regex.Match(sql, @"^\s*select\s+top\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
            return top.Success ? "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value : sql;
        }

        private static string Resource(string name)
        {
            var assembly = typeof(SqlUtils).Assembly;
            string resource = assembly.GetManifestResourceNames().FirstOrDefault(r => r.EndsWith(".Sql." + name, StringComparison.OrdinalIgnoreCase));
            if (resource == null)
            {
                throw new InvalidOperationException("No SQL named " + name);
            }

            using (var reader = new StreamReader(assembly.GetManifestResourceStream(resource)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
