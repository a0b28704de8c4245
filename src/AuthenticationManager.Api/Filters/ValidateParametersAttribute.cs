/*
 * Action filter that checks each action parameter against the validation attributes placed
 * directly on it, after model binding. It turns any model-state error into a 400 response.
 * Parameters are checked in parallel, and failures go into the shared ModelStateDictionary. The
 * response code and its message come from the ResponseCodes section of the injected configuration.
 */
using Authentication.BusinessObjects.Implementation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace AuthenticationManager.Api.Filters
{
    [ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class ValidateParametersAttribute : ActionFilterAttribute
    {
        private readonly IConfiguration _configuration;

        public ValidateParametersAttribute(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            // Parameters are checked only when binding produced no errors and the action is a
            // controller action, because only ControllerActionDescriptor exposes MethodInfo.
            if (context.ModelState.IsValid && context.ActionDescriptor is ControllerActionDescriptor)
            {
                var actionDescriptor = (ControllerActionDescriptor)context.ActionDescriptor;
                var parameters = actionDescriptor.MethodInfo.GetParameters();

                // Leaves one core free: with 8 processors up to 7 parameters are checked at once,
                // and with 1 processor Math.Max keeps the limit at 1.
                Parallel.ForEach(parameters, new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1) }, parameter =>
                {
                    object argument = null;

                    // A parameter with no bound argument is validated as null, so a [Required]
                    // parameter missing from the request fails.
                    if (context.ActionArguments.ContainsKey(parameter.Name))
                    {
                        argument = context.ActionArguments[parameter.Name];
                    }

                    ValidateParameterAttribute(parameter, argument, context.ModelState);
                });
            }

            // This is reached for binding errors as well, so the response lists both kinds. An
            // error that carries an exception reports the exception's message.
            if (!context.ModelState.IsValid)
            {
                var responseCode = 6115;
                var responseErrorMessage = new JObject(
                    new JProperty(_configuration.GetSection($"ResponseCodes:{responseCode}").Value,
                        context.ModelState.SelectMany(x => x.Value.Errors).Select(x => x.Exception == null ? x.ErrorMessage : x.Exception.Message)));

                // Setting Result stops the action from running and returns 400 with the configured
                // message.
                context.Result = new BadRequestObjectResult(new ApiResponse
                {
                    Code = responseCode,
                    Message = _configuration.GetSection($"ResponseCodes:{responseCode}").Value,
                    Response = responseErrorMessage
                });
            }

            base.OnActionExecuting(context);
        }

        private void ValidateParameterAttribute(ParameterInfo parameterInfo, object argument, ModelStateDictionary modelState)
        {
            foreach (CustomAttributeData attributeData in parameterInfo.CustomAttributes)
            {
                if (!(parameterInfo.GetCustomAttribute(attributeData.AttributeType) is ValidationAttribute attributeInstance)) continue;
                if (!attributeInstance.IsValid(argument))
                {
                    // Several parameters may fail at the same time, and ModelStateDictionary is
                    // not built for concurrent writes, hence the lock.
                    lock (modelState)
                    {
                        modelState.AddModelError(parameterInfo.Name, attributeInstance.FormatErrorMessage(parameterInfo.Name));
                    }
                }
            }
        }
    }
}
