using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data.SqlServerCe;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading;
using System.Runtime.InteropServices;
using System.Security.Cryptography;


namespace GalveFen
{
    /// <summary>
    /// Exposed to COM under a fixed GUID, and with ClassInterfaceType.None no class interface is
    /// generated, so COM clients reach the class only through the interfaces it implements.
    /// </summary>
    [ComVisible(true)]
    [Guid("7BF06D9F-63D2-442C-9539-3755B2F071C4")]
    [ClassInterface(ClassInterfaceType.None)]
    public class EdsDatabaseAccess : IDisposable, IEdsDatabaseAccess2, IEdsDatabaseAccess
    {
        /// <summary>
        /// Holds the challenge last handed out by LicenseCode, a value from 0 to 7919, which
        /// ValidateLicense checks the answer against. It stays 0 until LicenseCode is read.
        /// </summary>
        private int licenseMessage;
        /// <summary>
        /// Each lookup method checks this first. It starts true, and ValidateLicense only ever sets
        /// it to true.
        /// </summary>
        private bool licenseValidated = true;

        /// <summary>
        /// True only after a connection opened and all three lookup tables loaded. The entry points
        /// call initialize again while it is false.
        /// </summary>
        private bool initSuccess = false;

        private SqlCeConnection edsDBConnection;
        /// <summary>
        /// One command serves every query, so each query rewrites CommandText and the parameter
        /// list on this same object.
        /// </summary>
        private SqlCeCommand sqlCommand;
        private String dbFile;
        /// <summary>
        /// Open only between QueryEDSInfoBegin and QueryEDSInfoEnd. Each batch continues from
        /// wherever this reader stopped.
        /// </summary>
        private SqlCeDataReader dbReader;                 //Reader of sqlCommand 

        /// <summary>
        /// Batch buffer whose objects are reused across QueryEDSInfo calls. It stays null until the
        /// first QueryEDSInfoBegin, and QueryEDSInfo uses that null to reject calls made before
        /// Begin.
        /// </summary>
        private List<PellaTroInfo> tempPellaTroInfos;
        /// <summary>
        /// Rebuilt after each successful Open around the newly created command, and used for the
        /// lookups that bypass the retry wrappers.
        /// </summary>
        private DBAccess dbAccess;

        //  A cache for these three tables.
        private List<CategoryItem> categoryItems;
        /// <summary>
        /// Rows are addressed by list position, so the order DBAccess returns must match the
        /// indexes stored in the EDSInfo columns that refer to these tables.
        /// </summary>
        private List<DNetVersionItem> dNetVersionItems;
        private List<PortItem> portItems;

        /// <summary>
        /// Starts true and turns false once InitDBConnection is reached, even if Open then fails.
        /// From then on the entry points retry or report DataError instead of DBFileNotExisted.
        /// </summary>
        private bool dbFileNotExisted = true;

        /// <summary>
        /// With a missing file nothing is opened and dbFileNotExisted stays true, so every lookup
        /// returns DBFileNotExisted. The path is not checked again later.
        /// </summary>
        public EdsDatabaseAccess(String dbFile)
        {
            this.dbFile = dbFile;
            if(!File.Exists(dbFile)) return;
            initialize();
        }

        /// <summary>
        /// Reads the path from the registry. A missing key, a missing value or a missing file
        /// leaves the instance in the same not-found state as the path constructor.
        /// </summary>
        public EdsDatabaseAccess()
        {
            dbFile = getDBFileFromRegistry();

            if (dbFile != null && File.Exists(dbFile))
            {
                initialize();
            }
        }

        /// <summary>
        /// Sets initSuccess from InitDBConnection's result. Only 1 counts: a -1 or -2 from loading
        /// the lookup tables, or an SqlCeException from Open, leaves it false.
        /// </summary>
        private void initialize()
        {
            int result = 0;

            // A file that is locked or corrupt fails in Open. That counts as a failed attempt, so
            // the caller gets DataError and a later call tries again.
            try
            {
                result = InitDBConnection(dbFile);
            }
            catch (SqlCeException sqlEx)
            {
                Trace.WriteLine(
                    String.Format("Exception - open database file \"{0}\" - \"{1}\" - {2}",
                    dbFile, sqlEx.Message, DateTime.Now));
            }
            if (result == 1)
            {
                initSuccess = true;   // Connection database successfully.
            }
            else
            {
                initSuccess = false;
            }
        }

        /// <summary>
        /// Returns getStableTablesData's code, which is 1, -1 or -2. The connection string is built
        /// from the path by DBAccess.ccs.
        /// </summary>
        private int InitDBConnection(String dbFile)
        {
            // A retry closes the connection and command of the failed attempt first.
            if (edsDBConnection != null) edsDBConnection.Close();
            if (sqlCommand != null) sqlCommand.Dispose();
            edsDBConnection = new SqlCeConnection(DBAccess.ccs(dbFile));
            sqlCommand = edsDBConnection.CreateCommand();
            dbFileNotExisted = false;       // Connect database the first time, get a file existed result.
            edsDBConnection.Open();

            // dbAccess is created only after Open succeeds, so its helper queries run on the
            // connection that just opened.
            dbAccess = new DBAccess(sqlCommand);
            return getStableTablesData();
        }

        /// <summary>
        /// Walks HKLM\SOFTWARE, then a vendor subkey, then EDS, and returns null at the first
        /// missing level. The constructor treats any gap as having no database.
        /// </summary>
        private String getDBFileFromRegistry()
        {
            dbFileNotExisted = true;  // Search dbFile Firstly and assume that dbFile is not existed.
            RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey("SOFTWARE");
            if (softwareKey == null) return null;

            RegistryKey companyKey = softwareKey.OpenSubKey("Fenlevio Software");
            if (companyKey == null) return null;

            RegistryKey edsKey = companyKey.OpenSubKey("EDS");
            if (edsKey == null) return null;

            Object dbFileValue = edsKey.GetValue("PELLATRO_DB_FILE");
            if (dbFileValue == null) return null;

            // ToString turns the value into text, so a registry value that is not a string still
            // yields a path string.
            return dbFileValue.ToString();
        }

