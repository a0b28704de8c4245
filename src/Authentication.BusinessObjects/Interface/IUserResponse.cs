/*
 * Contract for a payload that holds exactly one concrete User.
 */
namespace Authentication.BusinessObjects.Interface
{
    using Authentication.BusinessObjects.Implementation;

    public interface IUserResponse
    {
        User User { get; set; }
    }
}
