/*
 * Holds one phone number for a center. GetBlankPhone returns a placeholder with an empty number
 * and fixed center and type IDs for new entries.
 */
namespace evlabex._Models
{
    public class SDPCenterPhoneNumber
    {
        public SDPCenterPhoneNumber() { }
        public int TalmemexCenterNo { get; set; }
        public string PhoneNumber { get; set; }
        public int PhoneTypeID { get; set; }

        public static SDPCenterPhoneNumber GetBlankPhone() {
            return new SDPCenterPhoneNumber() {
                TalmemexCenterNo = 22,
                PhoneNumber = "",
                PhoneTypeID = 2,
            };
        }
    }
}