        /// <summary>
        /// Replaces the three lookup caches with new empty lists.
        /// </summary>
        private void initTempDBData()
        {
            categoryItems = new List<CategoryItem>();
            dNetVersionItems = new List<DNetVersionItem>();
            portItems = new List<PortItem>();
        }

        /// <summary>
        /// Returns 1 when the key exists and 0 when it does not. It returns -2 after five
        /// SqlCeException failures and -1 on any other exception, and IsASAKeyExist maps these to
        /// result codes.
        /// </summary>
        private int isASAKeyExist(String strASAKey)
        {
            bool bExist = false;
            const int MAX_COUNT = 5;

            for (int i = 0; i < MAX_COUNT; i++)
            {
                try
                {
                    bExist = dbAccess.IsASAKeyExist(strASAKey);
                }
                catch (SqlCeException sqlEx)
                {
                    Trace.WriteLine(
                        String.Format("Exception: IsASAKeyExist, ASAKey = \"{0}\" - \"{1}\" - {2}",
                        strASAKey, sqlEx.Message, DateTime.Now));

                    // On the fifth failure (i = 4) it gives up at once without sleeping. Earlier
                    // failures wait 50, 80, 110 and 140 ms, 380 ms in all, before the next try.
                    if ( i >= MAX_COUNT-1) return -2;
                    Thread.Sleep(50 + 30 * i);
                    continue;
                }
                catch (Exception anotherEx)
                {
                    Trace.WriteLine(
                        String.Format("Exception: IsASAKeyExist, ASAKey = \"{0}\" - \"{1}\" - {2}",
                        strASAKey, anotherEx.Message, DateTime.Now));
                    // An exception that is not an SqlCeException is not retried.
                    return -1;
                }

                // Reached only after a successful call, and it ends the loop.
                break;
            }

            if (bExist == true) return 1;
            return 0;
        }

        /// <summary>
        /// Loads all three lookup tables as one unit. If any read throws, the next try rereads all
        /// three, not only the one that failed.
        /// </summary>
        private int getStableTablesData()
        {
            const int MAX_COUNT = 5;
            for (int i = 0; i < MAX_COUNT; i++)
            {
                try
                {
                    // categoryItems backs column 16, dNetVersionItems column 17 and portItems
                    // column 18 of each EDSInfo row.
                    categoryItems = dbAccess.GetAllCategoryItems();
                    dNetVersionItems = dbAccess.GetAllDNetVersionItems();
                    portItems = dbAccess.GetAllPortItems();
                }
                catch (SqlCeException sqlEx)
                {
                    Trace.WriteLine(
                        String.Format("Exception - read 3 items tables - \"{0}\" - {1}",
                        sqlEx.Message, DateTime.Now));

                    // Same schedule as the other wrappers: five tries with growing sleeps, then
                    // -2.
                    if (i >= MAX_COUNT-1) return -2;
                    Thread.Sleep(50+30*i);
                    continue;
                }
                catch (Exception anotherEx)
                {
                    Trace.WriteLine(
                        String.Format("Exception - read 3 items tables - \"{0}\" - {1}",
                        anotherEx.Message, DateTime.Now));

                    return -1;
                }

                break;
            }

            return 1;
        }


        /// <summary>
        /// Fills an existing PellaTroInfo from the current row instead of allocating one, so batched
        /// enumeration can reuse objects. Columns are read by ordinal 0..18 of SELECT * on EDSInfo,
        /// so a change in that table's column order breaks this mapping.
        /// </summary>
        private PellaTroInfo copyPellaTroInfoFromSqlCeDataReader(PellaTroInfo pellaTroInfo, SqlCeDataReader ceReader)
        {
            // Entries made by clearTempEdsInfoList already carry a PellaTroBasicInfo, so this
            // creates one only for an entry that has none.
            if (pellaTroInfo.EDSBasicInfo == null) pellaTroInfo.EDSBasicInfo = new PellaTroBasicInfo();

            // Column 0 is read without a null check, unlike every column after it.
            pellaTroInfo.EDSBasicInfo.EDSASAKey = ceReader.GetString(0);

            if (ceReader.IsDBNull(1))
            {
                pellaTroInfo.EDSBasicInfo.VendorName = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.VendorName = ceReader.GetString(1);
            }

            if (ceReader.IsDBNull(2))
            {
                pellaTroInfo.EDSBasicInfo.ProductName = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.ProductName = ceReader.GetString(2);
            }

            if (ceReader.IsDBNull(3))
            {
                pellaTroInfo.EDSBasicInfo.DefaultIcon = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.DefaultIcon = ceReader.GetString(3);
            }

            // Both branches set the Is...Null flag because the reused object may still carry the
            // previous row's flag. Numeric columns 4, 6 and 11 to 14 follow this flag pattern,
            // while text columns use null.
            if (ceReader.IsDBNull(4))
            {
                pellaTroInfo.EDSBasicInfo.IsNoIconSpecifiedNull = true;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.IsNoIconSpecifiedNull = false;
                pellaTroInfo.EDSBasicInfo.NoIconSpecified = ceReader.GetInt32(4);
            }

            if (ceReader.IsDBNull(5))
            {
                pellaTroInfo.EDSBasicInfo.EDSFileName = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.EDSFileName = ceReader.GetString(5);
            }

            if (ceReader.IsDBNull(6))
            {
                pellaTroInfo.EDSBasicInfo.IsFileVersionNull = true;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.IsFileVersionNull = false;
                pellaTroInfo.EDSBasicInfo.FileVersion = ceReader.GetInt32(6);
            }

            if (ceReader.IsDBNull(7))
            {
                pellaTroInfo.EDSBasicInfo.DNetApplet = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.DNetApplet = ceReader.GetString(7);
            }

            if (ceReader.IsDBNull(8))
            {
                pellaTroInfo.EDSBasicInfo.TopologyChassis = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.TopologyChassis = ceReader.GetString(8);
            }

            if (ceReader.IsDBNull(9))
            {
                pellaTroInfo.EDSBasicInfo.TopologyDevice = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.TopologyDevice = ceReader.GetString(9);
            }

            if (ceReader.IsDBNull(10))
            {
                pellaTroInfo.EDSBasicInfo.TopologyCatalog = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.TopologyCatalog = ceReader.GetString(10);
            }

            if (ceReader.IsDBNull(11))
            {
                pellaTroInfo.EDSBasicInfo.IsMajorVersionNull = true;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.IsMajorVersionNull = false;
                pellaTroInfo.EDSBasicInfo.MajorVersion = ceReader.GetInt32(11);
            }

            if (ceReader.IsDBNull(12))
            {
                pellaTroInfo.EDSBasicInfo.IsMinorVersionNull = true;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.IsMinorVersionNull = false;
                pellaTroInfo.EDSBasicInfo.MinorVersion = ceReader.GetInt32(12);
            }

            if (ceReader.IsDBNull(13))
            {
                pellaTroInfo.EDSBasicInfo.IsUseThisMinorVersionNull = true;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.IsUseThisMinorVersionNull = false;
                pellaTroInfo.EDSBasicInfo.UseThisMinorVersion = ceReader.GetInt32(13);
            }

            if (ceReader.IsDBNull(14))
            {
                pellaTroInfo.EDSBasicInfo.IsAlphaVersionNull = true;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.IsAlphaVersionNull = false;
                pellaTroInfo.EDSBasicInfo.AlphaVersion = ceReader.GetInt32(14);
            }

            if (ceReader.IsDBNull(15))
            {
                pellaTroInfo.EDSBasicInfo.Slots = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.Slots = ceReader.GetString(15);
            }

            // Columns 16 to 18 hold index lists into the cached tables. These helpers turn each
            // list into a pair of parallel arrays on the object.
            getCategoriesForPellaTroInfo(ceReader, 16, pellaTroInfo);
            getDNetVersionsForPellaTroInfo(ceReader, 17, pellaTroInfo);
            getPortsForPellaTroInfo(ceReader, 18, pellaTroInfo);

            return pellaTroInfo;
        }

