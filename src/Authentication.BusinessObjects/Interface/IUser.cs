/*
 * Contract for account data implemented by User. It covers the login, current and new password,
 * status, contact and company references, token, client IP and reset key.
 */
namespace Authentication.BusinessObjects.Interface
{
    public interface IUser
    {
        string Login { get; set; }
        string Password { get; set; }
        string NewPassword { get; set; }
        Status Status { get; set; }
        int ContactId { get; set; }
        string CompanyReference { get; set; }
        string Token { get; set; }
        string IPAddress { get; set; }
        string ContactReference { get; set; }
        string ResetKey { get; set; }
    }
}
