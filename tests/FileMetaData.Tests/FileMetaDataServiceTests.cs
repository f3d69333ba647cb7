/*
 * Tests the metadata service against SQLite company files that each test writes itself. The
 * constructor makes a fresh folder and a file built from the schema script, and Dispose deletes
 * the folder. Insert runs any SQL with positional parameters, and InsertCompany adds the version,
 * company and licence rows that most reads need. Each test then adds its own rows and checks what
 * the service returns, including the exceptions for files that are missing or are not databases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using VALNEVIK.Huxley.Library.FileMetaData;
using Xunit;

namespace FileMetaData.Tests
{
    /// <summary>
    /// Each test gets its own company file, made from schema/CompanyFile.sql in a fresh folder, and
    /// reads it through the service as the example builds it.
    /// </summary>
    public class FileMetaDataServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder and file.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly string _path;
        private readonly IFileMetaDataService _service = new FileMetaDataService(new FileMetaDataProviderFactory(new FileVersionProvider()));

        public FileMetaDataServiceTests()
        {
            _path = Path.Combine(_folder, "company.sdf");
            // The script creates the tables in a file that does not exist yet.
            Insert(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "CompanyFile.sql")));
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private void Insert(string sql, params object[] values)
        {
            using (var connection = new SqliteConnection($"Data Source={_path};Pooling=False"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    for (var i = 0; i < values.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                    }
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The version row gets record id 1. The test with product version 2024.2 and the tests
        /// that keep the licence version check these licence values as licence 2023.1, region 2,
        /// product code 7 and education true.
        /// </summary>
        private void InsertCompany(int schemaMajor, int schemaMinor, string productVersion, string serialNumber)
        {
            Insert("INSERT INTO DbVersionInfo VALUES (1, @p0, @p1, @p2)", schemaMajor, schemaMinor, productVersion);
            Insert("INSERT INTO CompanyInfo VALUES (@p0)", "Demo Trading Ltd");
            Insert("INSERT INTO Licence VALUES (2023, 1, 2, 7, @p0, 1)", serialNumber);
        }

        [Fact]
        public void GetFileDbSchemaVersion_TakesTheRowWithTheHighestRecordId()
        {
            Insert("INSERT INTO DbVersionInfo VALUES (@p0, @p1, @p2, NULL)", 1, 104, 0);
            // Row 2 holds 103.5 and row 1 holds 104.0, so the expected 103.5 shows that the
            // highest record id wins, not the highest version.
            Insert("INSERT INTO DbVersionInfo VALUES (@p0, @p1, @p2, NULL)", 2, 103, 5);

            Assert.Equal(new Version(103, 5), _service.GetFileDbSchemaVersion(_path));
        }

        [Fact]
        public void GetFileMetaData_ReadsLicenceAndTakesTheProductVersionOfTheHighestSchemaFrom103()
        {
            InsertCompany(103, 2, "2024.2", "SN-12345");
            // The schema version comes from record 2 (103.1). The licence version 2024.2 comes
            // from record 1, because 103.2 is the highest schema from 103 upward.
            Insert("INSERT INTO DbVersionInfo VALUES (@p0, @p1, @p2, @p3)", 2, 103, 1, "2024.1");

            var metadata = _service.GetFileMetaData(_path);

            Assert.Equal("Demo Trading Ltd", metadata.CompanyName);
            Assert.Equal(new Version(2024, 2), metadata.LicenceVersion);
            Assert.Equal(new Version(103, 1), metadata.DbSchemaVersion);
            Assert.Equal(2, metadata.ComplianceRegion);
            Assert.Equal(7, metadata.ProductCode);
            Assert.Equal("SN-12345", metadata.SerialNumber);
            Assert.True(metadata.IsEducation);
        }

        [Fact]
        public void GetCreationFileId_ReadsTheFileDataGuid()
        {
            var fileId = Guid.NewGuid();
            InsertCompany(103, 0, null, "SN-1");
            Insert("INSERT INTO FileData VALUES (@p0)", fileId.ToString());

            Assert.Equal(fileId, _service.GetCreationFileId(_path));
        }

        [Fact]
        public void GetUsersLoggedOn_GivesEachUserWithSessionsOnceByInvariantId()
        {
            InsertCompany(103, 0, null, "SN-1");
            Insert("INSERT INTO [User] VALUES (@p0, @p1), (@p2, @p3), (@p4, @p5)", 1, "Administrator", 2, "Clerk", 3, "Auditor");
            // User 1 has two sessions, user 2 has one and user 3 has none, so only ids "1" and "2"
            // appear, each once.
            Insert("INSERT INTO LoginSession VALUES (@p0, @p1), (@p2, @p3), (@p4, @p5)", 1, "2026-12-01", 1, "2026-12-02", 2, "2026-12-02");

            var expected = new Dictionary<string, string> { { "1", "Administrator" }, { "2", "Clerk" } };
            Assert.Equal(expected, _service.GetUsersLoggedOn(_path));
        }

        [Fact]
        public void GetFileDbSchemaVersion_OfAnEmptyDbVersionInfo_Is0()
        {
            // Only the script has run, so DbVersionInfo has no rows.
            Assert.Equal(new Version(0, 0), _service.GetFileDbSchemaVersion(_path));
        }

        [Theory]
        [InlineData(102, 5, "2024.1")]
        [InlineData(103, 0, "not a version")]
        public void GetFileMetaData_KeepsTheLicenceVersion_BelowSchema103OrWhenProductVersionDoesNotParse(int schemaMajor, int schemaMinor, string productVersion)
        {
            // In the first case the schema is 102.5, below 103. In the second the product version
            // does not parse. Either way, 2023.1 from the licence row stays.
            InsertCompany(schemaMajor, schemaMinor, productVersion, "SN-1");

            Assert.Equal(new Version(2023, 1), _service.GetFileMetaData(_path).LicenceVersion);
        }

        [Fact]
        public void GetFileMetaData_GivesAnEmptySerialForNull()
        {
            InsertCompany(103, 0, null, null);

            Assert.Equal("", _service.GetFileMetaData(_path).SerialNumber);
        }

        [Fact]
        public void MissingFile_GivesFileNotFound_WrappedInInvalidDataOutsideTheSchemaVersion()
        {
            var missing = Path.Combine(_folder, "missing.sdf");

            // Only the schema version read lets FileNotFoundException through unwrapped.
            Assert.Throws<FileNotFoundException>(() => _service.GetFileDbSchemaVersion(missing));
            Assert.IsType<FileNotFoundException>(Assert.Throws<InvalidDataException>(() => _service.GetFileMetaData(missing)).InnerException);
            Assert.IsType<FileNotFoundException>(Assert.Throws<InvalidDataException>(() => _service.GetCreationFileId(missing)).InnerException);
            Assert.IsType<FileNotFoundException>(Assert.Throws<InvalidDataException>(() => _service.GetUsersLoggedOn(missing)).InnerException);
        }

        [Fact]
        public void FileThatIsNotADatabase_GivesInvalidDataAroundConnectionFailed()
        {
            var textFile = Path.Combine(_folder, "notes.sdf");
            // The file exists but is not a database. SqlCeConnection.Open reads the schema, so the
            // failure happens on opening.
            File.WriteAllText(textFile, "These are notes, not a company file.");

            Assert.IsType<ConnectionFailedException>(Assert.Throws<InvalidDataException>(() => _service.GetFileMetaData(textFile)).InnerException);
        }

        [Fact]
        public void ReadOnlyCompanyFile_StillReads()
        {
            InsertCompany(103, 0, null, "SN-1");
            // Passes only if the service opens the file without asking for write access.
            File.SetAttributes(_path, FileAttributes.ReadOnly);

            Assert.Equal("Demo Trading Ltd", _service.GetFileMetaData(_path).CompanyName);
        }
    }
}
