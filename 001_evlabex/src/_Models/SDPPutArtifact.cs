/*
 * Carries a note update for one driver artifact and builds the body that posts it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using evlabex._Helpers;

namespace evlabex._Models
{
    public class SDPPutArtifact
    {
        public SDPPutArtifact()
        {

        }

        public int DriverArtifactId { get; set; }

        [JsonProperty("Note")]
        string _note { get; set; }
        [JsonIgnore]
        public string Note
        {
            get => _note.ReturnEmptyStringIfNull().CombineExcessiveSpaces();
            set => _note = value;
        }

        public string UserName { get; set; }
        public string CreatedBy { get; set; }

        /// <summary>
        /// DriverArtifactId is sent as text. Note goes out through its getter, so the posted note
        /// is the normalized form rather than the raw _note value.
        /// </summary>
        public Dictionary<string, object> JSONForModel() {
            return new Dictionary<string, object>() {
                {"DriverArtifactId", DriverArtifactId.ToString()},
                {"Note", Note},
                {"UserName", UserName},
                {"CreatedBy", CreatedBy},
            };
        }
    }
}
