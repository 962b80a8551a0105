// Stand-in for SQL Server Compact's SqlCeEngine (Windows-only, served by no registry here).
// It makes and compacts the database file through SQLite.
using System;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine : IDisposable
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Makes a new, empty database file and fails if the file exists.
        /// </summary>
        public void CreateDatabase()
        {
            SqlCeConnection connection = new SqlCeConnection(connectionString);
            if (File.Exists(connection.FilePath))
            {
                throw new SqlCeException(String.Format("The database file \"{0}\" already exists.", connection.FilePath), null);
            }
            SqliteConnection.CreateFile(connection.FilePath);
        }

        /// <summary>
        /// Reclaims the free space in the file.
        /// </summary>
        public void Shrink()
        {
            SqlCeConnection connection = new SqlCeConnection(connectionString);
            connection.Open();
            try
            {
                SqlCeCommand command = connection.CreateCommand();
                command.CommandText = "VACUUM";
                command.ExecuteNonQuery();
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Each call opens and closes its own connection, so nothing is left to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
