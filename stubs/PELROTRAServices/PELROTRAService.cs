// Stand-in for the PELROTRA web service (the app's web reference), whose server can't be had here: it answers in-process
// from the SQLite file named by the setting PELROTRA_DB, applying the schema in server.sql beside it on each open.
using System;
using System.Data;
using System.IO;
using Microsoft.Data.Sqlite;

namespace ZalvaBex.PELROTRAServices
{
    public class PELROTRAService
    {
        public DataSet GetComplaintList(string TechID) =>
            Query("SELECT c.*, (SELECT VERSIONNAME FROM APPVERSION) AS versionname, date('now', 'localtime') AS sydate FROM COMPLAINTS c WHERE c.TECHNICIANID = $0 AND c.RESOLVED = 0", TechID);

        public DataSet GetCovidSurveycount(string UserID, string UserType) =>
            Query("SELECT COUNT(*) FROM COVIDSURVEY WHERE USERID = $0 AND USERTYPE = $1 AND SURVEYDATE = date('now', 'localtime')", UserID, UserType);

        public int InsertTechCallDetails(string COMPLAINTCODE, string TECHNICIANID, string IMEI, string PHONENO, string LATITUDE, string LONGITUDE) =>
            Execute("INSERT INTO TECHCALLDETAILS VALUES ($0, $1, $2, $3, $4, $5)", null, COMPLAINTCODE, TECHNICIANID, IMEI, PHONENO, LATITUDE, LONGITUDE);

        public int insertTECH_SPAREDTLS(string COMPLAINTCODE, string FLAG, string QRCODE, string TECHNICIANID) =>
            Execute("INSERT INTO TECH_SPAREDTLS VALUES ($0, $1, $2, $3)", null, COMPLAINTCODE, FLAG, QRCODE, TECHNICIANID);

        // Row 0: "0" when the complaint was updated, "1" when the server has no such complaint; then its image rows.
        public DataSet UpdateOfflineComplaint(string COMPLAINTCODE, string BUSINESSUNITID, string PG_CD, string PRODUCTTYPEID, string ITM_CD, string PD_ID, string SD_ID, string TD_ID, string WarrantyNo, string BillNo, string BillDate, string TechRemark, string Amount, string CLOSUREIDSTATUS, string SOFTCLOSUREDATE, string PRODUCTSRNO, string FAILURE_REASON, string QRCODE_FLAG, string ACTUAL_REPAIRED_QTY, string FEEDBACK_ID)
        {
            int updated = Execute("UPDATE COMPLAINTS SET BUSINESSUNITID = $1, PG_CD = $2, PRODUCTTYPEID = $3, ITM_CD = $4, PD_ID = $5, SD_ID = $6, TD_ID = $7, GURANTEECARDNO = $8, BILLCOPYNO = $9, PURCHASEDATE = $10, TECHREMARK = $11, AMOUNT = $12, CLOSUREIDSTATUS = $13, SOFTCLOSUREDATE = $14, PRODUCTSNO = $15, FAILURE_REASON = $16, QRCODE_FLAG = $17, ACTUAL_REPAIRED_QTY = $18, FEEDBACK_ID = $19, RESOLVED = 1 WHERE COMPLAINTCODE = $0", null,
                COMPLAINTCODE, BUSINESSUNITID, PG_CD, PRODUCTTYPEID, ITM_CD, PD_ID, SD_ID, TD_ID, WarrantyNo, BillNo, BillDate, TechRemark, Amount, CLOSUREIDSTATUS, SOFTCLOSUREDATE, PRODUCTSRNO, FAILURE_REASON, QRCODE_FLAG, ACTUAL_REPAIRED_QTY, FEEDBACK_ID);
            return Query("SELECT $0, COUNT(*) FROM PELROTRA_PRODUCTIMAGES WHERE COMPLAINTID = $1", updated > 0 ? "0" : "1", COMPLAINTCODE);
        }

        public int UploadImages(string sql, string ComplaintID, byte[] ProdImage) =>
            Execute(sql, new[] { ":ComplaintID", ":ProdImage" }, ComplaintID, ProdImage);

        public int UploadAllImages(string sql, string ComplaintID, byte[] SRNOImage, byte[] BillCopyImage, byte[] WarrImage) =>
            Execute(sql, new[] { ":ComplaintID", ":SRNOImage", ":BillCopyImage", ":WarrImage" }, ComplaintID, SRNOImage, BillCopyImage, WarrImage);

        public int UploadTwoImages(string sql, string ComplaintID, byte[] SRNOImage, byte[] BillCopyImage) =>
            Execute(sql, new[] { ":ComplaintID", ":SRNOImage", ":BillCopyImage" }, ComplaintID, SRNOImage, BillCopyImage);

        public int UploadSingleImage(string sql, string ComplaintID, byte[] SRNOImage) =>
            Execute(sql, new[] { ":ComplaintID", ":SRNOImage" }, ComplaintID, SRNOImage);

        public DataSet GetDMSYeaFormat(string ComplaintID) =>
            Query("SELECT strftime('%Y', ACTIVEDATE), strftime('%m', ACTIVEDATE) FROM COMPLAINTS WHERE COMPLAINTCODE = $0", ComplaintID);

        static SqliteConnection Open()
        {
            var file = Environment.GetEnvironmentVariable("PELROTRA_DB") ?? throw new InvalidOperationException("The setting PELROTRA_DB names no server database.");
            var db = new SqliteConnection("Data Source=" + file);
            db.Open();
            Command(db, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "server.sql")), null).ExecuteNonQuery();
            return db;
        }

        // Binds the values by the given names, or else as $0, $1, ...
        static SqliteCommand Command(SqliteConnection db, string sql, string[] names, params object[] values)
        {
            var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue(names?[i] ?? "$" + i, values[i] ?? DBNull.Value);
            return cmd;
        }

        static int Execute(string sql, string[] names, params object[] values)
        {
            using var db = Open();
            return Command(db, sql, names, values).ExecuteNonQuery();
        }

        static DataSet Query(string sql, params object[] values)
        {
            using var db = Open();
            var table = new DataTable();
            table.Load(Command(db, sql, null, values).ExecuteReader());
            var ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }
    }
}
