using System;
using System.Linq;
using System.Runtime.InteropServices;
using GalveFen;


namespace GalveFen
{
    /// <summary>
    /// Negative members break the bit pattern. Failure (-1) has every bit set, so
    /// Failure.HasFlag(x) is true for every member. DBFileNotExisted (-2) has every bit but the
    /// lowest, so its HasFlag is true for every positive member except Success. Test these two by
    /// equality, and combine only the positive single-bit values.
    /// </summary>
    [Flags()]
    public enum EDSDatabaseAccessResult : int
    {
        /// <summary>
        /// EDS DB not existed, needed to download a default DB;
        /// </summary>
        DBFileNotExisted            = -2,
        /// <summary>
        /// Access or operation result is Failure;
        /// </summary>
        Failure                     = -1,
        /// <summary>
        /// Access or operation result is Success;
        /// </summary>
        Success                     = 1,
        /// <summary>
        /// When register a new EDS, the existed EDS found;
        /// </summary>
        ExistedElement              = 2,
        /// <summary>
        /// The input EDS ASA key invalid or there is not in the EDS DB;
        /// </summary>
        NotHaveThisASAKey           = 4,
        /// <summary>
        /// The value is null value;
        /// </summary>
        ValueIsNull                 = 8,
        /// <summary>
        /// When use TryXXX functions, definitly return this value mean the input element should be show be a StringType;
        /// </summary>
        FieldIsNotStringValue       = 16,
        /// <summary>
        /// When use TryXXX functions, definitly return this value mean the input element should be show be a DWordType;
        /// </summary>
        FieldIsNotDWordValue        = 32,
        /// <summary>
        /// The build methods' docs return this when the element to remove or list is not in the
        /// database.
        /// </summary>
        NotExistedElement           = 64,
        /// <summary>
        /// The input ASA key format error;
        /// </summary>
        ErrorASAKeyFormat           = 128,
        /// <summary>
        /// No failure, but the ASA key not existed, the method: IsASAKeyExist() ues this code;
        /// </summary>
        SuccessAndCreateANewASAKey  = 256,
        /// <summary>
        /// When register EDS or active a link, if need to check the license, and the check failure, RS Eds OCX should return it;
        /// </summary>
        LicenseNotBeValidated       = 512,

        /// <summary>
        /// Every positive member is a distinct power of two from 1 up to 16384, so combined results
        /// add up. For example, ValueIsNull | NotExistedElement = 8 + 64 = 72.
        /// </summary>
        InputParameterError         = 1024,
        DatabaseBusy                = 2048,

        DataError                   = 4096,

        DBObjectExisted             = 8192,
        /// <summary>
        /// 16384 is 1 &lt;&lt; 14, the highest bit in use, so a new single-bit member would take
        /// 32768.
        /// </summary>
        ASAKeyExisted               = 16384
    }

