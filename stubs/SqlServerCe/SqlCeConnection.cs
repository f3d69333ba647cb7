// Stand-in for the SQL Server Compact engine, which is Windows-only: a company file is an SQLite
// file here, and the work is handed to Microsoft.Data.Sqlite.
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Opens the file named by Data Source; "SSCE:Mode=Read Only" opens it read-only. Password,
    /// size caps and the temp directory tune the engine and are ignored. A missing file is never
    /// created, and there is no pooling, so disposing the connection releases the file.
    /// </summary>
    public class SqlCeConnection : SqliteConnection
    {
        public SqlCeConnection(string connectionString)
            : base(ToSqliteConnectionString(connectionString))
        {
        }

        /// <summary>
        /// Opens the file and reads its schema, so that a file which is not a database fails here
        /// as it does in the engine, not at the first query.
        /// </summary>
        public override void Open()
        {
            base.Open();
            try
            {
                using (var command = base.CreateCommand())
                {
                    command.CommandText = "PRAGMA schema_version";
                    command.ExecuteScalar();
                }
            }
            catch
            {
                Close();
                throw;
            }
        }

        public override SqliteCommand CreateCommand()
        {
            return new Command { Connection = this };
        }

        private static string ToSqliteConnectionString(string connectionString)
        {
            var settings = new DbConnectionStringBuilder { ConnectionString = connectionString };
            settings.TryGetValue("SSCE:Mode", out var mode);

            return new SqliteConnectionStringBuilder
            {
                DataSource = (string)settings["Data Source"],
                Mode = "Read Only".Equals(mode as string, StringComparison.OrdinalIgnoreCase) ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWrite,
                Pooling = false
            }.ToString();
        }

        /// <summary>
        /// Runs the engine's "SELECT TOP (n) ..." as the same query limited to n rows.
        /// </summary>
        private class Command : SqliteCommand
        {
            private static readonly Regex Top = new Regex(@"^\s*SELECT\s+TOP\s*\(\s*(\d+)\s*\)(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            public override string CommandText
            {
                get { return base.CommandText; }
                set { base.CommandText = Top.Replace(value, "SELECT$2 LIMIT $1"); }
            }
        }
    }
}
