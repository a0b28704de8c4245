/*
 * ContactId is int? so that [Required] can catch a missing value; a plain int would default to 0
 * and pass.
 */
using System.ComponentModel.DataAnnotations;

namespace AuthenticationManager.Api.Model
{
  public class UserPutDto
  {
    [Required]
    public string Login { get; set; }

    [Required]
    public int? ContactId { get; set; }

    [Required]
    public string CompanyReference { get; set; }

    [Required]
    public string ContactReference { get; set; }
  }
}