    /// <summary>
    /// <para>Name : PellaTroInfo.</para>
    /// <para>Method : EDS Access API Interface.</para>
    /// <para>Description : The EDS file related accesss Methods.</para>
    /// <para>Usage :  First, GetEDSInfo(); 
    ///    Second. QueryEDSInfoBegin(); Third, QueryEDSInfo() , Fourth, QueryEDSInfoEnd(); 
    ///    Fifth, IsASAKeyExist();
    ///    Sixth, GetLocalizedProductNames();
    ///    Seventh, GetVendorName(); Eighth GetPublicProductTypeString() Ninth GetVendorSpecificProductTypeString();</para>
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("1871B7BD-9477-4E5A-83D5-49A43C9E1B68")]
    public interface IEdsDatabaseAccess
    {
        /// <summary>
        /// Get EDS file information from EDS database according an unique ASA key. 
        /// This method resovle the case, when need EDS info according an ASA key.
        /// </summary>
        /// <param name="ASAKey">An string ASA index key use to create the applcation DB element index. This index is an unique index with PellaTro EDS database.</param>
        /// <param name="pellaTroInfo">A PellaTroInfo object, return the API file information according the API file unique ASA key.<para>Return Result: Success(1), successful, return a valid PellaTroInfo struct, Failure(-1), the process failure, the returned pellaTroInfo maybe null.</para></param>
        /// <returns>An EDSDatabaseAccessResult value result. </returns>
        [DispId(1)]
        EDSDatabaseAccessResult GetEDSInfo(string ASAKey, out PellaTroInfo pellaTroInfo);

        /// <summary>
        /// Opens an enumeration. Call it before QueryEDSInfo and close with QueryEDSInfoEnd, in the
        /// order the interface usage lists.
        /// </summary>
        [DispId(2)]
        EDSDatabaseAccessResult QueryEDSInfoBegin();

        /// <summary>
        /// Enum all avalible EDS files information which store in  the EDS database from start, each run this function the enum point should move foward
        /// </summary>
        /// <param name="pellaTroInfos">A PellaTroInfo array, return maxCount API file information from start EDS information element.</param>
        /// <param name="count">An integer count, input the max element which can be return, and then passed to the EDS database, then return the remain element count to it.</param>
        /// <returns>An EDSDatabaseAccessResult value result..</returns>
        [DispId(3)]
        EDSDatabaseAccessResult QueryEDSInfo(out PellaTroInfo[] pellaTroInfos, ref int count);

        /// <summary>
        /// Closes the enumeration opened by QueryEDSInfoBegin.
        /// </summary>
        [DispId(4)]
        EDSDatabaseAccessResult QueryEDSInfoEnd();

        /// <summary>
        /// Existence comes back in isExist, apart from the result code. Per the result enum, this
        /// method reports a key it lacks as SuccessAndCreateANewASAKey rather than as a failure.
        /// </summary>
        [DispId(5)]
        EDSDatabaseAccessResult IsASAKeyExist(string strASAKey, out Boolean isExist);

        /// <summary>
        /// The two out arrays come back side by side, the same shape AddLocalizedProductNames takes
        /// as input.
        /// </summary>
        [DispId(6)]
        EDSDatabaseAccessResult GetLocalizedProductNames(string strASAKey, out string[] strLanguages, out string[] strProductNames);

        [DispId(7)]
        EDSDatabaseAccessResult GetVendorName(int vendorID, out string vendorName);

        /// <summary>
        /// Looks up by product type alone. The vendor-specific lookup below keys on vendor ID and
        /// product type together.
        /// </summary>
        [DispId(8)]
        EDSDatabaseAccessResult GetPublicProductTypeString(int productType, out string productTypeString);
        [DispId(9)]
        EDSDatabaseAccessResult GetVendorSpecificProductTypeString(int vendorID, int productType, out string productTypeString);

        /// <summary>
        /// Read side of AddAllClassMappings.
        /// </summary>
        [DispId(10)]
        EDSDatabaseAccessResult GetClassMappings(out string[] guids, out string[] data);

        /// <summary>
        /// Read side of AddAllExternalIDs. The Ex method on IEdsDatabaseAccess2 also returns a byte
        /// array per entry.
        /// </summary>
        [DispId(11)]
        EDSDatabaseAccessResult GetExternalIDs(out string[] asaKeys, out string[] externalIDs);
    }

    /// <summary>
    /// A published COM interface keeps its GUID and member list fixed. The added method therefore
    /// lives in a derived interface with its own GUID, and callers holding only IEdsDatabaseAccess
    /// keep working.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("45398F29-6C9F-48AE-B0F7-73DFC339EFC3")]
    public interface IEdsDatabaseAccess2 : IEdsDatabaseAccess
    {
        /// <summary>
        /// DispId 12 continues the base numbering of 1 to 11. Late-bound callers select a method by
        /// this number, so it must not repeat one used in the base.
        /// </summary>
        [DispId(12)]
        EDSDatabaseAccessResult GetExternalIDsEx(out string[] asaKeys, out string[] externalIDs, out byte[] duplicateExtIDSupported);
    }
}
