/*
 * User-creation body in which clients supply only the login and the two references. ContactId and
 * Password are JsonIgnore, so request JSON cannot set them.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace AuthenticationManager.Api.Model
{
    public class UserPostV2
    {
        public UserPostV2()
        {
            // Password always starts with this constructor value. ContactId stays 0 unless it is
            // set in code.
            Password = "<DEFAULT_PASSWORD>";
        }

        [Required]
        public string Login { get; set; }

        [JsonIgnore]
        public int ContactId { get; set; }

        [Required]
        public string CompanyReference { get; set; }

        [Required]
        public string ContactReference { get; set; }

        [JsonIgnore]
        public string Password { get; set; }
    }
}
