/*
 * Gives callers per-path access to file metadata, the creation file id and logged-on users. Each
 * call creates a provider through the factory, runs one query and disposes the provider, which
 * also closes its connection. Failures from these three calls come back wrapped in
 * InvalidDataException. A schema version request goes straight to the factory, so its exceptions
 * are not wrapped.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace VALNEVIK.Huxley.Library.FileMetaData
{
    public class FileMetaDataService : IFileMetaDataService
    {
        private readonly IFileMetaDataProviderFactory _fileMetadataProviderFactory;

        public FileMetaDataService(IFileMetaDataProviderFactory fileMetadataProviderFactory)
        {
            _fileMetadataProviderFactory = fileMetadataProviderFactory;
        }

        public Version GetFileDbSchemaVersion(string companyFilePath)
        {
            return _fileMetadataProviderFactory.GetFileDbSchemaVersion(companyFilePath);
        }

        public FileMetadata GetFileMetaData(string companyFilePath)
        {
            try
            {
                // Each request opens and closes its own connection; no provider is kept between
                // calls.
                using (var metadataProvider = _fileMetadataProviderFactory.CreateInstance(companyFilePath))
                {
                    return metadataProvider.GetFileMetaData();
                }
            }
            catch (Exception ex)
            {
                // Every failure here, including a missing file, a failed connection or an
                // unsupported version, becomes an InvalidDataException with the cause kept as its
                // inner exception.
                throw new InvalidDataException("Error when reading the file metadata", ex);
            }
        }

        public Guid GetCreationFileId(string companyFilePath)
        {
            try
            {
                using (var metadataProvider = _fileMetadataProviderFactory.CreateInstance(companyFilePath))
                {
                    return metadataProvider.GetCreationFileId();
                }
            }
            catch (Exception ex)
            {
                throw new InvalidDataException("Error when reading the file metadata", ex);
            }
        }

        public Dictionary<string, string> GetUsersLoggedOn(string companyFilePath)
        {
            try
            {
                using (var metadataProvider = _fileMetadataProviderFactory.CreateInstance(companyFilePath))
                {
                    return metadataProvider.GetUsersLoggedOn();
                }
            }
            catch (Exception ex)
            {
                throw new InvalidDataException("Error when reading the file metadata", ex);
            }
        }
    }
}
