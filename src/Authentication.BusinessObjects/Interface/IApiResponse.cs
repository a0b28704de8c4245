/*
 * Contract for ApiResponse: a numeric code, a message and a payload of any object type.
 */
namespace Authentication.BusinessObjects.Interface
{
    public interface IApiResponse
    {
        int Code { get; set; }
        string Message { get; set; }
        object Response { get; set; }
    }
}
