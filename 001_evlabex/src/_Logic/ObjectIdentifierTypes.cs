/*
 * Defines two enums: byte-backed driver artifact categories where zero means all, and object
 * identifier kinds where zero means none.
 */
namespace evlabex._Logic
{
    public enum DriverArtifactTypes : byte
    {
        All = 0,
        LotEntryParking = 1,
        DriverDeliverySuggestion = 2,
        Safety = 3,
        Other = 4
    }

    public enum ObjectIdentifierTypes
    {
        None = 0,
        CustomerId = 1,
        BillToDashShipTo = 2,
        DriverArtifactTypes = 3,
        RouteId = 4,
        Artifact = 5,
        DriverArtifact = 6,
    }
}
