/*
 * Exercises DBAccess directly on the test database file. Rows written through EdsDatabaseBuild are
 * read back through DBAccess's own queries. A missing file yields null, false or -1 rather than an
 * exception. Other tests cover schema lookups and changes, an older three-column ExternalID table,
 * shrinking after deletes, and a read-only file that is worked on through a copy which is
 * discarded on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalveFen;
using Xunit;

namespace GalveFen.Tests
{
    public class DBAccessTests : EdsTestBase
    {
        [Fact]
        public void DirectReads_ReturnWhatTheBuilderWrote()
        {
            Register(Eds(Key1, "One"), Eds(Key2, "Two"));
            using (EdsDatabaseBuild build = OpenBuild())
            {
                // The languages and names arrays are paired by index, so "en" goes with "One" and
                // "de" with "Eins".
                build.AddLocalizedProductNames(Key1, new string[] { "en", "de" }, new string[] { "One", "Eins" });
                build.AddVendorName(1, "Fenlevio");
                build.AddVendorSpecificProductTypeString(1, 12, "Adapter");
                // The single-digit date and time parts check the round trip of the unpadded text
                // form, "2024-3-5 7:8:9", which the assertion further down reads back as an equal
                // DateTime.
                build.SetDBVersion("4.0.0", "Product", new DateTime(2024, 3, 5, 7, 8, 9));
                build.CommitEDSChanges();
            }
            DBAccess dbAccess = new DBAccess(DBFile);
            Assert.Equal(2, dbAccess.GetAllEDSInfos().Count);
            Assert.Equal(3, dbAccess.GetEDSInfo(Key2).FileVersion);
            // The values come back in the order the two records were registered.
            Assert.Equal(new List<string> { "One", "Two" }, dbAccess.GetEDSInfosOfStringField("ProductName"));
            string[] languages, names;
            Assert.True(dbAccess.GetLocalizedProductNames(Key1, out languages, out names));
            Assert.Equal(new string[] { "One", "Eins" }, names);
            // Key2 has no localized names, so the call answers false.
            Assert.False(dbAccess.GetLocalizedProductNames(Key2, out languages, out names));
            Assert.Equal("Eins", dbAccess.GetLocalizedProductNames(Key1)[1].ProductName);
            // A product type added for vendor 1 keeps VendorID 1 rather than null, and null marks
            // a public type.
            Assert.Equal(1, dbAccess.GetAllProductTypes()[0].VendorID);
            Assert.Equal(new DateTime(2024, 3, 5, 7, 8, 9), dbAccess.GetEDSDBVersion().Datetime);
            Assert.True(dbAccess.IsVendorIDExist(1));
            Assert.False(dbAccess.IsVendorIDExist(2));
            Assert.True(dbAccess.IsProductTypeExist(1, 12));
            // Type 12 exists only for vendor 1, so asking for it as a public type, with a null
            // vendor, finds nothing.
            Assert.False(dbAccess.IsProductTypeExist(null, 12));
            LocalizedProductName english = dbAccess.GetAllLocalizedProductNames()[0];
            // Deleting by row ID removes only the English entry of the two, leaving one.
            Assert.True(dbAccess.DeleteLocalizedProductName(english.ID));
            Assert.Single(dbAccess.GetAllLocalizedProductNames());
            dbAccess.Dispose();
        }

        [Fact]
        public void AMissingFileGivesNullFalseAndMinusOne()
        {
            // Each kind of call on a missing file reports failure in its own way: reads give null,
            // writes give false, and counted deletes give -1.
            DBAccess dbAccess = new DBAccess(DBFile + ".missing");
            Assert.Null(dbAccess.GetAllEDSInfos());
            Assert.False(dbAccess.WriteVendorID(new VendorID { ID = 1, VendorName = "x" }));
            Assert.Equal(-1, dbAccess.DeleteLocalizedProductNames(Key1));
            dbAccess.Dispose();
        }

        [Fact]
        public void Schema_IsLookedUpAndChanged()
        {
            DBAccess dbAccess = new DBAccess(DBFile);
            Assert.True(dbAccess.IsTableExist("EDSInfo"));
            Assert.False(dbAccess.IsTableExist("Nothing"));
            Assert.Equal(10, dbAccess.GetTableNames().Count);
            List<string> columns = dbAccess.GetColumnsOfTable("EDSInfo");
            // The 19 columns match the 19 properties of EDSInfo, and EDSASAKey is the first
            // column.
            Assert.Equal(19, columns.Count);
            Assert.Equal("EDSASAKey", columns[0]);
            // The IDENTITY primary key form is accepted, while a second CREATE of the same table
            // answers false instead of throwing.
            Assert.True(dbAccess.CreateTalbe("CREATE TABLE [Extra] ([ID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(20))"));
            Assert.False(dbAccess.CreateTalbe("CREATE TABLE [Extra] ([ID] int)"));
            Assert.True(dbAccess.AlterTable("Extra", "ALTER TABLE [Extra] ADD [Note] nvarchar(20)"));
            Assert.True(dbAccess.IsColumnExist("Extra", "Note"));
            Assert.False(dbAccess.IsColumnExist("Extra", "Other"));
            dbAccess.Dispose();
        }

        [Fact]
        public void ExternalID_IsReadInItsThreeColumnLayoutAndAgainOnceTheColumnIsAdded()
        {
            DBAccess dbAccess = new DBAccess(DBFile);
            // The table is rebuilt without the DuplicateExtIDSupported column to test reading the
            // three-column layout.
            dbAccess.AlterTable("ExternalID", "DROP TABLE [ExternalID]");
            dbAccess.CreateTalbe("CREATE TABLE [ExternalID] ([ID] int IDENTITY(1,1) PRIMARY KEY, [Name] nvarchar(256), [Data] ntext)");
            Assert.True(dbAccess.WriteExternalID(new ExternalID { Name = "n1", Data = "d1" }));
            ExternalID old = dbAccess.GetAllExternalIDs()[0];
            Assert.Equal("d1", old.Data);
            // Without that column, the extended field is still present and reads as 0.
            Assert.Equal(0, old.ExtendedFields[0].Value);
            Assert.True(dbAccess.AlterTable("ExternalID", "ALTER TABLE [ExternalID] ADD [DuplicateExtIDSupported] tinyint"));
            // The schema change is committed before the file is reopened through EdsDatabaseBuild,
            // so the write below sees the new column.
            dbAccess.CommitTransaction();
            dbAccess.Dispose();
            using (EdsDatabaseBuild build = OpenBuild())
            {
                build.AddAllExternalIDsEx(new string[] { "n1" }, new string[] { "d2" }, new byte[] { 1 });
                build.CommitEDSChanges();
            }
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile))
            {
                string[] asaKeys, data;
                byte[] duplicates;
                access.GetExternalIDsEx(out asaKeys, out data, out duplicates);
                Assert.Equal(new string[] { "d2" }, data);
                Assert.Equal(new byte[] { 1 }, duplicates);
            }
        }

        [Fact]
        public void ShrinkDBFile_GivesBackTheSpaceOfDeletedRows()
        {
            using (EdsDatabaseBuild build = OpenBuild())
            {
                // 200 names of 1000 characters each, about 200 KB of text, are added and then
                // removed in the same build, leaving free space in the file.
                for (int i = 0; i < 200; i++)
                {
                    build.AddLocalizedProductNames(Key1, new string[] { "l" + i }, new string[] { new string('x', 1000) });
                }
                build.RemoveLocalizedProductNames(Key1);
                build.AddVendorName(1, "Kept");
                build.CommitEDSChanges();
            }
            long before = new FileInfo(DBFile).Length;
            // The file is shrunk after the build is disposed, and the vendor row kept in the same
            // commit must survive the shrink.
            DBAccess.ShrinkDBFile(DBFile);
            Assert.True(new FileInfo(DBFile).Length < before);
            DBAccess dbAccess = new DBAccess(DBFile);
            Assert.True(dbAccess.IsVendorIDExist(1));
            dbAccess.Dispose();
        }

        // Needs MONO_IOMAP=all for the backslash in the path.
        [Fact]
        public void AReadOnlyFileIsWorkedOnThroughACopyInTheInstalledFolder()
        {
            Register(Eds(Key1));
            string local = Path.Combine(Folder, "local");
            Directory.CreateDirectory(local);
            // With the ReadOnly attribute set, DBAccess is given a second, local folder to work
            // in.
            File.SetAttributes(DBFile, FileAttributes.ReadOnly);
            DBAccess dbAccess = new DBAccess(Folder + "\\eds.sdf", local + "\\");
            Assert.NotNull(dbAccess.GetEDSInfo(Key1));
            Assert.True(dbAccess.WriteVendorID(new VendorID { ID = 1, VendorName = "Copy" }));
            Assert.True(dbAccess.CommitTransaction());
            // While the object is open, the copy sits in the local folder under the same file
            // name.
            Assert.True(File.Exists(Path.Combine(local, "eds.sdf")));
            dbAccess.Dispose();
            // Dispose deletes the copy, and the read below shows the committed vendor never
            // reached the read-only original.
            Assert.False(File.Exists(Path.Combine(local, "eds.sdf")));
            File.SetAttributes(DBFile, FileAttributes.Normal);
            dbAccess = new DBAccess(DBFile);
            Assert.False(dbAccess.IsVendorIDExist(1));
            dbAccess.Dispose();
        }
    }
}
