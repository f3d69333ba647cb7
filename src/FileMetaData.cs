/*
 * Plain data holder filled by the metadata provider with the company name, licence details, schema
 * version, serial number, region and education flag.
 */
using System;

namespace VALNEVIK.Huxley.Library.FileMetaData
{
    public class FileMetadata
    {
        public string CompanyName { get; set; }
        public int ProductCode { get; set; }
        /// <summary>
        /// For schema major version 103 and above, this may be replaced by the product version
        /// parsed from DbVersionInfo.
        /// </summary>
        public Version LicenceVersion { get; set; }
        public Version DbSchemaVersion { get; set; }
        public string SerialNumber { get; set; }
        public int ComplianceRegion { get; set; }
        public bool IsEducation { get; set; }
    }
}
