/*
 * Minimal HTTP contract: a JSON GET into a type, and a POST returning the raw response.
 */
using RestSharp;

namespace Authentication.BusinessService.Interface
{
    public interface IRestService
    {
        T Get<T>(string url);
        IRestResponse Post(string url, object data);
    }
}
