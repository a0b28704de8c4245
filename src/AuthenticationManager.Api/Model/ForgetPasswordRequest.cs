/*
 * [Url] treats null as valid, so [Required] is what rejects a missing BaseUrl.
 */
using System.ComponentModel.DataAnnotations;

namespace AuthenticationManager.Api.Model
{
    public class ForgetPasswordRequest
    {
        [Required]
        public string Email { get; set; }
        
        [Required]
        [Url]
        public string BaseUrl { get; set; }
    }
}
