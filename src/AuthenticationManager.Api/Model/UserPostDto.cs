/*
 * User-creation body in which only Login is required. An absent ContactId binds as 0, and absent
 * strings bind as null.
 */
using System.ComponentModel.DataAnnotations;

namespace AuthenticationManager.Api.Model
{
  public class UserPostDto
  {
    [Required]
    public string Login { get; set; }

    public string Password { get; set; }

    public int ContactId { get; set; }

    public string CompanyReference { get; set; }

    public string ContactReference { get; set; }
  }
}
