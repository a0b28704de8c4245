/*
 * Holds the caller's current company and contact, the pair to switch to, and an IP address string.
 */
namespace AuthenticationManager.Api.Model
{
    public class CompanySwitcherRequest
    {
        public AuthenticationBaseRequest CurrentCompany { get; set; }
        public AuthenticationBaseRequest CompanyToSwitch { get; set; }
        public string IpAddress { get; set; }
    }
}
