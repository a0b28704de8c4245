/*
 * Company and contact Guids are nullable so that [Required] fails when a value is absent, instead
 * of accepting Guid.Empty.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace AuthenticationManager.Api.Model
{
    public class AuthenticationBaseRequest
    {
        [Required]
        public Guid? CompanyReference { get; set; }
        [Required]
        public Guid? ContactReference { get; set; }
    }
}
