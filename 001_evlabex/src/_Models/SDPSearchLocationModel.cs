/*
 * Carries the fields of a customer location search, from center number, concept, bill-to and
 * ship-to through to name, store number, phone, address, route and stop. Route and stop are kept
 * as text.
 */
namespace evlabex._Models
{
    public class SDPSearchLocationModel
    {
        public int CenterNumber { get; set; }
        public string Concept { get; set; }
        public int BillTo { get; set; }
        public int ShipTo { get; set; }
        public string CustomerName { get; set; }
        public string StoreNumber { get; set; }
        public string PhoneNumber { get; set; }
        public string Address { get; set; }
        public string Route { get; set; }
        public string Stop { get; set; }

        public SDPSearchLocationModel()
        {
        }
    }
}
