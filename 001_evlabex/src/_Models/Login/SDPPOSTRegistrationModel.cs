namespace evlabex._Models.Login
{
    /// <summary>
    /// Request body that registers a driver number. The device type travels as text here,
    /// unlike the login models.
    /// </summary>
    public class SDPPOSTRegistrationModel
    {
        public SDPPOSTRegistrationModel()
        {
        }

        public string DriverNumber { get; set; }
        public string Pin { get; set; }
        public string Email { get; set; }
        public string LastName { get; set; }
        public string DeviceToken { get; set; }
        public string DeviceTypeId { get; set; }
    }
}
