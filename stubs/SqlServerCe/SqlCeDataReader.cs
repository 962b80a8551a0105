// Stand-in for SQL Server Compact's SqlCeDataReader (Windows-only, served by no registry here).
// It reads SQLite's rows through Mono.Data.Sqlite.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeDataReader
    {
        private readonly SqliteCommand command;
        private readonly SqliteDataReader reader;

        internal SqlCeDataReader(SqliteCommand command, SqliteDataReader reader)
        {
            this.command = command;
            this.reader = reader;
        }

        public bool Read()
        {
            bool hasRow = false;
            SqlCeException.Run(() => { hasRow = reader.Read(); });
            return hasRow;
        }

        public object this[string name]
        {
            get { return reader[name]; }
        }

        public bool IsDBNull(int ordinal)
        {
            return reader.IsDBNull(ordinal);
        }

        public string GetString(int ordinal)
        {
            return reader.GetString(ordinal);
        }

        public int GetInt32(int ordinal)
        {
            return Convert.ToInt32(reader.GetValue(ordinal));
        }

        public byte GetByte(int ordinal)
        {
            return Convert.ToByte(reader.GetValue(ordinal));
        }

        /// <summary>
        /// Parses the stored text itself, since Mono.Data.Sqlite's own parsing refuses the
        /// unpadded "2024-3-5 7:8:9" form that DBAccess writes.
        /// </summary>
        public DateTime GetDateTime(int ordinal)
        {
            return DateTime.Parse(reader.GetString(ordinal), CultureInfo.InvariantCulture);
        }

        public void Close()
        {
            reader.Close();
            command.Dispose();
        }
    }
}
