/*
 * Thin wrapper over an injected RestSharp client for JSON GET and POST calls. Each call points the
 * shared client at the full URL given, so the URL must include the whole endpoint.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Authentication.BusinessService.Interface;
using Newtonsoft.Json;
using RestSharp;

namespace Authentication.BusinessService.Implementation
{
    [ExcludeFromCodeCoverage]
    public class RestService: IRestService
    {
        private readonly IRestClient _restClient;

        public RestService(IRestClient restClient)
        {
            if (restClient != null)
            {
                _restClient = restClient;
            }
        }

        /// <inheritdoc />
        public virtual T Get<T>(string url)
        {
            // This overwrites the shared client's BaseUrl, so calls made concurrently on one
            // instance share that setting.
            _restClient.BaseUrl = new Uri(url);
            var request = new RestRequest( Method.GET) { RequestFormat = DataFormat.Json };
            var response = _restClient.Execute(request);
            // Only a successful 200 response is deserialized. A 204 or 201, though successful,
            // yields default(T), for example null for a reference type.
            if (response.IsSuccessful && response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<T>(response.Content);
            }

            return default;
        }

        /// <inheritdoc />
        public virtual IRestResponse Post(string url, object data)
        {
            _restClient.BaseUrl = new Uri(url);
            var request = new RestRequest(Method.POST);
            request.AddJsonBody(data);
            // The raw response is returned unchecked, so callers must inspect the status code
            // themselves.
            return  _restClient.Execute(request);
        }

    }
}
