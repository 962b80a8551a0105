/*
 * Each test instance gets a uniquely named temporary folder holding a database file created by
 * Program.CreateDatabase. Dispose deletes that folder again. Helpers build a minimal EDS record
 * whose paired arrays are all empty, open a builder already bound to the file, and register a set
 * of records and commit them in one step.
 */
using System;
using System.IO;
using GalveFen;
using GalveFen.Example;
using Xunit;

namespace GalveFen.Tests
{
    /// <summary>
    /// Each test gets a new database file, made from the shipped schema as the example makes it.
    /// </summary>
    public abstract class EdsTestBase : IDisposable
    {
        /// <summary>
        /// Each key is sixteen hex digits, so it passes the key format check. The three keys differ
        /// in only two digits.
        /// </summary>
        protected const string Key1 = "0001000C00030100";
        protected const string Key2 = "0001000C00030200";
        protected const string Key3 = "0001000C00030300";
        protected readonly string Folder;
        protected readonly string DBFile;

        protected EdsTestBase()
        {
            // A new GUID in the "N" format gives a folder name with no dashes that no other test
            // instance shares.
            Folder = Path.Combine(Path.GetTempPath(), "galvefen-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            DBFile = Path.Combine(Folder, "eds.sdf");
            Program.CreateDatabase(DBFile);
        }

        public void Dispose()
        {
            // Clears attributes such as read-only first, so they cannot make the recursive delete
            // below fail.
            foreach (string file in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Every paired array is empty, so each pair has equal lengths and passes the pairing
        /// check. Tests then swap in single arrays or null to build the failing cases.
        /// </summary>
        protected static PellaTroInfo Eds(string key, string productName = "Adapter")
        {
            return new PellaTroInfo()
            {
                EDSBasicInfo = new PellaTroBasicInfo()
                {
                    EDSASAKey = key,
                    VendorName = "Fenlevio",
                    ProductName = productName,
                    EDSFileName = key + ".eds",
                    NoIconSpecified = 1,
                    FileVersion = 3,
                    MajorVersion = 2,
                    MinorVersion = 1
                },
                ImplementedCategoryCLSIDs = new string[0],
                ImplementedCategoryNames = new string[0],
                DeviceNetVersions = new string[0],
                DeviceNetApplets = new string[0],
                PortNames = new string[0],
                PortCLSIDs = new string[0]
            };
        }

        protected EdsDatabaseBuild OpenBuild()
        {
            EdsDatabaseBuild build = new EdsDatabaseBuild();
            // Binding is asserted here so that a setup failure shows up at once, not as a later
            // DBFileNotExisted.
            Assert.Equal(EDSDatabaseAccessResult.Success, build.SetDBFile(DBFile));
            return build;
        }

        /// <summary>
        /// Registers the EDS through a builder of its own and commits.
        /// </summary>
        protected void Register(params PellaTroInfo[] infos)
        {
            // Each record is registered with false and Success is asserted, so the keys passed in
            // must not exist yet. For an existing key that call returns ASAKeyExisted.
            using (EdsDatabaseBuild build = OpenBuild())
            {
                foreach (PellaTroInfo info in infos)
                {
                    Assert.Equal(EDSDatabaseAccessResult.Success, build.RegisterEDSInfo(info, false));
                }
                Assert.Equal(EDSDatabaseAccessResult.Success, build.CommitEDSChanges());
            }
        }
    }
}
