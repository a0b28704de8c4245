/*
 * Two nested shapes: an outer object whose Response property holds a result carrying a session id
 * string.
 */
namespace Authentication.BusinessObjects.Implementation
{
    public class SessionManagerResponse
    {
        public SessionManagerResult Response { get; set; }
    }

    public class SessionManagerResult
    {
        public string SessionId { get; set; }
    }
}