        /// <summary>
        /// Same column mapping as copyPellaTroInfoFromSqlCeDataReader, but builds a new object. The
        /// two must be kept in step when a column changes.
        /// </summary>
        private PellaTroInfo createPellaTroInfoFromSqlCeDataReader(SqlCeDataReader ceReader)
        {
            PellaTroInfo pellaTroInfo = new PellaTroInfo();
            pellaTroInfo.EDSBasicInfo = new PellaTroBasicInfo();

            pellaTroInfo.EDSBasicInfo.EDSASAKey = ceReader.GetString(0);

            if (ceReader.IsDBNull(1))
            {
                pellaTroInfo.EDSBasicInfo.VendorName = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.VendorName = ceReader.GetString(1);
            }

            if (ceReader.IsDBNull(2))
            {
                pellaTroInfo.EDSBasicInfo.ProductName = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.ProductName = ceReader.GetString(2);
            }

            if (ceReader.IsDBNull(3))
            {
                pellaTroInfo.EDSBasicInfo.DefaultIcon = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.DefaultIcon = ceReader.GetString(3);
            }

            if (ceReader.IsDBNull(4))
            {
                pellaTroInfo.EDSBasicInfo.IsNoIconSpecifiedNull = true;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.NoIconSpecified = ceReader.GetInt32(4);
            }

            if (ceReader.IsDBNull(5))
            {
                pellaTroInfo.EDSBasicInfo.EDSFileName = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.EDSFileName = ceReader.GetString(5);
            }

            if (ceReader.IsDBNull(6))
            {
                pellaTroInfo.EDSBasicInfo.IsFileVersionNull = true;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.FileVersion = ceReader.GetInt32(6);
            }

            if (ceReader.IsDBNull(7))
            {
                pellaTroInfo.EDSBasicInfo.DNetApplet = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.DNetApplet = ceReader.GetString(7);
            }

            if (ceReader.IsDBNull(8))
            {
                pellaTroInfo.EDSBasicInfo.TopologyChassis = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.TopologyChassis = ceReader.GetString(8);
            }

            if (ceReader.IsDBNull(9))
            {
                pellaTroInfo.EDSBasicInfo.TopologyDevice = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.TopologyDevice = ceReader.GetString(9);
            }

            if (ceReader.IsDBNull(10))
            {
                pellaTroInfo.EDSBasicInfo.TopologyCatalog = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.TopologyCatalog = ceReader.GetString(10);
            }

            if (ceReader.IsDBNull(11))
            {
                pellaTroInfo.EDSBasicInfo.IsMajorVersionNull = true;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.MajorVersion = ceReader.GetInt32(11);
            }

            if (ceReader.IsDBNull(12))
            {
                pellaTroInfo.EDSBasicInfo.IsMinorVersionNull = true;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.MinorVersion = ceReader.GetInt32(12);
            }

            if (ceReader.IsDBNull(13))
            {
                pellaTroInfo.EDSBasicInfo.IsUseThisMinorVersionNull = true;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.UseThisMinorVersion = ceReader.GetInt32(13);
            }

            if (ceReader.IsDBNull(14))
            {
                pellaTroInfo.EDSBasicInfo.IsAlphaVersionNull = true;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.AlphaVersion = ceReader.GetInt32(14);
            }

            if (ceReader.IsDBNull(15))
            {
                pellaTroInfo.EDSBasicInfo.Slots = null;
            }
            else
            {
                pellaTroInfo.EDSBasicInfo.Slots = ceReader.GetString(15);
            }

            getCategoriesForPellaTroInfo(ceReader, 16, pellaTroInfo);
            getDNetVersionsForPellaTroInfo(ceReader, 17, pellaTroInfo);
            getPortsForPellaTroInfo(ceReader, 18, pellaTroInfo);

            return pellaTroInfo;
        }

