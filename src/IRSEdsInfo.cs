using System;
using System.Runtime.InteropServices;

namespace GalveFen
{
    /// <summary>
    /// The explicit numbers are the contract, not the member order. Int8 is 3 though narrower than
    /// Int64 at 2, and String jumps to 10. Give any new member its own explicit value and leave
    /// existing ones unchanged.
    /// </summary>
    public enum DBDataType:int
    {
        Int32 = 1,
        Int64 = 2,
        Int8 = 3,
        String = 10
    };

    /// <summary>
    /// Bit values start at 1 &lt;&lt; 1 = 2, so 0 and 1 name no field. Combined selections add up,
    /// e.g. ProductName | EDSFileName = 4 + 32 = 36. The highest, Description, is 1 &lt;&lt; 16 =
    /// 65536, well inside int.
    /// </summary>
    [Flags()]
    public enum EDSDatabaseInfoField
    {
        VenderName                      = 1 << 1,
        ProductName                     = 1 << 2,
        DefaultIcon                     = 1 << 3,
        NoIconSpecified                 = 1 << 4,
        EDSFileName                     = 1 << 5,
        FileVersion                     = 1 << 6,
        DeviceNetApplet                 = 1 << 7,
        TopologyChassis                 = 1 << 8,
        TopologyDevice                  = 1 << 9,
        TopologyCatalog                 = 1 << 10,
        MajorVersion                    = 1 << 11,
        MinorVersion                    = 1 << 12,
        /// <summary>
        /// Bit order here does not follow DispId order in IRSEdsBasicInfo. AlphaVersion takes the
        /// lower bit, yet its property comes after UseThisMinorVersion, so map fields by name, not
        /// position.
        /// </summary>
        AlphaVersion                    = 1 << 13,
        UseThisMinorVersion             = 1 << 14,
        Slots                           = 1 << 15,
        Description                     = 1 << 16
    }
    /// <summary>
    /// Every property carries an explicit DispId, so late-bound callers keep binding if members are
    /// reordered; keep each number as it is. The optional int fields cannot hold null, so each has
    /// a matching Is...Null flag further down.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("430868D1-7A31-4A3C-BDF4-A3D7AAF67633")]
    public interface IRSEdsBasicInfo
    {
        /// <summary>
        /// EDS ID, unique id for a API file, must be great than or equal to zero; The PellaTroInfoBasicInfo version of the EDSBasicInfo field.  EDSID, shortkey: EDSID: 32-bit, Primary Key, not null, readonly.
        /// </summary>
        /// <returns>Primary Key - EDS Basic Information Instance ID</returns>
        [DispId(1)]int EDSID
        {
            get;
            set;
        }
        /// <summary>
        /// //ASA key, A string which unique identification a API file, can not be NULL or empty;  EDSASAKey, shortkey: EDSASAKey: char(23), Index, not null, auto generated.
        /// </summary>
        /// <returns>ASA Key ID representing a class of EDS</returns>
        [DispId(2)] string EDSASAKey
        {
            get;
            set;
        }
        /// <summary>
        /// Vendor Name, one of the parameter in the PellaTroInaoBasicInfo Methods inputs, which response the extented 'VendorName' field  VendorName, shortkey: VendorName: varchar(80), not null.
        /// </summary>
        /// <returns>Vendor name</returns>
        [DispId(3)] string VendorName
        {
            get;
            set;
        }
        /// <summary>
        /// ProductName of the PellaTroInaoBasicInfo inbuild ojbect;  ProductName, shortkey: ProductName: varchar(80), not null.
        /// </summary>
        /// <returns>Product Name</returns>
        [DispId(4)] string ProductName
        {
            get;
            set;
        }
        /// <summary>
        /// [Optional Field] DefaultIcon of the PellaTroInaoBasicInfo inbuild ojbect;  DefaultIcon, shortkey: DefaultIcon: char(255).
        /// </summary>
        /// <returns>[Optional Field] Default Icon</returns>
        [DispId(5)] string DefaultIcon
        {
            get;
            set;
        }
        /// <summary>
        /// [Optional Field] NoIconSpecified of the PellaTroInaoBasicInfo inbuild ojbect;  NoIconSpecified, shortkey: NoIconSpecified: 32-bit.
        /// </summary>
        /// <returns>[Optional Field] No Icon Specified</returns>
        [DispId(6)] int NoIconSpecified
        {
            get;
            set;
        }
        /// <summary>
        /// EDSFileName of the PellaTroInaoBasicInfo inbuild ojbect;  EDSFileName, shortkey: EDSFileName: char(256), not null.
        /// </summary>
        /// <returns>Name of the .EDS file.</returns>
        [DispId(7)] string EDSFileName
        {
            get;
            set;
        }
        /// <summary>
        /// [Optional Field] FileVersion of the PellaTroInaoBasicInfo inbuild ojbect;  FileVersion, shortkey: FileVersion: 32-bit.
        /// </summary>
        /// <returns>[Optional Field] File version of the EDS File standard.</returns>
        [DispId(8)] int FileVersion
        {
            get;
            set;
          }
        /// <summary>
        /// [Optional Field] DeviceNetApplet of the PellaTroInaoBasicInfo inbuild ojbect;  DeviceNetApplet, shortkey: DeviceNetApplet: char(32).
        /// </summary>
        /// <returns>[Optional Field] DeviceNet Applet Name</returns>
        [DispId(9)] string DNetApplet
        {
            get;
            set;
        }
        /// <summary>
        /// [Optional Field] TopologyChassis of the PellaTroInaoBasicInfo inbuild ojbect;  TopologyChassis, shortkey: TopologyChassis: char(1024).
        /// </summary>
        /// <returns>[Optional Field] Supported chassis topologies for Intelligent Devices</returns>
        [DispId(10)] string TopologyChassis
        {
            get;
            set;
        }
        /// <summary>
        /// [Optional Field] TopologyDevice of the PellaTroInaoBasicInfo inbuild ojbect;  TopologyDevice, shortkey: TopologyDevice: char(1024).
        /// </summary>
        /// <returns>[Optional Field] Supported device topologies for Intelligent Devices.</returns>
        [DispId(11)] string TopologyDevice
        {
            get;
            set;
        }
        /// <summary>
        /// [Optional Field] TopologyCatalog of the PellaTroInaoBasicInfo inbuild ojbect;  TopologyCatalog, shortkey: TopologyCatalog: char(1024).
        /// </summary>
        /// <returns>[Optional Field] Supported catalog categories for Intelligent Devices.</returns>
        [DispId(12)] string TopologyCatalog
        {
            get;
            set;
        }
        /// <summary>
        /// [Optional Field] MajorVersion of the PellaTroInaoBasicInfo inbuild ojbect;  MajorVersion, shortkey: MajorVersion: 32-bit.
        /// </summary>
        /// <returns>[Optional Field] Device Major Revision for Intelligent Devices(not null).</returns>
        [DispId(13)] int MajorVersion
        {
            get;
            set;
        }
        /// <summary>
        /// [Optional Field] MinorVersion of the PellaTroInaoBasicInfo inbuild ojbect;  MinorVersion, shortkey: MinorVersion: 32-bit.
        /// </summary>
        /// <returns>[Optional Field] Device Minor Revision for Intelligent Devices.</returns>
        [DispId(14)] int MinorVersion
        {
            get;
            set;
        }
        /// <summary>
        /// [Optional Field] UseThisMinorVersion of the PellaTroInaoBasicInfo inbuild ojbect;  UseThisMinorVersion, shortkey: UseThisMinorVersion: 32-bit.
        /// </summary>
        [DispId(15)] int UseThisMinorVersion
        {
            get;
            set;
        }
        /// <summary>
        /// [Optional Field] AlphaVersion of the PellaTroInaoBasicInfo inbuild ojbect;  AlphaVersion, shortkey: AlphaVersion: 32-bit.
        /// </summary>
        /// <returns>The Alpha Version of the Intelligent Device.</returns>
        [DispId(16)] int AlphaVersion
        {
            get;
            set;
        }
        /// <summary>
        /// [Optional Field] Slots of the PellaTroInaoBasicInfo inbuild ojbect;  Slots: char(128).
        /// </summary>
        /// <returns>[Optional Field] Slot configuration of the Intelligent Device</returns>
        [DispId(17)] string Slots
        {
            get;
            set;
        }
        /// <summary>
        /// The Is...Null flags pair with the optional int properties NoIconSpecified, FileVersion,
        /// MajorVersion, MinorVersion, UseThisMinorVersion and AlphaVersion. An int always holds
        /// some number, so read the flag to know whether the paired value is absent rather than
        /// zero.
        /// </summary>
        [DispId(18)] bool IsNoIconSpecifiedNull
        {
            get;
            set;
        }

