/*
 * User account operations, each resolving to an ApiResponse with a result code and its configured
 * message. Sign-in and company switch also return a token and session, and forgotten password
 * triggers a reset email.
 */
using System.Threading.Tasks;
using Authentication.BusinessObjects.Implementation;

namespace Authentication.BusinessService.Interface
{
    public interface IUserService
    {
        Task<ApiResponse> Authenticate(User user);
        Task<ApiResponse> CompanySwitch(CompanySwitcher companySwitcher);
        Task<ApiResponse> ChangePassword(User user);
        Task<ApiResponse> AddUser(User user);
        Task<ApiResponse> EditUser(User user);
        Task<ApiResponse> ForgetPassword(User user, string baseUrl, string resetType);
        Task<ApiResponse> ResetPassword(User user);
        Task<ApiResponse> UpdateUserStatus(User user, string activityBy, string activityFrom);
    }
}
