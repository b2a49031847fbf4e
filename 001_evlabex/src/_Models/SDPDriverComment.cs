/*
 * Represents a driver's comment on a customer, keyed by center, bill-to and ship-to. It also holds
 * the creating and updating users and an integer active flag.
 */
using System;
using evlabex._Helpers;
using Newtonsoft.Json;

namespace evlabex._Models
{
    public class SDPDriverComment
    {
        public SDPDriverComment()
        {
        }

        public int ContentDriverCustomerCommentID { get; set; }
        public string Author { get; set; }
        public int TalmemexCenterNo { get; set; }
        public string BillTo { get; set; }
        public string ShipTo { get; set; }

        [JsonProperty("Comment")]
        string _comment { get; set; }
        [JsonIgnore]
        public string Comment
        {
            // The raw text stays in _comment, which JSON reads and writes under the name Comment.
            // Reads return a copy normalized through the helper extensions, so what is read back
            // can differ from what was assigned.
            get => _comment.ReturnEmptyStringIfNull().CombineExcessiveSpaces();
            set => _comment = value;
        }

        public DateTime LastUpdateDate { get; set; }

        public string AS400CreatedByUser { get; set; }
        public string AS400UpdatedByUser { get; set; }

        public int IsActive { get; set; }
    }
}
