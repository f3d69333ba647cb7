/*
 * Reads a file's schema version and creates a metadata provider that matches that version.
 */
using System;

namespace VALNEVIK.Huxley.Library.FileMetaData
{
    public interface IFileMetaDataProviderFactory
    {
        Version GetFileDbSchemaVersion(string companyFilePath);

        IFileMetaDataProvider CreateInstance(string companyFilePath);
    }
}
