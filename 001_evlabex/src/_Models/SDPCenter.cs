/*
 * Holds a center number and a name deserialized from the JSON field Description2.
 */
using evlabex._Logic;
using evlabex._Helpers;
using Newtonsoft.Json;

namespace evlabex._Models
{
    public class SDPCenter
    {
        [JsonProperty("Description2")]
        string _description2 { get; set; }
        /// <summary>
        /// Left out of JSON, with a setter that discards values, so it only reflects _description2
        /// passed through ReturnEmptyStringIfNull.
        /// </summary>
        [JsonIgnore]
        public string CenterName
        {
            get
            {
                return this._description2.ReturnEmptyStringIfNull();
            }
            set{}
        }

        public string TalmemexCenterNo { get; set; }
    }
}
