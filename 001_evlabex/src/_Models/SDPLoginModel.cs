/*
 * Holds the logged-in driver's first and last name, driver number, default center and ID.
 */
namespace evlabex._Models
{
	public class SDPLoginModel
	{
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string DriverNumber { get; set; }
		public string DefaultCenter { get; set; }
		public string ID { get; set; }
	}
}
