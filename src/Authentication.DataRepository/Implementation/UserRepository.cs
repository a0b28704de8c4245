/*
 * Runs one stored procedure per user operation: login, company switch, add, edit, status update,
 * password change, reset-key request and API call logging. Each method opens a DataManager with a
 * procedure name from one of the settable properties and the shared ConnectionString, adds typed
 * parameters, executes, and reads output or return values before the using block disposes it.
 * These properties must be set before any method runs, because nothing here checks them. Results
 * are wrapped with Task.FromResult, so the database work runs synchronously on the caller's
 * thread. The private helpers turn blank or non-positive inputs into DBNull so the procedures
 * receive SQL NULL.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Authentication.DataRepository.Interface;
using Valribex.Utilities.DataAccess.Core;
using Ab = Authentication.BusinessObjects.Implementation;

namespace Authentication.DataRepository.Implementation
{
    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    public class UserRepository : IUserRepository
    {
        /// <summary>
        /// Stored procedure names, one per operation; each method reads only its own property.
        /// </summary>
        public string SPNameUserLoginGet { get; set; }
        public string SPNameUserCompanySwitch { get; set; }
        public string SpNameUserChangePassword { get; set; }
        public string SPNameUserAdd { get; set; }
        /// <summary>
        /// Shared by every method to open its DataManager.
        /// </summary>
        public string ConnectionString { get; set; }
        public string SPNameUserEdit { get; set; }
        public string SPNameUserStatusUpdate { get; set; }
        public string SpNameResetPasswordRequestAdd { get; set; }
        public string SPNameLogApiAdd { get; set; }

        /// <summary>
        /// Builds a JSON object from the login procedure's result set plus its response code; with
        /// no rows, only "Code" is set.
        /// </summary>
        public Task<JObject> Login(Ab.User user)
        {
            var result = new JObject();
            using (var dbLayer = new DataManager(SPNameUserLoginGet, ConnectionString))
            {
                dbLayer.Add("@Login", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.Login);
                dbLayer.Add("@Password", SqlDbType.NVarChar, 128, ParameterDirection.Input, user.Password);
                dbLayer.Add("@IPAddress", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.IPAddress);
                dbLayer.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                SqlDataReader reader = dbLayer.ExecuteReader(CommandBehavior.Default);
                if (reader.HasRows)
                {
                    // Each row overwrites the same four keys, so if several rows come back only
                    // the last row's values remain.
                    while (reader.Read())
                    {
                        result["ContactID"] = reader["ContactID"].ToString();
                        // The raw UserStatus column is converted to the Status enum and stored as
                        // the member's name, not its number.
                        result["Status"] = reader["UserStatus"].ToEnum<BusinessObjects.Status>().ToString();
                        result["CompanyReference"] = reader["CompanyReference"].ToString();
                        result["ContactReference"] = reader["ContactReference"].ToString();
                    }
                }
                // With SqlClient, output parameters are only filled once the reader is closed, so
                // this must stay before the @ResponseCode read.
                reader.Close();
                // Stored as a string, unlike the int codes the other methods return.
                result["Code"] = dbLayer.data<string>("@ResponseCode");
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Both CurrentCompany and CompanyToSwitch must be non-null, or reading their references
        /// throws before any database call.
        /// </summary>
        public Task<int> CompanySwitch(Ab.CompanySwitcher companySwitcher)
        {
            using (var dbLayer = new DataManager(SPNameUserCompanySwitch, ConnectionString))
            {
                dbLayer.Add("@CurrentCompanyReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, companySwitcher.CurrentCompany.CompanyReference);
                dbLayer.Add("@CurrentContactReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, companySwitcher.CurrentCompany.ContactReference);
                dbLayer.Add("@SwitchCompanyReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, companySwitcher.CompanyToSwitch.CompanyReference);
                dbLayer.Add("@SwitchContactReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, companySwitcher.CompanyToSwitch.ContactReference);
                dbLayer.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                dbLayer.ExecuteNonQuery();
                return Task.FromResult(dbLayer.data<int>("@ResponseCode"));
            }
        }

        /// <summary>
        /// Optional identifiers go through the null helpers, so a ContactId of 0 or a blank
        /// reference is sent as NULL.
        /// </summary>
        public Task<int> AddUser(Ab.User user)
        {
            using (var dbLayer = new DataManager(SPNameUserAdd, ConnectionString))
            {
                dbLayer.Add("@Login", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.Login);
                dbLayer.Add("@Password", SqlDbType.NVarChar, 128, ParameterDirection.Input, user.Password);
                dbLayer.Add("@ContactId", SqlDbType.Int, ParameterDirection.Input, IntNullHandler(user.ContactId));
                // A non-blank reference that is not in Guid format throws a FormatException before
                // the procedure runs.
                dbLayer.Add("@CompanyReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, GuidNullHandler(user.CompanyReference));
                dbLayer.Add("@ContactReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, GuidNullHandler(user.ContactReference));
                dbLayer.Add("@ActivityBy", SqlDbType.VarChar, 36, ParameterDirection.Input, user.ActivityBy);
                dbLayer.Add("@ActivityFrom", SqlDbType.VarChar, 16, ParameterDirection.Input, user.ActivityFrom);
                dbLayer.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                dbLayer.ExecuteNonQuery();
                return Task.FromResult(dbLayer.data<int>("@ResponseCode"));
            }
        }

        /// <summary>
        /// Writes one log row per call and returns nothing; response must be non-null, because its
        /// members are read directly.
        /// </summary>
        public void LogData(string url, string request, IRestResponse response)
        {
            using (var dbLayer = new DataManager(SPNameLogApiAdd, ConnectionString))
            {
                dbLayer.Add("@Url", SqlDbType.VarChar, 2000, ParameterDirection.Input, url);
                // A size of -1 maps to varchar(max), so request and response bodies are not cut to
                // a fixed length.
                dbLayer.Add("@Request", SqlDbType.VarChar, -1, ParameterDirection.Input, request);
                dbLayer.Add("@Response", SqlDbType.VarChar, -1, ParameterDirection.Input, response.Content);
                dbLayer.Add("@ErrorMessage", SqlDbType.VarChar, 1000, ParameterDirection.Input, response.ErrorMessage);
                // The HTTP status enum is stored as its number, for example NotFound as 404.
                dbLayer.Add("@Code", SqlDbType.Int, ParameterDirection.Input, (int) response.StatusCode);

                dbLayer.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Unlike AddUser, values are passed directly: both references must be valid Guid strings,
        /// because new Guid throws on null or bad format, and a ContactId of 0 is sent as 0, not
        /// NULL.
        /// </summary>
        public Task<int> EditUser(Ab.User user)
        {
            using (var dbLayer = new DataManager(SPNameUserEdit, ConnectionString))
            {
                dbLayer.Add("@Login", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.Login);
                dbLayer.Add("@ContactId", SqlDbType.Int, ParameterDirection.Input, user.ContactId);
                dbLayer.Add("@CompanyReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, new Guid(user.CompanyReference));
                dbLayer.Add("@ContactReference", SqlDbType.UniqueIdentifier, ParameterDirection.Input, new Guid(user.ContactReference));
                dbLayer.Add("@ActivityBy", SqlDbType.VarChar, 36, ParameterDirection.Input, user.ActivityBy);
                dbLayer.Add("@ActivityFrom", SqlDbType.VarChar, 16, ParameterDirection.Input, user.ActivityFrom);
                dbLayer.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                dbLayer.ExecuteNonQuery();
                return Task.FromResult(dbLayer.data<int>("@ResponseCode"));
            }
        }

        /// <summary>
        /// The procedure's actor and source come from the arguments rather than from the user
        /// object.
        /// </summary>
        public Task<int> UpdateUserStatus(Ab.User user, string activityBy, string activityFrom)
        {
            using (var dbLayer = new DataManager(SPNameUserStatusUpdate, ConnectionString))
            {
                // ContactReference is sent as an NVarChar string here, not converted to a Guid as
                // in AddUser and EditUser.
                dbLayer.Add("@ContactReference", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.ContactReference);
                // Status is cast to byte to match the TinyInt parameter.
                dbLayer.Add("@Status", SqlDbType.TinyInt, ParameterDirection.Input, (byte) user.Status);
                dbLayer.Add("@ActivityBy", SqlDbType.VarChar, 36, ParameterDirection.Input, activityBy);
                dbLayer.Add("@ActivityFrom", SqlDbType.VarChar, 16, ParameterDirection.Input, activityFrom);
                dbLayer.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                dbLayer.ExecuteNonQuery();
                return Task.FromResult(dbLayer.data<int>("@ResponseCode"));
            }

        }
        /// <summary>
        /// Login, old password and reset key may each be blank and are then sent as NULL; the new
        /// password is passed unchanged.
        /// </summary>
        public Task<int> ChangePassword(Ab.User user)
        {
            using (var dbLayer = new DataManager(SpNameUserChangePassword, ConnectionString))
            {
                dbLayer.Add("@Login", SqlDbType.NVarChar, 50, ParameterDirection.Input, StringNullHandler(user.Login));
                dbLayer.Add("@Password", SqlDbType.NVarChar, 128, ParameterDirection.Input, user.NewPassword);
                dbLayer.Add("@OldPassword", SqlDbType.NVarChar, 128, ParameterDirection.Input, StringNullHandler(user.Password));
                dbLayer.Add("@ResetKey", SqlDbType.NVarChar, 20, ParameterDirection.Input, StringNullHandler(user.ResetKey));
                dbLayer.Add("@ActivityBy", SqlDbType.VarChar, 36, ParameterDirection.Input, user.ActivityBy);
                dbLayer.Add("@ActivityFrom", SqlDbType.VarChar, 16, ParameterDirection.Input, user.ActivityFrom);
                dbLayer.Add("@ResponseCode", SqlDbType.Int, ParameterDirection.Output);

                dbLayer.ExecuteNonQuery();
                // The result is the procedure's return value, not the @ResponseCode output.
                return Task.FromResult(dbLayer.ReturnValue);
            }
        }

        /// <summary>
        /// Requests a reset key for a login and wraps it with the procedure's return value in an
        /// ApiResponse.
        /// </summary>
        public Task<Ab.ApiResponse> ResetPasswordRequestAddEdit(Ab.User user)
        {
            var result = new Ab.ApiResponse();
            using (var dbLayer = new DataManager(SpNameResetPasswordRequestAdd, ConnectionString))
            {
                dbLayer.Add("@Login", SqlDbType.NVarChar, 50, ParameterDirection.Input, user.Login);
                dbLayer.Add("@ActivityFrom", SqlDbType.VarChar, 16, ParameterDirection.Input, user.ActivityFrom);
                dbLayer.Add("@ActivityBy", SqlDbType.VarChar, 36, ParameterDirection.Input, user.ActivityBy);
                dbLayer.Add("@ResetKey", SqlDbType.NVarChar, 20, ParameterDirection.Output);

                dbLayer.ExecuteNonQuery();
                // Response is only filled when the procedure produced a key; otherwise it keeps
                // the ApiResponse default.
                if (dbLayer.data<string>("@ResetKey") != null)
                {
                    // Produces JSON shaped as {"ResetPasswordKey": key}.
                    result.Response = JObject.FromObject(new { ResetPasswordKey = dbLayer.data<string>("@ResetKey") });
                }
                result.Code = dbLayer.ReturnValue;
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Null, empty or whitespace strings become DBNull; anything else is parsed as a Guid,
        /// which throws on bad format.
        /// </summary>
        private object GuidNullHandler(string instance)
        {
            if (string.IsNullOrWhiteSpace(instance))
                return DBNull.Value;

            return new Guid(instance);
        }

        /// <summary>
        /// For example, "" or "  " becomes DBNull, while "abc" is passed through unchanged.
        /// </summary>
        private object StringNullHandler(string instance)
        {
            if (string.IsNullOrWhiteSpace(instance))
                return DBNull.Value;

            return instance;
        }

        /// <summary>
        /// Treats zero and negatives as "no value": 0 or -5 becomes DBNull, and 42 is returned
        /// boxed as 42.
        /// </summary>
        private object IntNullHandler(int instance)
        {
            if (instance <= 0)
                return DBNull.Value;

            return instance;
        }
    }
}
