namespace evlabex._Models.Login
{
    /// <summary>
    /// Staff user returned by LoginAzure. DefaultCenter is "-1" when the user has none.
    /// </summary>
    public class SDPAzurePushRegistrationModel
    {
        public SDPAzurePushRegistrationModel()
        {
        }

        public string ID { get; set; }
        public string NotificationID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DefaultCenter { get; set; }
    }
}
