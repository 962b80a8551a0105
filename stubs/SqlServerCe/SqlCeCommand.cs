// Stand-in for SQL Server Compact's SqlCeCommand (Windows-only, served by no registry here).
// It rewrites the few SQL Server Compact forms that SQLite lacks, then runs the text in SQLite.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand
    {
        private readonly SqlCeConnection connection;
        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        internal SqlCeCommand(SqlCeConnection connection)
        {
            this.connection = connection;
        }

        public string CommandText { get; set; }

        /// <summary>
        /// SQLite runs every command of a connection in its open transaction, so this is kept only.
        /// </summary>
        public SqlCeTransaction Transaction { get; set; }

        public SqlCeParameterCollection Parameters
        {
            get { return parameters; }
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = createCommand())
            {
                int count = 0;
                SqlCeException.Run(() => { count = command.ExecuteNonQuery(); });
                return count;
            }
        }

        public SqlCeDataReader ExecuteReader()
        {
            SqliteCommand command = createCommand();
            SqliteDataReader reader = null;
            SqlCeException.Run(() => { reader = command.ExecuteReader(); });
            return new SqlCeDataReader(command, reader);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// A lock held by another connection is waited for 2 seconds, SQL Server Compact's
        /// default lock timeout, before it fails.
        /// </summary>
        private SqliteCommand createCommand()
        {
            SqliteCommand command = new SqliteCommand(translate(CommandText), connection.Inner);
            command.CommandTimeout = 2;
            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                command.Parameters.AddWithValue(parameter.Key, parameter.Value);
            }
            return command;
        }

        /// <summary>
        /// "Delete [T] where" gains its "from"; the INFORMATION_SCHEMA views become queries on
        /// sqlite_master; "int IDENTITY(1,1) PRIMARY KEY" becomes SQLite's counting key.
        /// </summary>
        private static string translate(string sql)
        {
            sql = Regex.Replace(sql, @"^\s*Delete\s+(?!from\b)", "Delete from ", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"INFORMATION_SCHEMA\.TABLES",
                "(select name as TABLE_NAME from sqlite_master where type='table' and name not like 'sqlite%')", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"INFORMATION_SCHEMA\.COLUMNS",
                "(select m.name as TABLE_NAME, c.name as COLUMN_NAME from sqlite_master m, pragma_table_info(m.name) c where m.type='table')", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
        }
    }

    /// <summary>
    /// Named values that the next run of the command binds.
    /// </summary>
    public class SqlCeParameterCollection : Dictionary<string, object>
    {
        public void AddWithValue(string parameterName, object value)
        {
            this[parameterName] = value;
        }
    }
}
