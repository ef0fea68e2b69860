/*
 * One complaint as a row of the local SQLite table that the launcher creates and the pending list
 * reads. No property has a key attribute, so the table allows the same complaint to be stored
 * twice. Every value is text or raw bytes, so dates, coordinates, amounts and quantities are
 * compared as text.
 */
namespace ZalvaBex
{
    public class clsOfflineComplaintList
    {
        public string CUSTOMERID { get; set; }
        public string CUSTOMERNAME { get; set; }
        public string MOBILENUMBER { get; set; }
        /// <summary>
        /// Joined with CUSTOMERNAME and AREA into each pending list entry; a null part adds
        /// nothing, but its separating space stays.
        /// </summary>
        public string COMPLAINTCODE { get; set; }
        public string AREA { get; set; }
        public string COMPLAINTID { get; set; }
        public string PRODUCTTYPENAME { get; set; }
        public string ADDRESS { get; set; }
        public string LATITUDE { get; set; }
        public string LONGITUDE { get; set; }
        public string HOMEPHONE { get; set; }
        public string ACTIVEDATE { get; set; }
        public string TYPEOFCALL { get; set; }
        public string ASSIGNEDDATE { get; set; }
        public string PROBLEM { get; set; }
        public string BUSINESSUNITID { get; set; }
        public string PG_CD { get; set; }
        public string PRODUCTTYPEID { get; set; }
        public string ITM_CD { get; set; }
        public byte[] ProdImg { get; set; }
        public byte[] WarrantyImg { get; set; }
        public string PD_ID { get; set; }
        public string SD_ID { get; set; }
        public string TD_ID { get; set; }
        public string WarrantyNo { get; set; }
        public string BillNo { get; set; }
        public string BillDate { get; set; }
        public string TechRemark { get; set; }
        public string Amount { get; set; }
        public byte[] SRNoImg { get; set; }
        public byte[] BillImg { get; set; }
        public byte[] CallSlipImg { get; set; }
        public byte[] custsign { get; set; }
        /// <summary>
        /// The pending list shows only rows whose Flag equals clsCommon.strPendingListFlag, "0" by
        /// default; a null Flag never matches.
        /// </summary>
        public string Flag { get; set; }
        public string CLOSUREID { get; set; }
        public string CLOSUREIDSTATUS { get; set; }
        public string SOFTCLOSUREDATE { get; set; }
        public string PRODUCTSRNO { get; set; }
        public string ACTIVESTATUS { get; set; }
        public string DEFECTIVE_QTY { get; set; }
        public string ACTUAL_REPAIRED_QTY { get; set; }
        public string PD_NAME { get; set; }
        public string DIQ_PG_DESC { get; set; }
        public string FAILURE_REASON { get; set; }
        public string QRCODE_FLAG { get; set; }
        public string FEEDBACK_ID { get; set; }
    }
}
