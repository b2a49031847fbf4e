namespace evlabex._Logic
{
    /// <summary>
    /// Values of a stop's RoutePlanModificationTypeId. Removed and MovedOut share a color, as do
    /// Added and MovedIn (SDPColorMaker); stops of type 1 or 4 count as removed from the route.
    /// </summary>
    public enum SDPRouteModificationTypes
    {
        None = 0,
        Removed = 1,
        Added = 2,
        Modified = 3,
        MovedOut = 4,
        MovedIn = 5,
    }
}
