namespace evlabex._Models.Login
{
    /// <summary>
    /// Request body that asks for a driver's PIN to be emailed.
    /// </summary>
    public class SDPPOSTForgotPINModel
    {
        public SDPPOSTForgotPINModel()
        {
        }

        public string DriverNumber { get; set; }
        public string Email { get; set; }
        public string LastName { get; set; }
    }
}
