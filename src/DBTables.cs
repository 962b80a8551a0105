using System;
using System.Collections.Generic;

namespace GalveFen
{
    /// <summary>
    /// One row of [EDSInfo]. ImplementedCategories, DNetVersions and Ports hold comma-separated
    /// zero-based positions into the CategoryItem, DNetVersionItem and PortItem tables.
    /// </summary>
    public class EDSInfo
    {
        public string EDSASAKey { get; set; }
        public string VendorName { get; set; }
        public string ProductName { get; set; }
        public string DefaultIcon { get; set; }
        public int? NoIconSpecified { get; set; }
        public string EDSFileName { get; set; }
        public int? FileVersion { get; set; }
        public string DNetApplet { get; set; }
        public string TopologyChassis { get; set; }
        public string TopologyDevice { get; set; }
        public string TopologyCatalog { get; set; }
        public int? MajorVersion { get; set; }
        public int? MinorVersion { get; set; }
        public int? UseThisMinorVersion { get; set; }
        public int? AlphaVersion { get; set; }
        public string Slots { get; set; }
        public string ImplementedCategories { get; set; }
        public string DNetVersions { get; set; }
        public string Ports { get; set; }
    }

    public class CategoryItem
    {
        public int CategoryItemID { get; set; }
        public string CLSID { get; set; }
        public string Name { get; set; }
    }

    public class DNetVersionItem
    {
        public int DNetVersionItemID { get; set; }
        public string Version { get; set; }
        public string Applet { get; set; }
    }

    public class PortItem
    {
        public int PortItemID { get; set; }
        public string CLSID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// One row of [ExternalID]. Columns beyond Name and Data travel as extended fields.
    /// </summary>
    public class ExternalID
    {
        public string Name { get; set; }
        public string Data { get; set; }
        public List<ExtendedField> ExtendedFields { get; set; }
    }

    /// <summary>
    /// A named column value; only String values are quoted when written.
    /// </summary>
    public class ExtendedField
    {
        public string Name { get; set; }
        public DBDataType Type { get; set; }
        public object Value { get; set; }
    }

    public class ClassMapping
    {
        public string Name { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// One row of [ProductLocalName].
    /// </summary>
    public class LocalizedProductName
    {
        public int ID { get; set; }
        public string EDSASAKey { get; set; }
        public string Language { get; set; }
        public string ProductName { get; set; }
    }

    public class EDSDBVersion
    {
        public string Version { get; set; }
        public DateTime? Datetime { get; set; }
        public string Product { get; set; }
    }

    public class VendorID
    {
        public int ID { get; set; }
        public string VendorName { get; set; }
        public bool IsPredefined { get; set; }
    }

    /// <summary>
    /// One row of [ProductType]; a null VendorID marks a public product type.
    /// </summary>
    public class ProductType
    {
        public int ID { get; set; }
        public int? VendorID { get; set; }
        public int ProdType { get; set; }
        public string ProdTypeStr { get; set; }
        public bool IsPredefined { get; set; }
    }
}
