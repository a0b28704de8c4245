/*
 * Envelope for API replies. The numeric Code is kept out of JSON and is sent instead as the string
 * property "code".
 */
namespace Authentication.BusinessObjects.Implementation
{
    using Newtonsoft.Json;
    using System.Diagnostics.CodeAnalysis;
    using Authentication.BusinessObjects.Interface;

    [ExcludeFromCodeCoverage]
    public class ApiResponse : IApiResponse
    {
        [JsonIgnore]
        public int Code { get; set; }
        /// <summary>
        /// Serialized in place of Code. For example, Code 12 becomes "V5-12".
        /// </summary>
        [JsonProperty("code")]
        public string V5Code => $"V5-{Code}";
        public string Message { get; set; }
        public object Response { get; set; }
    }
}
