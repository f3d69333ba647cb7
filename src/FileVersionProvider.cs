/*
 * Opens SQL Server Compact connections to company files and reads their schema version.
 * GetOpenDbConnection builds the connection string from the file path and a mode chosen from the
 * file's read-only attribute. For temp modes it adds a temp directory found through a chain of
 * fallbacks. Open failures are logged and rethrown as ConnectionFailedException, and the caller
 * must dispose the connection it gets back.
 */
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.Library.FileMetaData
{
    public class FileVersionProvider : IFileVersionProvider
    {
        /// <summary>
        /// Standard uses only the base connection string; both temp modes add temp-file settings,
        /// and IncludeTempAndReadOnly also opens the database read-only.
        /// </summary>
        private enum ConnectionStringMode
        {
            Standard,
            IncludeTemp,
            IncludeTempAndReadOnly
        }

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public IDbConnection GetOpenDbConnection(string companyFilePath)
        {
            if (!File.Exists(companyFilePath))
            {
                Logger.Information("FileVersionProvider.GetOpenDbConnection(): File '{0}' does not exist", companyFilePath);
                throw new FileNotFoundException();
            }

            // A file with the read-only attribute is opened in read-only mode, with a temp
            // directory for working files.
            var isReadOnly = File.GetAttributes(companyFilePath).HasFlag(FileAttributes.ReadOnly);
            var connectionMode = isReadOnly ? ConnectionStringMode.IncludeTempAndReadOnly : ConnectionStringMode.Standard;

            // The connection starts as null, so the catch block disposes it only if it was
            // created.
            SqlCeConnection connection = null;
            try
            {
                Logger.Debug("Opening a Connection to file '{0}', in ConnectionStringMode.{1} mode", companyFilePath, connectionMode);

                connection = new SqlCeConnection(GetSqlConnectionString(companyFilePath, connectionMode));
                connection.Open();

                return connection;
            }
            catch (System.Exception ex)
            {
                connection?.Dispose();
                Logger.InformationException(string.Format("Exception when trying to access the file '{0}' in ConnectionStringMode.{1} mode", companyFilePath, connectionMode), ex);

                // The caller receives the file path in the message, and the original exception is
                // kept as the inner exception.
                throw new ConnectionFailedException(string.Format("Error when accessing the file \"{0}\"", companyFilePath), ex);
            }
        }

        public System.Version GetCompanyFileDbSchemaVersion(IDbConnection connection)
        {
            using var command = connection.CreateCommand();
            // The row with the highest RecordID is taken as the current schema version, and only
            // that first row is read.
            command.CommandText = "Select SchemaMajorVersion,SchemaMinorVersion from DbVersionInfo order by RecordID desc";
            using (var dbReader = command.ExecuteReader())
            {
                if (dbReader.Read())
                {
                    var major = dbReader.GetInt32(dbReader.GetOrdinal("SchemaMajorVersion"));
                    var minor = dbReader.GetInt32(dbReader.GetOrdinal("SchemaMinorVersion"));

                    return new System.Version(major, minor);
                }
            }

            // An empty DbVersionInfo table gives version 0.0.
            return new System.Version();
        }

        private string GetSqlConnectionString(string companyFilepath, ConnectionStringMode mode)
        {
            // Every mode starts from this base string, which sets the file path, an empty password
            // and a maximum database size of 3999.
            var connectionStr = $"Data Source={companyFilepath}; Password =''; max database size=3999; ";
            string tempFilePath;

            switch (mode)
            {
                case ConnectionStringMode.IncludeTemp:
                case ConnectionStringMode.IncludeTempAndReadOnly:
                    tempFilePath = GetTempFolderPath(companyFilepath);
                    // A read-only file's string ends with the temp file settings followed by the
                    // read-only mode setting, and IncludeTemp leaves that last part empty.
                    return $"{connectionStr} SSCE:TEMP FILE MAX SIZE=3999;SSCE:Max Database Size=3999; SSCE:Temp File Directory={tempFilePath}; {(mode == ConnectionStringMode.IncludeTempAndReadOnly ? "SSCE:Mode=Read Only" : string.Empty)}";
            }

            return connectionStr;
        }

        /// <summary>
        /// Tries the system temp path, then the TEMP environment variable, then the user's Personal
        /// folder, and finally the company file's own directory.
        /// </summary>
        private static string GetTempFolderPath(string companyFilepath)
        {
            var tempPath = Path.GetTempPath();

            if (string.IsNullOrEmpty(tempPath))
            {
                tempPath = System.Environment.GetEnvironmentVariable("temp");
            }

            if (string.IsNullOrEmpty(tempPath))
            {
                tempPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }

            if (string.IsNullOrEmpty(tempPath))
            {
                tempPath = Path.GetDirectoryName(companyFilepath);
            }

            return tempPath;
        }
    }
}
