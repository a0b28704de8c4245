// Stand-in for Swashbuckle.AspNetCore.Examples (not served for Swashbuckle 6): the provider
// interface, the request example attribute and the three operation filters SwaggerExtensions
// registers, written on Swashbuckle.AspNetCore.SwaggerGen 6.9.0.
using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Swashbuckle.AspNetCore.Examples
{
    public interface IExamplesProvider
    {
        object GetExamples();
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerRequestExampleAttribute : Attribute
    {
        public SwaggerRequestExampleAttribute(Type requestType, Type examplesProviderType)
        {
            RequestType = requestType;
            ExamplesProviderType = examplesProviderType;
        }

        public Type RequestType { get; }
        public Type ExamplesProviderType { get; }
    }

    /// <summary>
    /// Puts the provider's example, as camel-cased JSON, on the request body of the action.
    /// </summary>
    public class ExamplesOperationFilter : IOperationFilter
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            if (operation.RequestBody == null)
                return;
            foreach (var attribute in context.MethodInfo.GetCustomAttributes(typeof(SwaggerRequestExampleAttribute), true).Cast<SwaggerRequestExampleAttribute>())
            {
                var provider = (IExamplesProvider)Activator.CreateInstance(attribute.ExamplesProviderType);
                var example = OpenApiAnyFactory.CreateFromJson(JsonConvert.SerializeObject(provider.GetExamples(), Settings));
                foreach (var content in operation.RequestBody.Content.Values)
                    content.Example = example;
            }
        }
    }

    /// <summary>
    /// Takes a [Description] on the action as the operation's description.
    /// </summary>
    public class DescriptionOperationFilter : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            var description = context.MethodInfo.GetCustomAttributes(typeof(DescriptionAttribute), true).Cast<DescriptionAttribute>().FirstOrDefault();
            if (description != null)
                operation.Description = description.Description;
        }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerResponseHeaderAttribute : Attribute
    {
        public SwaggerResponseHeaderAttribute(int statusCode, string name, string description)
        {
            StatusCode = statusCode;
            Name = name;
            Description = description;
        }

        public int StatusCode { get; }
        public string Name { get; }
        public string Description { get; }
    }

    /// <summary>
    /// Adds each [SwaggerResponseHeader] of the action to the headers of its response.
    /// </summary>
    public class AddResponseHeadersFilter : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            foreach (var attribute in context.MethodInfo.GetCustomAttributes(typeof(SwaggerResponseHeaderAttribute), true).Cast<SwaggerResponseHeaderAttribute>())
            {
                if (operation.Responses.TryGetValue(attribute.StatusCode.ToString(), out var response))
                    response.Headers[attribute.Name] = new OpenApiHeader { Description = attribute.Description };
            }
        }
    }
}
