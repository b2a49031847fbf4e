/*
 * Holds one driver artifact note with its id, author, DriverArtifactTypes category and last update
 * time.
 */
using System;
using evlabex._Logic;

namespace evlabex._Models
{
    public class SDPArtifact
    {
        public int DriverArtifactId { get; set; }
        public string Note { get; set; }
        public string UserName { get; set; }
        public DriverArtifactTypes DriverArtifactTypeId { get; set; }
        public DateTime LastUpdatedDate { get; set; }
    }
}
