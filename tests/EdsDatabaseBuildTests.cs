/*
 * Exercises the EDS database builder against a fresh database file for each test. Writes go
 * through an open EdsDatabaseBuild. They are then checked by opening a separate EdsDatabaseAccess,
 * or a raw DBAccess where a stored column or a predefined flag must be seen directly. Several
 * tests rely on an order of calls: bind the file with SetDBFile, write, then CommitEDSChanges.
 * Only after that commit do other readers see the rows. Disposing the builder drops whatever was
 * written after the last commit.
 */
using System;
using System.Linq;
using GalveFen;
using Xunit;

namespace GalveFen.Tests
{
    /// <summary>
    /// Inherits a new database file and folder per test from EdsTestBase, so no test sees another
    /// test's rows.
    /// </summary>
    public class EdsDatabaseBuildTests : EdsTestBase
    {
        /// <summary>
        /// Opens a new reader for each call, so the result shows only committed data. The result
        /// code of GetEDSInfo is ignored, and the tests expect info to come back null when the key
        /// is absent.
        /// </summary>
        private PellaTroInfo read(string key)
        {
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile))
            {
                PellaTroInfo info;
                access.GetEDSInfo(key, out info);
                return info;
            }
        }

        [Fact]
        public void SetDBFile_RefusesEveryCallUntilAnExistingFileIsSet()
        {
            // Until SetDBFile succeeds, the builder has no file, and each call is expected to
            // answer DBFileNotExisted.
            using (EdsDatabaseBuild build = new EdsDatabaseBuild())
            {
                int[] ids;
                string[] names;
                Assert.Equal(EDSDatabaseAccessResult.DBFileNotExisted, build.RegisterEDSInfo(Eds(Key1), true));
                Assert.Equal(EDSDatabaseAccessResult.DBFileNotExisted, build.GetAllVendorNames(out ids, out names));
                Assert.Equal(EDSDatabaseAccessResult.DBFileNotExisted, build.CommitEDSChanges());
                // A path with no file behind it is refused in the same way and leaves the builder
                // still unbound.
                Assert.Equal(EDSDatabaseAccessResult.DBFileNotExisted, build.SetDBFile(DBFile + ".missing"));
                Assert.Equal(EDSDatabaseAccessResult.Success, build.SetDBFile(DBFile));
                // This vendor write is never committed, so disposing the builder at the end of the
                // block discards it.
                Assert.Equal(EDSDatabaseAccessResult.Success, build.AddVendorName(1, "Fenlevio"));
            }
            // Drops the PortItem table straight through DBAccess and commits, so the file exists
            // but its schema is incomplete.
            DBAccess dbAccess = new DBAccess(DBFile);
            dbAccess.AlterTable("PortItem", "DROP TABLE [PortItem]");
            dbAccess.CommitTransaction();
            dbAccess.Dispose();
            using (EdsDatabaseBuild build = new EdsDatabaseBuild())
            {
                PellaTroInfo info = Eds(Key1);
                // The info carries one port pair, so registering it would need the dropped
                // PortItem table.
                info.PortNames = new string[] { "Ethernet" };
                info.PortCLSIDs = new string[] { "{P1}" };
                // Binding to the damaged file is expected to report DatabaseBusy, not success.
                Assert.Equal(EDSDatabaseAccessResult.DatabaseBusy, build.SetDBFile(DBFile));
                // Because the bind failed, the builder is still unbound and the register call
                // falls back to DBFileNotExisted.
                Assert.Equal(EDSDatabaseAccessResult.DBFileNotExisted, build.RegisterEDSInfo(info, true));
            }
        }

        [Fact]
        public void RegisterEDSInfo_InsertsANewKeyAndUpdatesAnExistingOne()
        {
            using (EdsDatabaseBuild build = OpenBuild())
            {
                Assert.Equal(EDSDatabaseAccessResult.Success, build.RegisterEDSInfo(Eds(Key1, "First"), true));
                // Registering the same key again with false is expected to return ASAKeyExisted.
                // The stored row is still replaced, which the read of "Second" after the commit
                // confirms.
                Assert.Equal(EDSDatabaseAccessResult.ASAKeyExisted, build.RegisterEDSInfo(Eds(Key1, "Second"), false));
                build.CommitEDSChanges();
            }
            Assert.Equal("Second", read(Key1).EDSBasicInfo.ProductName);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("0001000C0003010")]
        [InlineData("0001000C0003010G")]
        public void RegisterEDSInfo_RefusesAKeyThatIsNotSixteenHexDigits(string key)
        {
            using (EdsDatabaseBuild build = OpenBuild())
            {
                Assert.Equal(EDSDatabaseAccessResult.ErrorASAKeyFormat, build.RegisterEDSInfo(Eds(key), true));
                // Unregistering applies the same key format check before looking the key up.
                Assert.Equal(EDSDatabaseAccessResult.ErrorASAKeyFormat, build.UnregisterEDSInfo(key));
                // Mixed upper- and lower-case hex of length sixteen passes, so the check does not
                // depend on case.
                Assert.Equal(EDSDatabaseAccessResult.Success, build.RegisterEDSInfo(Eds("abcdefABCDEF0123"), true));
            }
        }

        [Fact]
        public void RegisterEDSInfo_RefusesUnpairedArraysAndStoresNullPairsAsNull()
        {
            using (EdsDatabaseBuild build = OpenBuild())
            {
                PellaTroInfo info = Eds(Key1);
                // Category CLSIDs stay an empty array while the names become null. That unequal
                // pair is refused.
                info.ImplementedCategoryNames = null;
                Assert.Equal(EDSDatabaseAccessResult.InputParameterError, build.RegisterEDSInfo(info, true));
                info = Eds(Key1);
                // One applet against zero versions is an unequal pair, so it is refused.
                info.DeviceNetApplets = new string[] { "Applet" };
                Assert.Equal(EDSDatabaseAccessResult.InputParameterError, build.RegisterEDSInfo(info, true));
                info = Eds(Key1);
                // Null CLSIDs against an empty names array also count as unpaired.
                info.PortCLSIDs = null;
                Assert.Equal(EDSDatabaseAccessResult.InputParameterError, build.RegisterEDSInfo(info, true));
                info = Eds(Key1);
                // When both halves of a pair are null the info is accepted, and the port list
                // reads back as null rather than empty.
                info.PortCLSIDs = null;
                info.PortNames = null;
                Assert.Equal(EDSDatabaseAccessResult.Success, build.RegisterEDSInfo(info, true));
                build.CommitEDSChanges();
            }
            Assert.Null(read(Key1).PortNames);
        }

        [Fact]
        public void RegisterEDSInfo_ReusesKnownCategoriesVersionsAndPortsAndAppendsNewOnes()
        {
            // The first EDS seeds one category, one DeviceNet version and one port, each getting
            // index 0 in its shared table.
            PellaTroInfo first = Eds(Key1);
            first.ImplementedCategoryCLSIDs = new string[] { "{C1}" };
            first.ImplementedCategoryNames = new string[] { "Adapter" };
            first.DeviceNetVersions = new string[] { "1.0" };
            first.DeviceNetApplets = new string[] { "A1" };
            first.PortNames = new string[] { "Ethernet" };
            first.PortCLSIDs = new string[] { "{P1}" };
            Register(first);

            PellaTroInfo second = Eds(Key2);
            // Worked example: {C2} is new and is appended as index 1, while {C1} matches the
            // existing index 0. The row therefore stores the indices in input order, "1,0".
            second.ImplementedCategoryCLSIDs = new string[] { "{C2}", "{C1}" };
            second.ImplementedCategoryNames = new string[] { "Drive", "Adapter" };
            // Version 1.0 reuses index 0 and 2.0 is appended as index 1, giving "0,1". The applets
            // ride along with their versions.
            second.DeviceNetVersions = new string[] { "1.0", "2.0" };
            second.DeviceNetApplets = new string[] { "A1", "A2" };
            // The same port as the first EDS reuses index 0, so Ports is just "0".
            second.PortNames = new string[] { "Ethernet" };
            second.PortCLSIDs = new string[] { "{P1}" };
            Register(second);

            // Reads the raw row through DBAccess to see the stored index lists, which
            // EdsDatabaseAccess resolves away.
            DBAccess dbAccess = new DBAccess(DBFile);
            EDSInfo row = dbAccess.GetEDSInfo(Key2);
            dbAccess.Dispose();
            Assert.Equal("1,0", row.ImplementedCategories);
            Assert.Equal("0,1", row.DNetVersions);
            Assert.Equal("0", row.Ports);

            // Reading through EdsDatabaseAccess maps the indices back to the values in the order
            // they were registered.
            PellaTroInfo info = read(Key2);
            Assert.Equal(new string[] { "{C2}", "{C1}" }, info.ImplementedCategoryCLSIDs);
            Assert.Equal(new string[] { "Drive", "Adapter" }, info.ImplementedCategoryNames);
            Assert.Equal(new string[] { "A1", "A2" }, info.DeviceNetApplets);
            // Both keys point at the same port entry, so their CLSID lists must be equal.
            Assert.Equal(read(Key1).PortCLSIDs, info.PortCLSIDs);
        }

        [Fact]
        public void QuotesInNamesSurviveTheRoundTrip()
        {
            // Single quotes appear in every kind of stored text: product name, category name,
            // vendor name, localized name and class mapping data. Each one must come back
            // unchanged after a commit.
            PellaTroInfo info = Eds(Key1, "Rack 'A'");
            info.ImplementedCategoryCLSIDs = new string[] { "{C1}" };
            info.ImplementedCategoryNames = new string[] { "Bob's Adapter" };
            using (EdsDatabaseBuild build = OpenBuild())
            {
                // Result codes of these writes are not asserted; only the round trip is checked.
                build.RegisterEDSInfo(info, false);
                build.AddVendorName(7, "O'Brien");
                build.AddLocalizedProductNames(Key1, new string[] { "fr" }, new string[] { "L'adaptateur" });
                build.AddAllClassMappings(new string[] { "{M'1}" }, new string[] { "it's" });
                build.CommitEDSChanges();
            }
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile))
            {
                PellaTroInfo back;
                string vendorName;
                string[] languages, names, guids, data;
                access.GetEDSInfo(Key1, out back);
                access.GetVendorName(7, out vendorName);
                access.GetLocalizedProductNames(Key1, out languages, out names);
                access.GetClassMappings(out guids, out data);
                Assert.Equal("Rack 'A'", back.EDSBasicInfo.ProductName);
                Assert.Equal("Bob's Adapter", back.ImplementedCategoryNames[0]);
                Assert.Equal("O'Brien", vendorName);
                Assert.Equal("L'adaptateur", names[0]);
                Assert.Equal("it's", data[0]);
            }
        }

        [Fact]
        public void RegisterEDSInfo_StoresAFileVersionFlaggedNullAsNull()
        {
            PellaTroInfo info = Eds(Key1);
            // The null flag on the file version must survive storage. The FileVersion value of 3
            // set by Eds does not override it.
            info.EDSBasicInfo.IsFileVersionNull = true;
            Register(info);
            Assert.True(read(Key1).EDSBasicInfo.IsFileVersionNull);
        }

        [Fact]
        public void RegisterMultiEDSInfos_StoresEachAndReportsABadKey()
        {
            using (EdsDatabaseBuild build = OpenBuild())
            {
                // Both valid keys in one batch return Success.
                Assert.Equal(EDSDatabaseAccessResult.Success, build.RegisterMultiEDSInfos(new PellaTroInfo[] { Eds(Key1), Eds(Key2) }, true));
                // The bad key comes first in this batch and the batch reports ErrorASAKeyFormat.
                // Key3 after it is still stored, as the reads below show, so one bad entry does
                // not stop the rest.
                Assert.Equal(EDSDatabaseAccessResult.ErrorASAKeyFormat, build.RegisterMultiEDSInfos(new PellaTroInfo[] { Eds("bad"), Eds(Key3) }, true));
                build.CommitEDSChanges();
            }
            Assert.NotNull(read(Key1));
            Assert.NotNull(read(Key2));
            Assert.NotNull(read(Key3));
        }

        [Fact]
        public void UnregisterEDSInfo_RemovesAKnownKeyOnly()
        {
            Register(Eds(Key1));
            using (EdsDatabaseBuild build = OpenBuild())
            {
                // An unknown but well-formed key gives NotHaveThisASAKey and removes nothing.
                Assert.Equal(EDSDatabaseAccessResult.NotHaveThisASAKey, build.UnregisterEDSInfo(Key2));
                Assert.Equal(EDSDatabaseAccessResult.Success, build.UnregisterEDSInfo(Key1));
                build.CommitEDSChanges();
            }
            // After the commit, the removed key reads back as null.
            Assert.Null(read(Key1));
        }

        [Fact]
        public void ExternalIDs_AreInsertedUpdatedByNameAndRemoved()
        {
            using (EdsDatabaseBuild build = OpenBuild())
            {
                // Entries n1 and n2 are inserted with data d1 and d2.
                Assert.Equal(EDSDatabaseAccessResult.Success, build.AddAllExternalIDs(new string[] { "n1", "n2" }, new string[] { "d1", "d2" }));
                // Matching is by name: n1 already exists, so its data becomes e1 and its duplicate
                // flag becomes 1, while n3 is appended.
                Assert.Equal(EDSDatabaseAccessResult.Success, build.AddAllExternalIDsEx(new string[] { "n1", "n3" }, new string[] { "e1", "e3" }, new byte[] { 1, 0 }));
                // One name against zero data entries is refused as an input error.
                Assert.Equal(EDSDatabaseAccessResult.InputParameterError, build.AddAllExternalIDs(new string[] { "n1" }, new string[0]));
                Assert.Equal(EDSDatabaseAccessResult.Success, build.RemoveExternalID("n2"));
                // A second removal of the same name reports NotHaveThisASAKey. Class mappings and
                // localized names report NotExistedElement in this case instead.
                Assert.Equal(EDSDatabaseAccessResult.NotHaveThisASAKey, build.RemoveExternalID("n2"));
                build.CommitEDSChanges();
            }
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile))
            {
                string[] names, data;
                byte[] duplicates;
                // Expected result, traced from the calls above: n2 is gone, leaving n1 updated in
                // place and n3 after it, with duplicate flags 1 and 0.
                Assert.Equal(EDSDatabaseAccessResult.Success, access.GetExternalIDsEx(out names, out data, out duplicates));
                Assert.Equal(new string[] { "n1", "n3" }, names);
                Assert.Equal(new string[] { "e1", "e3" }, data);
                Assert.Equal(new byte[] { 1, 0 }, duplicates);
                // The plain getter returns the same data without the duplicate flags.
                Assert.Equal(EDSDatabaseAccessResult.Success, access.GetExternalIDs(out names, out data));
                Assert.Equal(new string[] { "e1", "e3" }, data);
            }
        }

        [Fact]
        public void ClassMappings_AreInsertedUpdatedByNameAndRemoved()
        {
            using (EdsDatabaseBuild build = OpenBuild())
            {
                build.AddAllClassMappings(new string[] { "{G1}", "{G2}" }, new string[] { "d1", "d2" });
                // The mapping for {G1} already exists, so its data is replaced by "new" and no
                // second row is added.
                build.AddAllClassMappings(new string[] { "{G1}" }, new string[] { "new" });
                Assert.Equal(EDSDatabaseAccessResult.Success, build.RemoveClassMapping("{G2}"));
                // Removing the same GUID again returns NotExistedElement.
                Assert.Equal(EDSDatabaseAccessResult.NotExistedElement, build.RemoveClassMapping("{G2}"));
                build.CommitEDSChanges();
            }
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile))
            {
                string[] guids, data;
                Assert.Equal(EDSDatabaseAccessResult.Success, access.GetClassMappings(out guids, out data));
                Assert.Equal(new string[] { "{G1}" }, guids);
                Assert.Equal(new string[] { "new" }, data);
            }
        }

        [Fact]
        public void LocalizedProductNames_AreUpsertedPerLanguageAndRemoved()
        {
            using (EdsDatabaseBuild build = OpenBuild())
            {
                // Entries are keyed by EDS key plus language.
                build.AddLocalizedProductNames(Key1, new string[] { "en", "de" }, new string[] { "Adapter", "Adapterl" });
                // Only the German name for Key1 is replaced; the English one stays.
                build.AddLocalizedProductNames(Key1, new string[] { "de" }, new string[] { "Adapter DE" });
                build.AddLocalizedProductNames(Key2, new string[] { "en" }, new string[] { "Other" });
                // Removal drops every language stored for Key2.
                Assert.Equal(EDSDatabaseAccessResult.Success, build.RemoveLocalizedProductNames(Key2));
                Assert.Equal(EDSDatabaseAccessResult.NotExistedElement, build.RemoveLocalizedProductNames(Key2));
                build.CommitEDSChanges();
            }
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile))
            {
                string[] languages, names;
                Assert.Equal(EDSDatabaseAccessResult.Success, access.GetLocalizedProductNames(Key1, out languages, out names));
                // Expected result: the languages keep their first insertion order, and only the
                // German name shows the update.
                Assert.Equal(new string[] { "en", "de" }, languages);
                Assert.Equal(new string[] { "Adapter", "Adapter DE" }, names);
                // A key with no names left returns an empty array, not null, which Assert.Empty
                // requires. The result code is not checked here.
                access.GetLocalizedProductNames(Key2, out languages, out names);
                Assert.Empty(names);
            }
        }

        [Fact]
        public void AddVendorName_AddsRenamesAndKeepsUnchangedOrPredefinedNames()
        {
            DBAccess dbAccess = new DBAccess(DBFile);
            // Writes a predefined vendor straight into the table before any builder opens the
            // file.
            dbAccess.WriteVendorID(new VendorID { ID = 2, VendorName = "Predefined", IsPredefined = true });
            dbAccess.CommitTransaction();
            dbAccess.Dispose();
            using (EdsDatabaseBuild build = OpenBuild())
            {
                Assert.Equal(EDSDatabaseAccessResult.Success, build.AddVendorName(1, "Old"));
                // The same id with a different name is a rename and succeeds.
                Assert.Equal(EDSDatabaseAccessResult.Success, build.AddVendorName(1, "New"));
                // The same id with the same name changes nothing and reports ExistedElement.
                Assert.Equal(EDSDatabaseAccessResult.ExistedElement, build.AddVendorName(1, "New"));
                // A predefined vendor keeps its name, so the attempt to rename it is refused with
                // ExistedElement.
                Assert.Equal(EDSDatabaseAccessResult.ExistedElement, build.AddVendorName(2, "Other"));
                int[] ids;
                string[] names;
                Assert.Equal(EDSDatabaseAccessResult.Success, build.GetAllVendorNames(out ids, out names));
                // The list is expected in the order id 2, then id 1, with the predefined name
                // untouched.
                Assert.Equal(new int[] { 2, 1 }, ids);
                Assert.Equal(new string[] { "Predefined", "New" }, names);
                build.CommitEDSChanges();
            }
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile))
            {
                string name;
                Assert.Equal(EDSDatabaseAccessResult.Success, access.GetVendorName(1, out name));
                Assert.Equal("New", name);
                // An id that was never added gives ValueIsNull rather than an error.
                Assert.Equal(EDSDatabaseAccessResult.ValueIsNull, access.GetVendorName(3, out name));
            }
        }

        [Fact]
        public void ProductTypeStrings_AreKeptApartForPublicAndVendorSpecificTypes()
        {
            using (EdsDatabaseBuild build = OpenBuild())
            {
                Assert.Equal(EDSDatabaseAccessResult.Success, build.AddPublicProductTypeString(12, "Adapter"));
                // Vendor-specific types are keyed by vendor id plus type, so type 12 can exist
                // here and as a public type without clashing.
                Assert.Equal(EDSDatabaseAccessResult.Success, build.AddVendorSpecificProductTypeString(1, 12, "Vendor Adapter"));
                // A new string for an existing vendor and type pair is stored as a rename.
                Assert.Equal(EDSDatabaseAccessResult.Success, build.AddVendorSpecificProductTypeString(1, 12, "Renamed"));
                // Repeating an unchanged public string reports ExistedElement.
                Assert.Equal(EDSDatabaseAccessResult.ExistedElement, build.AddPublicProductTypeString(12, "Adapter"));
                int[] vendorIDs, types;
                string[] strings;
                Assert.Equal(EDSDatabaseAccessResult.Success, build.GetAllPublicProductTypeString(out types, out strings));
                // The public list holds only the public string; the vendor-specific row with the
                // same type number is kept out of it.
                Assert.Equal(new string[] { "Adapter" }, strings);
                Assert.Equal(EDSDatabaseAccessResult.Success, build.GetAllVendorSpecificProductTypeString(out vendorIDs, out types, out strings));
                Assert.Equal(new int[] { 1 }, vendorIDs);
                Assert.Equal(new string[] { "Renamed" }, strings);
                build.CommitEDSChanges();
            }
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile))
            {
                string text;
                Assert.Equal(EDSDatabaseAccessResult.Success, access.GetPublicProductTypeString(12, out text));
                Assert.Equal("Adapter", text);
                Assert.Equal(EDSDatabaseAccessResult.Success, access.GetVendorSpecificProductTypeString(1, 12, out text));
                Assert.Equal("Renamed", text);
                // The same type number under another vendor has no entry and gives ValueIsNull.
                Assert.Equal(EDSDatabaseAccessResult.ValueIsNull, access.GetVendorSpecificProductTypeString(2, 12, out text));
            }
        }

        [Fact]
        public void PredefinedProductTypesStayAndReservedNamesAreNeverPredefined()
        {
            DBAccess dbAccess = new DBAccess(DBFile);
            // Three predefined rows are written directly through DBAccess: public type 5, vendor 1
            // type 6, and vendor 1.
            dbAccess.WriteProductType(new ProductType { ProdType = 5, ProdTypeStr = "Fixed", IsPredefined = true });
            dbAccess.WriteProductType(new ProductType { VendorID = 1, ProdType = 6, ProdTypeStr = "Old", IsPredefined = true });
            dbAccess.WriteVendorID(new VendorID { ID = 1, VendorName = "Old", IsPredefined = true });
            // Updating a product type to the name "Reserved" with IsPredefined set is expected to
            // store it as not predefined. The next line does the same for the vendor.
            dbAccess.UpdateProductType(new ProductType { VendorID = 1, ProdType = 6, ProdTypeStr = "Reserved", IsPredefined = true });
            dbAccess.UpdateVendorID(new VendorID { ID = 1, VendorName = "Reserved", IsPredefined = true });
            dbAccess.CommitTransaction();
            // The flag is checked on the same connection after the commit.
            Assert.False(dbAccess.GetProductType(1, 6).IsPredefined);
            Assert.False(dbAccess.GetVendorID(1).IsPredefined);
            dbAccess.Dispose();
            using (EdsDatabaseBuild build = OpenBuild())
            {
                // Public type 5 is still predefined, so changing it is refused.
                Assert.Equal(EDSDatabaseAccessResult.ExistedElement, build.AddPublicProductTypeString(5, "Changed"));
                // Vendor 1 type 6 lost its predefined flag in the update above, so it can be
                // renamed.
                Assert.Equal(EDSDatabaseAccessResult.Success, build.AddVendorSpecificProductTypeString(1, 6, "Mine"));
                // Vendor 1 is no longer predefined either, so renaming it succeeds.
                Assert.Equal(EDSDatabaseAccessResult.Success, build.AddVendorName(1, "Mine"));
            }
        }

        [Fact]
        public void SetDBVersion_KeepsOneVersionRow()
        {
            using (EdsDatabaseBuild build = OpenBuild())
            {
                // Two versions are set in sequence, and the second one has no product name.
                Assert.Equal(EDSDatabaseAccessResult.Success, build.SetDBVersion("4.0.0", "First", new DateTime(2024, 3, 5, 7, 8, 9)));
                Assert.Equal(EDSDatabaseAccessResult.Success, build.SetDBVersion("4.1.0", null, new DateTime(2025, 11, 25, 17, 18, 19)));
                build.CommitEDSChanges();
            }
            DBAccess dbAccess = new DBAccess(DBFile);
            // Reading the version back gives the second call's values, including the null product
            // and its full date and time.
            EDSDBVersion version = dbAccess.GetEDSDBVersion();
            dbAccess.Dispose();
            Assert.Equal("4.1.0", version.Version);
            Assert.Null(version.Product);
            Assert.Equal(new DateTime(2025, 11, 25, 17, 18, 19), version.Datetime);
        }

        [Fact]
        public void CommitEDSChanges_ShowsWritesToReadersAndDisposeDiscardsTheRest()
        {
            using (EdsDatabaseBuild build = OpenBuild())
            {
                build.RegisterEDSInfo(Eds(Key1), true);
                // The builder's write is not yet visible to a separate reader opened on the same
                // file.
                Assert.Null(read(Key1));
                Assert.Equal(EDSDatabaseAccessResult.Success, build.CommitEDSChanges());
                // After the commit the same reader path finds the key, while the builder stays
                // open for more writes.
                Assert.NotNull(read(Key1));
                build.RegisterEDSInfo(Eds(Key2), true);
                // A second commit on the same builder also succeeds.
                Assert.Equal(EDSDatabaseAccessResult.Success, build.CommitEDSChanges());
                // This write is never committed.
                build.RegisterEDSInfo(Eds(Key3), true);
            }
            Assert.NotNull(read(Key2));
            // Disposing the builder without a commit dropped Key3, while Key2 from the second
            // commit remains.
            Assert.Null(read(Key3));
        }
    }
}
