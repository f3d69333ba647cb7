/*
 * Reads metadata, logged-on users and the creation id from one open company file, and releases it
 * on dispose.
 */
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.Library.FileMetaData
{
    public interface IFileMetaDataProvider : IDisposable
    {
        FileMetadata GetFileMetaData();

        Dictionary<string, string> GetUsersLoggedOn();

        Guid GetCreationFileId();
    }
}
