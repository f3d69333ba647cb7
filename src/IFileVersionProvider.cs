/*
 * Opens connections to company files and reads the schema version through an open connection.
 */
using System;
using System.Data;

namespace VALNEVIK.Huxley.Library.FileMetaData
{
    public interface IFileVersionProvider
    {
        IDbConnection GetOpenDbConnection(string companyFilePath);
        Version GetCompanyFileDbSchemaVersion(IDbConnection connection);
    }
}
