/*
 * Carries one contact's name, phone, email and preferred contact method. Every field starts null
 * until set.
 */
namespace evlabex._Models
{
    public class SDPContactInfo
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string PreferredMethod { get; set; }

        public SDPContactInfo()
        {
        }
    }
}