        /// <summary>
        /// Maps an index string to two parallel arrays of the same length. With categoryItems
        /// holding three items, "2,0" gives names {items[2].Name, items[0].Name} and the matching
        /// CLSIDs. A null column sets both arrays to null.
        /// </summary>
        private void getCategoriesForPellaTroInfo(SqlCeDataReader ceReader, int readerIndex,
                PellaTroInfo edsInfo)
        {
            if (ceReader.IsDBNull(readerIndex))
            {
                edsInfo.ImplementedCategoryCLSIDs = null;
                edsInfo.ImplementedCategoryNames = null;
                return;
            }

            String strCategoryIndexes = ceReader.GetString(readerIndex);
            int[] intCategoryIndexes = parseStringToIntArray(strCategoryIndexes);
            // When the cache is null, the two arrays on the object are not touched.
            if (categoryItems != null)
            {
                edsInfo.ImplementedCategoryNames = new String[intCategoryIndexes.Length];
                edsInfo.ImplementedCategoryCLSIDs = new String[intCategoryIndexes.Length];

                for (int i = 0; i < intCategoryIndexes.Length; i++)
                {
                    // An index past the cache stops the mapping. With three items, "1,4" fills
                    // entry 0, traces a count of 5 and leaves entry 1 null, while the arrays keep
                    // their full length.
                    if (intCategoryIndexes[i] >= categoryItems.Count)
                    {
                        Trace.WriteLine(
                            String.Format("DB data error, ASAKey = \"{0}\", Cateogry Item has less than {1} count.",
                            edsInfo.EDSBasicInfo.EDSASAKey, intCategoryIndexes[i]+1));

                        return;
                    }

                    edsInfo.ImplementedCategoryCLSIDs[i] = categoryItems[intCategoryIndexes[i]].CLSID;
                    edsInfo.ImplementedCategoryNames[i] = categoryItems[intCategoryIndexes[i]].Name;
                }
            }
        }

        /// <summary>
        /// Same scheme as the category helper, for column 17: each index selects a cached item
        /// whose Version and Applet go into parallel arrays.
        /// </summary>
        private void getDNetVersionsForPellaTroInfo(SqlCeDataReader ceReader, int readerIndex,
                PellaTroInfo edsInfo)
        {
            if (ceReader.IsDBNull(readerIndex))
            {
                edsInfo.DeviceNetApplets = null;
                edsInfo.DeviceNetVersions = null;
                return;
            }

            String strDnetVersionIndexes = ceReader.GetString(readerIndex);
            int[] intDnetVersionIndexes= parseStringToIntArray(strDnetVersionIndexes);
            if (dNetVersionItems != null)
            {
                edsInfo.DeviceNetApplets = new String[intDnetVersionIndexes.Length];
                edsInfo.DeviceNetVersions = new String[intDnetVersionIndexes.Length];

                for (int i = 0; i < intDnetVersionIndexes.Length; i++)
                {
                    if (intDnetVersionIndexes[i] >= dNetVersionItems.Count)
                    {
                        Trace.WriteLine(
                            String.Format("DB data error, ASAKey = \"{0}\", Device Net Version Item has less than {1} count.",
                            edsInfo.EDSBasicInfo.EDSASAKey, intDnetVersionIndexes[i]+1));
                        return;
                    }

                    edsInfo.DeviceNetVersions[i] = dNetVersionItems[intDnetVersionIndexes[i]].Version;
                    edsInfo.DeviceNetApplets[i] = dNetVersionItems[intDnetVersionIndexes[i]].Applet;
                }
            }
        }

        /// <summary>
        /// Same scheme for column 18, filling PortNames and PortCLSIDs from the cached port items,
        /// index for index.
        /// </summary>
        private void getPortsForPellaTroInfo(SqlCeDataReader ceReader, int readerIndex,
                PellaTroInfo edsInfo)
        {
            if (ceReader.IsDBNull(readerIndex))
            {
                edsInfo.PortCLSIDs = null;
                edsInfo.PortNames = null;
                return;
            }

            String strPortIndexes = ceReader.GetString(readerIndex);
            int[] intPortIndexes = parseStringToIntArray(strPortIndexes);
            if (portItems != null)
            {
                edsInfo.PortCLSIDs = new String[intPortIndexes.Length];
                edsInfo.PortNames = new String[intPortIndexes.Length];

                for (int i = 0; i < intPortIndexes.Length; i++)
                {
                    if (intPortIndexes[i] >= portItems.Count)
                    {
                        Trace.WriteLine(
                            String.Format("DB data error, ASAKey = \"{0}\", Port Item has less than {1} count.",
                            edsInfo.EDSBasicInfo.EDSASAKey, intPortIndexes[i]+1));
                        return;
                    }

                    edsInfo.PortNames[i] = portItems[intPortIndexes[i]].Name;
                    edsInfo.PortCLSIDs[i] = portItems[intPortIndexes[i]].CLSID;
                }
            }
        }

