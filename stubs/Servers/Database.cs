// Stand-in for the SQL Server database: the stored procedures the repository calls, named as in
// the API's appsettings.json, doing their work on in-memory tables of users, reset keys and API
// log rows. Values arrive only as RPC parameters; no SQL text is built.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servers
{
    public class Database
    {
        private const byte Active = 1;

        public class User
        {
            public string Login;
            public string Password;
            public byte Status;
            public int? ContactId;
            public Guid? CompanyReference;
            public Guid? ContactReference;
        }

        public class Result
        {
            public KeyValuePair<string, Type>[] Columns;
            public List<object[]> Rows = new List<object[]>();
            public int ReturnValue;
        }

        private readonly object _lock = new object();
        public List<User> Users { get; } = new List<User>();
        public Dictionary<string, string> ResetKeys { get; } = new Dictionary<string, string>();
        public List<Dictionary<string, object>> ApiLog { get; } = new List<Dictionary<string, object>>();

        /// <summary>
        /// Runs a procedure on its parameters; output parameters get their values in place.
        /// </summary>
        public Result Execute(string procedure, IDictionary<string, object> p)
        {
            // All procedures run one at a time under this single lock, with no transactions or
            // rollback. SQL Server runs calls from separate connections concurrently.
            lock (_lock)
            {
                var result = new Result();
                switch (procedure)
                {
                    case "usp_UserLoginGet": p["@ResponseCode"] = Login(p, result); break;
                    case "usp_UserCompanySwitch": p["@ResponseCode"] = CompanySwitch(p); break;
                    case "usp_UserAdd": p["@ResponseCode"] = AddUser(p); break;
                    case "usp_UserEdit": p["@ResponseCode"] = EditUser(p); break;
                    case "usp_UserStatusUpdate": p["@ResponseCode"] = UpdateStatus(p); break;
                    case "usp_ResetPasswordRequestAdd": result.ReturnValue = ResetPasswordRequestAdd(p); break;
                    case "usp_UserChangePassword": p["@ResponseCode"] = result.ReturnValue = ChangePassword(p); break;
                    case "usp_LogApiAdd": ApiLog.Add(new Dictionary<string, object>(p)); break;
                    default: throw new InvalidOperationException($"Could not find stored procedure '{procedure}'.");
                }
                return result;
            }
        }

        private IEnumerable<User> OfLogin(object login) =>
            Users.Where(u => string.Equals(u.Login, (string)login, StringComparison.OrdinalIgnoreCase));

        private int Login(IDictionary<string, object> p, Result result)
        {
            var matching = OfLogin(p["@Login"]).Where(u => u.Password == (string)p["@Password"]).ToList();
            if (matching.Count == 0)
                return 6102;
            var active = matching.Where(u => u.Status == Active).ToList();
            if (active.Count == 0)
                return 6104;
            result.Columns = new[]
            {
                new KeyValuePair<string, Type>("ContactID", typeof(int)),
                new KeyValuePair<string, Type>("UserStatus", typeof(byte)),
                new KeyValuePair<string, Type>("CompanyReference", typeof(Guid)),
                new KeyValuePair<string, Type>("ContactReference", typeof(Guid))
            };
            result.Rows.AddRange(active.Select(u => new object[] { u.ContactId, u.Status, u.CompanyReference, u.ContactReference }));
            return 6101;
        }

        private User Find(object companyReference, object contactReference) =>
            Users.FirstOrDefault(u => Equals(u.CompanyReference, companyReference) && Equals(u.ContactReference, contactReference));

        private int CompanySwitch(IDictionary<string, object> p)
        {
            var current = Find(p["@CurrentCompanyReference"], p["@CurrentContactReference"]);
            var target = Find(p["@SwitchCompanyReference"], p["@SwitchContactReference"]);
            return current != null && target != null && OfLogin(current.Login).Contains(target) ? 6144 : 6145;
        }

        private int AddUser(IDictionary<string, object> p)
        {
            var existing = OfLogin(p["@Login"]).ToList();
            if (existing.Any(u => Equals(u.CompanyReference, p["@CompanyReference"])))
                return 6128;
            Users.Add(new User
            {
                Login = (string)p["@Login"],
                Password = existing.Count > 0 ? existing[0].Password : (string)p["@Password"],
                Status = existing.Count > 0 ? existing[0].Status : Active,
                ContactId = (int?)p["@ContactId"],
                CompanyReference = (Guid?)p["@CompanyReference"],
                ContactReference = (Guid?)p["@ContactReference"]
            });
            return existing.Count > 0 ? 6138 : 6121;
        }

        private int EditUser(IDictionary<string, object> p)
        {
            var user = Find(p["@CompanyReference"], p["@ContactReference"]);
            if (user == null)
                return 6139;
            user.Login = (string)p["@Login"];
            user.ContactId = (int?)p["@ContactId"];
            return 6127;
        }

        private int UpdateStatus(IDictionary<string, object> p)
        {
            var users = Guid.TryParse((string)p["@ContactReference"], out var reference)
                ? Users.Where(u => u.ContactReference == reference).ToList() : new List<User>();
            users.ForEach(u => u.Status = (byte)p["@Status"]);
            return users.Count > 0 ? 6134 : 6139;
        }

        private int ResetPasswordRequestAdd(IDictionary<string, object> p)
        {
            if (!OfLogin(p["@Login"]).Any())
                return 6139;
            var key = Guid.NewGuid().ToString("N").Substring(0, 20);
            ResetKeys[key] = (string)p["@Login"];
            p["@ResetKey"] = key;
            return 6129;
        }

        private int ChangePassword(IDictionary<string, object> p)
        {
            List<User> users;
            if (p["@ResetKey"] is string key)
            {
                if (!ResetKeys.Remove(key, out var login))
                    return 6113;
                users = OfLogin(login).ToList();
            }
            else
            {
                users = OfLogin(p["@Login"]).Where(u => u.Password == (string)p["@OldPassword"]).ToList();
                if (users.Count == 0)
                    return 6114;
            }
            users.ForEach(u => u.Password = (string)p["@Password"]);
            return 6112;
        }
    }
}
