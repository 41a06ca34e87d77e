// Stand-in for the maker's ZHWYKJ.Database.DBHelperSqlServer, which can't be had here, and for
// SQL Server: it runs the callers' statements on SQLite (Mono.Data.Sqlite), after TSqlBridge has
// bridged the T-SQL that the callers write. The connection string is SQLite's ("Data Source=file").
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Mono.Data.Sqlite;
using ZHWYKJ.Tool;

namespace ZHWYKJ.Database
{
    public class DBHelperSqlServer
    {
        private readonly string _connectionString;
        private readonly bool _logError;

        static DBHelperSqlServer()
        {
            TSqlBridge.RegisterFunctions();
        }

        public DBHelperSqlServer(string connectionString, bool logError)
        {
            _connectionString = connectionString;
            _logError = logError;
        }

        public DataTable ExecuteSelectCommand(string sql)
        {
            return ExecuteSelectCommand(sql, null);
        }

        public DataTable ExecuteSelectCommand(string sql, SqlParameter[] parameters)
        {
            DataTable dt = new DataTable();
            Run(sql, parameters, cmd =>
            {
                using (SqliteDataAdapter adapter = new SqliteDataAdapter(cmd))
                {
                    adapter.Fill(dt);
                }
            });
            return dt;
        }

        /// <summary>
        /// The first value of the result as text; null where there is none or it is NULL.
        /// </summary>
        public string ExecuteScalar(string sql)
        {
            return ExecuteScalar(sql, null);
        }

        public string ExecuteScalar(string sql, SqlParameter[] parameters)
        {
            string result = null;
            Run(sql, parameters, cmd =>
            {
                object value = cmd.ExecuteScalar();
                if (value != null && value != DBNull.Value)
                {
                    DataConvert.ToString(value, out result);
                }
            });
            return result;
        }

        /// <summary>
        /// True when the statement ran, whether or not it touched a row.
        /// </summary>
        public bool ExecuteNonQuery(string sql)
        {
            return ExecuteNonQuery(sql, null);
        }

        public bool ExecuteNonQuery(string sql, SqlParameter[] parameters)
        {
            return Run(sql, parameters, cmd => cmd.ExecuteNonQuery());
        }

        private bool Run(string sql, SqlParameter[] parameters, Action<SqliteCommand> action)
        {
            try
            {
                using (SqliteConnection conn = new SqliteConnection(_connectionString))
                using (SqliteCommand cmd = conn.CreateCommand())
                {
                    Dictionary<string, object> values = new Dictionary<string, object>();
                    foreach (SqlParameter p in parameters ?? new SqlParameter[0])
                    {
                        values[p.ParameterName] = TSqlBridge.ParameterValue(p.Value);
                    }
                    cmd.CommandText = TSqlBridge.Rewrite(sql, values);
                    foreach (KeyValuePair<string, object> value in values)
                    {
                        cmd.Parameters.Add(new SqliteParameter(value.Key, value.Value));
                    }
                    conn.Open();
                    action(cmd);
                }
                return true;
            }
            catch (Exception ex)
            {
                if (_logError)
                {
                    LogFile.AddErrorLog(ex);
                }
                return false;
            }
        }
    }
}
