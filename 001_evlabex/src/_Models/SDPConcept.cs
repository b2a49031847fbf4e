/*
 * Describes a concept. The constructor fills placeholder values: ID 0, name "None", an empty code
 * and center number "0", which is stored as a string.
 */
namespace evlabex._Models
{
    public class SDPConcept
    {
        public int ConceptId { get; set; }
        public string Concept { get; set; }
        public string ConceptCode { get; set; }
        public string TalmemexCenterNo { get; set; }

        public SDPConcept()
        {
            ConceptId = 0;
            Concept = "None";
            ConceptCode = "";
            TalmemexCenterNo = "0";
        }
    }
}
