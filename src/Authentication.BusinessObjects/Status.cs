/*
 * Account states. NotSet has value 0, so it is the default for any unset Status field.
 */
namespace Authentication.BusinessObjects
{
    public enum Status
    {
        NotSet,
        Active,
        Disabled,
        Revoked,
        Lockout,
        ChangePassword
    }
}
