/*
 * Enumerates keys for stored user preferences, numbered from 1, covering driver status, training
 * mode, centers, terms and the bell descriptions.
 */
namespace evlabex._Logic
{
    public enum PreferenceKeys
    {
        UserIsDriver = 1,
        TrainingMode = 2,
        UserHasLoggedInBefore = 3,
        UserSavedCenter = 4,
        UserDefaultCenter = 5,
        DriverNumber = 6,
        ShowCompletedRoutes = 7,
        TermsHasBeenRead = 8,
        ShowBellOFFDescription = 9,
        ShowBellONDescription = 10
    }
}
