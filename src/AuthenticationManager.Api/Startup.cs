/*
 * Configures the authentication API's dependency injection and request pipeline. ASP.NET Core
 * calls ConfigureServices before Configure; ConfigureServices builds settings objects from
 * appsettings sections, registers the services and repositories, and adds AutoMapper, controllers
 * with Newtonsoft JSON, API versioning and Swagger. Configure then receives the version
 * description provider that AddVersionedApiExplorer registered, and sets up routing, controller
 * endpoints and Swagger. MappingProfile supplies the maps from request models to business objects,
 * and AddAutoMapper finds it by scanning this assembly.
 */
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessObjects.Interface;
using Authentication.BusinessService.Implementation;
using Authentication.BusinessService.Interface;
using Authentication.DataRepository.Implementation;
using Authentication.DataRepository.Interface;
using AuthenticationManager.Api.Extensions;
using AuthenticationManager.Api.Model;
using AutoMapper;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RestSharp;

namespace AuthenticationManager.Api
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        /// <summary>
        /// Registers every class of the layers below; their settings are bound from the
        /// appsettings section of the same name.
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            services.ConfigureDictionary<ResponseCodes>(Configuration.GetSection("ResponseCodes"));
            // The section is bound once, while services are registered, so every consumer shares
            // that one object. If the section is missing, Get returns null and registering a null
            // instance throws at startup.
            services.AddSingleton<IAuthContainer>(Configuration.GetSection("JWTContainer").Get<JWTContainer>());
            services.AddTransient<IAuthService, JWTService>();
            // Transient, so each consumer gets its own RestClient.
            services.AddTransient<IRestClient>(_ => new RestClient());
            services.AddTransient<IRestService, RestService>();
            // These objects are built by the configuration binder, not by the container. They get
            // values from their settings section on each resolution, but no injected services.
            services.AddTransient<IUserRepository>(_ => Configuration.GetSection("UserRepository").Get<UserRepository>());
            services.AddTransient<INotificationService>(_ => Configuration.GetSection("NotificationService").Get<NotificationService>());
            services.AddTransient<IUserService>(provider =>
            {
                // The container supplies the constructor arguments. Bind then overwrites public
                // settable properties from the UserService section, so a configured value wins
                // over one set in the constructor. A missing section leaves the instance as
                // constructed.
                var userService = ActivatorUtilities.CreateInstance<UserService>(provider);
                Configuration.GetSection("UserService").Bind(userService);
                return userService;
            });
            // Scans the assembly that holds Startup, which is how MappingProfile below gets
            // registered.
            services.AddAutoMapper(typeof(Startup));

            // Controllers read and write JSON with Newtonsoft.Json instead of System.Text.Json.
            services.AddControllers().AddNewtonsoftJson();
            // Invalid models are no longer answered with an automatic 400, so each action must
            // check ModelState itself.
            services.Configure<ApiBehaviorOptions>(options => options.SuppressModelStateInvalidFilter = true);
            // Responses carry headers listing the supported and deprecated API versions.
            services.AddApiVersioning(options => options.ReportApiVersions = true);
            services.AddVersionedApiExplorer(options =>
            {
                // Group names are the major version, with the minor version only when it is set,
                // after a literal v. For example, version 2.0 gives v2.
                options.GroupNameFormat = "'v'VVV";
                // The {version} route parameter is replaced by the actual version in explored
                // paths, so Swagger shows concrete URLs.
                options.SubstituteApiVersionInUrl = true;
            });
            services.RegisterSwagger();
        }

        /// <summary>
        /// The provider parameter is resolved from the container; AddVersionedApiExplorer
        /// registered it.
        /// </summary>
        public void Configure(IApplicationBuilder app, IHostingEnvironment env, IApiVersionDescriptionProvider provider)
        {
            // Must run before UseEndpoints so that the endpoint is chosen before endpoints
            // execute.
            app.UseRouting();
            app.UseEndpoints(endpoints => endpoints.MapControllers());
            app.EnableSwagger(env, provider);
        }
    }

    /// <summary>
    /// The maps from the request models to the business objects.
    /// </summary>
    public class MappingProfile : Profile
    {
        /// <summary>
        /// Each map is one-way and matches properties by name. User members with no matching source
        /// property keep their default values.
        /// </summary>
        public MappingProfile()
        {
            CreateMap<LoginRequest, User>();
            CreateMap<UserPasswordChangeRequest, User>();
            CreateMap<UserPostV2, User>();
            CreateMap<UserPutDto, User>();
            CreateMap<CompanySwitcherRequest, CompanySwitcher>();
            CreateMap<AuthenticationBaseRequest, AuthenticationBase>();
        }
    }
}