        /// <summary>
        /// Returns 1 even when no row matches, leaving pellaTroInfo null. GetEDSInfo turns that null
        /// into NotHaveThisASAKey.
        /// </summary>
        private int getPellaTroInfo(String strASAKey, out PellaTroInfo pellaTroInfo)
        {
            // Set to null on entry, so a failed attempt and an empty result both leave it null.
            pellaTroInfo = null;
            const int MAX_COUNT = 5;

            for (int i = 0; i < MAX_COUNT; i++)
            {
                try
                {
                    pellaTroInfo = _getPellaTroInfo(strASAKey);
                }
                catch (SqlCeException sqlEx)
                {
                    Trace.WriteLine(
                        String.Format("Exception: GetPellaTroInfo - \"{0}\" - {1}",
                        sqlEx.Message, DateTime.Now));

                    // Five tries with sleeps of 50 to 140 ms; each retry reruns the whole keyed
                    // query.
                    if (i >= MAX_COUNT-1) return -2;
                    Thread.Sleep(50 + 30 * i);
                    continue;
                }
                catch (Exception anotherEx)
                {
                    Trace.WriteLine(
                        String.Format("Exception: GetPellaTroInfo - \"{0}\" - {1}",
                        anotherEx.Message, DateTime.Now));
                    return -1;
                }

                break;
            }

            return 1;
        }

        /// <summary>
        /// Runs the keyed SELECT on the shared command and builds one object from the result. If
        /// several rows share the key, the last row read is the one returned.
        /// </summary>
        private PellaTroInfo _getPellaTroInfo(String strASAKey)
        {
            sqlCommand.CommandText = "SELECT * FROM [EDSInfo] WHERE EDSASAKey=@asaKey";
            // Cleared before binding because the shared command may still hold parameters from
            // another query, and cleared again after the read so later queries run without
            // @asaKey.
            sqlCommand.Parameters.Clear();
            // A null key is bound as an empty string.
            sqlCommand.Parameters.AddWithValue("@asaKey", strASAKey ?? String.Empty);
            SqlCeDataReader ceReader = sqlCommand.ExecuteReader();

            PellaTroInfo pellaTroInfo = null;
            try
            {
                while (ceReader.Read())
                {
                    pellaTroInfo = createPellaTroInfoFromSqlCeDataReader(ceReader);
                }
            }
            finally
            {
                // Closed when a row fails too, so a retry does not leave this reader open.
                ceReader.Close();
            }
            sqlCommand.Parameters.Clear();

            return pellaTroInfo;
        }

        /// <summary>
        /// Splits comma-separated integers, so "0,3,5" gives {0, 3, 5}. A null or empty string
        /// returns an empty array. A piece that is not a number, such as the empty piece in "1,,2",
        /// throws a FormatException, which the retry wrappers report as -1.
        /// </summary>
        private int[] parseStringToIntArray(String str)
        {
            if( str == null || str == "") return new int[0];

            String[] strArray = str.Split(new char[] { ',' });
            int[] intArray = new int[strArray.Length];

            for (int i = 0; i < strArray.Length; i++)
            {
                // Convert.ToInt32 accepts surrounding whitespace, so "0, 3" parses the same as
                // "0,3".
                intArray[i] = Convert.ToInt32(strArray[i]);
            }

            return intArray;
        }

        /// <summary>
        /// Reads every remaining row into new objects, continuing from the given reader's position.
        /// With a null reader it opens its own SELECT * on the shared command. The reader is left
        /// open either way.
        /// </summary>
        private PellaTroInfo[] getAllPellaTroInfos(SqlCeDataReader reader)
        {
            if (reader == null)
            {
                sqlCommand.CommandText = "SELECT * FROM [EDSInfo]";
                reader = sqlCommand.ExecuteReader();
            }

            List<PellaTroInfo> pellaTroInfos = new List<PellaTroInfo>();
            while (reader.Read())
            {
                pellaTroInfos.Add(createPellaTroInfoFromSqlCeDataReader(reader));
            }

            return pellaTroInfos.ToArray();
        }


        /// <summary>
        /// Retry wrapper for _queryEDSInfoBegin with the same five-try schedule. A retry also
        /// closes the reader left by the failed attempt, because _queryEDSInfoBegin closes any open
        /// dbReader first.
        /// </summary>
        private int queryEDSInfoBegin()
        {
            const int MAX_COUNT = 5;

            for (int i = 0; i < MAX_COUNT; i++)
            {
                try
                {
                    _queryEDSInfoBegin();
                }
                catch (SqlCeException sqlEx)
                {
                    Trace.WriteLine(
                        String.Format("Exception - QueryEDSInfoBegin - \"{0}\" - {1}",
                        sqlEx.Message, DateTime.Now));

                    if (i >= MAX_COUNT-1) return -2;
                    Thread.Sleep(50 + 30 * i);
                    continue;
                }
                catch (Exception anotherEx)
                {
                    Trace.WriteLine(
                        String.Format("Exception - QueryEDSInfoBegin - \"{0}\" - {1}",
                        anotherEx.Message, DateTime.Now));
                    return -1;
                }

                break;
            }
            return 1;
        }

        /// <summary>
        /// Opens the enumeration reader on the shared command and keeps it in dbReader until
        /// QueryEDSInfoEnd. A reader left open by an earlier Begin is closed first. The reusable
        /// list is created only once and survives across enumerations.
        /// </summary>
        private void _queryEDSInfoBegin()
        {
            if (dbReader != null) dbReader.Close();
            sqlCommand.CommandText = @"SELECT * FROM [EDSInfo]";
            dbReader = sqlCommand.ExecuteReader();

            if (tempPellaTroInfos == null)
            {
                tempPellaTroInfos = new List<PellaTroInfo>();
            }
        }

        /// <summary>
        /// Retry wrapper for batch reads. A retry continues from wherever the shared reader
        /// stopped, and count keeps the value the caller asked for unless a read completed.
        /// </summary>
        private int queryEDSInfo(out PellaTroInfo[] pellaTroInfos, ref int count)
        {
            pellaTroInfos = null;
            const int MAX_COUNT = 5;

            for (int i = 0; i < MAX_COUNT; i++)
            {
                try
                {
                    pellaTroInfos = _queryEDSInfo(ref count);
                }
                catch (SqlCeException sqlEx)
                {
                    Trace.WriteLine(
                        String.Format("Exception - QueryEDSInfo, and count = {0} - \"{1}\" - {2}",
                        count, sqlEx.Message, DateTime.Now));

                    if (i >= MAX_COUNT-1) return -2;
                    Thread.Sleep(50 + 30 * i);
                    continue;
                }
                catch (Exception anotherEx)
                {
                    Trace.WriteLine(
                        String.Format("Exception - QueryEDSInfo, and count = {0} - \"{1}\" - {2}",
                        count, anotherEx.Message, DateTime.Now));
                    return -1;
                }

                break;
            }
            return 1;
        }

