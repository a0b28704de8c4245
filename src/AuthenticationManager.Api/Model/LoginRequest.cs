/*
 * Login body; both fields must be present for model validation to pass.
 */
using System.ComponentModel.DataAnnotations;

namespace AuthenticationManager.Api.Model
{
    public class LoginRequest
    {
        [Required]
        public string Login { get; set; }

        [Required]
        public string Password { get; set; }
    }
}
