/*
 * Wraps one SQL Server Compact database file behind a single connection, one shared command and
 * one open ReadCommitted transaction, and maps the rows of its tables to and from plain objects.
 * Every data method builds its SQL as text, sets it as the CommandText of that shared command and
 * runs it at once, so each call overwrites the text left by the previous one, and each reading
 * method closes its reader before it returns normally. Writes stay inside the open transaction
 * until CommitTransaction commits them and begins the next one; Dispose closes the connection
 * without committing. When the file cannot be opened where it is, the constructor copies it into a
 * local folder and works on that copy, which Dispose deletes. A missing file or a null command
 * makes every data method return null, false or -1 without running any SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.IO;

namespace GalveFen
{
    public class DBAccess
    {
        /// <summary>
        /// Set only by the constructors. When false, every data method returns early before
        /// touching sqlCommand, which is null in that case.
        /// </summary>
        bool isDBFileExist;

        /// <summary>
        /// Full path of the local copy built by createConnectionInLocalFolder; it only has meaning
        /// while IsDBFileCopied is true.
        /// </summary>
        string copiedDBFile;
        /// <summary>
        /// True once the copy exists on disk and its attributes have been reset; the copy error
        /// path and Dispose delete copiedDBFile only when this is true, and reset it afterwards.
        /// </summary>
        bool IsDBFileCopied;

        /// <summary>
        /// Opened here only by the file constructor; the command constructor leaves it null, and
        /// Dispose closes it only when it is set.
        /// </summary>
        private SqlCeConnection sqlConnection;
        /// <summary>
        /// The one command that all data methods reuse. Its Transaction must point at the current
        /// sqlTransaction, so every place that begins a transaction assigns it to this command
        /// right after.
        /// </summary>
        private SqlCeCommand sqlCommand;
        /// <summary>
        /// Replaced by a new transaction after each successful commit and by refreshSqlConnection
        /// after a failed one.
        /// </summary>
        private SqlCeTransaction sqlTransaction;

        /// <summary>
        /// installedEDSFilePath is only used as the target folder when opening in place fails. Only
        /// a SqlCeException starts the local-copy fallback; any other exception from creating or
        /// opening the connection leaves this constructor.
        /// </summary>
        public DBAccess(string dbFile, string installedEDSFilePath = "")
        {
            if (!File.Exists(dbFile))
            {
                isDBFileExist = false;
            }
            else
            {
                isDBFileExist = true;

                try
                {
                    // The connection string comes from ccs wrapped around the file path. The
                    // transaction is begun right after Open so that every later command runs
                    // inside it.
                    sqlConnection = new SqlCeConnection(ccs(dbFile));
                    sqlCommand = sqlConnection.CreateCommand();

                    sqlConnection.Open();
                    // ReadCommitted is the level used each time a transaction is begun in this
                    // class, here, in the fallback, after a commit and in refreshSqlConnection.
                    sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                    sqlCommand.Transaction = sqlTransaction;
                }
                catch (SqlCeException e)
                {
                    Trace.WriteLine(String.Format("Exception when open file \"{0}\" - \"{1}\" - {2}", dbFile, e.Message, DateTime.Now.ToString()));
                 
                    // isDBFileExist is already true at this point and stays true even if the
                    // fallback also fails, so later calls will use whatever connection and command
                    // fields were left assigned.
                    createConnectionInLocalFolder(dbFile, installedEDSFilePath);
                }
            }
        }

        /// <summary>
        /// Builds the copy path from the folder plus the file-name part of dbFile, overwrites any
        /// file already at that path, resets its attributes, then opens the copy and begins a
        /// transaction the same way the constructor does.
        /// </summary>
        private void createConnectionInLocalFolder(string dbFile, string installedEDSFilePath = "")
        {
            try
            {
                // Trimming the trailing backslash keeps exactly one separator, because the
                // Substring below keeps the leading backslash of the file name; "C:\Local\" and
                // "C:\Local" give the same result.
                installedEDSFilePath = installedEDSFilePath.TrimEnd('\\');
                // Example: folder "C:\Local" and dbFile "D:\Share\eds.sdf": LastIndexOf finds the
                // last backslash, Substring gives "\eds.sdf", so copiedDBFile is
                // "C:\Local\eds.sdf". A dbFile with no backslash makes LastIndexOf return -1,
                // Substring throws, and the general catch below traces it.
                copiedDBFile = installedEDSFilePath + dbFile.Substring(dbFile.LastIndexOf('\\'));
                // File.Copy cannot overwrite a read-only destination, so the read-only flag of an
                // existing copy is cleared first.
                if (File.Exists(copiedDBFile))
                {
                    if(!isFileWritable(copiedDBFile))
                    {
                        setFileWritable(copiedDBFile);
                    }
                }

                // The third argument lets File.Copy replace any file already at copiedDBFile
                // instead of throwing.
                File.Copy(dbFile, copiedDBFile, true);
                // The copy can keep the source's attributes, including read-only; setting them to
                // Normal lets the copy be opened for writing.
                setFileWritable(copiedDBFile);
                // Set before opening, so the SqlCeException handler below knows there is a copy on
                // disk to delete.
                IsDBFileCopied = true;

                sqlConnection = new SqlCeConnection(ccs(copiedDBFile));
                sqlCommand = sqlConnection.CreateCommand();

                sqlConnection.Open();
                sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                sqlCommand.Transaction = sqlTransaction;
            }
            catch (SqlCeException e)
            {
                // Opening the copy failed: the copy is deleted and the flag reset, but the
                // connection and command fields keep whatever was assigned before the failure.
                Trace.WriteLine(String.Format("Exception when open copied file \"{0}\" - \"{1}\" - {2}", dbFile, e.Message, DateTime.Now.ToString()));

                if (IsDBFileCopied)
                {
                    File.Delete(copiedDBFile);
                    IsDBFileCopied = false;
                }
            }
            catch (Exception e)
            {
                // Failures other than SqlCeException, such as copy, attribute or path errors, are
                // only traced; a copy that was already made stays on disk and IsDBFileCopied keeps
                // its value.
                Trace.WriteLine(String.Format("Exception : {0} - {1}", e.Message, DateTime.Now.ToString()));
            }
           
        }

        /// <summary>
        /// Checks only the ReadOnly bit; other attributes such as Hidden do not count.
        /// File.GetAttributes throws for a missing file, which is why the caller checks File.Exists
        /// first.
        /// </summary>
        private bool isFileWritable(string file)
        {
            FileAttributes attributes = File.GetAttributes(file);
            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Normal replaces the whole attribute set, so ReadOnly is cleared together with any other
        /// flags.
        /// </summary>
        private void setFileWritable(string file)
        {
            File.SetAttributes(file, FileAttributes.Normal);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal: it's becomes
        /// it''s. A null stays null, and String.Format writes nothing for it, so a quoted null
        /// argument ends up as an empty literal.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Uses a command created elsewhere as it is: no connection or transaction is set up here,
        /// so any Transaction already on the command stays in use. A null command gives the same
        /// early returns as a missing file. Dispose still disposes this command, while
        /// sqlConnection stays null.
        /// </summary>
        public DBAccess(SqlCeCommand sqlCmmd)
        {
            if (sqlCmmd == null)
            {
                isDBFileExist = false;
            }
            else
            {
                sqlCommand = sqlCmmd;
                isDBFileExist = true;
            }
        }

        /// <summary>
        /// Builds the connection string used by the constructor, the fallback and ShrinkDBFile: the
        /// result of one helper call, then the path f, then the results of two more helper calls,
        /// in that order. The capacity of 100 is only a starting size; the builder grows for longer
        /// paths.
        /// </summary>
        public static string ccs(string f)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.Append(EDSVendorHelper.cp());
            sb.Append(f);
            sb.Append(EDSVendorHelper.cp2());
            sb.Append(EDSVendorHelper.cp5());
            return sb.ToString();
        }

        /// <summary>
        /// Same shape as ccs, with cp1 before the path and cp3 then cp4 after it.
        /// </summary>
        public static string cvs(string f)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.Append(EDSVendorHelper.cp1());
            sb.Append(f);
            sb.Append(EDSVendorHelper.cp3());
            sb.Append(EDSVendorHelper.cp4());
            return sb.ToString();
        }

        /// <summary>
        /// Same shape as ccs, with cp1 before the path and cp2 then cp4 after it; it shares its
        /// prefix with cvs and its first suffix with ccs.
        /// </summary>
        public static string cos(string f)
        {
            StringBuilder sb = new StringBuilder(100);
            sb.Append(EDSVendorHelper.cp1());
            sb.Append(f);
            sb.Append(EDSVendorHelper.cp2());
            sb.Append(EDSVendorHelper.cp4());
            return sb.ToString();
        }

        /// <summary>
        /// Reads every column by position, so it depends on Select * returning the columns in table
        /// order from 0 to 18 as mapped below. Column 0 is read without a null check, so a NULL
        /// EDSASAKey makes GetString throw. An empty table gives an empty list.
        /// </summary>
        public List<EDSInfo> GetAllEDSInfos()
        {
            if (isDBFileExist == false)
                return null;

            sqlCommand.CommandText = "Select * From [EDSInfo]";

            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            List<EDSInfo> EDSInfos = new List<EDSInfo>();
            while (reader.Read())
            {
                // Integer columns go through nullable locals so that a SQL NULL stays null instead
                // of making GetInt32 throw; positions 4, 6 and 11 to 14 are the integer columns.
                int? noIconSpecified = null;
                int? fileVersion = null;
                int? majorVersion = null;
                int? minorVersion = null;
                int? useThisMinorVersion = null;
                int? alphaVersion = null;

                if (!reader.IsDBNull(4))
                    noIconSpecified = reader.GetInt32(4);
                if (!reader.IsDBNull(6))
                    fileVersion = reader.GetInt32(6);
                if (!reader.IsDBNull(11))
                    majorVersion = reader.GetInt32(11);
                if (!reader.IsDBNull(12))
                    minorVersion = reader.GetInt32(12);
                if (!reader.IsDBNull(13))
                    useThisMinorVersion = reader.GetInt32(13);
                if (!reader.IsDBNull(14))
                    alphaVersion = reader.GetInt32(14);

                // String columns map NULL to null; the integer positions skipped here were read
                // into the locals above.
                EDSInfos.Add(new EDSInfo() 
                { 
                    EDSASAKey = reader.GetString(0),
                    VendorName = reader.IsDBNull(1) ? null : reader.GetString(1),
                    ProductName = reader.IsDBNull(2) ? null : reader.GetString(2),
                    DefaultIcon = reader.IsDBNull(3) ? null : reader.GetString(3),
                    NoIconSpecified = noIconSpecified,
                    EDSFileName = reader.IsDBNull(5) ? null : reader.GetString(5),
                    FileVersion = fileVersion,
                    DNetApplet = reader.IsDBNull(7) ? null : reader.GetString(7),
                    TopologyChassis = reader.IsDBNull(8) ? null : reader.GetString(8),
                    TopologyDevice = reader.IsDBNull(9) ? null : reader.GetString(9),
                    TopologyCatalog = reader.IsDBNull(10) ? null : reader.GetString(10),
                    MajorVersion = majorVersion,
                    MinorVersion = minorVersion,
                    UseThisMinorVersion = useThisMinorVersion,
                    AlphaVersion = alphaVersion,
                    Slots = reader.IsDBNull(15) ? null : reader.GetString(15),
                    ImplementedCategories = reader.IsDBNull(16) ? null : reader.GetString(16),
                    DNetVersions = reader.IsDBNull(17) ? null : reader.GetString(17),
                    Ports = reader.IsDBNull(18) ? null : reader.GetString(18)
                });
            }

            // The shared command is reused by the next call, so the reader has to be closed before
            // this method returns.
            reader.Close();
            return EDSInfos;
        }

        /// <summary>
        /// Same column mapping as GetAllEDSInfos, but only the first matching row is read; returns
        /// null when no row matches.
        /// </summary>
        public EDSInfo GetEDSInfo(string strASAKey)
        {
            if (isDBFileExist == false)
                return null;

            // The key is escaped and quoted: ab'c becomes Where EDSASAKey='ab''c'.
            sqlCommand.CommandText = String.Format("Select * from [EDSInfo] Where EDSASAKey='{0}'", escapeSql(strASAKey));

            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            EDSInfo edsInfo = null;
            if (reader.Read())
            {
                int? noIconSpecified = null;
                int? fileVersion = null;
                int? majorVersion = null;
                int? minorVersion = null;
                int? useThisMinorVersion = null;
                int? alphaVersion = null;

                if (!reader.IsDBNull(4))
                    noIconSpecified = reader.GetInt32(4);
                if (!reader.IsDBNull(6))
                    fileVersion = reader.GetInt32(6);
                if (!reader.IsDBNull(11))
                    majorVersion = reader.GetInt32(11);
                if (!reader.IsDBNull(12))
                    minorVersion = reader.GetInt32(12);
                if (!reader.IsDBNull(13))
                    useThisMinorVersion = reader.GetInt32(13);
                if (!reader.IsDBNull(14))
                    alphaVersion = reader.GetInt32(14);

                edsInfo = new EDSInfo()
                {
                    EDSASAKey = reader.GetString(0),
                    VendorName = reader.IsDBNull(1) ? null : reader.GetString(1),
                    ProductName = reader.IsDBNull(2) ? null : reader.GetString(2),
                    DefaultIcon = reader.IsDBNull(3) ? null : reader.GetString(3),
                    NoIconSpecified = noIconSpecified,
                    EDSFileName = reader.IsDBNull(5) ? null : reader.GetString(5),
                    FileVersion = fileVersion,
                    DNetApplet = reader.IsDBNull(7) ? null : reader.GetString(7),
                    TopologyChassis = reader.IsDBNull(8) ? null : reader.GetString(8),
                    TopologyDevice = reader.IsDBNull(9) ? null : reader.GetString(9),
                    TopologyCatalog = reader.IsDBNull(10) ? null : reader.GetString(10),
                    MajorVersion = majorVersion,
                    MinorVersion = minorVersion,
                    UseThisMinorVersion = useThisMinorVersion,
                    AlphaVersion = alphaVersion,
                    Slots = reader.IsDBNull(15) ? null : reader.GetString(15),
                    ImplementedCategories = reader.IsDBNull(16) ? null : reader.GetString(16),
                    DNetVersions = reader.IsDBNull(17) ? null : reader.GetString(17),
                    Ports = reader.IsDBNull(18) ? null : reader.GetString(18)
                };
            }
            reader.Close();

            return edsInfo;
        }

        /// <summary>
        /// The ID is read by position and the other columns by name. reader["..."].ToString() turns
        /// a NULL into an empty string, unlike the methods that map NULL to null.
        /// </summary>
        public List<CategoryItem> GetAllCategoryItems()
        {
            if (isDBFileExist == false)
                return null;

            sqlCommand.CommandText = "Select * From [CategoryItem]";

            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            List<CategoryItem> CategoryItems = new List<CategoryItem>();
            while (reader.Read())
            {
                CategoryItems.Add(new CategoryItem()
                {
                    CategoryItemID = reader.GetInt32(0),
                    CLSID = reader["CLSID"].ToString(),
                    Name = reader["Name"].ToString(),
                });
            }
            reader.Close();
            return CategoryItems;
        }

        /// <summary>
        /// Same pattern as GetAllCategoryItems: a NULL Version or Applet becomes an empty string
        /// rather than null.
        /// </summary>
        public List<DNetVersionItem> GetAllDNetVersionItems()
        {
            if (isDBFileExist == false)
                return null;

            sqlCommand.CommandText = "Select * From [DNetVersionItem]";

            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            List<DNetVersionItem> DNetVersionItems = new List<DNetVersionItem>();
            while (reader.Read())
            {
                DNetVersionItems.Add(new DNetVersionItem()
                {
                    DNetVersionItemID = reader.GetInt32(0),
                    Version = reader["Version"].ToString(),
                    Applet = reader["Applet"].ToString()
                });
            }
            reader.Close();
            return DNetVersionItems;
        }

        /// <summary>
        /// Same pattern as GetAllCategoryItems: a NULL CLSID or Name becomes an empty string rather
        /// than null.
        /// </summary>
        public List<PortItem> GetAllPortItems()
        {
            if (isDBFileExist == false)
                return null;

            sqlCommand.CommandText = "Select * From [PortItem]";

            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            List<PortItem> PortItems = new List<PortItem>();
            while (reader.Read())
            {
                PortItems.Add(new PortItem()
                {
                    PortItemID = reader.GetInt32(0),
                    CLSID = reader["CLSID"].ToString(),
                    Name = reader["Name"].ToString()
                });
            }
            reader.Close();
            return PortItems;
        }

        /// <summary>
        /// fieldName goes into the SQL without quoting or escaping, so it must be the name of an
        /// EDSInfo column holding strings; GetString throws for other column types. NULL values are
        /// kept as null entries, so the list has one entry per row.
        /// </summary>
        public List<string> GetEDSInfosOfStringField(string fieldName)
        {
            if (isDBFileExist == false)
                return null;

            sqlCommand.CommandText = String.Format("Select {0} From [EDSInfo]", fieldName);

            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            List<string> fieldValues = new List<string>();
            while (reader.Read())
            {
                if (reader.IsDBNull(0))
                    fieldValues.Add(null);
                else
                    fieldValues.Add(reader.GetString(0));
            }
            reader.Close();

            return fieldValues;
        }

        /// <summary>
        /// The number of columns in ExternalID decides which SELECT is used. Every returned object
        /// carries the DuplicateExtIDSupported value as an extended field, not as a property.
        /// </summary>
        public List<ExternalID> GetAllExternalIDs()
        {
            if (isDBFileExist == false)
                return null;

            // GetColumnsOfTable overwrites CommandText on the shared command, so it has to run
            // before the SELECT text is set here. Four or more columns selects three; exactly
            // three selects two; fewer, including the empty list for a missing table, returns
            // null.
            List<String> columns = GetColumnsOfTable("ExternalID");
            if (columns.Count >= 4)
                sqlCommand.CommandText = "Select Name,Data,DuplicateExtIDSupported from [ExternalID]";
            else if (columns.Count == 3)
                sqlCommand.CommandText = "Select Name,Data from [ExternalID]";
            else
                return null;

            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            List<ExternalID> externalIDs = new List<ExternalID>();
            while (reader.Read())
            {
                // Stays 0 when the column was not selected or holds NULL; otherwise the byte read
                // from position 2 is widened to int.
                int duplicateExtSupported = 0;
                if(columns.Count > 3)
                    duplicateExtSupported = (reader.IsDBNull(2)) ? 0 : reader.GetByte(2);

                // Every ExternalID gets exactly one extended field named DuplicateExtIDSupported
                // of type Int8, whatever the schema, so writing one of these objects back through
                // WriteExternalID or UpdateExternalID names that column in its SQL.
                externalIDs.Add(new ExternalID()
                {
                    Name = reader.IsDBNull(0) ? null : reader.GetString(0),
                    Data = reader.IsDBNull(1) ? null : reader.GetString(1),
                    ExtendedFields = new List<ExtendedField>() { new ExtendedField() 
                    { Name = "DuplicateExtIDSupported", Type = DBDataType.Int8, Value = duplicateExtSupported } }
                });
            }
            reader.Close();

            return externalIDs;
        }

        /// <summary>
        /// Reads the two named columns only; a NULL in either maps to null.
        /// </summary>
        public List<ClassMapping> GetAllClassMappings()
        {
            if (isDBFileExist == false)
                return null;

            sqlCommand.CommandText = "Select Name,Data From [ClassMapping]";

            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            List<ClassMapping> classMappings = new List<ClassMapping>();
            while (reader.Read())
            {
                classMappings.Add(new ClassMapping()
                {
                    Name = reader.IsDBNull(0) ? null : reader.GetString(0),
                    Data = reader.IsDBNull(1) ? null : reader.GetString(1)
                });
            }
            reader.Close();

            return classMappings;
        }

        /// <summary>
        /// Columns by position: 0 is the integer ID read without a null check, then key, language
        /// and name, each mapping NULL to null.
        /// </summary>
        public List<LocalizedProductName> GetAllLocalizedProductNames()
        {
            if (isDBFileExist == false)
                return null;

            sqlCommand.CommandText = "Select * From [ProductLocalName]";

            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            List<LocalizedProductName> productNames = new List<LocalizedProductName>();
            while (reader.Read())
            {
                productNames.Add(new LocalizedProductName()
                {
                    ID = reader.GetInt32(0),
                    EDSASAKey = reader.IsDBNull(1) ? null : reader.GetString(1),
                    Language = reader.IsDBNull(2) ? null : reader.GetString(2),
                    ProductName = reader.IsDBNull(3) ? null : reader.GetString(3)
                });
            }
            reader.Close();

            return productNames;
        }

        /// <summary>
        /// Both out values start as null so that every early return leaves them null. NULL columns
        /// become empty strings here, not null, and the two arrays are parallel: index n of each
        /// comes from row n.
        /// </summary>
        public bool GetLocalizedProductNames(string strASAKey, out string[] languages, out string[] names)
        {
            languages = null;
            names = null;

            if (isDBFileExist == false)
                return false;

            sqlCommand.CommandText = String.Format("Select Language,ProductName From [ProductLocalName] Where EDSASAKey='{0}'", escapeSql(strASAKey));

            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            List<string> languagesList = new List<string>();
            List<string> namesList = new List<string>();
            while (reader.Read())
            {
                languagesList.Add(reader.IsDBNull(0) ? "" : reader.GetString(0));
                namesList.Add(reader.IsDBNull(1) ? "" : reader.GetString(1));
            }
            reader.Close();
            // Each row adds one entry to both lists, so the counts are always equal and this test
            // is true exactly when at least one row was read.
            if (languagesList.Count > 0 && namesList.Count > 0)
            {
                languages = languagesList.ToArray();
                names = namesList.ToArray();
                return true;
            }
            return false;
        }

        /// <summary>
        /// ID is not selected and keeps its default; EDSASAKey is copied from the argument instead
        /// of read. No matching rows gives an empty list, not null.
        /// </summary>
        public List<LocalizedProductName> GetLocalizedProductNames(string strASAKey)
        {
            if (isDBFileExist == false)
                return null;

            sqlCommand.CommandText = String.Format("Select Language,ProductName From [ProductLocalName] Where EDSASAKey='{0}'", escapeSql(strASAKey));

            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            List<LocalizedProductName> productNames = new List<LocalizedProductName>();
            while (reader.Read())
            {
                productNames.Add(new LocalizedProductName()
                {
                    EDSASAKey = strASAKey,
                    Language = reader.IsDBNull(0) ? null : reader.GetString(0),
                    ProductName = reader.IsDBNull(1) ? null : reader.GetString(1)
                });
            }
            reader.Close();

            return productNames;
        }

        /// <summary>
        /// Only the first row is read; column 0 is read without a null check, column 1 is a
        /// nullable date and column 2 a nullable string. Returns null for an empty table.
        /// </summary>
        public EDSDBVersion GetEDSDBVersion()
        {
            if (isDBFileExist == false)
                return null;

            sqlCommand.CommandText = "Select * From [EDSDBVersion]";

            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            EDSDBVersion dbVersion = null;
            if (reader.Read())
            {
                DateTime? dt = null;
                if (!reader.IsDBNull(1))
                    dt = reader.GetDateTime(1);

                dbVersion = new EDSDBVersion()
                {
                    Version = reader.GetString(0),
                    Datetime = dt,
                    Product = reader.IsDBNull(2) ? null : reader.GetString(2)
                };
            }
            reader.Close();

            return dbVersion;
        }

        /// <summary>
        /// The integer ID goes into the SQL through int.ToString, so no quoting is needed; returns
        /// null when no row has that ID.
        /// </summary>
        public VendorID GetVendorID(int id)
        {
            if (isDBFileExist == false)
                return null;

            sqlCommand.CommandText = "Select VendorName,IsPredefined from [VendorID] Where ID=" + id.ToString();
            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            VendorID vendorID = null;
            if (reader.Read())
            {
                // IsPredefined is stored as a byte, and any non-zero value reads as true. A null
                // VendorName stays null, as in GetAllVendorIDs.
                vendorID = new VendorID() { ID = id, VendorName = reader.IsDBNull(0) ? null : reader.GetString(0), IsPredefined = (reader.GetByte(1) == 0) ? false : true };
            }
            reader.Close();

            return vendorID;
        }

        /// <summary>
        /// IsPredefined at position 2 is read as a byte without a null check, so a NULL there makes
        /// GetByte throw.
        /// </summary>
        public List<VendorID> GetAllVendorIDs()
        {
            if (isDBFileExist == false)
                return null;

            sqlCommand.CommandText = "Select * From [VendorID]";
            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            List<VendorID> vendorIDs = new List<VendorID>();
            while (reader.Read())
            {
                vendorIDs.Add(new VendorID()
                {
                    ID = reader.GetInt32(0),
                    VendorName = reader.IsDBNull(1) ? null : reader.GetString(1),
                    IsPredefined = (reader.GetByte(2) == 0) ? false : true
                });
            }
            reader.Close();

            return vendorIDs;
        }

        /// <summary>
        /// Returns null for a missing file, for an unknown ID and for a null name.
        /// </summary>
        public string GetVendorName(int id)
        {
            if (isDBFileExist == false)
                return null;

            sqlCommand.CommandText = "Select VendorName from [VendorID] Where ID=" + id.ToString();
            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            string vendorName = null;
            // && stops after a failed Read, so IsDBNull is only reached when a row exists.
            if (reader.Read() && !reader.IsDBNull(0))
            {
                vendorName = reader.GetString(0);
            }
            reader.Close();

            return vendorName;
        }

        /// <summary>
        /// Columns by position: 0 ID, 1 nullable VendorID, 2 ProdType, 3 nullable text, 4 the
        /// predefined flag as a byte where any non-zero value reads as true.
        /// </summary>
        public List<ProductType> GetAllProductTypes()
        {
            if (isDBFileExist == false)
                return null;

            sqlCommand.CommandText = "Select * From [ProductType]";
            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            List<ProductType> productTypes = new List<ProductType>();
            while (reader.Read())
            {
                int? vendorID = null;
                if (!reader.IsDBNull(1))
                    vendorID = reader.GetInt32(1);

                productTypes.Add(new ProductType()
                {
                    ID = reader.GetInt32(0),
                    VendorID = vendorID,
                    ProdType = reader.GetInt32(2),
                    ProdTypeStr = reader.IsDBNull(3) ? null : reader.GetString(3),
                    IsPredefined = (reader.GetByte(4) == 0) ? false : true
                });
            }
            reader.Close();

            return productTypes;
        }

        /// <summary>
        /// Public types are the rows with no VendorID; the returned objects leave ID at its default
        /// and VendorID null because neither is selected.
        /// </summary>
        public List<ProductType> GetAllPublicProductTypes()
        {
            if (isDBFileExist == false)
                return null;

            sqlCommand.CommandText = "Select ProdType,ProdTypeStr,IsPredefined From [ProductType] Where VendorID is null";
            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            List<ProductType> productTypes = new List<ProductType>();
            while (reader.Read())
            {
                productTypes.Add(new ProductType()
                {
                    ProdType = reader.GetInt32(0),
                    ProdTypeStr = reader.IsDBNull(1) ? null : reader.GetString(1),
                    IsPredefined = (reader.GetByte(2) == 0) ? false : true
                });
            }
            reader.Close();

            return productTypes;
        }

        /// <summary>
        /// GetInt32(0) cannot meet NULL here because the WHERE clause keeps only rows with a
        /// VendorID. ID is not selected and keeps its default.
        /// </summary>
        public List<ProductType> GetAllVendorSpecificProductTypes()
        {
            if (isDBFileExist == false)
                return null;

            sqlCommand.CommandText = "Select VendorID,ProdType,ProdTypeStr,IsPredefined From [ProductType] Where VendorID is not null";
            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            List<ProductType> productTypes = new List<ProductType>();
            while (reader.Read())
            {
                productTypes.Add(new ProductType()
                {
                    VendorID = reader.GetInt32(0),
                    ProdType = reader.GetInt32(1),
                    ProdTypeStr = reader.IsDBNull(2) ? null : reader.GetString(2),
                    IsPredefined = (reader.GetByte(3) == 0) ? false : true
                });
            }
            reader.Close();

            return productTypes;
        }

        public ProductType GetProductType(int? vendorID, int productType)
        {
            if (isDBFileExist == false)
                return null;

            StringBuilder sb = new StringBuilder(100);
            sb.Append("Select ProdTypeStr,IsPredefined from [ProductType] ");
            // SQL "= null" matches no row, so a missing vendor becomes "is null". Example:
            // vendorID null, productType 12 gives "Where VendorID is null And ProdType=12";
            // vendorID 5 gives "Where VendorID =5 And ProdType=12".
            sb.Append(
                String.Format("Where VendorID {0} And ProdType={1}",
                !vendorID.HasValue ?
                "is null" : "=" + vendorID.ToString(),
                productType.ToString()));
            sqlCommand.CommandText = sb.ToString();

            // Only the first matching row is read; VendorID and ProdType on the result are the
            // arguments passed in, not values read back.
            ProductType prodType = null;
            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read())
            {
                prodType = new ProductType()
                {
                    VendorID = vendorID,
                    ProdType = productType,
                    ProdTypeStr = reader.IsDBNull(0) ? null : reader.GetString(0),
                    IsPredefined = (reader.GetByte(1) == 0) ? false : true
                };
            }
            reader.Close();

            return prodType;
        }

        /// <summary>
        /// Inserts all 19 columns in the order listed. A null property becomes the bare word null,
        /// strings are quoted with their single quotes doubled, and integers are written unquoted
        /// through ToString. Returns true only when exactly one row was inserted; the row stays in
        /// the open transaction until CommitTransaction.
        /// </summary>
        public bool WriteEDSInfo(EDSInfo edsInfo)
        {
            if (isDBFileExist == false)
                return false;

            StringBuilder sb = new StringBuilder(512);
            sb.Append("Insert Into [EDSInfo] ");
            sb.Append("(EDSASAKey,VendorName,ProductName,DefaultIcon,NoIconSpecified,");
            sb.Append("EDSFileName,FileVersion,DNetApplet,TopologyChassis,TopologyDevice,");
            sb.Append("TopologyCatalog,MajorVersion,MinorVersion,UseThisMinorVersion,");
            sb.Append("AlphaVersion,Slots,ImplementedCategories,DNetVersions,Ports) Values (");

            // The key is always quoted and never written as SQL null.
            sb.Append(String.Format("'{0}',", escapeSql(edsInfo.EDSASAKey)));
            // Some columns double quotes inline with Replace and others call escapeSql; for a
            // non-null value both give the same text, and null is handled before either runs.
            sb.Append(String.Format("{0},", edsInfo.VendorName == null ? "null" : String.Format("'{0}'", edsInfo.VendorName.Replace("'", "''"))));
            sb.Append(String.Format("{0},", edsInfo.ProductName == null ? "null" : String.Format("'{0}'", edsInfo.ProductName.Replace("'", "''"))));
            sb.Append(String.Format("{0},", edsInfo.DefaultIcon == null ? "null" : String.Format("'{0}'", edsInfo.DefaultIcon.Replace("'", "''"))));
            // ToString on a nullable int that has a value prints just the number, so 1 becomes
            // "1,".
            sb.Append(String.Format("{0},", edsInfo.NoIconSpecified == null ? "null" : edsInfo.NoIconSpecified.ToString()));

            sb.Append(String.Format("{0},", edsInfo.EDSFileName == null ? "null" : String.Format("'{0}'", edsInfo.EDSFileName.Replace("'", "''"))));
            sb.Append(String.Format("{0},", edsInfo.FileVersion == null ? "null" : edsInfo.FileVersion.ToString()));
            sb.Append(String.Format("{0},", edsInfo.DNetApplet == null ? "null" : String.Format("'{0}'", edsInfo.DNetApplet.Replace("'", "''"))));
            sb.Append(String.Format("{0},", edsInfo.TopologyChassis == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.TopologyChassis))));
            sb.Append(String.Format("{0},", edsInfo.TopologyDevice == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.TopologyDevice))));

            sb.Append(String.Format("{0},", edsInfo.TopologyCatalog == null ? "null" : String.Format("'{0}'", edsInfo.TopologyCatalog.Replace("'", "''"))));
            sb.Append(String.Format("{0},", edsInfo.MajorVersion == null ? "null" : edsInfo.MajorVersion.ToString()));
            sb.Append(String.Format("{0},", edsInfo.MinorVersion == null ? "null" : edsInfo.MinorVersion.ToString()));
            sb.Append(String.Format("{0},", edsInfo.UseThisMinorVersion == null ? "null" : edsInfo.UseThisMinorVersion.ToString()));
            sb.Append(String.Format("{0},", edsInfo.AlphaVersion == null ? "null" : edsInfo.AlphaVersion.ToString()));

            sb.Append(String.Format("{0},", edsInfo.Slots == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.Slots))));
            sb.Append(String.Format("{0},", edsInfo.ImplementedCategories == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.ImplementedCategories))));
            sb.Append(String.Format("{0},", edsInfo.DNetVersions == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.DNetVersions))));
            // The last value has no trailing comma; the closing parenthesis is added next.
            sb.Append(String.Format("{0}", edsInfo.Ports == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.Ports))));

            sb.Append(")");

            sqlCommand.CommandText = sb.ToString();

            // ExecuteNonQuery returns the number of rows affected; anything but 1 is reported as
            // failure.
            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Inserts CLSID and Name only; CategoryItemID is not written. Name must not be null,
        /// because Replace is called on it directly.
        /// </summary>
        public bool WriteCategoryItem(CategoryItem newItem)
        {
            if (isDBFileExist == false)
                return false;

            StringBuilder sb = new StringBuilder(100);
            sb.Append("Insert Into [CategoryItem] (CLSID,Name) Values (");
            sb.Append(String.Format("'{0}','{1}')", escapeSql(newItem.CLSID), newItem.Name.Replace("'", "''")));

            sqlCommand.CommandText = sb.ToString();

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Inserts Version and Applet; Applet must not be null, because Replace is called on it
        /// directly.
        /// </summary>
        public bool WriteDNetVersionItem(DNetVersionItem newItem)
        {
            if (isDBFileExist == false)
                return false;

            StringBuilder sb = new StringBuilder(100);
            sb.Append("Insert Into [DNetVersionItem] (Version,Applet) Values (");
            sb.Append(String.Format("'{0}','{1}')", escapeSql(newItem.Version), newItem.Applet.Replace("'", "''")));

            sqlCommand.CommandText = sb.ToString();

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// The column list names Name before CLSID, and the values are given in that same order.
        /// Name must not be null, because Replace is called on it directly.
        /// </summary>
        public bool WritePortItem(PortItem newItem)
        {
            if (isDBFileExist == false)
                return false;

            StringBuilder sb = new StringBuilder(100);
            sb.Append("Insert Into [PortItem] (Name,CLSID) Values (");
            sb.Append(String.Format("'{0}','{1}')", newItem.Name.Replace("'", "''"), escapeSql(newItem.CLSID)));

            sqlCommand.CommandText = sb.ToString();

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// The ID column is not written. ProductName must not be null, because Replace is called on
        /// it directly.
        /// </summary>
        public bool WriteLocalizedProductName(LocalizedProductName productName)
        {
            if (isDBFileExist == false)
                return false;

            StringBuilder sb = new StringBuilder(128);
            sb.Append("Insert Into [ProductLocalName](EDSASAKey,Language,ProductName) Values (");
            sb.Append(String.Format("'{0}','{1}','{2}')", escapeSql(productName.EDSASAKey), escapeSql(productName.Language), productName.ProductName.Replace("'", "''")));

            sqlCommand.CommandText = sb.ToString();

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Name and Data must both be non-null, because Replace is called on each directly.
        /// </summary>
        public bool WriteClassMapping(ClassMapping classMapping)
        {
            if (isDBFileExist == false)
                return false;

            StringBuilder sb = new StringBuilder(64);
            sb.Append("Insert Into [ClassMapping] (Name,Data) Values (");
            sb.Append(String.Format("'{0}','{1}')", classMapping.Name.Replace("'", "''"), classMapping.Data.Replace("'", "''")));

            sqlCommand.CommandText = sb.ToString();

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Builds the column list and the value list in two builders, appended in step so the nth
        /// column name lines up with the nth value, and joins them only at the end.
        /// </summary>
        public bool WriteExternalID(ExternalID externalID)
        {
            if (isDBFileExist == false)
                return false;

            StringBuilder sb = new StringBuilder(64);
            StringBuilder sbValues = new StringBuilder(64);

            sb.Append("Insert Into [ExternalID] (Name, Data");
            sbValues.Append(String.Format("'{0}','{1}'", escapeSql(externalID.Name), escapeSql(externalID.Data)));

            if (externalID.ExtendedFields != null)
            {
                foreach (ExtendedField field in externalID.ExtendedFields)
                {
                    sb.Append(String.Format(",{0}", field.Name));
                    // Only String fields are quoted and escaped; other types are written through
                    // ToString unquoted, so Value must not be null. Example: Name n, Data d and
                    // one Int8 field DuplicateExtIDSupported with value 1 give "Insert Into
                    // [ExternalID] (Name, Data,DuplicateExtIDSupported) Values ('n','d',1)".
                    sbValues.Append(String.Format(",{0}{1}{0}", (field.Type == DBDataType.String) ? "'" : "", (field.Type == DBDataType.String) ? escapeSql(field.Value.ToString()) : field.Value.ToString()));
                }
            }
            sb.Append(") Values (");
            sbValues.Append(")");

            sqlCommand.CommandText = sb.ToString() + sbValues.ToString();

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Keeps the table to one row: it reads the current row the same way GetEDSDBVersion does,
        /// then inserts when there is none and updates that row otherwise.
        /// </summary>
        public bool WriteEDSDBVersion(EDSDBVersion dbVersion)
        {
            if (isDBFileExist == false)
                return false;

            sqlCommand.CommandText = "Select * From [EDSDBVersion]";
            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            EDSDBVersion oldVersion = null;
            if (reader.Read())
            {
                DateTime? dt = null;
                if (!reader.IsDBNull(1))
                    dt = reader.GetDateTime(1);

                oldVersion = new EDSDBVersion()
                {
                    Version = reader.GetString(0),
                    Datetime = dt,
                    Product = reader.IsDBNull(2) ? null : reader.GetString(2)
                };
            }
            reader.Close();

            StringBuilder sb = new StringBuilder(100);

            // No row yet, so the version is inserted.
            if (oldVersion == null)
            {
                sb.Append("Insert Into [EDSDBVersion] (Version,DateTime,Product) Values (");
                sb.Append(String.Format("'{0}',", escapeSql(dbVersion.Version)));
                // The date is written from its parts as year-month-day hour:minute:second without
                // zero padding, so any fraction of a second is dropped.
                sb.Append(dbVersion.Datetime == null ? "null," : String.Format("'{0}-{1}-{2} {3}:{4}:{5}',", dbVersion.Datetime.Value.Year, dbVersion.Datetime.Value.Month, dbVersion.Datetime.Value.Day, dbVersion.Datetime.Value.Hour, dbVersion.Datetime.Value.Minute, dbVersion.Datetime.Value.Second));
                sb.Append(String.Format("'{0}')", escapeSql(dbVersion.Product)));

                sqlCommand.CommandText = sb.ToString();

                int i = sqlCommand.ExecuteNonQuery();
                if (i != 1)
                    return false;
                else
                    return true;
            }
            else
            {
                // A row exists, so it is updated in place, matched by its old Version and Product.
                sb.Append("Update [EDSDBVersion] set ");
                sb.Append(String.Format("Version='{0}',", escapeSql(dbVersion.Version)));
                sb.Append(dbVersion.Datetime == null ? "DateTime=null," : String.Format("DateTime='{0}-{1}-{2} {3}:{4}:{5}',", dbVersion.Datetime.Value.Year, dbVersion.Datetime.Value.Month, dbVersion.Datetime.Value.Day, dbVersion.Datetime.Value.Hour, dbVersion.Datetime.Value.Minute, dbVersion.Datetime.Value.Second));
                sb.Append((dbVersion.Product == null) ? "Product=null " : String.Format("Product='{0}' ", escapeSql(dbVersion.Product)));
                sb.Append(String.Format("Where Version='{0}' and ", escapeSql(oldVersion.Version)));
                // An old NULL Product must be matched with "is null", because "= null" matches no
                // row. If the old values match several rows, i is not 1 and false is returned,
                // although the update has already run inside the transaction.
                sb.Append((oldVersion.Product == null) ? "Product is null" : String.Format("Product='{0}'", escapeSql(oldVersion.Product)));

                sqlCommand.CommandText = sb.ToString();

                int i = sqlCommand.ExecuteNonQuery();
                if (i != 1)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// A null vendorID returns false before any SQL is built.
        /// </summary>
        public bool WriteVendorID(VendorID vendorID)
        {
            if (isDBFileExist == false || vendorID == null)
                return false;

            StringBuilder sb = new StringBuilder(100);
            sb.Append("Insert Into [VendorID](ID,VendorName,IsPredefined) Values (");
            // The bool flag is written as the literal 1 or 0; the two branches differ only in that
            // digit.
            if (vendorID.IsPredefined)
            {
                sb.Append(
                    String.Format("{0},'{1}',1)", vendorID.ID.ToString(), escapeSql(vendorID.VendorName)));
            }
            else
            {
                sb.Append(
                    String.Format("{0},'{1}',0)", vendorID.ID.ToString(), escapeSql(vendorID.VendorName)));
            }

            sqlCommand.CommandText = sb.ToString();

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// A null VendorID is written as the bare word null, which makes the new row one of the
        /// types GetAllPublicProductTypes returns.
        /// </summary>
        public bool WriteProductType(ProductType productType)
        {
            if (isDBFileExist == false)
                return false;

            StringBuilder sb = new StringBuilder(128);
            sb.Append("Insert Into [ProductType](VendorID,ProdType,ProdTypeStr,IsPredefined) Values (");
            if (productType.IsPredefined)
            {
                sb.Append(
                    String.Format("{0},{1},'{2}',1)", 
                    productType.VendorID == null ? "null" : productType.VendorID.ToString(), 
                    productType.ProdType.ToString(), 
                    escapeSql(productType.ProdTypeStr)));
            }
            else
            {
                sb.Append(
                    String.Format("{0},{1},'{2}',0)", 
                    productType.VendorID == null ? "null" : productType.VendorID.ToString(), 
                    productType.ProdType.ToString(), 
                    escapeSql(productType.ProdTypeStr)));
            }

            sqlCommand.CommandText = sb.ToString();

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Returns false when zero rows or more than one row match the key.
        /// </summary>
        public bool UpdateEDSInfo(EDSInfo edsInfo)
        {
            if (isDBFileExist == false)
                return false;

            sqlCommand.CommandText = createUpdateEDSInfoCommandText(edsInfo);

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Sets all 18 non-key columns from the object, nulls included, so a property left null
        /// clears its column; the key appears only in the WHERE clause.
        /// </summary>
        string createUpdateEDSInfoCommandText(EDSInfo edsInfo)
        {
            StringBuilder sb = new StringBuilder(256);
            sb.Append("Update [EDSInfo] set ");
            sb.Append(String.Format("VendorName={0},", edsInfo.VendorName == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.VendorName))));
            sb.Append(String.Format("ProductName={0},", edsInfo.ProductName == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.ProductName))));
            sb.Append(String.Format("DefaultIcon={0},", edsInfo.DefaultIcon == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.DefaultIcon))));
            sb.Append(String.Format("NoIconSpecified={0},", edsInfo.NoIconSpecified == null ? "null" : edsInfo.NoIconSpecified.ToString()));

            sb.Append(String.Format("EDSFileName={0},", edsInfo.EDSFileName == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.EDSFileName))));
            sb.Append(String.Format("FileVersion={0},", edsInfo.FileVersion == null ? "null" : edsInfo.FileVersion.ToString()));
            sb.Append(String.Format("DNetApplet={0},", edsInfo.DNetApplet == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.DNetApplet))));
            sb.Append(String.Format("TopologyChassis={0},", edsInfo.TopologyChassis == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.TopologyChassis))));
            sb.Append(String.Format("TopologyDevice={0},", edsInfo.TopologyDevice == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.TopologyDevice))));

            sb.Append(String.Format("TopologyCatalog={0},", edsInfo.TopologyCatalog == null ? "null" : String.Format("'{0}'", edsInfo.TopologyCatalog.Replace("'","''"))));
            sb.Append(String.Format("MajorVersion={0},", edsInfo.MajorVersion == null ? "null" : edsInfo.MajorVersion.ToString()));
            sb.Append(String.Format("MinorVersion={0},", edsInfo.MinorVersion == null ? "null" : edsInfo.MinorVersion.ToString()));
            sb.Append(String.Format("UseThisMinorVersion={0},", edsInfo.UseThisMinorVersion == null ? "null" : edsInfo.UseThisMinorVersion.ToString()));
            sb.Append(String.Format("AlphaVersion={0},", edsInfo.AlphaVersion == null ? "null" : edsInfo.AlphaVersion.ToString()));

            sb.Append(String.Format("Slots={0},", edsInfo.Slots == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.Slots))));
            sb.Append(String.Format("ImplementedCategories={0},", edsInfo.ImplementedCategories == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.ImplementedCategories))));
            sb.Append(String.Format("DNetVersions={0},", edsInfo.DNetVersions == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.DNetVersions))));
            sb.Append(String.Format("Ports={0}", edsInfo.Ports == null ? "null" : String.Format("'{0}'", escapeSql(edsInfo.Ports))));

            sb.Append(String.Format(" Where EDSASAKey='{0}'", escapeSql(edsInfo.EDSASAKey)));

            return sb.ToString();
        }

        /// <summary>
        /// Only ProductName changes; the row is found by key and language together. ProductName
        /// must not be null, because Replace is called on it directly.
        /// </summary>
        public bool UpdateLocalizedProductName(LocalizedProductName productName)
        {
            if (isDBFileExist == false)
                return false;

            StringBuilder sb = new StringBuilder(64);
            sb.Append("Update [ProductLocalName] set ");
            sb.Append(String.Format("ProductName='{0}' ", productName.ProductName.Replace("'", "''")));
            sb.Append(String.Format("Where EDSASAKey='{0}' and Language='{1}'", escapeSql(productName.EDSASAKey), escapeSql(productName.Language)));

            sqlCommand.CommandText = sb.ToString();

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        public bool UpdateVendorID(VendorID vendorID)
        {
            if (isDBFileExist == false)
                return false;

            StringBuilder sb = new StringBuilder(100);
            sb.Append("Update [VendorID] set ");
            // The name "Reserved" always stores IsPredefined=0, whatever the flag on the object
            // says. Equals is case-sensitive and is called on VendorName, so VendorName must not
            // be null.
            if (vendorID.VendorName.Equals("Reserved"))
            {
                sb.Append(String.Format("VendorName='{0}', IsPredefined=0 ", escapeSql(vendorID.VendorName)));
            }
            else if (vendorID.IsPredefined)
            {
                sb.Append(String.Format("VendorName='{0}', IsPredefined=1 ", escapeSql(vendorID.VendorName)));
            }
            else
            {
                sb.Append(String.Format("VendorName='{0}', IsPredefined=0 ", escapeSql(vendorID.VendorName)));
            }
            sb.Append(String.Format("Where ID={0}", vendorID.ID.ToString()));

            sqlCommand.CommandText = sb.ToString();

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// The row is found by VendorID and ProdType; only the text and the predefined flag change.
        /// </summary>
        public bool UpdateProductType(ProductType productType)
        {
            if (isDBFileExist == false)
                return false;

            StringBuilder sb = new StringBuilder(128);
            sb.Append("Update [ProductType] set ");
            // Both comparisons are case-sensitive and called on ProdTypeStr, so it must not be
            // null; either special string forces IsPredefined=0.
            bool isSpecialStrVal = (productType.ProdTypeStr.Equals("Reserved") || productType.ProdTypeStr.Equals("Fenlevio Automation Unspecified"));
            if (isSpecialStrVal)
            {
                sb.Append(String.Format("ProdTypeStr='{0}', IsPredefined=0 ", escapeSql(productType.ProdTypeStr)));
            }
            else if (productType.IsPredefined)
            {
                sb.Append(String.Format("ProdTypeStr='{0}', IsPredefined=1 ", escapeSql(productType.ProdTypeStr)));
            }
            else
            {
                sb.Append(String.Format("ProdTypeStr='{0}', IsPredefined=0 ", escapeSql(productType.ProdTypeStr)));
            }
            // Same WHERE construction as GetProductType: a null VendorID becomes "is null" so that
            // public types can match.
            sb.Append(
                String.Format("Where VendorID {0} And ProdType={1}",
                productType.VendorID == null ?
                "is null" : "=" + productType.VendorID.ToString(),
                productType.ProdType.ToString()));

            sqlCommand.CommandText = sb.ToString();

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Changes only Data, finding the row by Name.
        /// </summary>
        public bool UpdateClassMapping(ClassMapping classMapping)
        {
            if (isDBFileExist == false)
                return false;

            StringBuilder sb = new StringBuilder(64);
            sb.Append(String.Format("Update [ClassMapping] set Data='{0}' Where Name='{1}'", escapeSql(classMapping.Data), escapeSql(classMapping.Name)));

            sqlCommand.CommandText = sb.ToString();

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Sets Data plus one column for each extended field, then finds the row by Name.
        /// </summary>
        public bool UpdateExternalID(ExternalID externalID)
        {
            if (isDBFileExist == false)
                return false;

            StringBuilder sb = new StringBuilder(64);
            sb.Append(String.Format("Update [ExternalID] set Data='{0}'", escapeSql(externalID.Data)));

            if (externalID.ExtendedFields != null)
            {
                foreach (ExtendedField field in externalID.ExtendedFields)
                {
                    // Each field adds ",Name=value " with a trailing space. Example: field
                    // DuplicateExtIDSupported of type Int8 with value 1, Data d and Name n give
                    // "Update [ExternalID] set Data='d',DuplicateExtIDSupported=1 Where Name='n'".
                    sb.Append(String.Format(",{0}={1}{2}{1} ", field.Name, (field.Type == DBDataType.String) ? "'" : "", (field.Type == DBDataType.String) ? escapeSql(field.Value.ToString()) : field.Value.ToString()));
                }
            }
            sb.Append(String.Format("Where Name='{0}'", escapeSql(externalID.Name)));

            sqlCommand.CommandText = sb.ToString();

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Deletes by the integer ID; true only when exactly one row went.
        /// </summary>
        public bool DeleteLocalizedProductName(int ID)
        {
            if (isDBFileExist == false)
                return false;

            sqlCommand.CommandText = "Delete [ProductLocalName] where ID=" + ID.ToString();

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Returns the number of rows deleted for the key, 0 when none matched, and -1 only when
        /// there is no database.
        /// </summary>
        public int DeleteLocalizedProductNames(string asaKey)
        {
            if (isDBFileExist == false)
                return -1;

            sqlCommand.CommandText = String.Format("Delete [ProductLocalName] where EDSASAKey='{0}'", escapeSql(asaKey));

            int i = sqlCommand.ExecuteNonQuery();
            if (i > 0)
                return i;
            else
                return 0;
        }

        /// <summary>
        /// Removes only the EDSInfo row; ProductLocalName rows for the same key stay unless
        /// DeleteLocalizedProductNames is called as well.
        /// </summary>
        public bool DeleteEDSInfo(string ASAKey)
        {
            if (isDBFileExist == false)
                return false;

            sqlCommand.CommandText = String.Format("Delete from [EDSInfo] Where EDSASAKey='{0}'", escapeSql(ASAKey));

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// The argument is compared with the Name column of ExternalID.
        /// </summary>
        public bool DeleteExternalID(string ASAKey)
        {
            if (isDBFileExist == false)
                return false;

            sqlCommand.CommandText = String.Format("Delete from [ExternalID] Where Name='{0}'", escapeSql(ASAKey));

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        public bool DeleteClassMapping(string Name)
        {
            if (isDBFileExist == false)
                return false;

            sqlCommand.CommandText = String.Format("Delete from [ClassMapping] Where Name='{0}'", escapeSql(Name));

            int i = sqlCommand.ExecuteNonQuery();
            if (i != 1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// The query selects the constant 1, so a matched row never reads as NULL; the result is
        /// true exactly when at least one row has the key. The reader is closed on both branches
        /// before returning.
        /// </summary>
        public bool IsASAKeyExist(string ASAKey)
        {
            if (isDBFileExist == false)
                return false;

            sqlCommand.CommandText = String.Format("SELECT 1 FROM [EDSInfo] Where EDSASAKey='{0}'", escapeSql(ASAKey));
            
            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read() && !reader.IsDBNull(0))
            {
                reader.Close();
                return true;
            }
            else
            {
                reader.Close();
                return false;
            }
        }

        /// <summary>
        /// True when any row has the ID; the reader is closed on both branches before returning.
        /// </summary>
        public bool IsVendorIDExist(int id)
        {
            if (isDBFileExist == false)
                return false;

            sqlCommand.CommandText = "Select 1 from [VendorID] Where ID=" + id.ToString();
            SqlCeDataReader reader = sqlCommand.ExecuteReader();

            if (reader.Read())
            {
                reader.Close();
                return true;
            }
            else
            {
                reader.Close();
                return false;
            }
        }

        /// <summary>
        /// Same WHERE construction as GetProductType, so a null vendorID checks the public types.
        /// </summary>
        public bool IsProductTypeExist(int? vendorID, int productType)
        {
            if (isDBFileExist == false)
                return false;

            sqlCommand.CommandText = String.Format("Select 1 from [ProductType] Where VendorID {0} And ProdType={1}",
                !vendorID.HasValue ?
                "is null" : "=" + vendorID.ToString(),
                productType.ToString());
            SqlCeDataReader reader = sqlCommand.ExecuteReader();

            if (reader.Read())
            {
                reader.Close();
                return true;
            }
            else
            {
                reader.Close();
                return false;
            }
        }

        /// <summary>
        /// True when any ClassMapping row has this name.
        /// </summary>
        public bool IsClassMappingExist(string name)
        {
            if (isDBFileExist == false)
                return false;

            sqlCommand.CommandText = String.Format("Select 1 from [ClassMapping] Where Name = '{0}'", escapeSql(name));
            SqlCeDataReader reader = sqlCommand.ExecuteReader();

            if (reader.Read())
            {
                reader.Close();
                return true;
            }
            else
            {
                reader.Close();
                return false;
            }
        }

        /// <summary>
        /// True when any ExternalID row has this name.
        /// </summary>
        public bool IsExternalIDExist(string name)
        {
            if (isDBFileExist == false)
                return false;

            sqlCommand.CommandText = String.Format("Select 1 from [ExternalID] Where Name = '{0}'", escapeSql(name));
            SqlCeDataReader reader = sqlCommand.ExecuteReader();

            if (reader.Read())
            {
                reader.Close();
                return true;
            }
            else
            {
                reader.Close();
                return false;
            }
        }

        /// <summary>
        /// Matches key and language together; a product name for the same key in another language
        /// does not count.
        /// </summary>
        public bool IsLocalizedProductNameExist(LocalizedProductName localProductName)
        {
            if (isDBFileExist == false)
                return false;

            sqlCommand.CommandText = "Select 1 from [ProductLocalName] Where " + String.Format("EDSASAKey='{0}' And Language='{1}'", escapeSql(localProductName.EDSASAKey), escapeSql(localProductName.Language));
            SqlCeDataReader reader = sqlCommand.ExecuteReader();

            if (reader.Read())
            {
                reader.Close();
                return true;
            }
            else
            {
                reader.Close();
                return false;
            }
        }

        /// <summary>
        /// Nothing here commits: writes still in the open transaction are not committed by this
        /// method, so CommitTransaction has to run first to keep them. With the command
        /// constructor, sqlConnection is null and only the command is disposed.
        /// </summary>
        public void Dispose()
        {
            if (sqlCommand != null)
                sqlCommand.Dispose();

            if (sqlConnection != null)
            {
                sqlConnection.Close();
                // The copy is deleted only after Close. Because nothing copies the copy back to
                // the original file, deleting it discards every change written through this
                // instance, committed or not.
                if (IsDBFileCopied)
                {
                    File.Delete(copiedDBFile);
                    IsDBFileCopied = false;
                }
            }
        }

        /// <summary>
        /// Looks the name up in INFORMATION_SCHEMA.TABLES; true only when a row comes back and its
        /// value is 1.
        /// </summary>
        public bool IsTableExist(string tableName)
        {
            if (isDBFileExist == false)
                return false;

            bool isExist = false;
            sqlCommand.CommandText = String.Format("select 1 from INFORMATION_SCHEMA.TABLES where TABLE_NAME='{0}'", escapeSql(tableName));
            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read() && !reader.IsDBNull(0))
            {
                int i = reader.GetInt32(0);
                if (i == 1)
                {
                    isExist = true;
                }
            }

            reader.Close();
            return isExist;
        }

        /// <summary>
        /// Returns every table name listed in INFORMATION_SCHEMA.TABLES; the query sets no order.
        /// </summary>
        public List<string> GetTableNames()
        {
            if (isDBFileExist == false)
                return null;

            List<string> tableNames = new List<string>();
            sqlCommand.CommandText = "Select TABLE_NAME From INFORMATION_SCHEMA.TABLES";
            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            while (reader.Read())
            {
                tableNames.Add(reader.GetString(0));
            }
            reader.Close();

            return tableNames;
        }

        /// <summary>
        /// An unknown table gives an empty list, not null; GetAllExternalIDs counts on that to
        /// return null for a missing ExternalID table.
        /// </summary>
        public List<string> GetColumnsOfTable(string tableName)
        {
            if (isDBFileExist == false)
                return null;

            List<string> columnNames = new List<string>();
            sqlCommand.CommandText = String.Format(
                "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS Where TABLE_NAME = '{0}'", escapeSql(tableName));
            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            while (reader.Read())
            {
                columnNames.Add(reader.GetString(0));
            }
            reader.Close();

            return columnNames;
        }

        /// <summary>
        /// True when INFORMATION_SCHEMA.COLUMNS has a row for this table and column pair.
        /// </summary>
        public bool IsColumnExist(string tableName, string columnName)
        {
            if (isDBFileExist == false)
                return false;

            bool isExist = false;
            sqlCommand.CommandText = String.Format(
                "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS Where TABLE_NAME = '{0}' AND COLUMN_NAME='{1}'", escapeSql(tableName), escapeSql(columnName));
            SqlCeDataReader reader = sqlCommand.ExecuteReader();
            if (reader.Read())
            {
                isExist = true;
            }
            reader.Close();

            return isExist;
        }

        /// <summary>
        /// Runs sqlCommondText exactly as given, inside the current transaction, and ignores the
        /// row count. Any exception is traced and reported as false.
        /// </summary>
        public bool AlterTable(string tableName, string sqlCommondText)
        {
            if (isDBFileExist == false)
                return false;

            sqlCommand.CommandText = sqlCommondText;
            try
            {
                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Meet exception when alter table : \"{0}\" - {1}", e.Message,DateTime.Now.ToString()));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same as AlterTable: runs the text as given, inside the current transaction, and turns
        /// any exception into false after tracing it.
        /// </summary>
        public bool CreateTalbe(string sqlCommondText)
        {
            if (isDBFileExist == false)
                return false;

            sqlCommand.CommandText = sqlCommondText;
            try
            {
                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Meet exception when alter table : \"{0}\" - {1}", e.Message,DateTime.Now.ToString()));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens its own engine on the file through ccs, apart from any DBAccess instance; the
        /// using block disposes the engine. Errors are traced and swallowed, so callers cannot tell
        /// whether the shrink happened.
        /// </summary>
        public static void ShrinkDBFile(string fileLocation)
        {
            try
            {
                using (SqlCeEngine engine = new SqlCeEngine(ccs(fileLocation)))
                {
                    engine.Shrink();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("Meet exception when shrink db file \"{0}\" : \"{1}\" - {2}", fileLocation, e.Message, DateTime.Now.ToString()));
            }
        }

        public bool CommitTransaction()
        {
            try
            {
                // CommitMode.Immediate writes the changes to the file at commit time.
                sqlTransaction.Commit(CommitMode.Immediate);
                sqlTransaction.Dispose();
                // A new transaction is begun right away, and the command must be pointed at it, so
                // that later commands run inside a transaction again instead of one that has been
                // disposed.
                sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                sqlCommand.Transaction = sqlTransaction;
            }
            catch (Exception e)
            {
                // After a failed commit the transaction and command are rebuilt so the instance
                // can be used again; false is returned either way.
                try
                {
                    refreshSqlConnection();
                }
                catch (Exception e2)
                {
                    Trace.WriteLine(String.Format("Meet exception when refresh sql connection: \"{0}\" - {1}", e2.Message, DateTime.Now.ToString()));
                    // If the rebuild also fails, only that second error is traced, and the commit
                    // error is not.
                    return false;
                }
                
                // Reached only after the rebuild worked; the commit error is traced and false
                // returned.
                Trace.WriteLine(String.Format("Meet exception when commit eds updates: \"{0}\" - {1}", e.Message, DateTime.Now.ToString()));

                return false;
            }
            return true;
        }

        /// <summary>
        /// Reopens the connection only if it is not open, and always replaces the command, so any
        /// CommandText set on the old command is gone. The old transaction is disposed first, which
        /// rolls back what the failed commit did not keep.
        /// </summary>
        void refreshSqlConnection()
        {
            sqlTransaction.Dispose();
            sqlCommand.Dispose();
            if (sqlConnection.State != ConnectionState.Open)
            {
                sqlConnection.Open();
            }
            sqlCommand = sqlConnection.CreateCommand();
            sqlTransaction = sqlConnection.BeginTransaction(IsolationLevel.ReadCommitted);
            sqlCommand.Transaction = sqlTransaction;
        }
    }
}
