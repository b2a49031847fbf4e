namespace evlabex
{
    /// <summary>
    /// What the Android back button does on the current page (PageManager.CurrentBackButtonBehavior).
    /// Pages set PopView or CloseApp; the Android head reads Normal, NoBackButton and CustomAlert.
    /// </summary>
    public enum BackButtonBehavior
    {
        Normal = 0,
        NoBackButton = 1,
        CustomAlert = 2,

        PopView = Normal,
        CloseApp = CustomAlert,
    }
}
