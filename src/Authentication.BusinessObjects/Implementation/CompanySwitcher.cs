/*
 * Request data for a company switch: the current company/contact pair, the target pair, and the
 * caller's IP address as a plain string.
 */
namespace Authentication.BusinessObjects.Implementation
{
    using Interface;

    public class CompanySwitcher : ICompanySwitcher
    {
        public AuthenticationBase CurrentCompany { get; set; }
        public AuthenticationBase CompanyToSwitch { get; set; }
        public string IpAddress { get; set; }
    }
}
