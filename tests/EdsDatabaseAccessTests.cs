/*
 * Checks the EDSDatabaseAccessResult codes that EdsDatabaseAccess returns instead of throwing. The
 * path comes either from the constructor or from the PELLATRO_DB_FILE registry value, and a
 * missing or read-only file gives a result code. GetEDSInfo is checked for its arrays and null
 * flags. The batch enumeration is checked in its required order, QueryEDSInfoBegin, then
 * QueryEDSInfo, then QueryEDSInfoEnd. The last tests cover key existence and the license
 * challenge.
 */
using System;
using System.IO;
using GalveFen;
using Microsoft.Win32;
using Xunit;

namespace GalveFen.Tests
{
    public class EdsDatabaseAccessTests : EdsTestBase
    {
        [Fact]
        public void Open_ByPathOrFromTheRegistry_AndAMissingFileAnswersDBFileNotExisted()
        {
            Register(Eds(Key1));
            bool isExist;
            // A missing file gives DBFileNotExisted from each kind of entry point, including the
            // enumeration start.
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile + ".missing"))
            {
                PellaTroInfo info;
                string name;
                Assert.Equal(EDSDatabaseAccessResult.DBFileNotExisted, access.GetEDSInfo(Key1, out info));
                Assert.Equal(EDSDatabaseAccessResult.DBFileNotExisted, access.QueryEDSInfoBegin());
                Assert.Equal(EDSDatabaseAccessResult.DBFileNotExisted, access.GetVendorName(1, out name));
            }
            // The parameterless constructor finds the file through this registry value; the
            // finally block deletes it, so the constructor below finds no path and reports
            // DBFileNotExisted.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Fenlevio Software\EDS");
            try
            {
                key.SetValue("PELLATRO_DB_FILE", DBFile);
                using (EdsDatabaseAccess access = new EdsDatabaseAccess())
                {
                    Assert.Equal(EDSDatabaseAccessResult.Success, access.IsASAKeyExist(Key1, out isExist));
                }
            }
            finally
            {
                key.DeleteValue("PELLATRO_DB_FILE");
            }
            using (EdsDatabaseAccess access = new EdsDatabaseAccess())
            {
                Assert.Equal(EDSDatabaseAccessResult.DBFileNotExisted, access.IsASAKeyExist(Key1, out isExist));
            }
            File.SetAttributes(DBFile, FileAttributes.ReadOnly);
            // The object is made while the file is read-only and first gets DataError; after the
            // attribute is cleared, the same object succeeds, so a failed call does not leave it
            // unusable.
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile))
            {
                Assert.Equal(EDSDatabaseAccessResult.DataError, access.IsASAKeyExist(Key1, out isExist));
                File.SetAttributes(DBFile, FileAttributes.Normal);
                Assert.Equal(EDSDatabaseAccessResult.Success, access.IsASAKeyExist(Key1, out isExist));
            }
        }

        [Fact]
        public void GetEDSInfo_ReturnsTheArraysAndTheNullFlags()
        {
            PellaTroInfo info = Eds(Key1);
            // AlphaVersion is given as 9 but flagged null, and the flag is what reads back.
            info.EDSBasicInfo.IsAlphaVersionNull = true;
            info.EDSBasicInfo.AlphaVersion = 9;
            info.ImplementedCategoryCLSIDs = new string[] { "{C1}" };
            info.ImplementedCategoryNames = new string[] { "Adapter" };
            info.DeviceNetVersions = new string[] { "2.0" };
            info.DeviceNetApplets = new string[] { "A1" };
            info.PortNames = new string[] { "Ethernet" };
            info.PortCLSIDs = new string[] { "{P1}" };
            Register(info);
            DBAccess dbAccess = new DBAccess(DBFile);
            // Empty position lists must come back as empty arrays, not as one blank entry, which
            // the PortNames check confirms.
            dbAccess.WriteEDSInfo(new EDSInfo { EDSASAKey = Key3, ImplementedCategories = "", DNetVersions = "", Ports = "" });
            dbAccess.CommitTransaction();
            dbAccess.Dispose();
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile))
            {
                PellaTroInfo back;
                Assert.Equal(EDSDatabaseAccessResult.Success, access.GetEDSInfo(Key3, out back));
                Assert.Empty(back.PortNames);
                // Key2 was never written, so the lookup answers NotHaveThisASAKey.
                Assert.Equal(EDSDatabaseAccessResult.NotHaveThisASAKey, access.GetEDSInfo(Key2, out back));
                Assert.Equal(EDSDatabaseAccessResult.Success, access.GetEDSInfo(Key1, out back));
                Assert.Equal("Adapter", back.EDSBasicInfo.ProductName);
                Assert.Equal(2, back.EDSBasicInfo.MajorVersion);
                Assert.False(back.EDSBasicInfo.IsMajorVersionNull);
                Assert.True(back.EDSBasicInfo.IsAlphaVersionNull);
                Assert.Equal(new string[] { "{C1}" }, back.ImplementedCategoryCLSIDs);
                Assert.Equal(new string[] { "2.0" }, back.DeviceNetVersions);
                Assert.Equal(new string[] { "A1" }, back.DeviceNetApplets);
                Assert.Equal(new string[] { "Ethernet" }, back.PortNames);
            }
        }

        [Fact]
        public void QueryEDSInfo_EnumeratesInBatchesAndTrimsTheLast()
        {
            Register(Eds(Key1), Eds(Key2), Eds(Key3));
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile))
            {
                PellaTroInfo[] infos;
                // count goes in as the batch size and comes back as the number returned. With
                // three records and a size of 2, the first call returns Key1 and Key2. The second
                // asks for 2, gets only Key3, and the array is trimmed to length 1.
                int count = 2;
                Assert.Equal(EDSDatabaseAccessResult.Success, access.QueryEDSInfoBegin());
                Assert.Equal(EDSDatabaseAccessResult.Success, access.QueryEDSInfo(out infos, ref count));
                Assert.Equal(2, count);
                Assert.Equal(Key2, infos[1].EDSBasicInfo.EDSASAKey);
                Assert.Equal(EDSDatabaseAccessResult.Success, access.QueryEDSInfo(out infos, ref count));
                Assert.Equal(1, count);
                Assert.Equal(Key3, infos[0].EDSBasicInfo.EDSASAKey);
                Assert.Single(infos);
                Assert.Equal(EDSDatabaseAccessResult.Success, access.QueryEDSInfoEnd());
            }
        }

        [Fact]
        public void QueryEDSInfo_WithCountZeroReturnsAllThatRemain()
        {
            Register(Eds(Key1), Eds(Key2), Eds(Key3));
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile))
            {
                PellaTroInfo[] infos;
                int count = 1;
                access.QueryEDSInfoBegin();
                access.QueryEDSInfo(out infos, ref count);
                // A count of 0 asks for every record left; after Key1 is taken, that is Key2 and
                // Key3, so count comes back as 2.
                count = 0;
                Assert.Equal(EDSDatabaseAccessResult.Success, access.QueryEDSInfo(out infos, ref count));
                Assert.Equal(2, count);
                Assert.Equal(new string[] { Key2, Key3 }, Array.ConvertAll(infos, i => i.EDSBasicInfo.EDSASAKey));
                access.QueryEDSInfoEnd();
            }
        }

        [Fact]
        public void QueryEDSInfo_BeforeQueryEDSInfoBeginIsAnInputError()
        {
            Register(Eds(Key1));
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile))
            {
                PellaTroInfo[] infos;
                int count = 1;
                // Without QueryEDSInfoBegin there is nothing to enumerate, and the call answers
                // InputParameterError.
                Assert.Equal(EDSDatabaseAccessResult.InputParameterError, access.QueryEDSInfo(out infos, ref count));
            }
        }

        [Fact]
        public void QueryEDSInfo_ClearsANullFlagOnAReusedEntry()
        {
            PellaTroInfo first = Eds(Key1);
            // Only the first record has IsNoIconSpecifiedNull set, so reading one entry per batch
            // shows whether the flag carries over.
            first.EDSBasicInfo.IsNoIconSpecifiedNull = true;
            Register(first, Eds(Key2));
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile))
            {
                PellaTroInfo[] infos;
                int count = 1;
                access.QueryEDSInfoBegin();
                access.QueryEDSInfo(out infos, ref count);
                Assert.True(infos[0].EDSBasicInfo.IsNoIconSpecifiedNull);
                access.QueryEDSInfo(out infos, ref count);
                // The second batch, holding Key2, must clear the flag set by the first batch and
                // report the stored value 1.
                Assert.False(infos[0].EDSBasicInfo.IsNoIconSpecifiedNull);
                Assert.Equal(1, infos[0].EDSBasicInfo.NoIconSpecified);
                access.QueryEDSInfoEnd();
            }
        }

        [Fact]
        public void IsASAKeyExist_TellsAKnownKeyFromAnUnknownOne()
        {
            Register(Eds(Key1));
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile))
            {
                bool isExist;
                Assert.Equal(EDSDatabaseAccessResult.Success, access.IsASAKeyExist(Key1, out isExist));
                Assert.True(isExist);
                // An unknown key is a result code, not only a false flag: NotHaveThisASAKey comes
                // back with isExist false.
                Assert.Equal(EDSDatabaseAccessResult.NotHaveThisASAKey, access.IsASAKeyExist(Key2, out isExist));
                Assert.False(isExist);
            }
        }

        [Fact]
        public void LicenseCode_IsAChallengeAndAWrongAnswerChangesNothing()
        {
            Register(Eds(Key1));
            using (EdsDatabaseAccess access = new EdsDatabaseAccess(DBFile))
            {
                // The code is read as a challenge and must lie in the range 0 to 7919.
                Assert.InRange(access.LicenseCode, 0, 7919);
                // A wrong answer must leave access as it was, so the next lookup still succeeds.
                access.ValidateLicense(-1);
                bool isExist;
                Assert.Equal(EDSDatabaseAccessResult.Success, access.IsASAKeyExist(Key1, out isExist));
            }
        }
    }
}
