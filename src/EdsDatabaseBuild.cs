/*
 * Builds an EDS database file through a COM-visible class. A caller opens the file with SetDBFile,
 * then registers EDS records, external IDs, class mappings, localized product names, vendors and
 * product types, and finally calls CommitEDSChanges, which calls CommitTransaction on the
 * DBAccess. SetDBFile opens a DBAccess and loads the category, DeviceNet version and port tables
 * into lists. When an EDS record is built, its category, version and port pairs become
 * comma-separated index strings against those lists, and unknown pairs are appended and written.
 * Every public call except CommitEDSChanges and Dispose returns DBFileNotExisted until a SetDBFile
 * has found the file and loaded all three caches. Most writes go through private wrappers that
 * retry SqlCeException with growing sleeps and return small integer codes, which the public
 * methods map to EDSDatabaseAccessResult values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading;
using System.Data.SqlServerCe;

namespace GalveFen
{
    /// <summary>
    /// Exposed to COM under this fixed GUID. ClassInterfaceType.None generates no class interface,
    /// so COM clients reach the members only through IEdsDatabaseBuild and IEdsDatabaseBuild2. One
    /// instance holds one DBAccess and three caches. No member takes a lock, and the caches are
    /// plain lists that are changed in place.
    /// </summary>
    [Guid("F9E67E5E-B251-4ABB-A1E0-9E9E75EDD2D4")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class EdsDatabaseBuild : IDisposable, IEdsDatabaseBuild2, IEdsDatabaseBuild
    {
        /// <summary>
        /// Holds the path accepted by the last SetDBFile whose File.Exists check passed. It is set
        /// before the caches load, so it keeps that path even if loading then fails.
        /// </summary>
        private string DBFile = "";
        /// <summary>
        /// Gates every public method except CommitEDSChanges and Dispose. It is true from
        /// construction, after SetDBFile meets a missing file, and after a failed cache load. It is
        /// false only while the last SetDBFile fully succeeded.
        /// </summary>
        private bool dbFileNotExisted;
        /// <summary>
        /// Cache of the category table, filled by loadTables and grown by
        /// createImplementedCategories. A new item's ID is taken as Count + 1, and stored index
        /// strings hold the ID minus one, so an item's list position plus one is meant to equal its
        /// CategoryItemID.
        /// </summary>
        private List<CategoryItem> categoryItems;
        /// <summary>
        /// Cache of DeviceNet version/applet pairs, loaded by loadTables and grown by
        /// createDNetVersions under the same Count + 1 numbering as categoryItems.
        /// </summary>
        private List<DNetVersionItem> dNetVersionItems;
        /// <summary>
        /// Cache of port name/CLSID pairs, loaded by loadTables and grown by createPorts under the
        /// same Count + 1 numbering.
        /// </summary>
        private List<PortItem> portItems;
        /// <summary>
        /// Connection owned by this instance. SetDBFile creates it and disposes it when replacing
        /// it, and Dispose disposes it. Every private wrapper and every direct read or write goes
        /// through this field.
        /// </summary>
        private DBAccess dbAccess;

        /// <summary>
        /// Starts with the gate closed and no DBAccess. Any public call before SetDBFile returns
        /// DBFileNotExisted, and CommitEDSChanges returns the same code because dbAccess is still
        /// null.
        /// </summary>
        public EdsDatabaseBuild()
        {
            dbFileNotExisted = true;
        }

        /// <summary>
        /// Fills the three caches from the open DBAccess. All three loads run even when an earlier
        /// one fails, so each list ends up loaded or null. The result is false if any load returned
        /// a negative code. SetDBFile treats false as DatabaseBusy and closes the gate, which keeps
        /// the create* helpers from reaching a null list.
        /// </summary>
        private bool loadTables()
        {
            bool bRst = true;
            int result = 0;

            //all_CategoryItem
            result = getAllCategoryItems(out categoryItems);
            if(result < 0)
            {
                bRst = false;
            }         

            //all_DNetVersionItem
            result = getAllDNetVersionItems(out dNetVersionItems);       
            if(result < 0)
            {
                bRst = false;
            }         

            //all_PortItem
            result = getAllPortItems(out portItems);                    
            if (result < 0)
            {
                bRst = false;
            }                         

            return bRst;
        }

        /// <summary>
        /// Reads the whole category table with the retry pattern shared by the private wrappers: up
        /// to four attempts, with i running 0 through 3. It returns 1 with the list, -2 once the
        /// fourth SqlCeException is caught, or -1 at once on any other exception. On both failures
        /// items stays null, because it is set to null before the loop.
        /// </summary>
        private int getAllCategoryItems(out List<CategoryItem> items)
        {
            items = null;
            const int MAXTRYTIME = 3;
            const int TIMEOUT = 100;
            const int TIME_INTERVAL = 50;
            // Sleeps grow by TIME_INTERVAL. After failures on i = 0, 1 and 2 the thread waits 100,
            // 150 and 200 ms, about 450 ms in all, before the fourth and last try.
            for (int i = 0; i <= MAXTRYTIME; i++)
            {
                try
                {
                    items = dbAccess.GetAllCategoryItems();
                    break;
                }
                catch (SqlCeException sqlCe)
                {
                    Trace.WriteLine(string.Format("Exception - read all CategoryItem - \"{0}\" - {1}", sqlCe.Message,
                                                  DateTime.Now.ToString()));

                    // No sleep follows the last attempt. The caller gets -2, which SetDBFile and
                    // the public methods treat as a busy database.
                    if (i == MAXTRYTIME)
                    {
                        return -2;
                    }
                    Thread.Sleep(TIMEOUT + i * TIME_INTERVAL);
                    continue;
                }
                catch (Exception e)
                {
                    // Any exception other than SqlCeException ends the loop at once with -1,
                    // without a retry or a sleep.
                    Trace.WriteLine(string.Format("Exception - read all CategoryItem - \"{0}\" - {1}", e.Message,
                                                  DateTime.Now.ToString()));
                    return -1;
                }
            }
            // Reached only through the break after a successful read, because every catch path
            // either continues or returns.
            return 1;

        }
        /// <summary>
        /// Same four attempts, waits and return codes as getAllCategoryItems. It reads the
        /// DeviceNet version table into the list that createDNetVersions searches.
        /// </summary>
        private int getAllDNetVersionItems(out List<DNetVersionItem> items)
        {
            items = null;
            const int MAXTRYTIME = 3;
            const int TIMEOUT = 100;
            const int TIME_INTERVAL = 50;
            for (int i = 0; i <= MAXTRYTIME; i++)
            {
                try
                {
                    items = dbAccess.GetAllDNetVersionItems();
                    break;
                }
                catch (SqlCeException sqlCe)
                {
                    Trace.WriteLine(string.Format("Exception - read all DNetVersionItem - \"{0}\" - {1}", sqlCe.Message,
                                                  DateTime.Now.ToString()));
                    if (i == MAXTRYTIME)
                    {
                        return -2;
                    }

                    Thread.Sleep(TIMEOUT + i * TIME_INTERVAL);
                    continue;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Exception - read all DNetVersionItem - \"{0}\" - {1}", e.Message,
                                                  DateTime.Now.ToString()));
                    return -1;
                }
            }
            return 1;

        }
        /// <summary>
        /// Same retry and return codes, for the port table that createPorts searches.
        /// </summary>
        private int getAllPortItems(out List<PortItem> items)
        {
            items = null;
            const int MAXTRYTIME = 3;
            const int TIMEOUT = 100;
            const int TIME_INTERVAL = 50;
            for (int i = 0; i <= MAXTRYTIME; i++)
            {
                try
                {
                    items = dbAccess.GetAllPortItems();
                    break;
                }
                catch (SqlCeException sqlCe)
                {
                    Trace.WriteLine(string.Format("Exception - read all PortItem - \"{0}\" - {1}", sqlCe.Message,
                                                  DateTime.Now.ToString()));
                    if (i == MAXTRYTIME)
                    {
                        return -2;
                    }

                    Thread.Sleep(TIMEOUT + i * TIME_INTERVAL);
                    continue;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Exception - read all PortItem - \"{0}\" - {1}", e.Message, DateTime.Now.ToString()));
                    return -1;
                }
            }
            return 1;
        }
        /// <summary>
        /// Deletes the EDS row for one key with the shared retry pattern (waits of 100, 150 and 200
        /// ms). It returns 1 when DBAccess reports a deletion and 0 when it reports none, with -2
        /// and -1 as in the other wrappers. UnregisterEDSInfo calls it only after isASAKeyExist has
        /// returned 1.
        /// </summary>
        private int deleteEDSInfo(string strASAKey)
        {
            bool bDeleted = false;
            const int MAXTRYTIME = 3;
            const int TIMEOUT = 100;
            const int TIME_INTERVAL = 50;
            for (int i = 0; i <= MAXTRYTIME; i++)
            {
                try
                {
                    bDeleted = dbAccess.DeleteEDSInfo(strASAKey);
                    break;
                }
                catch (SqlCeException sqlCe)
                {
                    Trace.WriteLine(string.Format("Exception - delete ASAKey \"{0}\" - \"{1}\" - {2}", strASAKey, sqlCe.Message,
                                                  DateTime.Now.ToString()));
                    if (i == MAXTRYTIME)
                    {
                        return -2;
                    }

                    Thread.Sleep(TIMEOUT + i * TIME_INTERVAL);
                    continue;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Exception - delete ASAKey \"{0}\" - \"{1}\" - {2}", strASAKey, e.Message,
                                                  DateTime.Now.ToString()));
                    return -1;
                }
            }
            // bDeleted stays false if DeleteEDSInfo returned false, which gives the not-found code
            // 0.
            if (bDeleted)
            {
                return 1;
            }
            return 0; //not found
        }
        /// <summary>
        /// Inserts one EDSInfo with the shared retry pattern. A return of 1 means the insert
        /// reported success, and 0 means it returned false. These codes pass unchanged out of
        /// addEDSInfo, where RegisterEDSInfo maps 1 to Success and 0 to Failure.
        /// </summary>
        private int writeEDSInfo(EDSInfo edsInfo)
        {
            bool bSuccess = false;
            const int MAXTRYTIME = 3;
            const int TIMEOUT = 100;
            const int TIME_INTERVAL = 50;
            for (int i = 0; i <= MAXTRYTIME; i++)
            {
                try
                {
                    bSuccess = dbAccess.WriteEDSInfo(edsInfo);
                    break;
                }
                catch (SqlCeException sqlCe)
                {
                    Trace.WriteLine(string.Format("Exception - insert EDS, ASAKey = \"{0}\" - \"{1}\" - {2}", edsInfo.EDSASAKey, sqlCe.Message,
                                                  DateTime.Now.ToString()));
                    if (i == MAXTRYTIME)
                    {
                        return -2;
                    }

                    Thread.Sleep(TIMEOUT + i * TIME_INTERVAL);
                    continue;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Exception - insert EDS, ASAKey \"{0}\" - \"{1}\" - {2}", edsInfo.EDSASAKey, e.Message,
                                                  DateTime.Now.ToString()));
                    return -1;
                }
            }
            if (bSuccess)
            {
                return 1;
            }
            return 0; //fail;
        }
        /// <summary>
        /// Asks DBAccess whether an EDS row has this key: 1 yes, 0 no, and -1 or -2 on errors as in
        /// the other wrappers. addEDSInfo and UnregisterEDSInfo both branch on all three kinds of
        /// result.
        /// </summary>
        private int isASAKeyExist(string strASAkey)
        {
            bool bExist = false;
            const int MAXTRYTIME = 3;
            const int TIMEOUT = 100;
            const int TIME_INTERVAL = 50;
            for (int i = 0; i <= MAXTRYTIME; i++)
            {
                try
                {
                    bExist = dbAccess.IsASAKeyExist(strASAkey);
                    break;
                }
                catch (SqlCeException sqlCe)
                {
                    Trace.WriteLine(string.Format("Exception - check if ASAKey existed, ASAKey \"{0}\" - \"{1}\" - {2}", strASAkey, sqlCe.Message,
                                                  DateTime.Now.ToString()));
                    if (i == MAXTRYTIME)
                    {
                        return -2;
                    }

                    Thread.Sleep(TIMEOUT + i * TIME_INTERVAL);
                    continue;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Exception - check if ASAKey existed, ASAKey \"{0}\" - \"{1}\" - {2}", strASAkey, e.Message,
                                                  DateTime.Now.ToString()));
                    return -1;
                }
            }
            if (bExist)
            {
                return 1;
            }
            return 0;

        }
        /// <summary>
        /// Writes a category pair created by createImplementedCategories. The caller adds the item
        /// to categoryItems before this call and keeps it whatever code comes back, so the cached
        /// ID stays in use for later lookups in this session.
        /// </summary>
        private int writeCategoryItem(CategoryItem newItem)
        {
            bool bSuccess = false;
            const int MAXTRYTIME = 3;
            const int TIMEOUT = 100;
            const int TIME_INTERVAL = 50;
            for (int i = 0; i <= MAXTRYTIME; i++)
            {
                try
                {
                    bSuccess = dbAccess.WriteCategoryItem(newItem);
                    break;
                }
                catch (SqlCeException sqlCe)
                {
                    Trace.WriteLine(string.Format("Exception - write CategoryItem, CLSID:\"{0}\", Name:\"{1}\" - \"{2}\" - {3}", newItem.CLSID, newItem.Name, sqlCe.Message,
                                                  DateTime.Now.ToString()));
                    if (i == MAXTRYTIME)
                    {
                        return -2;
                    }

                    Thread.Sleep(TIMEOUT + i * TIME_INTERVAL);
                    continue;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Exception - write CategoryItem, CLSID:\"{0}\", Name:\"{1}\" - \"{2}\" - {3}", newItem.CLSID, newItem.Name, e.Message,
                                                  DateTime.Now.ToString()));
                    return -1;
                }
            }
            if (bSuccess)
            {
                return 1;
            }
            return 0; //fail;

        }
        /// <summary>
        /// Writes a version/applet pair created by createDNetVersions, with the same codes and the
        /// same cache-first order as writeCategoryItem.
        /// </summary>
        private int writeDNetVersionItem(DNetVersionItem newItem)
        {
            bool bSuccess = false;
            const int MAXTRYTIME = 3;
            const int TIMEOUT = 100;
            const int TIME_INTERVAL = 50;
            for (int i = 0; i <= MAXTRYTIME; i++)
            {
                try
                {
                    bSuccess = dbAccess.WriteDNetVersionItem(newItem);
                    break;
                }
                catch (SqlCeException sqlCe)
                {
                    Trace.WriteLine(string.Format("Exception - write DNetVersionItem, Version:\"{0}\", Applet:\"{1}\" - \"{2}\" - {3}",
                                                  newItem.Version, newItem.Applet, sqlCe.Message,
                                                  DateTime.Now.ToString()));
                    if (i == MAXTRYTIME)
                    {
                        return -2;
                    }

                    Thread.Sleep(TIMEOUT + i * TIME_INTERVAL);
                    continue;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Exception - write DNetVersionItem, Version:\"{0}\", Applet:\"{1}\" - \"{2}\" - {3}", newItem.Version, newItem.Applet, e.Message,
                                                  DateTime.Now.ToString()));
                    return -1;
                }
            }
            if (bSuccess)
            {
                return 1;
            }
            return 0; //fail;

        }
        /// <summary>
        /// Writes a port pair created by createPorts, with the same codes and the same cache-first
        /// order.
        /// </summary>
        private int writePortItem(PortItem newItem)
        {
            bool bSuccess = false;
            const int MAXTRYTIME = 3;
            const int TIMEOUT = 100;
            const int TIME_INTERVAL = 50;
            for (int i = 0; i <= MAXTRYTIME; i++)
            {
                try
                {
                    bSuccess = dbAccess.WritePortItem(newItem);
                    break;
                }
                catch (SqlCeException sqlCe)
                {
                    Trace.WriteLine(string.Format("Exception - write PortItem, Name:\"{0}\", CLSID:\"{1}\" - \"{2}\" - {3}",
                                                  newItem.Name, newItem.CLSID, sqlCe.Message, DateTime.Now.ToString()));
                    if (i == MAXTRYTIME)
                    {
                        return -2;
                    }

                    Thread.Sleep(TIMEOUT + i * TIME_INTERVAL);
                    continue;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Exception - write PortItem, Name:\"{0}\", CLSID:\"{1}\" - \"{2}\" - {3}", newItem.Name, newItem.CLSID, e.Message,
                                                  DateTime.Now.ToString()));
                    return -1;
                }
            }
            if (bSuccess)
            {
                return 1;
            }
            return 0; //fail;
        }

        /// <summary>
        /// Upserts an external ID keyed by Name. The existence check and the update or insert sit
        /// inside one try, so a SqlCeException from either one makes the next attempt run the check
        /// again. It returns 1 or 0 from whichever write ran, or -2 or -1 on exceptions.
        /// </summary>
        private int writeExternalID(ExternalID newID)
        {
            bool bSuccess = false;
            const int MAXTRYTIME = 3;
            const int TIMEOUT = 100;
            const int TIME_INTERVAL = 50;
            for (int i = 0; i <= MAXTRYTIME; i++)
            {
                try
                {
                    if (dbAccess.IsExternalIDExist(newID.Name))
                    {
                        bSuccess = dbAccess.UpdateExternalID(newID);
                    }
                    else
                    {
                        bSuccess = dbAccess.WriteExternalID(newID);
                    }
                    break;
                }
                catch (SqlCeException sqlCe)
                {
                    Trace.WriteLine(string.Format("Exception - write ExternalID, Name:\"{0}\", Data:\"{1}\" - \"{2}\" - {3}",
                                                  newID.Name, newID.Data, sqlCe.Message, DateTime.Now.ToString()));
                    if (i == MAXTRYTIME)
                    {
                        return -2;
                    }

                    Thread.Sleep(TIMEOUT + i * TIME_INTERVAL);
                    continue;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Exception - write ExternalID, Name:\"{0}\", Data:\"{1}\" - \"{2}\" - {3}", newID.Name, newID.Data, e.Message,
                                                  DateTime.Now.ToString()));
                    return -1;
                }
            }
            if (bSuccess)
            {
                return 1;
            }
            return 0; //fail;
        }

        /// <summary>
        /// Upserts a class mapping keyed by Name, following the same check-then-write pattern and
        /// codes as writeExternalID.
        /// </summary>
        private int writeClassMapping(ClassMapping newClassMapping)
        {
            bool bSuccess = false;
            const int MAXTRYTIME = 3;
            const int TIMEOUT = 100;
            const int TIME_INTERVAL = 50;
            for (int i = 0; i <= MAXTRYTIME; i++)
            {
                try
                {
                    if (dbAccess.IsClassMappingExist(newClassMapping.Name))
                    {
                        bSuccess = dbAccess.UpdateClassMapping(newClassMapping);
                    }
                    else
                    {
                        bSuccess = dbAccess.WriteClassMapping(newClassMapping);
                    }
                    break;
                }
                catch (SqlCeException sqlCe)
                {
                    Trace.WriteLine(string.Format("Exception - write ClassMapping, Name:\"{0}\", Data:\"{1}\" - \"{2}\" - {3}",
                                                  newClassMapping.Name, newClassMapping.Data, sqlCe.Message, DateTime.Now.ToString()));
                    if (i == MAXTRYTIME)
                    {
                        return -2;
                    }

                    Thread.Sleep(TIMEOUT + i * TIME_INTERVAL);
                    continue;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Exception - write ClassMapping, Name:\"{0}\", Data:\"{1}\" - \"{2}\" - {3}", newClassMapping.Name, newClassMapping.Data, e.Message,
                                                  DateTime.Now.ToString()));
                    return -1;
                }
            }
            if (bSuccess)
            {
                return 1;
            }
            return 0; //fail;
        }
        /// <summary>
        /// Upserts one localized product name. Unlike the two upserts above, it passes the whole
        /// object to IsLocalizedProductNameExist, so DBAccess decides which fields define a match.
        /// </summary>
        private int writeLocalizedProductName(LocalizedProductName newProductName)
        {
            bool bSuccess = false;
            const int MAXTRYTIME = 3;
            const int TIMEOUT = 100;
            const int TIME_INTERVAL = 50;
            for (int i = 0; i <= MAXTRYTIME; i++)
            {
                try
                {
                    bool haveIt = dbAccess.IsLocalizedProductNameExist(newProductName);
                    if (haveIt)
                    {
                        bSuccess = dbAccess.UpdateLocalizedProductName(newProductName);
                    }
                    else
                    {
                        bSuccess = dbAccess.WriteLocalizedProductName(newProductName);
                    }
                    break;
                }
                catch (SqlCeException sqlCe)
                {
                    Trace.WriteLine(string.Format("Exception - write LocalizedProductName, EDSASAKey:\"{0}\" - \"{1}\" - {2}",
                                                   newProductName.EDSASAKey, sqlCe.Message, DateTime.Now.ToString()));
                    if (i == MAXTRYTIME)
                    {
                        return -2;
                    }

                    Thread.Sleep(TIMEOUT + i * TIME_INTERVAL);
                    continue;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Exception - write LocalizedProductName, EDSASAKey:\"{0}\" - \"{1}\" - {2}",  newProductName.EDSASAKey, e.Message, DateTime.Now.ToString()));
                    return -1;
                }
            }
            if (bSuccess)
            {
                return 1;
            }
            return 0; //fail;
        }

        /// <summary>
        /// Returns the number of localized names DBAccess deleted for the key (0 when none), or -2
        /// and -1 as in the other wrappers. Its waits are shorter: 30, 80 and 130 ms after failures
        /// on i = 0, 1 and 2.
        /// </summary>
        private int deleteLocalizedProductName(string asaKey)
        {
            int result = 0;   // -1:exception; -2:database busy; other: >=0 deleted count
            const int MAXTRYTIME = 3;
            const int TIMEOUT = 30;
            const int TIME_INTERVAL = 50;
            for (int i = 0; i <= MAXTRYTIME; i++)
            {
                try
                {
                    result = dbAccess.DeleteLocalizedProductNames(asaKey);                    
                    break;
                }
                catch (SqlCeException sqlCe)
                {
                    Trace.WriteLine(string.Format("Exception - delete LocalizedProductName, EDSASAKey:\"{0}\" - \"{1}\" - {2}",
                                                   asaKey, sqlCe.Message, DateTime.Now.ToString()));
                    if (i == MAXTRYTIME)
                    {
                        return -2;
                    }

                    Thread.Sleep(TIMEOUT + i * TIME_INTERVAL);
                    continue;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Exception - delete LocalizedProductName, EDSASAKey:\"{0}\" - \"{1}\" - {2}", asaKey, e.Message, DateTime.Now.ToString()));
                    return -1;
                }
            }
            // A nonnegative count is passed on as is. RemoveLocalizedProductNames treats any
            // positive value as success and logs it.
            return result;
        }

        /// <summary>
        /// Deletes the external ID stored under this key: 1 deleted, 0 not found. The waits between
        /// attempts are 20, 50 and 80 ms.
        /// </summary>
        private int deleteExternalID(string strASAKey)
        {
            bool bDeleted = false;
            const int MAXTRYTIME = 3;
            const int TIMEOUT = 20;
            const int TIME_INTERVAL = 30;
            for (int i = 0; i <= MAXTRYTIME; i++)
            {
                try
                {
                    bDeleted = dbAccess.DeleteExternalID(strASAKey);
                    break;
                }
                catch (SqlCeException sqlCe)
                {
                    Trace.WriteLine(string.Format("Exception - delete External ID ASAKey = \"{0}\" - \"{1}\" - {2}", strASAKey, sqlCe.Message,
                                                  DateTime.Now.ToString()));
                    if (i == MAXTRYTIME)
                    {
                        return -2;
                    }

                    Thread.Sleep(TIMEOUT + i * TIME_INTERVAL);
                    continue;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Exception - delete External ID ASAKey = \"{0}\" - \"{1}\" - {2}", strASAKey, e.Message,
                                                  DateTime.Now.ToString()));
                    return -1;
                }
            }
            if (bDeleted)
            {
                return 1;
            }
            return 0; //not found

        }

        /// <summary>
        /// Deletes the class mapping for a guid string, with the same codes and the same 20, 50 and
        /// 80 ms waits as deleteExternalID.
        /// </summary>
        private int deleteClassMapping(string guid)
        {
            bool bDeleted = false;
            const int MAXTRYTIME = 3;
            const int TIMEOUT = 20;
            const int TIME_INTERVAL = 30;
            for (int i = 0; i <= MAXTRYTIME; i++)
            {
                try
                {
                    bDeleted = dbAccess.DeleteClassMapping(guid);
                    break;
                }
                catch (SqlCeException sqlCe)
                {
                    Trace.WriteLine(string.Format("Exception - delete Class Mapping GUID = \"{0}\" - \"{1}\" - {2}", guid, sqlCe.Message,
                                                  DateTime.Now.ToString()));
                    if (i == MAXTRYTIME)
                    {
                        return -2;
                    }

                    Thread.Sleep(TIMEOUT + i * TIME_INTERVAL);
                    continue;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Exception - delete Class Mapping GUID = \"{0}\" - \"{1}\" - {2}", guid, e.Message,
                                                  DateTime.Now.ToString()));
                    return -1;
                }
            }
            if (bDeleted)
            {
                return 1;
            }
            return 0; //not found

        }

        /// <summary>
        /// Updates an existing EDS row. It returns 4 and 3 instead of 1 and 0, so addEDSInfo's
        /// single int result can tell an update from an insert. RegisterEDSInfo maps 4 to
        /// ASAKeyExisted and 3 to Failure, while -2 and -1 keep their usual meaning.
        /// </summary>
        private int updateEDSInfo(EDSInfo edsInfo)
        {
            bool bSuccess = false;
            const int MAXTRYTIME = 3;
            const int TIMEOUT = 100;
            const int TIME_INTERVAL = 50;
            for (int i = 0; i <= MAXTRYTIME; i++)
            {
                try
                {
                    bSuccess = dbAccess.UpdateEDSInfo(edsInfo);
                    break;
                }
                catch (SqlCeException sqlCe)
                {
                    Trace.WriteLine(string.Format("Exception - update EDS, ASAKey \"{0}\" - \"{1}\" - {2}", edsInfo.EDSASAKey, sqlCe.Message,
                                                  DateTime.Now.ToString()));
                    if (i == MAXTRYTIME)
                    {
                        return -2;
                    }

                    Thread.Sleep(TIMEOUT + i * TIME_INTERVAL);
                    continue;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(string.Format("Exception - update EDS, ASAKey \"{0}\" - \"{1}\" - {2}", edsInfo.EDSASAKey, e.Message,
                                                  DateTime.Now.ToString()));
                    return -1;
                }
            }
            if (bSuccess)
            {
                return 4; //updated
            }
            return 3; //update failed

        }

        /// <summary>
        /// This function sets the path and the database name of the database 
        /// </summary>        
        /// <param name="dbFile">the path and the database file name of the EDS database</param>        
        /// <returns> 
        /// return EDSDatabaseAccessResult:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.DBFileNotExisted: the database file is not exist
        /// EDSDatabaseAccessResult.DatabaseBusy: database is busy    
        /// </returns>         
        public EDSDatabaseAccessResult SetDBFile(string dbFile)
        {
            // File.Exists also returns false for a null or empty path, so those cases end here
            // too. DBFile and dbAccess keep their earlier values, and only the gate closes.
            if (!File.Exists(dbFile))
            {
                dbFileNotExisted = true;
                Trace.WriteLine(string.Format("Error : database file \"{0}\" is not existed! -- {1}", dbFile, DateTime.Now.ToString()));
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }

            DBFile = dbFile;
            dbFileNotExisted = false;
            // A second SetDBFile closes the DBAccess of the first, discarding its uncommitted
            // changes.
            if (dbAccess != null)
            {
                dbAccess.Dispose();
            }
            // The new DBAccess is stored before the caches are read, because loadTables reads
            // through the dbAccess field.
            dbAccess = new DBAccess(dbFile, "");
            // A DatabaseBusy result sets the flag back to true, so later calls are refused until a
            // SetDBFile has loaded every cache.
            if (!loadTables())
            {
                dbFileNotExisted = true;
                return EDSDatabaseAccessResult.DatabaseBusy;
            }
            // Success means all three caches are loaded, which the create* helpers used during
            // registration depend on.
            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// This function adds multi EDS infos to the memory cache. The new cache will be updated to the database file
        /// when calls the CommitEDSChanges() function was called.
        /// </summary>        
        /// <param name="rsEdsInfoList">the input parameter, EDS infomations</param>
        /// <param name="areNewOnes">if these lists are all new EDS</param>
        /// <returns> 
        /// return: 
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.DBFileNotExisted: the database file was not set
        /// EDSDatabaseAccessResult.ErrorASAKeyFormat: at least one ASAKey has a wrong format
        /// EDSDatabaseAccessResult.InputParameterError: input parameter error
        /// </returns>         
        public EDSDatabaseAccessResult RegisterMultiEDSInfos(PellaTroInfo[] rsEdsInfoList, bool areNewOnes)
        {
            // No array element is examined while the gate is closed.
            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }
            EDSDatabaseAccessResult result = EDSDatabaseAccessResult.Success;
            // Each element gets RegisterEDSInfo's parameter check. One that fails is skipped, and
            // the result is InputParameterError unless a key format error was also found.
            if(rsEdsInfoList == null)
            {
                return EDSDatabaseAccessResult.InputParameterError;
            }
            // Only -3 from addEDSInfo is remembered. Results of -2, -1 and 0 from single elements
            // do not change the result, so Success here does not show that every element was
            // stored.
            bool bASAKeyError = false;      
            foreach (PellaTroInfo itemRsEdsInfo in rsEdsInfoList)
            {
                if (!checkRegisterEDSInfoParameter(itemRsEdsInfo))
                {
                    result = EDSDatabaseAccessResult.InputParameterError;
                    continue;
                }
                // Each element is stored as soon as it passes the check. Elements added earlier
                // stay registered when a later one fails.
                int addResult = addEDSInfo(itemRsEdsInfo, areNewOnes);
                if (addResult == -3)
                {
                    bASAKeyError = true;
                }
                // This trace is written for every element that passed the check, whatever
                // addEDSInfo returned.
                Trace.WriteLine(string.Format("Add an EDS info \"{0}\" to database file",
                                        itemRsEdsInfo.EDSBasicInfo.EDSASAKey));
            }
            // The total counts every array element, including those skipped by the check. For
            // example, three elements, one with mismatched port arrays and one with a 15-character
            // key, log 3 and return ErrorASAKeyFormat, which takes precedence over the
            // InputParameterError already stored. An empty array logs 0 and returns Success.
            Trace.WriteLine(string.Format("Update total {0} EDS infos to database file -- {1}\r\n", rsEdsInfoList.Length.ToString(),
                                              DateTime.Now.ToString()));
            if (bASAKeyError)
            {
                return EDSDatabaseAccessResult.ErrorASAKeyFormat;
            }            
            return result;
        }

        /// <summary>
        /// Rejects a null record or null basic info, and any of the three parallel array pairs
        /// where one side is null and the other is not, or both are present with different lengths.
        /// Both sides null is accepted and later stored as a null field. The key itself is checked
        /// separately in addEDSInfo.
        /// </summary>
        private bool checkRegisterEDSInfoParameter(PellaTroInfo rsEdsInfo)
        {
            if (rsEdsInfo == null || rsEdsInfo.EDSBasicInfo == null)
            {
                return false;
            }

            if ((rsEdsInfo.ImplementedCategoryCLSIDs == null && rsEdsInfo.ImplementedCategoryNames != null)
                || (rsEdsInfo.ImplementedCategoryCLSIDs != null && rsEdsInfo.ImplementedCategoryNames == null))
            {
                return false;
            }
            // Equal lengths matter because createImplementedCategories loops over the CLSIDs and
            // reads Names at the same index. Two CLSIDs with one name are rejected here.
            if (rsEdsInfo.ImplementedCategoryCLSIDs != null && rsEdsInfo.ImplementedCategoryNames != null
                && rsEdsInfo.ImplementedCategoryNames.Length != rsEdsInfo.ImplementedCategoryCLSIDs.Length)
            {
                return false;
            }

            if ((rsEdsInfo.DeviceNetApplets == null && rsEdsInfo.DeviceNetVersions != null)
                || (rsEdsInfo.DeviceNetApplets != null && rsEdsInfo.DeviceNetVersions == null))
            {
                return false;
            }
            // createDNetVersions loops over Versions and reads Applets at the same position, so
            // this length test keeps that read in range.
            if (rsEdsInfo.DeviceNetApplets != null && rsEdsInfo.DeviceNetVersions != null
                && rsEdsInfo.DeviceNetApplets.Length != rsEdsInfo.DeviceNetVersions.Length)
            {
                return false;
            }


            // createPorts repeats this length test itself and returns null on a mismatch, but a
            // record rejected here never reaches it.
            if ((rsEdsInfo.PortCLSIDs == null && rsEdsInfo.PortNames != null)
                || (rsEdsInfo.PortCLSIDs != null && rsEdsInfo.PortNames == null))
            {
                return false;
            }
            else if (rsEdsInfo.PortCLSIDs != null && rsEdsInfo.PortNames != null
                    && rsEdsInfo.PortCLSIDs.Length != rsEdsInfo.PortNames.Length)
            {
                return false;
            }
            return true; 
        }

        /// <summary>
        /// This function adds an EDS info to the memory cache. The new cache will be updated to the database file
        /// when calls the CommitEDSChanges() function was called.
        /// </summary>        
        /// <param name="rsEdsInfo">the input parameter, EDS information</param>
        /// <param name="isNewOne">is the rsEdsInfo a new object</param>
        /// <returns> 
        /// return: 
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.ASAKeyExisted: the ASAKey is existed in the database, the new EDS info was updated to the memory cache. 
        /// EDSDatabaseAccessResult.DatabaseBusy: the EDS database is busy
        /// EDSDatabaseAccessResult.Failure: adding the EDS info to memory cache faild.
        /// EDSDatabaseAccessResult.InputParameterError: input parameter error
        /// EDSDatabaseAccessResult.ErrorASAKeyFormat: the ASAKey has a wrong format
        /// </returns>         
        public EDSDatabaseAccessResult RegisterEDSInfo(PellaTroInfo rsEdsInfo, bool isNewOne)
        {
            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }
            if (!checkRegisterEDSInfoParameter(rsEdsInfo))
            {
                return EDSDatabaseAccessResult.InputParameterError;
            }
            int result;
            result = addEDSInfo(rsEdsInfo, isNewOne);

            // Maps addEDSInfo's codes: -3 bad format, -2 busy, -1 failure, 4 existing row updated,
            // 1 inserted. A 0 (insert returned false) and a 3 (update returned false) both fall
            // through to the final Failure.
            if(result == -3)
            {
                return EDSDatabaseAccessResult.ErrorASAKeyFormat;
            }
            if(result == -2)
            {
                return EDSDatabaseAccessResult.DatabaseBusy;
            }
            else if (result == -1)
            {
                return EDSDatabaseAccessResult.Failure;
            }
            else if (result == 4)
            {
                Trace.WriteLine(string.Format("Update the EDS info \"{0}\" to memory cache",
                                              rsEdsInfo.EDSBasicInfo.EDSASAKey));
                return EDSDatabaseAccessResult.ASAKeyExisted;
            }
            else if (result == 1)
            {
                Trace.WriteLine(string.Format("Add an new EDS info \"{0}\" to memory cache",
                                          rsEdsInfo.EDSBasicInfo.EDSASAKey));
                return EDSDatabaseAccessResult.Success;
            }
            return EDSDatabaseAccessResult.Failure;
        }


        /// <summary>
        /// Validates the key, builds an EDSInfo and stores it. Building the EDSInfo can add new
        /// category, version and port rows to the caches and the database before the EDS row itself
        /// is written.
        /// </summary>
        private int addEDSInfo(PellaTroInfo rsEdsInfo, bool isNewOne)
        {
            //check ASAKey            
            if (!isASAKeyCorrect(rsEdsInfo.EDSBasicInfo.EDSASAKey))
            {
                return -3;
            }

            // With isNewOne true the existence lookup is skipped and an insert is tried directly,
            // whether or not the key is already stored.
            if (isNewOne)
            {
                return writeEDSInfo(createEDSInfoFromRSEdsInfo(rsEdsInfo));
            }
            else
            {
                // A failed lookup returns -1 or -2 before createEDSInfoFromRSEdsInfo runs, so no
                // category, version or port rows are added in that case.
                int result = isASAKeyExist(rsEdsInfo.EDSBasicInfo.EDSASAKey);
                if (result == 1)            
                {
                    return updateEDSInfo(createEDSInfoFromRSEdsInfo(rsEdsInfo));
                }

                if (result == 0)            
                {
                    return writeEDSInfo(createEDSInfoFromRSEdsInfo(rsEdsInfo));
                }
                return result;                            
            }
        }

        /// <summary>
        /// Accepts a key only when it has exactly 16 characters and the pattern finds 16 single
        /// hex-digit matches, which means every character is 0-9, a-f or A-F. For example,
        /// "0123456789abcdef" passes. The same key with a trailing space fails the length test, and
        /// one with a "g" in place of a digit gives 15 matches and fails.
        /// </summary>
        private bool isASAKeyCorrect(string strASAKey)
        {
            if (strASAKey == null)
                return false;
            if (strASAKey.Length != 16)
            {
                return false;
            }
            Regex reg = new Regex("[0-9a-fA-F]");
            MatchCollection matches = reg.Matches(strASAKey);

            if (matches.Count != 16)
            {
                return false;
            }
            return true;
        } 

        /// <summary>
        /// This function converts the RSEdsInfo type(the structure contains all of informations of the eds file)  to 
        /// the EDSInfo type(the correspondent struct of the EDS table in the EDS database).
        /// </summary>        
        /// <param name="rsEdsInfo">the paramter EDS file information, type is RSEdsInfo</param>
        /// <returns> 
        ///  EDSInfo type, the EDS table structure in the EDS database.
        /// </returns>         
        private EDSInfo createEDSInfoFromRSEdsInfo(PellaTroInfo rsEdsInfo)
        {
            // The basic fields are copied first, then the three index strings are built. Building
            // those strings reads and can extend the caches, so SetDBFile must have loaded them.
            EDSInfo edsInfoNew = createEDSInfoFromRSEdsBasicInfo(rsEdsInfo.EDSBasicInfo);            

            edsInfoNew.ImplementedCategories = createImplementedCategories(rsEdsInfo.ImplementedCategoryCLSIDs,
                                                                        rsEdsInfo.ImplementedCategoryNames);
            edsInfoNew.DNetVersions = createDNetVersions(rsEdsInfo.DeviceNetVersions, rsEdsInfo.DeviceNetApplets);            

            // createPorts takes names first and CLSIDs second, the reverse order of
            // createImplementedCategories.
            edsInfoNew.Ports = createPorts(rsEdsInfo.PortNames, rsEdsInfo.PortCLSIDs);
            return edsInfoNew;
        }

        /// <summary>
        /// Copies the basic fields. For each field that has an Is...Null flag, a set flag stores
        /// null in the EDSInfo in place of the value, so the flag takes priority over whatever the
        /// value holds. Fields without such a flag are copied as they are.
        /// </summary>
        private EDSInfo createEDSInfoFromRSEdsBasicInfo(PellaTroBasicInfo edsBasicInfo)
        {
            EDSInfo edsInfoNew = new EDSInfo();
            edsInfoNew.EDSASAKey = edsBasicInfo.EDSASAKey;
            edsInfoNew.EDSFileName = edsBasicInfo.EDSFileName;
            if (edsBasicInfo.IsAlphaVersionNull)
            {
                edsInfoNew.AlphaVersion = null;
            }
            else
            {
                edsInfoNew.AlphaVersion = edsBasicInfo.AlphaVersion;
            }
            edsInfoNew.DefaultIcon = edsBasicInfo.DefaultIcon;
            edsInfoNew.DNetApplet = edsBasicInfo.DNetApplet;
            if (edsBasicInfo.IsFileVersionNull)
            {
                edsInfoNew.FileVersion = null;
            }
            else
            {
                edsInfoNew.FileVersion = edsBasicInfo.FileVersion;
            }
            if (edsBasicInfo.IsMajorVersionNull)
            {
                edsInfoNew.MajorVersion = null;
            }
            else
            {
                edsInfoNew.MajorVersion = edsBasicInfo.MajorVersion;
            }
            if (edsBasicInfo.IsMinorVersionNull)
            {
                edsInfoNew.MinorVersion = null;
            }
            else
            {
                edsInfoNew.MinorVersion = edsBasicInfo.MinorVersion;
            }
            if (edsBasicInfo.IsNoIconSpecifiedNull)
            {
                edsInfoNew.NoIconSpecified = null;
            }
            else
            {
                edsInfoNew.NoIconSpecified = edsBasicInfo.NoIconSpecified;
            }
            edsInfoNew.ProductName = edsBasicInfo.ProductName;
            edsInfoNew.Slots = edsBasicInfo.Slots;
            edsInfoNew.TopologyCatalog = edsBasicInfo.TopologyCatalog;
            edsInfoNew.TopologyChassis = edsBasicInfo.TopologyChassis;
            edsInfoNew.TopologyDevice = edsBasicInfo.TopologyDevice;
            if (edsBasicInfo.IsUseThisMinorVersionNull)
            {
                edsInfoNew.UseThisMinorVersion = null;
            }
            else
            {
                edsInfoNew.UseThisMinorVersion = edsBasicInfo.UseThisMinorVersion;
            }
            edsInfoNew.VendorName = edsBasicInfo.VendorName;
            return edsInfoNew;
        }

        /// <summary>
        /// Copies every field of source into target except EDSASAKey, so target keeps its own key.
        /// The index strings and other strings are shared references, which has the same effect as
        /// copies because strings are immutable.
        /// </summary>
        private void EDSInfoCopy(EDSInfo source, EDSInfo target)
        {
            target.AlphaVersion = source.AlphaVersion;
            target.DefaultIcon = source.DefaultIcon;
            target.DNetApplet = source.DNetApplet;
            target.DNetVersions = source.DNetVersions;
            target.EDSFileName = source.EDSFileName;
            target.FileVersion = source.FileVersion;
            target.ImplementedCategories = source.ImplementedCategories;
            target.MajorVersion = source.MajorVersion;
            target.MinorVersion = source.MinorVersion;
            target.NoIconSpecified = source.NoIconSpecified;
            target.Ports = source.Ports;
            target.ProductName = source.ProductName;
            target.Slots = source.Slots;
            target.TopologyCatalog = source.TopologyCatalog;
            target.TopologyChassis = source.TopologyChassis;
            target.TopologyDevice = source.TopologyDevice;
            target.UseThisMinorVersion = source.UseThisMinorVersion;
            target.VendorName = source.VendorName;
        }

        /// <summary>
        /// Turns parallel CLSID/name arrays into a comma-separated list of zero-based category
        /// positions. A cached pair contributes its CategoryItemID minus one. An unknown pair gets
        /// ID Count + 1, contributes Count, and is appended and written. For example, with cache
        /// IDs 1 to 3 and pair P at ID 2, input [P, Q] with Q unknown gives "1,3", and Q gets ID 4.
        /// </summary>
        private string createImplementedCategories(string[] CLSIDs, string[] Names)
        {
            if (CLSIDs == null || Names == null)
            {
                return null;
            }

            StringBuilder strBuilder = new StringBuilder(100);

            for (int i = 0; i < CLSIDs.Length; i++)
            {
                // The query is lazy, so Count() and First() each search the list as it is now. A
                // pair repeated in one input is added once, and its later occurrence finds the
                // item added in an earlier iteration. Both strings must match with ordinal,
                // case-sensitive Equals.
                IEnumerable<int> indexSeq = categoryItems.Where(c => c.CLSID.Equals(CLSIDs[i]) && c.Name.Equals(Names[i]))
                            .Select(c => c.CategoryItemID);
                if (i != 0)
                {
                    strBuilder.Append(",");
                }
                // When several cached items match, First takes the earliest one in list order.
                if (indexSeq.Count() > 0)
                {
                    strBuilder.Append((indexSeq.First() - 1).ToString());
                }
                else
                {
                    // Count before the Add equals the new ID minus one, so the number appended
                    // here follows the same ID-minus-one rule as the found-item branch.
                    strBuilder.Append((categoryItems.Count).ToString());
                    CategoryItem newItem = new CategoryItem();
                    newItem.CLSID = CLSIDs[i];
                    newItem.Name = Names[i];
                    newItem.CategoryItemID = categoryItems.Count + 1;//from 1 to ...
                    categoryItems.Add(newItem);
                    writeCategoryItem(newItem);
                }
            }
            string strTemp = strBuilder.ToString();
            // Only an empty input reaches the null return, because every iteration appends at
            // least one number. Empty and null arrays therefore store the same null field.
            if ("" != strTemp)
            {
                return strTemp;
            }
            return null;
        }
        /// <summary>
        /// Same scheme as createImplementedCategories, for DeviceNet version/applet pairs against
        /// dNetVersionItems.
        /// </summary>
        private string createDNetVersions(string[] Versions, string[] Applets)
        {
            if (Versions == null || Applets == null)
            {
                return null;
            }

            StringBuilder strBuilder = new StringBuilder(16);

            for (int i = 0; i < Versions.Length; i++)
            {
                // Both Version and Applet must match for an entry to be reused. The same version
                // with a different applet gets a new item and a new index.
                IEnumerable<int> indexSeq = dNetVersionItems.Where(d => d.Version.Equals(Versions[i]) && d.Applet.Equals(Applets[i]))
                            .Select(d => d.DNetVersionItemID);
                if (i != 0)
                {
                    strBuilder.Append(",");
                }
                if (indexSeq.Count() > 0)
                {
                    strBuilder.Append((indexSeq.First() - 1).ToString());
                }
                else
                {
                    strBuilder.Append((dNetVersionItems.Count).ToString());

                    DNetVersionItem newItem = new DNetVersionItem();
                    newItem.Version = Versions[i];
                    newItem.Applet = Applets[i];
                    newItem.DNetVersionItemID = dNetVersionItems.Count + 1;//from 1 to ...
                    dNetVersionItems.Add(newItem);
                    writeDNetVersionItem(newItem);
                }
            }
            string strTemp = strBuilder.ToString();
            if ("" != strTemp)
            {
                return strTemp;
            }
            return null;
        }

        /// <summary>
        /// Same scheme, for port name/CLSID pairs against portItems. This helper also returns null
        /// when the two arrays differ in length.
        /// </summary>
        private string createPorts(string[] Names, string[] CLSIDs)
        {
            if (Names == null || CLSIDs == null)
            {
                return null;
            }
            if (Names.Length != CLSIDs.Length)
            {
                return null;
            }
            StringBuilder strBuilder = new StringBuilder(50);
            for (int i = 0; i < Names.Length; i++)
            {
                // A port is reused only when both its name and its CLSID match a cached item.
                IEnumerable<int> indexSeq = portItems.Where(p => p.Name.Equals(Names[i]) && p.CLSID.Equals(CLSIDs[i]))
                            .Select(p => p.PortItemID);
                if (i != 0)
                {
                    strBuilder.Append(",");
                }
                if (indexSeq.Count() > 0)
                {
                    strBuilder.Append((indexSeq.First() - 1).ToString());
                }
                else
                {
                    strBuilder.Append((portItems.Count).ToString());

                    PortItem newItem = new PortItem();
                    newItem.Name = Names[i];
                    newItem.CLSID = CLSIDs[i];
                    newItem.PortItemID = portItems.Count + 1;//from 1 to ...
                    portItems.Add(newItem);
                    writePortItem(newItem);
                }
            }
            string strTemp = strBuilder.ToString();
            if ("" != strTemp)
            {
                return strTemp;
            }
            return null;

        }

        /// <summary>
        /// This function delete some EDS from the memory cache.
        /// </summary>        
        /// <param name="strASAKey">the EDS ASAkey(uniqueID)</param>
        /// <returns> 
        /// return:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.NotHaveThisASAKey: the ASAKey is not existed in the EDS database.
        /// EDSDatabaseAccessResult.ErrorASAKeyFormat: the ASAKey has a wrong format.
        /// EDSDatabaseAccessResult.DatabaseBusy: the database is busy.
        /// EDSDatabaseAccessResult.DataError: the data errors.
        /// </returns>         
        public EDSDatabaseAccessResult UnregisterEDSInfo(string strASAKey)
        {
            // The key format is checked before the database is touched, unlike RemoveExternalID
            // and RemoveLocalizedProductNames, which reject only null or empty keys.
            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }
            if (!isASAKeyCorrect(strASAKey))
            {
                return EDSDatabaseAccessResult.ErrorASAKeyFormat;
            }
            //check if the item is existed in database
            int result = isASAKeyExist(strASAKey);
            // A 0 here means the lookup ran and found no row, so no delete is attempted.
            if (result == 0)
            {
                return EDSDatabaseAccessResult.NotHaveThisASAKey;
            }
            // A failed check keeps its -1 or -2 for the mapping below. A 0 result of the delete
            // (nothing deleted) is not mapped and still ends in Success.
            if (result == 1)
            {
                result = deleteEDSInfo(strASAKey);
            }
            if (result == -2)
            {
                return EDSDatabaseAccessResult.DatabaseBusy;
            }
            if (result == -1)
            {
                return EDSDatabaseAccessResult.DataError;
            }
            Trace.WriteLine(string.Format("Unregister EDS \"{0}\" from database file -- {1}", strASAKey, DateTime.Now.ToString()));
            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// This function add(replace) external IDs to the memory cache.
        /// </summary>        
        /// <param name="Names">external IDs' names</param>
        /// <param name="Data">the externalIDs' data</param>
        /// <returns> 
        /// return:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.InputParameterError: the input parameter error.
        /// EDSDatabaseAccessResult.DBFileNotExisted: the database file was not set.
        /// </returns>         
        public EDSDatabaseAccessResult AddAllExternalIDs(string[] Names, string[] Data)
        {
            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }

            // Both arrays are required and are paired by position. An empty pair of arrays is
            // accepted and writes nothing.
            if (Names == null || Data == null || Names.Length != Data.Length)
            {
                return EDSDatabaseAccessResult.InputParameterError;
            }
            for (int i = 0; i < Names.Length; i++)
            {
                // writeExternalID's code is not examined, so once the arrays pass the check the
                // method returns Success even if some writes returned 0, -1 or -2.
                writeExternalID(new ExternalID { Name = Names[i], Data = Data[i] });
            }
            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// This function removes an external ID of an EDS from the memory cache. 
        /// </summary>        
        /// <param name="strASAKey">the EDS ASAKey(uniqueID)</param>
        /// <returns> 
        /// return:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.NotHaveThisASAKey:there is not this asakey in database.
        /// EDSDatabaseAccessResult.InputParameterError: input parameter errors
        /// EDSDatabaseAccessResult.DatabaseBusy: database busy
        /// EDSDatabaseAccessResult.DataError: data errors
        /// </returns>         
        public EDSDatabaseAccessResult RemoveExternalID(string strASAKey)
        {
            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }
            // Only null or empty is rejected here. The hex format that UnregisterEDSInfo enforces
            // is not checked.
            if (strASAKey == null || strASAKey == "")
            {
                return EDSDatabaseAccessResult.InputParameterError;
            }
            int result = deleteExternalID(strASAKey);
            // A 0 means DBAccess deleted nothing and is reported as NotHaveThisASAKey. -2 and -1
            // map as in UnregisterEDSInfo.
            if (result == 0)
            {
                return EDSDatabaseAccessResult.NotHaveThisASAKey;
            }
            if (result == -2)
            {
                return EDSDatabaseAccessResult.DatabaseBusy;
            }
            if (result == -1)
            {
                return EDSDatabaseAccessResult.DataError;
            }
            Trace.WriteLine(string.Format("Remove External ID, ASAKey = \"{0}\" from database file -- {1}", strASAKey, DateTime.Now.ToString()));

            return EDSDatabaseAccessResult.Success;
        }


        /// <summary>
        /// This function add(replace) external IDs to the memory cache.
        /// </summary>        
        /// <param name="Names">external IDs' names</param>
        /// <param name="Data">the externalIDs' data</param>
        /// <param name="duplicateExternalIDSupported">for each external ID, whether duplicates are supported</param>
        /// <returns> 
        /// return:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.InputParameterError: the input parameter error.
        /// EDSDatabaseAccessResult.DBFileNotExisted: the database file was not set.
        /// </returns>         
        public EDSDatabaseAccessResult AddAllExternalIDsEx(string[] Names, string[] Data, byte[] duplicateExternalIDSupported)
        {
            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }

            // All three arrays must have the same length, and element i of each describes one
            // external ID.
            if (Names == null || Data == null || duplicateExternalIDSupported == null || Names.Length != Data.Length || Data.Length != duplicateExternalIDSupported.Length)
            {
                return EDSDatabaseAccessResult.InputParameterError;
            }
            for (int i = 0; i < Names.Length; i++)
            {
                // Same upsert as AddAllExternalIDs, plus one extended field named
                // DuplicateExtIDSupported, typed Int8, holding the byte at the same index. Write
                // codes are ignored here as well.
                writeExternalID(new ExternalID { Name = Names[i], Data = Data[i],
                    ExtendedFields = new List<ExtendedField>() { new ExtendedField { Name = "DuplicateExtIDSupported", Type = DBDataType.Int8, Value = duplicateExternalIDSupported[i] } } });
            }
            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// This function adds all class mappings to the memory cache
        /// </summary>        
        /// <param name="Names">class mappings' names</param>
        /// <param name="Data">the class mappings' data</param>
        /// <returns> 
        /// return:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.InputParameterError: the input parameter error.
        /// EDSDatabaseAccessResult.DBFileNotExisted: the database file was not set.
        /// </returns>         
        public EDSDatabaseAccessResult AddAllClassMappings(string[] Names, string[] Data)
        {
            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }

            // Both arrays are required and paired by position, and an empty pair writes nothing.
            if (Names == null || Data == null || Names.Length != Data.Length)
            {
                return EDSDatabaseAccessResult.InputParameterError;
            }
            for (int i = 0; i < Names.Length; i++)
            {                
                // Each mapping is upserted by Name. The write codes are ignored, so any valid
                // input returns Success.
                writeClassMapping(new ClassMapping { Name = Names[i], Data = Data[i] });
            }
            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// This function removes a class mapping(class can be overridden) of an EDS from the memory cache.
        /// </summary>        
        /// <param name="guid">the class' guid to be removed</param>
        /// <returns> 
        /// return:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.NotExistedElement:there is not this guid in database.
        /// EDSDatabaseAccessResult.InputParameterError: input parameter errors
        /// EDSDatabaseAccessResult.DatabaseBusy: database busy
        /// EDSDatabaseAccessResult.DataError: data errors
        /// </returns>         
        public EDSDatabaseAccessResult RemoveClassMapping(string guid)
        {
            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }
            if (guid == null || guid == "")
            {
                return EDSDatabaseAccessResult.InputParameterError;
            }
            // A 0 (nothing deleted) maps to NotExistedElement here, not to NotHaveThisASAKey as in
            // RemoveExternalID.
            int result = deleteClassMapping(guid);
            if (result == 0)
            {
                return EDSDatabaseAccessResult.NotExistedElement;
            }
            if (result == -2)
            {
                return EDSDatabaseAccessResult.DatabaseBusy;
            }
            if (result == -1)
            {
                return EDSDatabaseAccessResult.DataError;
            }
            Trace.WriteLine(string.Format("Remove Class Mapping, GUID = \"{0}\" from database file -- {1}", guid, DateTime.Now.ToString()));
            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// This function adds produnct names of the specific eds in a multi-language.
        /// </summary>        
        /// <param name="strASAKey">the specific eds' ASAKey as its uniqueID</param>
        /// <param name="strLanguages">the localized languages</param>
        /// <param name="strProductNames">the product names correspondingto the languages</param>
        /// <returns> 
        /// return:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.InputParameterError: input parameter errors
        /// EDSDatabaseAccessResult.DBFileNotExisted: the database file was not set
        /// </returns>         
        public EDSDatabaseAccessResult AddLocalizedProductNames(string strASAKey, string[] strLanguages, string[] strProductNames)
        {
            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }
            // Only the two arrays are validated. strASAKey is written into every row as given,
            // with no null or format check and no check that an EDS row exists for it.
            if (strLanguages == null || strProductNames == null || strLanguages.Length != strProductNames.Length)
            {
                return EDSDatabaseAccessResult.InputParameterError;
            }
            for (int i = 0; i < strLanguages.Length; i++)
            {                
                // Each language gets its own upsert, and the return codes are ignored.
                writeLocalizedProductName(new LocalizedProductName()
                                              {
                                                  EDSASAKey = strASAKey,
                                                  Language = strLanguages[i],
                                                  ProductName = strProductNames[i]
                                              });
            }
            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// This function removes a specific eds' produnct names from the memory cache.
        /// </summary>        
        /// <param name="strASAKey">the specific eds' asakey </param>
        /// <returns> 
        /// return:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.NotExistedElement:there are not this ASAKey's localized product names in database.
        /// EDSDatabaseAccessResult.DatabaseBusy: database busy
        /// EDSDatabaseAccessResult.Failure: other failure cases
        /// </returns>         
        public EDSDatabaseAccessResult RemoveLocalizedProductNames(string strASAKey)
        {
            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }
            if (strASAKey == null || strASAKey == "")
            {
                return EDSDatabaseAccessResult.InputParameterError;
            }
            // The helper returns a row count, so any positive value means success and is logged as
            // the number removed. A 0 means no names existed for the key.
            int result = deleteLocalizedProductName(strASAKey);
            if (result == 0)
            {
                return EDSDatabaseAccessResult.NotExistedElement;
            }
            if (result == -2)
            {
                return EDSDatabaseAccessResult.DatabaseBusy;
            }
            if (result == -1)
            {
                // -1 maps to Failure here, while the other Remove methods map it to DataError.
                return EDSDatabaseAccessResult.Failure;
            }
            Trace.WriteLine(string.Format("Remove localized product names, ASAKey = \"{0}\", total {1} count from database file -- {2}",
                                          strASAKey, result.ToString(), DateTime.Now.ToString()));
            return EDSDatabaseAccessResult.Success;
        }


        /// <summary>
        /// This function sets the current version of the EDS DATABASE(to describe EDS database version).
        /// </summary>        
        /// <param name="strVersion">the current version</param>
        /// <returns> 
        /// return:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.InputParameterError: the version is null
        /// EDSDatabaseAccessResult.Failure: writing the version failed
        /// </returns>         
        public EDSDatabaseAccessResult SetDBVersion(string strVersion, string strProductName, DateTime dateTime)
        {
            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }
            if (strVersion == null)
            {
                return EDSDatabaseAccessResult.InputParameterError;
            }
            // Written directly through DBAccess, with no retry wrapper and no catch, so any
            // exception from WriteEDSDBVersion reaches the caller. strProductName is passed on
            // unchecked.
            bool bResult = dbAccess.WriteEDSDBVersion(new EDSDBVersion()
                                                          {
                                                              Version = strVersion,
                                                              Product = strProductName,
                                                              Datetime = dateTime
                                                          });
            if (bResult)
            {
                return EDSDatabaseAccessResult.Success;
            }
            return EDSDatabaseAccessResult.Failure;
        }

        /// <summary>
        /// This function adds a vendor with name and vendor ID.
        /// </summary>        
        /// <param name="vendorID">the vendor's ID</param>
        /// <param name="vendorName">the vendor's name</param>
        /// <returns> 
        /// return:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.ExistedElement: vendor ID existed and it is a predefined vendor, so the vendor name cannot be overwritten
        /// EDSDatabaseAccessResult.DBFileNotExisted: the database file was not set        
        /// EDSDatabaseAccessResult.Failure: unknown reasons for the error.
        /// </returns>         
        public EDSDatabaseAccessResult AddVendorName(int vendorID, string vendorName)
        {
            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }
            // Possible outcomes: with no row for the ID, a non-predefined vendor is inserted. A
            // non-predefined row with another name is updated. A predefined row, or one already
            // holding this name, is left alone and reported as ExistedElement. For example, with
            // ID 5 stored non-predefined as "A", adding "A" gives ExistedElement, and adding "B"
            // updates the row and gives Success if UpdateVendorID returns true.
            VendorID vendorIDExisted = dbAccess.GetVendorID(vendorID);
            bool bChanged = false;
            // bKeepOld stays true only when no write was attempted. bChanged then separates a
            // write that succeeded from one that returned false.
            bool bKeepOld = true;
            if (vendorIDExisted == null)
            {
                bChanged = dbAccess.WriteVendorID(new VendorID { ID = vendorID, VendorName = vendorName, IsPredefined = false });
                bKeepOld = false;
            }
            else
            {
                if (!vendorIDExisted.IsPredefined)
                {
                    // String != compares by value, ordinal and case-sensitive, so a name that
                    // differs only in case still triggers an update.
                    if (vendorIDExisted.VendorName != vendorName)
                    {
                        bChanged = dbAccess.UpdateVendorID(new VendorID { ID = vendorID, VendorName = vendorName, IsPredefined = false });
                        bKeepOld = false;
                    }
                }
               
            }
            if (bKeepOld)
            {
                return EDSDatabaseAccessResult.ExistedElement;
            }
            else if (bChanged == true)
            {
                return EDSDatabaseAccessResult.Success;
            }
            return EDSDatabaseAccessResult.Failure;
        }

        /// <summary>
        /// This function adds a pulic product type and its name.
        /// </summary>        
        /// <param name="productType">the product type's id</param>
        /// <param name="productTypeString">the product type's identification name</param>
        /// <returns> 
        /// return:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.ExistedElement:this product type is existed and it is a predefined product type, so the old product type name canot be overwritten.
        /// EDSDatabaseAccessResult.DBFileNotExisted: the database file was not set
        /// EDSDatabaseAccessResult.Failure: unknown reasons for the error.
        /// </returns>         
        public EDSDatabaseAccessResult AddPublicProductTypeString(int productType, string productTypeString)
        {
            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }
            // The lookup passes a null vendor ID, and the inserted or updated row also has a null
            // VendorID. The vendor-specific variant passes the vendor ID in both places.
            ProductType productTypeExisted = dbAccess.GetProductType(null, productType);
            bool bChanged = false;
            bool bKeepOld = true;
            if (productTypeExisted == null)
            {
                bChanged = dbAccess.WriteProductType(new ProductType { VendorID = null, ProdType = productType, ProdTypeStr = productTypeString, IsPredefined = false });
                bKeepOld = false;
            }
            else
            {
                // Predefined rows, and rows already holding this exact string, are not touched and
                // give ExistedElement, as in AddVendorName.
                if (!productTypeExisted.IsPredefined && !productTypeExisted.ProdTypeStr.Equals(productTypeString))
                {
                    bChanged = dbAccess.UpdateProductType(new ProductType
                                                            {
                                                                VendorID = null,
                                                                ProdType = productType,
                                                                ProdTypeStr = productTypeString,
                                                                IsPredefined = false
                                                            });                    
                    bKeepOld = false;
                }
            }
            if (bKeepOld)
            {
                return EDSDatabaseAccessResult.ExistedElement;
            }
            else if (bChanged == true)
            {
                return EDSDatabaseAccessResult.Success;
            }
            return EDSDatabaseAccessResult.Failure;
        }

        /// <summary>
        /// This function adds a vendor specific product type and its name.
        /// </summary>        
        /// <param name="vendorID">the vendor's ID</param>
        /// <param name="productType">the product type's ID</param>
        /// <param name="productTypeString">the product type's identification name</param>
        /// <returns> 
        /// return:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.ExistedElement:this product type is existed and it is a predefined product type, so the old product type name canot be overwritten.
        /// EDSDatabaseAccessResult.DBFileNotExisted: the database file was not set
        /// EDSDatabaseAccessResult.Failure: unknown reasons for the error.
        /// </returns>         
        public EDSDatabaseAccessResult AddVendorSpecificProductTypeString(int vendorID, int productType, string productTypeString)
        {
            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }
            // Looks up the product type under this vendor. Insert, update and ExistedElement
            // follow the same rules as in the public variant.
            ProductType productTypeExisted = dbAccess.GetProductType(vendorID, productType);
            bool bChanged = false;
            bool bKeepOld = true;
            if (productTypeExisted == null)
            {
                bChanged = dbAccess.WriteProductType(new ProductType { VendorID = vendorID, ProdType = productType, ProdTypeStr = productTypeString, IsPredefined = false });
                bKeepOld = false;
            }
            else
            {
                if (!productTypeExisted.IsPredefined && !productTypeExisted.ProdTypeStr.Equals(productTypeString))
                {
                    bChanged = dbAccess.UpdateProductType(new ProductType
                                                              {
                                                                  VendorID = vendorID,
                                                                  ProdType = productType,
                                                                  ProdTypeStr = productTypeString
                                                              });                    
                    bKeepOld = false;
                }
            }
            if (bKeepOld)
            {
                return EDSDatabaseAccessResult.ExistedElement;
            }
            else if (bChanged == true)
            {
                return EDSDatabaseAccessResult.Success;
            }
            return EDSDatabaseAccessResult.Failure;
        }

        /// <summary>
        /// This function returns all vendors in the eds database cache. The vendors can be predefined and self-defined.
        /// </summary>        
        /// <param name="vendorIDs">output parameter, this function will fill this parameter with all of vendors ID in the eds database</param>
        /// <param name="vendorNames">output parameter, this function will fill this parameter with all of vendors NAME in the eds database</param>
        /// <returns> 
        /// return:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.DBFileNotExisted: the database file was not set or could not be read        
        /// </returns>         
        public EDSDatabaseAccessResult GetAllVendorNames(out int[] vendorIDs, out string[] vendorNames)
        {
            // The outputs start as null, so every early return leaves them assigned.
            vendorIDs = null;
            vendorNames = null;

            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }
            List<VendorID> lstVendorIDs = dbAccess.GetAllVendorIDs();
            // A null list from DBAccess is reported as DBFileNotExisted, the same code the closed
            // gate gives.
            if (lstVendorIDs == null)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }
            // An empty table gives Success with both outputs still null, not empty arrays.
            if (lstVendorIDs.Count <= 0)
            {
                return EDSDatabaseAccessResult.Success;
            }
            vendorIDs = new int[lstVendorIDs.Count];
            vendorNames = new string[lstVendorIDs.Count];
            // The arrays are parallel: vendorIDs[i] and vendorNames[i] come from the same row, in
            // the order DBAccess returned them.
            for (int i = 0; i < lstVendorIDs.Count; i++)
            {
                vendorIDs[i] = lstVendorIDs[i].ID;
                vendorNames[i] = lstVendorIDs[i].VendorName;
            }
            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// This function returns all product type id and name in the eds database cache.
        /// </summary>        
        /// <param name="productTypes">output parameter, this function will fill this parameter with all of product type ID in the eds database</param>
        /// <param name="productTypeStrings">out parameter, this function will fill this parameter with all of product type NAME in the eds database</param>
        /// <returns> 
        /// return:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.DBFileNotExisted: the database file was not set or could not be read        
        /// </returns>         
        public EDSDatabaseAccessResult GetAllPublicProductTypeString(out int[] productTypes, out string[] productTypeStrings)
        {
            productTypes = null;
            productTypeStrings = null;
            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }

            // Same null and empty handling as GetAllVendorNames, for product types that DBAccess
            // returns as public.
            List<ProductType> lstProductTypes = dbAccess.GetAllPublicProductTypes();
            if (lstProductTypes == null)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }
            if (lstProductTypes.Count <= 0)
            {
                return EDSDatabaseAccessResult.Success;
            }
            productTypes = new int[lstProductTypes.Count];
            productTypeStrings = new string[lstProductTypes.Count];
            for (int i = 0; i < lstProductTypes.Count; i++)
            {
                productTypes[i] = lstProductTypes[i].ProdType;
                productTypeStrings[i] = lstProductTypes[i].ProdTypeStr;
            }

            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// This function returns all vendor specific product type id and name in the eds database cache.
        /// </summary>        
        /// <param name="vendorIDs">output parameter, this function will fill this parameter with all of vendor ID in the eds database</param>
        /// <param name="productTypes">output parameter, this function will fill this parameter with all of product type ID in the eds database</param>
        /// <param name="productTypeStrings">output parameter, this function will fill this parameter with all of product type NAME in the eds database</param>
        /// <returns> 
        /// return:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.DBFileNotExisted: the database file was not set or could not be read        
        /// </returns>         
        public EDSDatabaseAccessResult GetAllVendorSpecificProductTypeString(out int[] vendorIDs,
                                                                             out int[] productTypes,
                                                                             out string[] productTypeStrings)
        {
            vendorIDs = null;
            productTypes = null;
            productTypeStrings = null;

            if (dbFileNotExisted)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }

            // Same null and empty handling, with three parallel output arrays filled from one row
            // per index.
            List<ProductType> lstProductTypes = dbAccess.GetAllVendorSpecificProductTypes();
            if (lstProductTypes == null)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }
            if (lstProductTypes.Count <= 0)
            {
                return EDSDatabaseAccessResult.Success;
            }
            vendorIDs = new int[lstProductTypes.Count];
            productTypes = new int[lstProductTypes.Count];
            productTypeStrings = new string[lstProductTypes.Count];
            for (int i = 0; i < lstProductTypes.Count; i++)
            {
                // VendorID is nullable and read with .Value, so every row returned here must carry
                // a vendor ID. A null would throw InvalidOperationException.
                vendorIDs[i] = lstProductTypes[i].VendorID.Value;
                productTypes[i] = lstProductTypes[i].ProdType;
                productTypeStrings[i] = lstProductTypes[i].ProdTypeStr;
            }
            return EDSDatabaseAccessResult.Success;
        }

        /// <summary>
        /// This function writes the memory database to the database file. Then in the software, it can use this database file.       
        /// </summary>                
        /// <returns> 
        /// return:
        /// EDSDatabaseAccessResult.Success: function call success
        /// EDSDatabaseAccessResult.DBFileNotExisted: the database file was not found or the database was not initilized.
        /// EDSDatabaseAccessResult.DataError: the data errors
        /// </returns>         
        public EDSDatabaseAccessResult CommitEDSChanges()
        {
            // Checks dbAccess rather than the gate. So it still commits after a SetDBFile whose
            // cache load failed, and through the previous connection after SetDBFile met a missing
            // file.
            if (dbAccess == null)
            {
                return EDSDatabaseAccessResult.DBFileNotExisted;
            }
            // Calls CommitTransaction on the current DBAccess. A false result becomes DataError.
            bool bResult = dbAccess.CommitTransaction();            
            if (bResult)
            {
                return EDSDatabaseAccessResult.Success;
            }
            return EDSDatabaseAccessResult.DataError;
        }

        /// <summary>
        /// Implements public void Dispose() function for freeing resources
        /// </summary>
        public void Dispose()
        {
            // Disposes the connection but leaves the field and the gate unchanged.
            if (dbAccess != null)
            {
                dbAccess.Dispose();
            }
        }        
    }
}
