/*
 * Sets up Swagger generation and the Swagger UI with one OpenAPI document per API version.
 * RegisterSwagger runs during service registration: it reads the version descriptions and creates
 * a document for each group name, then adds XML comments and the example, description and
 * response-header operation filters. EnableSwagger runs during pipeline setup: it adds the JSON
 * and UI middleware and points one UI entry at each group's document. The group names tie the two
 * together, because the UI URLs must match the document names given to SwaggerDoc. Outside the
 * "Local" environment, every URL is prefixed with the content-root folder name.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.PlatformAbstractions;
using Microsoft.OpenApi.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Swashbuckle.AspNetCore.Examples;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace AuthenticationManager.Api.Extensions
{
    [ExcludeFromCodeCoverage]
    public static class SwaggerExtensions
    {
        public static void RegisterSwagger(this IServiceCollection services)
        {
            services.AddSwaggerGen(
                c =>
                {
                    // GetRequiredService throws if API versioning has not been registered on these
                    // services before the generator options are built.
                    var provider = services.BuildServiceProvider().GetRequiredService<IApiVersionDescriptionProvider>();
                    foreach (var description in provider.ApiVersionDescriptions)
                    {
                        // The group name becomes the document name, and the UI builds its URLs
                        // from this same name.
                        c.SwaggerDoc(description.GroupName, CreateInfoForApiVersion(description));
                    }

                    // IncludeXmlComments reads the file at this path, so the build must output XML
                    // documentation next to the application.
                    c.IncludeXmlComments(XmlCommentsFilePath);

                    c.OperationFilter<ExamplesOperationFilter>();
                    c.OperationFilter<DescriptionOperationFilter>();
                    c.OperationFilter<AddResponseHeadersFilter>();
                });
        }

        private static string XmlCommentsFilePath
        {
            get
            {
                var basePath = PlatformServices.Default.Application.ApplicationBasePath;
                // The file name is the name of the assembly that contains Startup plus ".xml",
                // looked up in the application base directory.
                var fileName = typeof(Startup).GetTypeInfo().Assembly.GetName().Name + ".xml";
                return Path.Combine(basePath, fileName);
            }
        }

        private static OpenApiInfo CreateInfoForApiVersion(ApiVersionDescription description)
        {
            var info = new OpenApiInfo()
            {
                Title = $"AuthenticationManager.Api {description.ApiVersion}",
                Version = description.ApiVersion.ToString()
            };

            if (description.IsDeprecated)
            {
                // Description starts out null and += treats null as empty, so the result begins
                // with a space: " This API version has been deprecated."
                info.Description += " This API version has been deprecated.";
            }

            return info;
        }

        public static void EnableSwagger(this IApplicationBuilder app, IHostingEnvironment env,
            IApiVersionDescriptionProvider provider)
        {
            app.UseSwagger();
            app.UseSwaggerUI(
                c =>
                {
                    // build a swagger endpoint for each discovered API version
                    foreach (var description in provider.ApiVersionDescriptions)
                    {

                        // In "Local" the JSON is served from the site root. Other environments
                        // assume the app is hosted under a path named after its folder.
                        if (env.IsEnvironment("Local"))
                        {
                            c.SwaggerEndpoint($"/swagger/{description.GroupName}/swagger.json",
                                description.GroupName.ToUpperInvariant());
                        }
                        else
                        {
                            // For example, a content root ending in folder "auth" and group "v1"
                            // gives "/auth/swagger/v1/swagger.json", labelled "V1".
                            var applicationFolderName = new DirectoryInfo(env.ContentRootPath).Name;

                            c.SwaggerEndpoint($"/{applicationFolderName}/swagger/{description.GroupName}/swagger.json",
                                description.GroupName.ToUpperInvariant());
                        }
                    }
                });
        }
    }
}
