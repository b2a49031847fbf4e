/*
 * SDPLocation holds one delivery location read from JSON with Newtonsoft. The raw text fields bind
 * to private JSON properties, and public JsonIgnore wrappers return them through the
 * ReturnEmptyStringIfNull and CombineExcessiveSpaces helpers. CustomerID and CustomerNumber are
 * rebuilt from TalmemexCenterNo, BillTo and ShipTo on every read. The constructor fills defaults,
 * and four search predicates test an upper-cased query against the wrapped values.
 */
using System;
using Newtonsoft.Json;
using evlabex._Helpers;

namespace evlabex._Models
{
    public class SDPLocation
    {
        /// <summary>
        /// Newtonsoft binds the JSON key to this private property; the public wrapper is
        /// JsonIgnore, so the key is read and written only once.
        /// </summary>
        [JsonProperty(PropertyName = "TalmemexCenterNo")] private string _talmemexCenterNo { get; set; }
        [JsonIgnore] public string TalmemexCenterNo
        {
            get { return _talmemexCenterNo.ReturnEmptyStringIfNull(); }
            // Only this wrapper and TalmemexCenterNo store what is assigned; the other wrappers
            // have empty setters.
            set { _talmemexCenterNo = value; }
        }

        [JsonProperty(PropertyName = "Concept")] private string _concept { get; set; }
        [JsonIgnore] public string Concept
        {
            get
            {
                return _concept.ReturnEmptyStringIfNull().CombineExcessiveSpaces();
            }
            // Writes to Concept are discarded, so its value can only come from JSON through
            // _concept.
            set
            {
                //ignore
            }
        }
        
        public int ConceptId { get; set; }

        public string ConceptCode { get; set; }

        public int BillTo { get; set; }

        public int ShipTo { get; set; }
        public string CustomerID
        {
            // The result is recomputed on each read, and the empty setter drops any incoming JSON
            // value. For example, centre "12", BillTo 4501 and ShipTo 7 give "12/4501/007"; the
            // "000" format pads ShipTo to at least three digits.
            get { return $"{TalmemexCenterNo}/{BillTo.ToString()}/{ShipTo.ToString("000")}"; }
            set { }
        }

        public string CustomerNumber
        {
            // With the same numbers this gives "4501-007", the text that
            // CustomerNameNumberSearchDoesApply matches.
            get { return $"{BillTo.ToString()}-{ShipTo.ToString("000")}"; }
            set { }
        }

        [JsonProperty(PropertyName = "CustomerName")] private string _customerName { get; set; }
        [JsonIgnore] public string CustomerName
        {
            get
            {
                return _customerName.ReturnEmptyStringIfNull().CombineExcessiveSpaces();
            }
            set
            {
            }
        }

        public string StoreNumber { get; set; }
        public string AltStoreNumber { get; set; }
        [JsonProperty(PropertyName = "Address1")] private string _address1 { get; set; }
        [JsonProperty(PropertyName = "Address2")] private string _address2 { get; set; }
        [JsonProperty(PropertyName = "City")] private string _city { get; set; }
        [JsonProperty(PropertyName = "State")] private string _state { get; set; }
        [JsonProperty(PropertyName = "Zip")] private string _zip { get; set; }

        [JsonIgnore] public string Address1
        {
            get
            {
                return _address1.ReturnEmptyStringIfNull().CombineExcessiveSpaces();
            }
            set
            {
            }
        }

        [JsonIgnore] public string Address2
        {
            get
            {
                return _address2.ReturnEmptyStringIfNull().CombineExcessiveSpaces();
            }
            set
            {
            }
        }

        [JsonIgnore] public string City
        {
            get
            {
                return _city.ReturnEmptyStringIfNull().CombineExcessiveSpaces();
            }
            set
            {
            }
        }

        [JsonIgnore] public string State
        {
            get
            {
                return _state.ReturnEmptyStringIfNull().CombineExcessiveSpaces();
            }
            set
            {
            }
        }

