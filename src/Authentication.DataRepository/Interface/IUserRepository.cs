using Newtonsoft.Json.Linq;
using RestSharp;
using System.Threading.Tasks;
using Ab = Authentication.BusinessObjects.Implementation;

namespace Authentication.DataRepository.Interface
{
    /// <summary>
    /// Repository interface for user activities
    /// </summary>
    public interface IUserRepository
    {
        /// <summary>
        /// Validate user login.
        /// </summary>       
        /// <param name="user">
        /// User instance with login and password
        /// </param>
        /// <returns>
        /// Returns task with Contact Id Json if login is validated
        /// </returns>
        Task<JObject> Login(Ab.User user);
        /// <summary>
        /// Change current company to switch company.
        /// </summary>
        /// <param name="companySwitcher"></param>
        /// <returns>ResponseCode</returns>
        Task<int> CompanySwitch(Ab.CompanySwitcher companySwitcher);

        /// <summary>
        /// Method to handle change password activities
        /// </summary>
        /// <param name="user">
        /// User instance to hold credentials to change password
        /// </param>
        /// <returns>
        /// Return task with number of updated rows
        /// </returns>
        Task<int> ChangePassword(Ab.User user);

        /// <summary>
        /// Method to handle add user activities
        /// </summary>
        /// <param name="user">
        /// User instance with user details
        /// </param>
        /// <returns>
        /// Returns task with result of add user activity
        /// </returns>
        Task<int> AddUser(Ab.User user);

        /// <summary>
        /// Method to handle edit user activities
        /// </summary>
        /// <param name="user">
        /// User instance with user details
        /// </param>
        /// <returns>
        /// Returns task with result of edit user activity
        /// </returns>
        Task<int> EditUser(Ab.User user);

        /// <summary>
        /// Method to handle update user's status activities
        /// </summary>
        /// <param name="user">
        /// User instance with user details
        /// </param>
        /// <param name="activityBy">
        /// Owner of the activity
        /// </param>
        /// <param name="activityFrom">
        /// From caller where activity initiated
        /// </param>
        /// <returns>
        /// Return task with result of update status
        /// </returns>
        Task<int> UpdateUserStatus(Ab.User user, string activityBy, string activityFrom);

        /// <summary>
        /// Method to add log details from API layer activity
        /// </summary>
        /// <param name="url">
        /// Url to the endpoint
        /// </param>
        /// <param name="request">
        /// Request data sent to the endpoint
        /// </param>
        /// <param name="response">
        /// Instance to hold data from the endpoint
        /// </param>
        void LogData(string url, string request, IRestResponse response);
        /// <summary>
        /// Method to handle reset password request add activities
        /// </summary>
        /// <param name="user">
        /// User instance with user email address
        /// </param>
        /// <returns>
        /// Returns task with result of reset password request add activity
        /// </returns>
        Task<Ab.ApiResponse> ResetPasswordRequestAddEdit(Ab.User user);
    }
}
