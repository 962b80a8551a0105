// Stand-in for SQL Server Compact's SqlCeException (Windows-only, served by no registry here).
// Every SQLite error, a locked database included, reaches the caller as this exception.
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        public SqlCeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e.Message, e);
            }
        }
    }
}
