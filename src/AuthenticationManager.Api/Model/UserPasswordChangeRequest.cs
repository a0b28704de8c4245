/*
 * Password-change body. The JSON field "oldPassword" binds to Password through Newtonsoft's
 * JsonProperty mapping.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace AuthenticationManager.Api.Model
{
    public class UserPasswordChangeRequest
    {
        [Required]
        public string Login { get; set; }

        [Required]
        [JsonProperty("oldPassword")]
        public string Password { get; set; }

        [Required]
        public string NewPassword { get; set; }
    }
}
