/*
 * Contract for LoginResponse, which ties its payload to the concrete UserResponse type.
 */
namespace Authentication.BusinessObjects.Interface
{
    using Authentication.BusinessObjects.Implementation;

    public interface ILoginResponse
    {
        int Code { get; set; }
        string Message { get; set; }
        UserResponse Response { get; set; }
    }
}
