namespace evlabex._Models.Login
{
    /// <summary>
    /// Request body for a staff login after the Microsoft sign-in. AuthorizationService fills
    /// the device fields.
    /// </summary>
    public class SDPPOSTAzurePushRegistration
    {
        public SDPPOSTAzurePushRegistration()
        {
        }

        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DeviceToken { get; set; }
        public int DeviceTypeId { get; set; }
    }
}
