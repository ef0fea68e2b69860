/*
 * Row type linking a complaint code, QR code and technician.
 */
namespace ZalvaBex
{
    public class clsQRSpare
    {
        public string COMPLAINTCODE { get; set; }
        public string QRCode { get; set; }
        public string TECHNICIANID { get; set; }
    }
}