        [DispId(19)] bool IsFileVersionNull
        {
            get;
            set;
        }

        [DispId(20)] bool IsMajorVersionNull
        {
            get;
            set;
        }

        [DispId(21)] bool IsMinorVersionNull
        {
            get;
            set;
        }

        [DispId(22)] bool IsUseThisMinorVersionNull
        {
            get;
            set;
        }

        [DispId(23)] bool IsAlphaVersionNull
        {
            get;
            set;
        }
    }
    /// <summary>
    /// <para>Name : PellaTroInfo.</para>
    /// <para>Method: EDS Information Interface.</para>
    /// <para>Description : The EDS file information interface, which define the EDS information variable structure.</para>
    /// <para>Usage :  First, EDSBasicInfo property. 
    ///    Second, [ImplementedCategoryCLSIDs], [ImplementedCategoryNames], [DeviceNetVersions], [DeviceNetApplets], [PortNames], [PortCLSIDs] six elements.</para>
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("2871818C-4EBA-46F7-A6E8-1B3C5A11A58D")]
    public interface IRSEdsInfo
    {
        /// <summary>
        /// An PELLATRO basic information variable which compliance the data structure required by the EDS file bassic information.
        /// </summary>
        [DispId(1)] PellaTroBasicInfo EDSBasicInfo
        {
            get;
            set;
        }
        /// <summary>
        /// RegisterEDSInfo accepts this array and the five below as possibly empty but never null.
        /// Pass an empty array when there is nothing to list.
        /// </summary>
        [DispId(2)] string[] ImplementedCategoryCLSIDs
        {
            get;
            set;
        }
        [DispId(3)] string[] ImplementedCategoryNames
        {
            get;
            set;
        }
        [DispId(4)] string[] DeviceNetVersions
        {
            get;
            set;
        }
        [DispId(5)] string[] DeviceNetApplets
        {
            get;
            set;
        }
        [DispId(6)] string[] PortNames
        {
            get;
            set;
        }
        [DispId(7)] string[] PortCLSIDs
        {
            get;
            set;
        }
    }
}
