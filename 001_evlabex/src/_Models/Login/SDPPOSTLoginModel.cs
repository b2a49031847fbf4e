namespace evlabex._Models.Login
{
    /// <summary>
    /// Request body for a driver login with number and PIN.
    /// </summary>
    public class SDPPOSTLoginModel
    {
        public SDPPOSTLoginModel()
        {
        }

        public string DriverNumber { get; set; }
        public string Pin { get; set; }
        public string DeviceToken { get; set; }
        public int DeviceTypeId { get; set; }
    }
}