        private PellaTroInfo[] _queryEDSInfo(ref int count)
        {
            int i = 0;
            PellaTroInfo[] pellaTroInfos;

            // A count of zero means "all remaining rows". It reads from the reader's current
            // position to the end and sets count to how many came back. It does not touch
            // tempPellaTroInfos.
            if (count == 0)
            {
                pellaTroInfos = getAllPellaTroInfos(dbReader);
                count = pellaTroInfos.Length;
                return pellaTroInfos;
            }

            // The reusable list is sized to exactly count entries before reading, so every index
            // in 0..count-1 exists for copyPellaTroInfoFromSqlCeDataReader.
            clearTempEdsInfoList(count);

            while (dbReader.Read())
            {
                // The objects in tempPellaTroInfos are reused from batch to batch and overwritten
                // in place, so the array returned by the previous QueryEDSInfo call shares them. A
                // caller must copy any entry it wants to keep before asking for the next batch.
                copyPellaTroInfoFromSqlCeDataReader(tempPellaTroInfos[i], dbReader);
                i++;

                // Stopping here leaves the next row unread for the following call.
                if (i >= count)
                {
                    pellaTroInfos = tempPellaTroInfos.ToArray();
                    break;
                }
            }

            // Short final batch: with count 3 and two rows left, i ends at 2 and entry 2 is
            // removed, so two objects come back and count becomes 2. A call after that returns an
            // empty array and count 0.
            if (i < count)
            {
                for (int j = count - 1; j >= i; j--)
                {
                    tempPellaTroInfos.Remove(tempPellaTroInfos[j]);
                }
            }

            pellaTroInfos = tempPellaTroInfos.ToArray();
            // count is written back as the number of rows returned.
            count = i;

            return pellaTroInfos;
        }

