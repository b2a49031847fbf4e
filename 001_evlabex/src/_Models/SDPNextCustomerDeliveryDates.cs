/*
 * Holds the start and end of a customer's next delivery window.
 */
using System;
namespace evlabex._Models
{
    public class SDPNextCustomerDeliveryDates
    {
        public DateTime DeliveryWindowStart { get; set; }
        public DateTime DeliveryWindowEnd { get; set; }

        public SDPNextCustomerDeliveryDates()
        {
        }
    }
}
