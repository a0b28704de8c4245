/*
 * Pairs a company Guid with a contact Guid. CompanySwitcher holds two of these pairs, one for the
 * current company and one for the target.
 */
namespace Authentication.BusinessObjects.Implementation
{
    using BusinessObjects.Interface;
    using System;

    public class AuthenticationBase : IAuthenticationBase
    {
        public Guid CompanyReference { get; set; }
        public Guid ContactReference { get; set; }
    }
}
