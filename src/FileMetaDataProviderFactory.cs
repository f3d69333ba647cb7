/*
 * Opens a company file and selects a metadata provider that matches the file's schema version.
 * CreateInstance reads the version over a new connection and looks up the first registration whose
 * predicate accepts it. It then passes both the version and the open connection to that
 * registration's factory, so the provider owns the connection. GetFileDbSchemaVersion only needs
 * the version, so it uses a short-lived connection that it disposes before returning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace VALNEVIK.Huxley.Library.FileMetaData
{
    public class FileMetaDataProviderFactory : IFileMetaDataProviderFactory
    {
        private readonly IFileVersionProvider _fileVersionProvider;

        public FileMetaDataProviderFactory(IFileVersionProvider fileVersionProvider)
        {
            _fileVersionProvider = fileVersionProvider;
        }

        public Version GetFileDbSchemaVersion(string companyFilePath)
        {
            // This existence check runs before any connection is opened; CreateInstance leaves the
            // check to the version provider.
            if (!File.Exists(companyFilePath))
            {
                throw new FileNotFoundException();
            }
            using (var connection = _fileVersionProvider.GetOpenDbConnection(companyFilePath))
            {
               return  _fileVersionProvider.GetCompanyFileDbSchemaVersion(connection);
            }
        }

        public IFileMetaDataProvider CreateInstance(string companyFilePath)
        {
            // If the provider is created, the connection now belongs to it; otherwise the catch
            // below disposes it.
            var connection = _fileVersionProvider.GetOpenDbConnection(companyFilePath);

            try
            {
                var dbVersion = _fileVersionProvider.GetCompanyFileDbSchemaVersion(connection);

                var registration = _providerRegistrations.FirstOrDefault(r => r.SupportsVersion(dbVersion));

                // When no registration matches, FirstOrDefault returns a default struct with null
                // delegates, which this comparison detects.
                if (registration.Equals(default(ProviderRegistration)))
                    throw new NotSupportedException($"Unknown database version: {dbVersion}");

                return registration.Factory(dbVersion, connection);
            }
            catch (Exception)
            {
                connection.Dispose();
                // The exception is rethrown unchanged, after the connection has been released.
                throw;
            }
        }

        /// <summary>
        /// Pairs a version predicate with the constructor that builds a provider for the versions
        /// it accepts.
        /// </summary>
        struct ProviderRegistration
        {
            public readonly Predicate<Version> SupportsVersion;
            public readonly Func<Version, IDbConnection, IFileMetaDataProvider> Factory;

            public ProviderRegistration(Predicate<Version> supportsVersion, Func<Version, IDbConnection, IFileMetaDataProvider> factory)
            {
                SupportsVersion = supportsVersion;
                Factory = factory;
            }
        }

        /// <summary>
        /// The registry holds one entry, and its predicate accepts every version.
        /// </summary>
        static readonly HashSet<ProviderRegistration> _providerRegistrations = new HashSet<ProviderRegistration>
        {
            new ProviderRegistration(FileMetaDataProviderAllKnownVersions.SupportsVersion, (v, c) => new FileMetaDataProviderAllKnownVersions(v, c)),
        };
    }
}
