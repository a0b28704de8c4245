/*
 * Password-reset body; the reset key and the new password are both required.
 */
using System.ComponentModel.DataAnnotations;

namespace AuthenticationManager.Api.Model
{
    public class ResetPasswordRequest
    {
        [Required]
        public string ResetKey { get; set; }

        [Required]
        public string Password { get; set; }
    }
}
