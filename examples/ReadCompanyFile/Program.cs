/*
 * Builds the metadata service, then prints the schema version, the metadata fields, the creation
 * file id and the logged-on users of the company file named by the first argument. Any exception
 * ends the run with exit code 1 after its message, and its inner message if there is one, goes to
 * standard error.
 */
using System;
using VALNEVIK.Huxley.Library.FileMetaData;

namespace ReadCompanyFile
{
    /// <summary>
    /// Prints what the library reads from the company file named by the first argument.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var service = new FileMetaDataService(new FileMetaDataProviderFactory(new FileVersionProvider()));
            // With no argument, an empty path goes to the service unchanged.
            var path = args.Length > 0 ? args[0] : "";

            try
            {
                // Read first and on its own; the tests expect a missing file to raise
                // FileNotFoundException unwrapped here, so no Cause line follows.
                Console.WriteLine($"Schema version: {service.GetFileDbSchemaVersion(path)}");

                var metadata = service.GetFileMetaData(path);
                Console.WriteLine($"Company name: {metadata.CompanyName}");
                Console.WriteLine($"Licence version: {metadata.LicenceVersion}");
                Console.WriteLine($"Schema version (metadata): {metadata.DbSchemaVersion}");
                Console.WriteLine($"Product code: {metadata.ProductCode}");
                Console.WriteLine($"Serial number: {metadata.SerialNumber}");
                Console.WriteLine($"Compliance region: {metadata.ComplianceRegion}");
                Console.WriteLine($"Education: {metadata.IsEducation}");

                Console.WriteLine($"Creation file id: {service.GetCreationFileId(path)}");

                foreach (var user in service.GetUsersLoggedOn(path))
                {
                    Console.WriteLine($"User logged on: {user.Key} {user.Value}");
                }

                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error: {ex.Message}");
                // The tests expect the other reads to wrap failures in InvalidDataException, with
                // the real cause, such as FileNotFoundException or ConnectionFailedException, as
                // the inner exception.
                if (ex.InnerException != null)
                {
                    Console.Error.WriteLine($"Cause: {ex.InnerException.Message}");
                }

                return 1;
            }
        }
    }
}
