CREATE TABLE [EDSInfo] (
    [EDSASAKey] nvarchar(23) NOT NULL PRIMARY KEY,
    [VendorName] nvarchar(80),
    [ProductName] nvarchar(80),
    [DefaultIcon] nvarchar(255),
    [NoIconSpecified] int,
    [EDSFileName] nvarchar(256),
    [FileVersion] int,
    [DNetApplet] nvarchar(32),
    [TopologyChassis] nvarchar(1024),
    [TopologyDevice] nvarchar(1024),
    [TopologyCatalog] nvarchar(1024),
    [MajorVersion] int,
    [MinorVersion] int,
    [UseThisMinorVersion] int,
    [AlphaVersion] int,
    [Slots] nvarchar(128),
    [ImplementedCategories] nvarchar(4000),
    [DNetVersions] nvarchar(4000),
    [Ports] nvarchar(4000)
);
CREATE TABLE [CategoryItem] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [CLSID] nvarchar(64),
    [Name] nvarchar(256)
);
CREATE TABLE [DNetVersionItem] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [Version] nvarchar(64),
    [Applet] nvarchar(256)
);
CREATE TABLE [PortItem] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [Name] nvarchar(256),
    [CLSID] nvarchar(64)
);
CREATE TABLE [ExternalID] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [Name] nvarchar(256),
    [Data] ntext,
    [DuplicateExtIDSupported] tinyint
);
CREATE TABLE [ClassMapping] (
    [Name] nvarchar(256),
    [Data] ntext
);
CREATE TABLE [ProductLocalName] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [EDSASAKey] nvarchar(23),
    [Language] nvarchar(32),
    [ProductName] nvarchar(256)
);
CREATE TABLE [EDSDBVersion] (
    [Version] nvarchar(32) NOT NULL,
    [DateTime] datetime,
    [Product] nvarchar(256)
);
CREATE TABLE [VendorID] (
    [ID] int NOT NULL PRIMARY KEY,
    [VendorName] nvarchar(256),
    [IsPredefined] tinyint NOT NULL
);
CREATE TABLE [ProductType] (
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [VendorID] int,
    [ProdType] int NOT NULL,
    [ProdTypeStr] nvarchar(256),
    [IsPredefined] tinyint NOT NULL
);
