/*
 * One user record that serves IUser, IIdentity and IActivity at once. It holds the login, the
 * current and new passwords, status, contact and company references, token and reset key. It also
 * records who performed the last activity, when, and from where.
 */
namespace Authentication.BusinessObjects.Implementation
{
    using Interface;
    using System;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public class User : IUser, IIdentity, IActivity
    {
        public string Login { get; set; }
        /// <summary>
        /// Defaults to Status.NotSet, the first enum member, until it is assigned.
        /// </summary>
        public Status Status { get; set; }
        public int ContactId { get; set; }
        /// <summary>
        /// Held as a string here, whereas AuthenticationBase holds company and contact references
        /// as Guid.
        /// </summary>
        public string CompanyReference { get; set; }
        public string Token { get; set; }
        public int Id { get; set; }
        public string ActivityBy { get; set; }
        /// <summary>
        /// Holds DateTime.MinValue until it is set.
        /// </summary>
        public DateTime ActivityOn { get; set; }
        public string ActivityFrom { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
        public string IPAddress { get; set; }
        public string ContactReference { get; set; }
        public string ResetKey { get; set; }
    }
}
