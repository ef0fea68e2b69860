/*
 * Row type storing a complaint's technician ID, IMEI, phone number and coordinates, all as text.
 */
namespace ZalvaBex
{
    public class clsTechDetails
    {
        public string COMPLAINTCODE { get; set; }
        public string TECHNICIANID { get; set; }
        public string IMEI { get; set; }
        public string PHONENO { get; set; }
        public string LATITUDE { get; set; }
        public string LONGITUDE { get; set; }
    }
}
