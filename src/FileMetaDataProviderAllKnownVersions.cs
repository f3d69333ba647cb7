/*
 * Reads company details, licence data, the file id and logged-on users from an open company file
 * connection that it receives already open and then owns. GetFileMetaData combines the schema
 * version given at construction with the CompanyInfo and Licence tables. For schema major version
 * 103 or higher, it also reads DbVersionInfo for a product version. Each query runs as its own
 * command on the shared connection, and Dispose closes that connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace VALNEVIK.Huxley.Library.FileMetaData
{
    public class FileMetaDataProviderAllKnownVersions : IFileMetaDataProvider
    {
        private readonly Version _dbVersion;
        private readonly IDbConnection _connection;

        public FileMetaDataProviderAllKnownVersions(Version dbVersion, IDbConnection connection)
        {
            // SupportsVersion accepts every version, so this check lets every version through.
            if (!SupportsVersion(dbVersion))
            {
                throw new NotSupportedException($"This provider does not support this database version: {dbVersion}");
            }
            _dbVersion = dbVersion;
            _connection = connection;
        }

        public static bool SupportsVersion(Version dbVersion)
        {
            return true;
        }

        public Guid GetCreationFileId()
        {
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = "select FileId from FileData";
                // Only the first row's FileId is used, and it is turned into a Guid through its
                // text form.
                return new Guid(command.ExecuteScalar().ToString());
            }
        }

        public FileMetadata GetFileMetaData()
        {
            // The schema version comes from the constructor argument and is not read again from
            // the file.
            var fileData = new FileMetadata { DbSchemaVersion = _dbVersion };

            using (var command = _connection.CreateCommand())
            {
                command.CommandText = "Select CompanyName from CompanyInfo";
                fileData.CompanyName = (string)command.ExecuteScalar();
            }

            using (var command = _connection.CreateCommand())
            {
                command.CommandText = "Select VersionMajor, VersionMinor, ComplianceRegion, ProductCode, SerialNumber, IsEducation from Licence";
                using (var cmdReader = command.ExecuteReader())
                {
                    // Only the first Licence row is read; the result of Read is not checked before
                    // the getters are called.
                    cmdReader.Read();

                    fileData.LicenceVersion = new Version(cmdReader.GetInt32(0), cmdReader.GetInt32(1));
                    fileData.ComplianceRegion = cmdReader.GetInt32(2);
                    fileData.ProductCode = cmdReader.GetInt32(3);

                    // A null serial number becomes an empty string, so callers never see null
                    // here.
                    fileData.SerialNumber = cmdReader.IsDBNull(4) ? "" : cmdReader.GetString(4);

                    fileData.IsEducation = cmdReader.GetBoolean(5);
                }
            }

            // For example, schema 102.5 returns here with LicenceVersion taken from VersionMajor
            // and VersionMinor, and 103.0 goes on to the product version query.
            if (_dbVersion.Major < 103)
            {
                return fileData;
            }

            using (var command = _connection.CreateCommand())
            {
                // The row with the highest schema major and then minor version supplies the
                // product version.
                command.CommandText = "SELECT TOP (1) ProductVersion FROM DbVersionInfo ORDER BY SchemaMajorVersion DESC, SchemaMinorVersion DESC";
                using var cmdReader = command.ExecuteReader();
                cmdReader.Read();

                //If there are no records then return    
                if (cmdReader.RecordsAffected == 0 || cmdReader.IsDBNull(0))
                {
                    // Without a product version, LicenceVersion keeps the value built from the
                    // Licence table.
                    return fileData;
                }

                Version productVersion;
                // If the text does not parse as a version, LicenceVersion is left as it was.
                if (Version.TryParse(cmdReader.GetString(0), out productVersion))
                {
                    fileData.LicenceVersion = productVersion;
                }
            }

            return fileData;
        }

        public Dictionary<string, string> GetUsersLoggedOn()
        {
            using var selectStatement = _connection.CreateCommand();
            // Users are grouped by name and id, so each pair appears once with its latest access
            // time, which is not read below.
            selectStatement.CommandText = "select u.UserName, ls.UserId, max(ls.LastAccessed) as LastAccessed from [User] AS u inner join [LoginSession] as ls on ls.UserId = u.RecordID group by u.UserName, ls.UserId";
            var usersLoggedOn = new Dictionary<string, string>();
            using (var reader = selectStatement.ExecuteReader())
            {
                while (reader.Read())
                {
                    var userName = reader.GetString(0);
                    // A null user id is stored under the key "0".
                    var userId = reader.IsDBNull(1) ? 0 : reader.GetInt32(1);
                    // The key is the invariant-culture user id and the value is the user name; Add
                    // throws if a key repeats.
                    usersLoggedOn.Add(userId.ToString(CultureInfo.InvariantCulture), userName);
                }
            }

            return usersLoggedOn;
        }

        /// <summary>
        /// Disposing the provider closes the connection passed in by the factory.
        /// </summary>
        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
