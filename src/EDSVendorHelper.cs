using System;

namespace GalveFen
{
    /// <summary>
    /// The pieces of the SQL Server Compact connection string that DBAccess.ccs, cvs and cos put
    /// around the database file path.
    /// </summary>
    public static class EDSVendorHelper
    {
        public static string cp()
        {
            return "Data Source=";
        }

        public static string cp1()
        {
            return "Data Source=";
        }

        public static string cp2()
        {
            return ";Max Database Size=4091";
        }

        public static string cp3()
        {
            return ";Max Buffer Size=4096";
        }

        public static string cp4()
        {
            return ";Persist Security Info=False";
        }

        public static string cp5()
        {
            return ";Default Lock Timeout=2000";
        }
    }
}
