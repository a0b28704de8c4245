/*
 * Contract for a company and contact pair, with both identified by Guid.
 */
namespace Authentication.BusinessObjects.Interface
{
    using System;

    public interface IAuthenticationBase
    {
        Guid CompanyReference { get; set; }
        Guid ContactReference { get; set; }
    }
}
