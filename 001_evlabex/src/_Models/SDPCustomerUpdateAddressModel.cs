/*
 * Carries new coordinates for one customer, keyed by center number, bill-to and ship-to, along
 * with the user name making the change.
 */
namespace evlabex._Models
{
    public class SDPCustomerUpdateAddressModel
    {
        public int CenterNumber { get; set; }
        public int BillTo { get; set; }
        public int ShipTo { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public string UserName { get; set; }

        public SDPCustomerUpdateAddressModel()
        {
        }
    }
}
