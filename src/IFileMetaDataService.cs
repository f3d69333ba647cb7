/*
 * Per-path entry point for reading a company file's schema version, metadata, creation file id and
 * the users who are logged on.
 */
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.Library.FileMetaData
{
    public interface IFileMetaDataService
    {
        Version GetFileDbSchemaVersion(string companyFilePath);

        FileMetadata GetFileMetaData(string companyFilePath);

        Guid GetCreationFileId(string companyFilePath);

        Dictionary<string, string> GetUsersLoggedOn(string companyFilePath);
    }
}
