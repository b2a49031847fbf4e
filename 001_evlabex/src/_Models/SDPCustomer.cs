/*
 * Models a customer delivery location with its address, coordinates, delivery window, access
 * notes, and lists of contacts, comments and images. The parameterless constructor leaves every
 * reference property null and both window times at DateTime.MinValue. Code that reads the lists
 * should therefore start from GetBlankCustomer.
 */
using System;
using System.Collections.Generic;

namespace evlabex._Models
{
    public class SDPCustomer
    {
        public int CustomerId { get; set; }
        public string CustomerName { get; set; }
        public int BillTo { get; set; }
        public int ShipTo { get; set; }
        public string Concept { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public DateTime DeliveryWindowStart { get; set; }
        public DateTime DeliveryWindowEnd { get; set; }

        public string SpecialInstructions { get; set; }
        public string DoorCode { get; set; }
        public string SpecialEquipment { get; set; }

        public List<SDPContactInfo>  ContactInfo { get; set; }
        public List<SDPCustomerComment>  Comments { get; set; }
        public List<SDPCustomerImage> Images { get; set; }

        public SDPCustomer()
        {
        }

        /// <summary>
        /// Returns a customer with empty strings, zero coordinates and empty lists, so callers can
        /// add contacts, comments or images without null checks. The window runs from local
        /// midnight today to noon, because DateTime.Today has no time part and AddHours(0) leaves
        /// it at midnight.
        /// </summary>
        public static SDPCustomer GetBlankCustomer() {
            return new SDPCustomer() {
                CustomerId = 0,
                CustomerName = "",
                BillTo = 0,
                ShipTo = 0,
                Concept = "",
                Address = "",
                City = "",
                State = "",
                Zip = "",
                Latitude = 0,
                Longitude = 0,
                DeliveryWindowStart = DateTime.Today.AddHours(0),
                DeliveryWindowEnd = DateTime.Today.AddHours(12),
                SpecialEquipment = "",
                SpecialInstructions = "",
                DoorCode = "",
                Comments = new List<SDPCustomerComment>(),
                ContactInfo = new List<SDPContactInfo>(),
                Images = new List<SDPCustomerImage>()
            };
        }
    }
}