        [JsonIgnore] public string Zip
        {
            get
            {
                return _zip.ReturnEmptyStringIfNull().CombineExcessiveSpaces();
            }
            set
            {
            }
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Phone { get; set; }
        public string EmailAddress { get; set; }
        public int TimeZoneOffSetFromET { get; set; }
        public string TimeZone { get; set; }
        public byte IsActive { get; set; }
        public DateTime DeliveryWindowStart { get; set; }
        public DateTime DeliveryWindowEnd { get; set; }
        public DateTime NextDeliveryDateTime {get; set; }
        public int NextRoutePlanId { get; set; }
        public int NextRouteId { get; set; }
        public SDPStop Stop { get; set; }
        
        //constructors
        public SDPLocation()
        {
            Initialize();
        }

        /// <summary>
        /// Assignments to wrappers with empty setters have no effect, so those backing fields stay
        /// null until JSON fills them. The getters still pass them through ReturnEmptyStringIfNull.
        /// The DateTime fields and Stop are not set here and keep their defaults.
        /// </summary>
        private void Initialize()
        {
            //default values
            TalmemexCenterNo = "0";
            Concept = "";
            ConceptId = 0;
            ConceptCode = "";
            BillTo = 0;
            ShipTo = 0;
            CustomerID = "";
            CustomerNumber = "";
            CustomerName = "";
            StoreNumber = "";
            AltStoreNumber = "";
            Address1 = "";
            Address2 = "";
            City = "";
            State = "";
            Zip = "";
            Latitude = 0.0;
            Longitude = 0.0;
            Phone = "";
            EmailAddress = "";
            TimeZoneOffSetFromET = -5;
            TimeZone = "";
            IsActive = 1;
            NextRoutePlanId = 0;
            NextRouteId = 0;
    }

    //public functions
    public bool CustomerNameNumberSearchDoesApply(string queryText)
        {
            // A null query matches every location here and in ConceptSearchDoesApply, but it
            // matches none in the two methods below. An empty string matches all locations in
            // every method, because Contains("") is true.
            if(queryText == null)
            {
                return true;
            }

            queryText = queryText.ToUpperInvariant();

            // Both sides are upper-cased with the invariant culture, which makes the match
            // case-insensitive. For example, "501-0" matches "4501-007".
            bool nameSearchApplies = CustomerName.ToUpperInvariant().Contains(queryText);
            bool customerNumberSearchApplies = CustomerNumber.ToUpperInvariant().Contains(queryText);

            return nameSearchApplies || customerNumberSearchApplies;
        }

        public bool ConceptSearchDoesApply(string queryText)
        {
            if(queryText == null)
            {
                return true;
            }

            queryText = queryText.ToUpperInvariant();

            return Concept.ToUpperInvariant().Contains(queryText);
        }
        
        public bool CustomerSearchDoesApply(string queryText)
        {
            // This searches Concept but not Address2.
            if(queryText == null)
                return false;

            queryText = queryText.ToUpperInvariant();

            bool customerNameAddressCityStateZipSearchApplies = CustomerName.ToUpperInvariant().Contains(queryText) || Address1.ToUpperInvariant().Contains(queryText) || City.ToUpperInvariant().Contains(queryText) || State.ToUpperInvariant().Contains(queryText) || Zip.ToUpperInvariant().Contains(queryText) || Concept.ToUpperInvariant().Contains(queryText);
            // The numbers are compared without padding. ShipTo 7 matches "7" here, but "007" does
            // not match.
            bool customerNumberSearchApplies = BillTo.ToString().ToUpperInvariant().Contains(queryText) || ShipTo.ToString().ToUpperInvariant().Contains(queryText);

            return customerNameAddressCityStateZipSearchApplies || customerNumberSearchApplies;
        }

        public bool AddressSearchDoesApply(string queryText)
        {
            if(queryText == null)
            {
                return false;
            }

            queryText = queryText.ToUpperInvariant();

            bool searchAddress1 = Address1.ToUpperInvariant().Contains(queryText);
            bool searchCity = City.ToUpperInvariant().Contains(queryText);
            bool searchState = State.ToUpperInvariant().Contains(queryText);
            // Zip must equal the whole query, and Zip itself is not upper-cased. A partial zip
            // such as "123" therefore matches only through the other fields.
            bool searchZip = Zip.Equals(queryText);

            return searchAddress1 || searchCity || searchState || searchZip;
        }
    }
}