        public EDSDatabaseAccessResult GetEDSInfo(String ASAKey, out PellaTroInfo pellaTroInfo)
        {
            pellaTroInfo = null;

            if (!licenseValidated)
            {
                return EDSDatabaseAccessResult.LicenseNotBeValidated;
            }
            // Checked before initSuccess, so an instance whose file was never found does not try
            // to connect.
            if (dbFileNotExisted) return EDSDatabaseAccessResult.DBFileNotExisted;

            // A failed earlier attempt is retried here, so a database that could not be opened at
            // construction can still be used later.
            if (!initSuccess)
            {
                initialize();
                if (!initSuccess)
                {
                    return EDSDatabaseAccessResult.DataError;
                }
            }

            int ret = getPellaTroInfo(ASAKey, out pellaTroInfo);
            if (ret == -2) return EDSDatabaseAccessResult.DatabaseBusy;
            if (ret == -1) return EDSDatabaseAccessResult.DataError;
            // getPellaTroInfo returns 1 for both a hit and a miss, so the null check here is what
            // separates them.
            if (pellaTroInfo == null) return EDSDatabaseAccessResult.NotHaveThisASAKey;

            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// Starts an enumeration and must succeed before QueryEDSInfo. Calling it again reruns the
        /// SELECT, so enumeration starts over at the first row.
        /// </summary>
        public EDSDatabaseAccessResult QueryEDSInfoBegin()
        {
            if (!licenseValidated)
            {
                return EDSDatabaseAccessResult.LicenseNotBeValidated;
            }
            if (dbFileNotExisted) return EDSDatabaseAccessResult.DBFileNotExisted;

            if (!initSuccess)
            {
                initialize();
                if (!initSuccess)
                {
                    return EDSDatabaseAccessResult.DataError;
                }
            }

            int ret = queryEDSInfoBegin();
            if (ret == -2) return EDSDatabaseAccessResult.DatabaseBusy;
            if (ret == -1) return EDSDatabaseAccessResult.DataError;

            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// Resizes the buffer to exactly count entries. With 2 entries and count 5 it adds three
        /// fresh objects; with 5 entries and count 3 it removes entries 4 and 3. Kept entries are
        /// not reset, because each one is overwritten as rows are read.
        /// </summary>
        private void clearTempEdsInfoList(int count)
        {
             if (tempPellaTroInfos.Count < count)
             {
                for (int i = tempPellaTroInfos.Count; i < count; i++)
                {
                    tempPellaTroInfos.Add(new PellaTroInfo { EDSBasicInfo = new PellaTroBasicInfo() });
                }
             }
             else  if (tempPellaTroInfos.Count > count)
             {
                for (int j = tempPellaTroInfos.Count - 1; j >= count; j--)
                {
                    tempPellaTroInfos.Remove(tempPellaTroInfos[j]);
                }
             }
        }

        /// <summary>
        /// Returns up to count rows from the open enumeration. A count of 0 asks for all remaining
        /// rows and a negative count is rejected. On return, count holds the number of rows
        /// delivered.
        /// </summary>
        public EDSDatabaseAccessResult QueryEDSInfo(out PellaTroInfo[] pellaTroInfos, ref int count)
        {
            pellaTroInfos = null;

            if (!licenseValidated)
            {
                return EDSDatabaseAccessResult.LicenseNotBeValidated;
            }

            if (dbFileNotExisted) return EDSDatabaseAccessResult.DBFileNotExisted;

            // QueryEDSInfoBegin must have succeeded first, because it creates both
            // tempPellaTroInfos and dbReader. Unlike the other entry points, this one does not
            // retry initialize.
            if (count < 0 || tempPellaTroInfos == null || dbReader == null)
            {
                return EDSDatabaseAccessResult.InputParameterError;
            }

            int ret = queryEDSInfo(out pellaTroInfos, ref count);
            if (ret == -2) return EDSDatabaseAccessResult.DatabaseBusy;
            if (ret == -1) return EDSDatabaseAccessResult.DataError;

            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// Requires an earlier QueryEDSInfoBegin. Both tempPellaTroInfos and dbReader are
        /// dereferenced without a null check.
        /// </summary>
        public EDSDatabaseAccessResult QueryEDSInfoEnd()
        {
            if (!licenseValidated)
            {
                return EDSDatabaseAccessResult.LicenseNotBeValidated;
            }
            if (dbFileNotExisted) return EDSDatabaseAccessResult.DBFileNotExisted;

            if (!initSuccess)
            {
                initialize();
                if (!initSuccess)
                {
                    return EDSDatabaseAccessResult.DataError;
                }
            }

            // The list object is emptied but kept, so the next Begin reuses it and
            // clearTempEdsInfoList refills it with fresh objects.
            tempPellaTroInfos.Clear();
            dbReader.Close();

            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// A missing key returns NotHaveThisASAKey with isExist false. isExist is true only when
        /// the result is Success.
        /// </summary>
        public EDSDatabaseAccessResult IsASAKeyExist(String strASAKey, out bool isExist)
        {
            isExist = false;

            if (!licenseValidated)
            {
                return EDSDatabaseAccessResult.LicenseNotBeValidated;
            }
            if (dbFileNotExisted) return EDSDatabaseAccessResult.DBFileNotExisted;

            if (!initSuccess)
            {
                initialize();
                if (!initSuccess)
                {
                    return EDSDatabaseAccessResult.DataError;
                }
            }

            int ret = isASAKeyExist(strASAKey);
            if (ret == 0) return EDSDatabaseAccessResult.NotHaveThisASAKey;
            if (ret == -2) return EDSDatabaseAccessResult.DatabaseBusy;
            if (ret == -1) return EDSDatabaseAccessResult.DataError;
            isExist = true;

            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// Calls dbAccess directly, without a retry wrapper or a catch, so an exception from it
        /// reaches the caller. A null list gives ValueIsNull, while an empty list gives Success
        /// with two empty arrays.
        /// </summary>
        public EDSDatabaseAccessResult GetLocalizedProductNames(String strASAKey,
                       out String[] strLanguages, out String[] strProductNames)
        {
            strLanguages = null;
            strProductNames = null;

            if (!licenseValidated)
            {
                return EDSDatabaseAccessResult.LicenseNotBeValidated;
            }
            if (dbFileNotExisted) return EDSDatabaseAccessResult.DBFileNotExisted;

            if (!initSuccess)
            {
                initialize();
                if (!initSuccess)
                {
                    return EDSDatabaseAccessResult.DataError;
                }
            }

            List<LocalizedProductName> localizedProductNames = dbAccess.GetLocalizedProductNames(strASAKey);
            if (localizedProductNames != null)
            {
                // The two arrays are parallel: entry i of each comes from the same
                // LocalizedProductName.
                strLanguages = new string[localizedProductNames.Count];
                strProductNames = new string[localizedProductNames.Count];

                for (int i = 0; i < localizedProductNames.Count; i++)
                {
                    strLanguages[i] = localizedProductNames[i].Language;
                    strProductNames[i] = localizedProductNames[i].ProductName;
                }

                return EDSDatabaseAccessResult.Success;
            }

            return EDSDatabaseAccessResult.ValueIsNull;
        }

        /// <summary>
        /// A direct lookup with no retries. A null name from dbAccess becomes ValueIsNull and
        /// leaves vendorName null.
        /// </summary>
        public EDSDatabaseAccessResult GetVendorName(int vendorID, out String vendorName)
        {
            vendorName = null;

            if (!licenseValidated)
            {
                return EDSDatabaseAccessResult.LicenseNotBeValidated;
            }
            if (dbFileNotExisted) return EDSDatabaseAccessResult.DBFileNotExisted;

            if (!initSuccess)
            {
                initialize();
                if (!initSuccess)
                {
                    return EDSDatabaseAccessResult.DataError;
                }
            }

            vendorName = dbAccess.GetVendorName(vendorID);
            if (vendorName == null)
            {
                return EDSDatabaseAccessResult.ValueIsNull;
            }

            return EDSDatabaseAccessResult.Success;
        }


        /// <summary>
        /// Passes null as the vendor ID to GetProductType, and that is the only difference from the
        /// vendor-specific variant below.
        /// </summary>
        public EDSDatabaseAccessResult GetPublicProductTypeString(int productType,
                       out String productTypeString)
        {
            productTypeString = null;

            if (!licenseValidated)
            {
                return EDSDatabaseAccessResult.LicenseNotBeValidated;
            }
            if (dbFileNotExisted) return EDSDatabaseAccessResult.DBFileNotExisted;

            if (!initSuccess)
            {
                initialize();
                if (!initSuccess)
                {
                    return EDSDatabaseAccessResult.DataError;
                }
            }

            ProductType prodType = dbAccess.GetProductType(null, productType);
            if (prodType == null)
            {
                return EDSDatabaseAccessResult.ValueIsNull;
            }
            productTypeString = prodType.ProdTypeStr;

            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// Same lookup with the vendor ID supplied. A missing type yields ValueIsNull and leaves
        /// productTypeString null.
        /// </summary>
        public EDSDatabaseAccessResult GetVendorSpecificProductTypeString(int vendorID, int productType,
                        out String productTypeString)
        {
            productTypeString = null;

            if (!licenseValidated)
            {
                return EDSDatabaseAccessResult.LicenseNotBeValidated;
            }
            if (dbFileNotExisted) return EDSDatabaseAccessResult.DBFileNotExisted;

            if (!initSuccess)
            {
                initialize();
                if (!initSuccess)
                {
                    return EDSDatabaseAccessResult.DataError;
                }
            }

            ProductType prodType = dbAccess.GetProductType(vendorID, productType);
            if (prodType == null)
            {
                return EDSDatabaseAccessResult.ValueIsNull;
            }
            productTypeString = prodType.ProdTypeStr;

            return EDSDatabaseAccessResult.Success;
        }


        /// <summary>
        /// Unlike GetLocalizedProductNames, a null or empty list still returns Success, with both
        /// arrays left null, so callers must test the arrays for null and not rely on the result
        /// code alone.
        /// </summary>
        public EDSDatabaseAccessResult GetClassMappings(out String[] guids, out String[] data)
        {
            guids = null;
            data = null;

            if (!licenseValidated)
            {
                return EDSDatabaseAccessResult.LicenseNotBeValidated;
            }
            if (dbFileNotExisted) return EDSDatabaseAccessResult.DBFileNotExisted;

            if (!initSuccess)
            {
                initialize();
                if (!initSuccess)
                {
                    return EDSDatabaseAccessResult.DataError;
                }
            }

            List<ClassMapping> classMappings = dbAccess.GetAllClassMappings();

            if (classMappings != null && classMappings.Count > 0)
            {
                guids = new string[classMappings.Count];
                data = new string[classMappings.Count];

                for (int i = 0; i < classMappings.Count; i++)
                {
                    // Name fills the guids array and Data fills the data array, index for index.
                    guids[i] = classMappings[i].Name;
                    data[i] = classMappings[i].Data;
                }
            }

            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// Same shape as GetClassMappings: parallel arrays built from Name and Data, and null
        /// arrays with Success when there are no entries.
        /// </summary>
        public EDSDatabaseAccessResult GetExternalIDs(out String[] asaKeys, out String[] externalIDs)
        {
            asaKeys = null;
            externalIDs = null;

            if (!licenseValidated)
            {
                return EDSDatabaseAccessResult.LicenseNotBeValidated;
            }
            if (dbFileNotExisted) return EDSDatabaseAccessResult.DBFileNotExisted;

            if (!initSuccess)
            {
                initialize();
                if (!initSuccess)
                {
                    return EDSDatabaseAccessResult.DataError;
                }
            }

            List<ExternalID> externalIDList = dbAccess.GetAllExternalIDs();

            if (externalIDList != null && externalIDList.Count > 0)
            {
                asaKeys = new string[externalIDList.Count];
                externalIDs = new string[externalIDList.Count];

                for (int i = 0; i < externalIDList.Count; i++)
                {
                    asaKeys[i] = externalIDList[i].Name;
                    externalIDs[i] = externalIDList[i].Data;
                }
            }

            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// Adds a per-entry byte taken from the first extended field of each external ID. Entries
        /// without extended fields get 0.
        /// </summary>
        public EDSDatabaseAccessResult GetExternalIDsEx(out String[] asaKeys, out String[] externalIDs,
                            out byte[] duplicateExtIDSupported)
        {
            asaKeys = null;
            externalIDs = null;
            duplicateExtIDSupported = null;

            if (!licenseValidated)
            {
                return EDSDatabaseAccessResult.LicenseNotBeValidated;
            }
            if (dbFileNotExisted) return EDSDatabaseAccessResult.DBFileNotExisted;

            if (!initSuccess)
            {
                initialize();
                if (!initSuccess)
                {
                    return EDSDatabaseAccessResult.DataError;
                }
            }

            List<ExternalID> externalIDList = dbAccess.GetAllExternalIDs();

            if (externalIDList != null && externalIDList.Count > 0)
            {
                asaKeys = new string[externalIDList.Count];
                externalIDs = new string[externalIDList.Count];
                duplicateExtIDSupported = new byte[externalIDList.Count];

                for (int i = 0; i < externalIDList.Count; i++)
                {
                    asaKeys[i] = externalIDList[i].Name;
                    externalIDs[i] = externalIDList[i].Data;

                    if (externalIDList[i].ExtendedFields == null)
                    {
                        duplicateExtIDSupported[i] = 0;
                    }
                    else
                    {
                        // The field's value goes through its text, so a value of 1 gives 1, and
                        // only the first extended field is read. Convert.ToByte throws on
                        // non-numeric text or on a value outside 0 to 255, and nothing here
                        // catches it.
                        duplicateExtIDSupported[i] = (externalIDList[i].ExtendedFields.Count > 0) ?
                            (Convert.ToByte(externalIDList[i].ExtendedFields[0].Value.ToString())) :
                            ((byte)0);
                    }
                }
            }

            return EDSDatabaseAccessResult.Success;
        }

        public void Dispose()
        {
            // Only the connection is closed here.
            if (edsDBConnection != null) edsDBConnection.Close();
        }

        /// <summary>
        /// Expects the answer licenseMessage * 271146 - 4183 for the challenge last read from
        /// LicenseCode, so a challenge of 10 needs 2707277. The largest challenge, 7919, gives
        /// 2147205174 before the subtraction, which still fits in Int32. A wrong answer is only
        /// traced and the flag is left as it was.
        /// </summary>
        public void ValidateLicense(Int32 License)
        {
            if (License == (licenseMessage * 271146 - 4183))
            {
                this.licenseValidated = true;
                return;
            }
            Trace.WriteLine(String.Format("Error : validate license failure, got error license codee! -- {0}", DateTime.Now));
        }

        public Int32 LicenseCode
        {
            get
            {
                byte[] randomBytes = new byte[4];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomBytes);
                }
                // Modulo 7920 keeps the challenge in 0..7919, which keeps the product in
                // ValidateLicense within Int32. Each read makes a new challenge, so the answer
                // must match the most recent read.
                this.licenseMessage = (int)(BitConverter.ToUInt32(randomBytes, 0) % 7920);
                return this.licenseMessage;
            }
        }
    }  // EdsDatabaseAccess
}
