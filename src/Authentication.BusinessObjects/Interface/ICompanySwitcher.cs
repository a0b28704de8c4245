/*
 * Contract for a company switch. Its properties use the concrete AuthenticationBase type rather
 * than its interface.
 */
namespace Authentication.BusinessObjects.Interface
{
    using Implementation;

    public interface ICompanySwitcher
    {
        AuthenticationBase CurrentCompany { get; set; }
        AuthenticationBase CompanyToSwitch { get; set; }
        string IpAddress { get; set; }
    }
}
