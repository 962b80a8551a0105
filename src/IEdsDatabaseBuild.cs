using System;
using System.Linq;
using System.Runtime.InteropServices;
using GalveFen;

namespace GalveFen
{
    /// <summary>
    /// <para>Name : PellaTroInfo.</para>
    /// <para>Method : EDS File Database Action Interface.</para>
    /// <para>Description : The EDS file related Build Methods.</para>
    /// <para>Usage :  First, RegisterReg().
    ///          Second, SetDBFile(), SetDBVersion (strDBVersion, strProductName, [DateTime]).</para>
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("F0E4411C-53BD-4F9A-AA08-B513919246E8")]
    public interface IEdsDatabaseBuild
    {
        /// <summary>
        /// Register a new EDS, if can no connect the database return failure code 2, the database is existed, before this function you also should call the SetDB() to set the EDS database path, then return success;.
        /// <para>Need to be called Before : RegisterReg(); RegisterASAKeyandCLSID(); </para>
        /// <para>Need to Call After : SetDB(), SetVersion()</para>
        /// </summary>
        /// <param name="pellaTroInfo">A PellaTroInfo variable which included all API file information, include [EDSBasicInfo] Property, and [ImplementedCategoryCLSIDs], [ImplementedCategoryNames], [DeviceNetVersions], [DeviceNetApplets], [PortNames], [PortCLSIDs] six elements, these six all can be empty but can't be null.</param>
        /// <param name="isNewOne">A 'Boolean' variable to identify whether the input model is a new model or not, it should be TRUE when the model is a new model, or it will be FALSE.<para>Return Result: Success(1), successful, Failure(-1), the process failure.</para></param>
        /// <returns> A EDSDatabaseAccessResult enum type value indicate the execute result, it can return the following results.
        /// <para> Success (1), failure(-1), ExistedElement(2), LicenseNotBeValidated(512).</para></returns>
        [DispId(1)]
        EDSDatabaseAccessResult RegisterEDSInfo(PellaTroInfo pellaTroInfo, bool isNewOne);

        /// <summary>
        /// Unregister an existed EDS from EDS database record which exist's ASA key is equal ASAKey input parameter. 
        /// This function will remove the option EDS's subkeys, its DeviceNet Version subtable, its DeviceNet Applet subtable,
        /// its Implement class ID table, its COMM port table, its topology related tables, these table columen will be removed when remove the EDS subkeys,
        /// this function will search the exist model count, if the count is  more than zero, the ext count will be set to it;
        /// </summary>
        /// <param name="strASAKey">An string ASA index key use to create the applcation DB element index. This index is an unique index with PellaTro EDS database.</param>
        /// <returns> A EDSDatabaseAccessResult enum type value indicate the execute result, it can return the following results.
        /// <para> Success (1), failure(-1), ExistedElement(2), NotHaveThisASAKey(4)., LicenseNotBeValidated(512).</para></returns>
        [DispId(2)]
        EDSDatabaseAccessResult UnregisterEDSInfo(string strASAKey);
    
        /// <summary>
        /// Save external IDs to database;
        /// </summary>
        /// <param name="Names">external ids, its format : 000001|2D79DA880FB3D4|000001|2D938003C7F801|000001|2D936D1F98DE4A|000001|5ECCFEF15D0515 </param>
        /// <param name="Data">The store value, each unit use '|' to split data, when save the data NewLine, and use the '|' to split the data, then the string looks like the other data;</param>
        /// <returns> A EDSDatabaseAccessResult enum type value indicate the execute result, it can return the following results.
        /// <para> Success (1), failure(-1), ExistedElement(2), NotHaveThisASAKey(4)., LicenseNotBeValidated(512).</para></returns>
        [DispId(3)]
        EDSDatabaseAccessResult AddAllExternalIDs(string[] Names, string[] Data);

        /// <summary>
        /// Remove an external ID from database;
        /// </summary>
        /// <param name="strASAKey">As an input parameter, is the remove object's index.</param>
        /// <returns> A EDSDatabaseAccessResult enum type value indicate the execute result, it can return the following results.
        /// <para> Success (1), failure(-1), ExistedElement(2), NotHaveThisASAKey(4)., LicenseNotBeValidated(512).</para></returns>
        [DispId(4)]
        EDSDatabaseAccessResult RemoveExternalID(string strASAKey);

        /// <summary>
        /// Set all class mapping to db;
        /// </summary>
        /// <param name="Names">class mapping names, its format : 000001|2D79DA880FB3D4|000001|2D938003C7F801|000001|2D936D1F98DE4A|000001|5ECCFEF15D0515 </param>
        /// <param name="Data">The class mappings data, each unit use '|' to split data, when save the data NewLine, and use the '|' to split the data, then the string looks like the other data;</param>
        /// <returns> A EDSDatabaseAccessResult enum type value indicate the execute result, it can return the following results.
        /// <para> Success (1), failure(-1), ExistedElement(2), NotHaveThisASAKey(4)., LicenseNotBeValidated(512).</para></returns>
        [DispId(5)]
        EDSDatabaseAccessResult AddAllClassMappings(string[] Names, string[] Data);

        /// <summary>
        /// Remove a class mapping from database;
        /// </summary>
        /// <param name="guid">The class mapping guid, this element will be removed. It's format just like this string: "{2D79DA88-0FB3D3-5ECCFEF1-5D0515}"</param>
        /// <returns> A EDSDatabaseAccessResult enum type value indicate the execute result, it can return the following results.
        /// <para> Success (1), failure(-1), ExistedElement(2), NotHaveThisASAKey(4)., LicenseNotBeValidated(512).</para></returns>
        [DispId(6)]
        EDSDatabaseAccessResult RemoveClassMapping(string guid);

        /// <summary>
        /// Add localized product names to database;
        /// </summary>
        /// <param name="strASAKey">An string ASA index key use to create the applcation DB element index. This index is an unique index with PellaTro EDS database.</param>
        /// <param name="strLanguages">Localized Languages string arry.</param>
        /// <param name="strProductNames">Localized Product Names string arry.</param>
        /// <returns> A EDSDatabaseAccessResult enum type value indicate the execute result, it can return the following results.
        /// <para> Success (1), failure(-1), ExistedElement(2), NotHaveThisASAKey(4)., LicenseNotBeValidated(512).</para></returns>
        [DispId(7)]
        EDSDatabaseAccessResult AddLocalizedProductNames(string strASAKey, string[] strLanguages, string[] strProductNames);

        /// <summary>
        /// Remove localized product names according the ASA key.
        /// </summary>
        /// <param name="strASAKey">An string ASA index key use to create the applcation DB element index. This index is an unique index with PellaTro EDS database.</param>
        /// <returns> A EDSDatabaseAccessResult enum type value indicate the execute result, it can return the following results.
        /// Success(1), successful, Failure(-1), Failed, NotExistedElement(64), this element not existed, NotHaveThisASAKey(4), no the ASA key.</returns>
        [DispId(8)]
        EDSDatabaseAccessResult RemoveLocalizedProductNames(string strASAKey);

        /// <summary>
        /// Add or modify a Vendor ID's Names to EDS database, If the Vendor ID exist modify it's name.
        /// </summary>
        /// <param name="vendorID">The vendor ID which to be added or modifed.</param>
        /// <param name="vendorName">The vender name of the vendor ID.<para>Return Result: Success(1), successful, Failure(-1), the process failure, ExistedElement (2), the element being set existed.</para></param>
        /// <returns>Success(1), successful, Failure(-1), the process failure, ExistedElement (2), the element being add existed. LicenseNotBeValidated(512)</returns>
        [DispId(9)]
        EDSDatabaseAccessResult AddVendorName(int vendorID, string vendorName);

        /// <summary>
        /// Add or modify a ProductType's string to table "Public-ProductType-String" according the ProductType ID in the EDS database, If the Product ID exist modify it's name.
        /// </summary>
        /// <param name="productType">The product type ID which to be added or modifed.</param>
        /// <param name="productTypeString">The product type name of the product type string.</param>
        /// <returns>Success(1), successful, Failure(-1), the process failure, ExistedElement (2), the element being add existed. LicenseNotBeValidated(512)</returns>
        [DispId(10)]
        EDSDatabaseAccessResult AddPublicProductTypeString(int productType, string productTypeString);
        /// <summary>
        /// Add or modify a Vendor specified ProductType's string to table "Vendor-Specific-ProductType-String" according the ProductType ID in the EDS database, If the Product ID exist modify it's name.
        /// </summary>
        /// <param name="vendorID">The vender ID which to be added or modifed.</param>
        /// <param name="productType">The product type ID to be added or modifed.</param>
        /// <param name="productTypeString">The product type name of the product type ID.</param>
        /// <returns>Success(1), successful, Failure(-1), the process failure, ExistedElement (2), the element being add existed. LicenseNotBeValidated(512)</returns>
        [DispId(11)]
        EDSDatabaseAccessResult AddVendorSpecificProductTypeString(int vendorID, int productType, string productTypeString);
        
        /// <summary>
        /// Set the used EDS database path to the EDS database, EDS database interface class will use this path to access the database file if failure it will return a failure result.
        /// </summary>
        /// <param name="dbFile">A string database file include the full path and file name with extents.<para>Return Result: Success(1), successful, Failure(-1), the process failure.</para></param>
        /// <returns>Success(1), successful, Failure(-1), the process failure. LicenseNotBeValidated(512)</returns>
        [DispId(12)]
        EDSDatabaseAccessResult SetDBFile(string dbFile);

        /// <summary>
        /// Set a new version record to EDS database PellaTro_Version which has the follow field, Version, Date, User, this function will inbuild one recode according this new version, and 
        /// set this new version to the top of the version sructure, meas top is the new version, it will pushed into the database file at once.
        /// </summary>
        /// <param name="strVersion">The new version, maybe default value is '4.0.0'; just like '4.1.0' or '3.0.5';</param>
        /// <param name="strProductName">The product name stored with the version record;</param>
        /// <param name="dateTime">The date of the version record.</param>
        /// <returns>A EDSDatabaseAccessResult enum type value indicate the execute result, it can return the following results.
        /// <para> Success(1), failure(-1), LicenseNotBeValidated(512).</para></returns>
        [DispId(13)]
        EDSDatabaseAccessResult SetDBVersion(string strVersion, string strProductName, DateTime dateTime);

        /// <summary>
        /// Get all vendor ids and names from the database.
        /// </summary>
        /// <param name="vendorIDs">[Output] return all vendor ids which stored in the database..</param>
        /// <param name="vendorNames">[Output] return all vendor names which stored in the database.<para>Return Result: Success(1), successful,  Failure(-1), the process failure, the returned pellaTroInfo maybe null.</para></param>
        /// <returns>A EDSDatabaseAccessResult enum type value indicate the execute result, it can return the following results.
        /// <para> Success(1), successful, Failure(-1), the process failure, NotExistedElement(64), this element not existed, LicenseNotBeValidated(512).</para></returns>
        [DispId(14)]
        EDSDatabaseAccessResult GetAllVendorNames(out int[] vendorIDs, out string[] vendorNames);

        /// <summary>
        /// Get all public product types and type names from the database.
        /// </summary>
        /// <param name="productTypes">[Output] return all product types which stored in the database.</param>
        /// <param name="productTypeStrings">[Output] return all product type strings which stored in the database.<para>Return Result: Success(1), successful,  Failure(-1), the process failure, the returned pellaTroInfo maybe null.</para></param>
        /// <returns>A EDSDatabaseAccessResult enum type value indicate the execute result, it can return the following results.
        /// <para> Success(1), successful, Failure(-1), the process failure, NotExistedElement(64), this element not existed, LicenseNotBeValidated(512).</para></returns>
        [DispId(15)]
        EDSDatabaseAccessResult GetAllPublicProductTypeString(out int[] productTypes, out string[] productTypeStrings);

        /// <summary>
        /// Get all vendor specified product types and type names from the database.
        /// </summary>
        /// <param name="vendorIDs">[Output] return all vendor ids which stored in the database.</param>
        /// <param name="productTypes">[Output] return all vendor specified product types which stored in the database..</param>
        /// <param name="productTypeStrings">[Output] return all vendor specified product type strings which stored in the database.<para>Return Result: Success(1), successful,  Failure(-1), the process failure, the returned pellaTroInfo maybe null.</para></param>
        /// <returns>A EDSDatabaseAccessResult enum type value indicate the execute result, it can return the following results.
        /// <para> Success(1), successful, Failure(-1), the process failure, NotExistedElement(64), this element not existed, LicenseNotBeValidated(512).</para></returns>
        [DispId(16)]
        EDSDatabaseAccessResult GetAllVendorSpecificProductTypeString(out int[] vendorIDs, out int[] productTypes, out string[] productTypeStrings);

        /// <summary>
        /// <para>Description: Some EDS's InBuild optimize process depond on this function.</para>
        /// <para>Edited on: 2012-03-08 created.</para>
        /// </summary>
        /// <returns>A EDSDatabaseAccessResult enum type value indicate the execute result, it can return the following results.
        /// Success(1), successful, Failure(-1), the process failure.</returns>
        [DispId(17)]
        EDSDatabaseAccessResult CommitEDSChanges();
    }
    /// <summary>
    /// A published COM interface keeps its GUID and member list fixed. AddAllExternalIDsEx is
    /// therefore added through this derived interface with its own GUID, and clients built against
    /// IEdsDatabaseBuild stay valid. DispId 18 follows CommitEDSChanges (17) in the base. Each
    /// dispatch ID must stay unique across base and derived interface, since late-bound callers
    /// pick the method by that number alone. The extra byte array travels with Names and Data for
    /// the external IDs. GetExternalIDsEx on IEdsDatabaseAccess2 hands the same kind of array back
    /// as duplicateExtIDSupported. A further addition would need another derived interface, a new
    /// GUID and DispId 19 or higher.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("C68C224E-6B7E-4D66-95FC-4515A7538834")]
    public interface IEdsDatabaseBuild2 : IEdsDatabaseBuild
    {
        /// <summary>
        /// Save external IDs to database;
        /// </summary>
        /// <param name="Names">external ids, its format : 000001|2D79DA880FB3D4|000001|2D938003C7F801|000001|2D936D1F98DE4A|000001|5ECCFEF15D0515 </param>
        /// <param name="Data">The store value, each unit use '|' to split data, when save the data NewLine, and use the '|' to split the data, then the string looks like the other data;</param>
        /// <param name="duplicateExternalIDSupported">The store value, each unit use '|' to split data, when save the data NewLine, and use the '|' to split the data, then the string looks like the other data;</param>
        /// <returns> A EDSDatabaseAccessResult enum type value indicate the execute result, it can return the following results.
        /// <para> Success (1), failure(-1), ExistedElement(2), NotHaveThisASAKey(4)., LicenseNotBeValidated(512).</para></returns>
        [DispId(18)]
        EDSDatabaseAccessResult AddAllExternalIDsEx(string[] Names, string[] Data, byte[] duplicateExternalIDSupported);
    }
}
