using System;
using System.Runtime.InteropServices;

namespace GalveFen
{
    /// <summary>
    /// The basic information of one EDS file, as IRSEdsBasicInfo describes it. Each optional int
    /// has an Is...Null flag that tells an absent value from zero.
    /// </summary>
    [ComVisible(true)]
    [Guid("8688B0EF-D97B-4298-AED3-073EB4927296")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PellaTroBasicInfo : IRSEdsBasicInfo
    {
        public int EDSID { get; set; }
        public string EDSASAKey { get; set; }
        public string VendorName { get; set; }
        public string ProductName { get; set; }
        public string DefaultIcon { get; set; }
        public int NoIconSpecified { get; set; }
        public string EDSFileName { get; set; }
        public int FileVersion { get; set; }
        public string DNetApplet { get; set; }
        public string TopologyChassis { get; set; }
        public string TopologyDevice { get; set; }
        public string TopologyCatalog { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        public int UseThisMinorVersion { get; set; }
        public int AlphaVersion { get; set; }
        public string Slots { get; set; }
        public bool IsNoIconSpecifiedNull { get; set; }
        public bool IsFileVersionNull { get; set; }
        public bool IsMajorVersionNull { get; set; }
        public bool IsMinorVersionNull { get; set; }
        public bool IsUseThisMinorVersionNull { get; set; }
        public bool IsAlphaVersionNull { get; set; }
    }

    /// <summary>
    /// One EDS file: its basic information and the paired category, DeviceNet and port arrays, as
    /// IRSEdsInfo describes them.
    /// </summary>
    [ComVisible(true)]
    [Guid("B4A51929-08D0-4499-9FBB-6916688608AE")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PellaTroInfo : IRSEdsInfo
    {
        public PellaTroBasicInfo EDSBasicInfo { get; set; }
        public string[] ImplementedCategoryCLSIDs { get; set; }
        public string[] ImplementedCategoryNames { get; set; }
        public string[] DeviceNetVersions { get; set; }
        public string[] DeviceNetApplets { get; set; }
        public string[] PortNames { get; set; }
        public string[] PortCLSIDs { get; set; }
    }
}
