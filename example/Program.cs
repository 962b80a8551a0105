/*
 * Runs a command-line round trip on one database file. If the file is absent, it is first built
 * from EDSDatabase.sql. One EDS record and one vendor name are then written through
 * EdsDatabaseBuild and committed, and that build object is disposed before EdsDatabaseAccess opens
 * the same file to read both back. Each call's result is printed, and the exit code is 1 for a
 * wrong argument count and 0 otherwise.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;

namespace GalveFen.Example
{
    /// <summary>
    /// Does a COM client's part: makes the database from the shipped schema if it is missing,
    /// registers one EDS and one vendor through EdsDatabaseBuild, commits, and reads them back
    /// through EdsDatabaseAccess.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one argument, the database path, is accepted; any other count prints the
            // usage line and exits with 1 before any file is touched.
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: Example <database file>");
                return 1;
            }
            string dbFile = args[0];
            // Only a missing file is created; an existing file is used as it stands.
            if (!File.Exists(dbFile))
            {
                CreateDatabase(dbFile);
            }

            // The same key is used for the write and the read, so GetEDSInfo looks up the record
            // registered below.
            const string asaKey = "0001000C00030100";
            using (EdsDatabaseBuild build = new EdsDatabaseBuild())
            {
                Console.WriteLine(String.Format("SetDBFile: {0}", build.SetDBFile(dbFile)));
                // The four Is...Null flags set to true mark those optional ints as absent rather
                // than zero, while MajorVersion and MinorVersion are stored as 1 and 2. Each array
                // pair has one entry at the same index: category CLSID with name, DeviceNet
                // version with applet, and port name with CLSID.
                PellaTroInfo info = new PellaTroInfo()
                {
                    EDSBasicInfo = new PellaTroBasicInfo()
                    {
                        EDSASAKey = asaKey,
                        VendorName = "Fenlevio Automation",
                        ProductName = "Example Adapter",
                        EDSFileName = "example.eds",
                        MajorVersion = 1,
                        MinorVersion = 2,
                        IsNoIconSpecifiedNull = true,
                        IsFileVersionNull = true,
                        IsUseThisMinorVersionNull = true,
                        IsAlphaVersionNull = true
                    },
                    ImplementedCategoryCLSIDs = new string[] { "{6E0A2F1C-0000-0000-0000-000000000001}" },
                    ImplementedCategoryNames = new string[] { "Communications Adapter" },
                    DeviceNetVersions = new string[] { "2.0" },
                    DeviceNetApplets = new string[] { "DNetApplet" },
                    PortNames = new string[] { "Ethernet" },
                    PortCLSIDs = new string[] { "{6E0A2F1C-0000-0000-0000-000000000002}" }
                };
                Console.WriteLine(String.Format("RegisterEDSInfo: {0}", build.RegisterEDSInfo(info, false)));
                // Vendor ID 12 is read back by GetVendorName at the end.
                Console.WriteLine(String.Format("AddVendorName: {0}", build.AddVendorName(12, "Fenlevio Automation")));
                // The changes are committed inside the using block, before the build object is
                // disposed.
                Console.WriteLine(String.Format("CommitEDSChanges: {0}", build.CommitEDSChanges()));
            }

            using (EdsDatabaseAccess access = new EdsDatabaseAccess(dbFile))
            {
                PellaTroInfo info;
                Console.WriteLine(String.Format("GetEDSInfo: {0}", access.GetEDSInfo(asaKey, out info)));
                // Fields are read only when the out value is not null, so a failed lookup prints
                // only its result.
                if (info != null)
                {
                    Console.WriteLine(String.Format("  {0} {1} ({2}), version {3}.{4}", info.EDSBasicInfo.EDSASAKey,
                        info.EDSBasicInfo.ProductName, info.EDSBasicInfo.EDSFileName, info.EDSBasicInfo.MajorVersion, info.EDSBasicInfo.MinorVersion));
                    // Index 0 relies on the arrays read back holding at least the one entry each
                    // that was written.
                    Console.WriteLine(String.Format("  category: {0} {1}", info.ImplementedCategoryNames[0], info.ImplementedCategoryCLSIDs[0]));
                    Console.WriteLine(String.Format("  DeviceNet: {0} {1}", info.DeviceNetVersions[0], info.DeviceNetApplets[0]));
                    Console.WriteLine(String.Format("  port: {0} {1}", info.PortNames[0], info.PortCLSIDs[0]));
                }
                string vendorName;
                Console.WriteLine(String.Format("GetVendorName: {0} {1}", access.GetVendorName(12, out vendorName), vendorName));
            }
            return 0;
        }

        /// <summary>
        /// Makes a new database file the way SQL Server Compact makes one: the engine creates the
        /// file, each statement of the shipped schema runs through DBAccess.CreateTalbe, and the
        /// whole is committed.
        /// </summary>
        public static void CreateDatabase(string dbFile)
        {
            // The engine makes the empty file first, and DBAccess then opens it; ccs wraps the
            // path in the connection string.
            new SqlCeEngine(DBAccess.ccs(dbFile)).CreateDatabase();
            DBAccess dbAccess = new DBAccess(dbFile);
            // The schema is looked up in the application's base directory, not the current
            // directory.
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EDSDatabase.sql"));
            // Each ';'-separated piece is run as one statement; a trailing ';' leaves an empty
            // piece, which the blank check skips, so "A;B;" runs only A and B.
            foreach (string statement in schema.Split(';'))
            {
                if (statement.Trim() != "")
                {
                    dbAccess.CreateTalbe(statement);
                }
            }
            // All table creations are committed together before the DBAccess object is disposed.
            dbAccess.CommitTransaction();
            dbAccess.Dispose();
        }
    }
}
