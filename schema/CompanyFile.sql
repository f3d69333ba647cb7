-- A company file as the library reads it, in SQLite: only the tables and columns it queries.
CREATE TABLE DbVersionInfo (
    RecordID INTEGER PRIMARY KEY,
    SchemaMajorVersion INTEGER NOT NULL,
    SchemaMinorVersion INTEGER NOT NULL,
    ProductVersion TEXT
);

CREATE TABLE FileData (
    FileId TEXT NOT NULL
);

CREATE TABLE CompanyInfo (
    CompanyName TEXT
);

CREATE TABLE Licence (
    VersionMajor INTEGER NOT NULL,
    VersionMinor INTEGER NOT NULL,
    ComplianceRegion INTEGER NOT NULL,
    ProductCode INTEGER NOT NULL,
    SerialNumber TEXT,
    IsEducation INTEGER NOT NULL
);

CREATE TABLE [User] (
    RecordID INTEGER PRIMARY KEY,
    UserName TEXT NOT NULL
);

CREATE TABLE LoginSession (
    UserId INTEGER,
    LastAccessed TEXT
);
