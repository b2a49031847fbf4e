/*
 * Maps a driver artifact type to its display label, and carries that type together with the
 * ECMImageModel list filed under it. Both lookup methods return the same four labels, one reading
 * DriverArtifactTypeId and one taking a raw int; any other value gives an empty string.
 */
using System.Collections.Generic;
using evlabex._Logic;

namespace evlabex._Models
{
	public class ECMArtifactImages {
		public DriverArtifactTypes DriverArtifactTypeId { get; set; }
		public List<ECMImageModel> Images { get; set; }

		public string GetDriverArtifactTypesName() { 
            switch (DriverArtifactTypeId) {
                case DriverArtifactTypes.LotEntryParking:
                    return "Lot Entry/Parking";
                case DriverArtifactTypes.DriverDeliverySuggestion:
                    return "Driver Delivery Suggestions";
                case DriverArtifactTypes.Safety:
                    return "Safety";
                case DriverArtifactTypes.Other:
                    return "Other"; 
                default:
                    return "";
            }
        }

        /// <summary>
        /// Compares the int with each enum member cast to int, so
        /// GetDriverArtifactTypesNameByNumber((int)DriverArtifactTypes.Safety) returns "Safety";
        /// keep its labels in step with GetDriverArtifactTypesName.
        /// </summary>
        public string GetDriverArtifactTypesNameByNumber(int artifactTypeID)
        {
            switch (artifactTypeID)
            {
                case (int)DriverArtifactTypes.LotEntryParking:
                    return "Lot Entry/Parking";
                case (int)DriverArtifactTypes.DriverDeliverySuggestion:
                    return "Driver Delivery Suggestions";
                case (int)DriverArtifactTypes.Safety:
                    return "Safety";
                case (int)DriverArtifactTypes.Other:
                    return "Other";
                default:
                    return "";
            }
        }
	}
}
