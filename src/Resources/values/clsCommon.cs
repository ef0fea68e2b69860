/*
 * Holds static values shared across the app: the logged-in technician, the Flag value that selects
 * pending complaints, and the SQLite database path.
 */
using System;
using System.IO;

namespace ZalvaBex.Resources.values
{
    public class clsCommon
    {
        public static string TechID = "";
        public static string TechName = "";
        public static string PELROTRAName = "PELROTRA Technician";
        public static string strPendingListFlag = "0";
        public static string currDate = "";
        public static string dbpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ZalvaBex.db3");
        public static string Lat = "";
        public static string Long = "";
    }
}
