/*
 * Supplies Swashbuckle with a sample CompanySwitcherRequest to show as the request body in the API
 * documentation.
 */
using Swashbuckle.AspNetCore.Examples;
using System;
using System.Diagnostics.CodeAnalysis;

namespace AuthenticationManager.Api.Model.Examples
{
    [ExcludeFromCodeCoverage]
    public class CompanySwitcherRequestExample : IExamplesProvider
    {
        public object GetExamples()
        {
            // The Guids are parsed from fixed text, so the sample is the same on every call.
            // IpAddress is not set, so it appears as null.
            return new CompanySwitcherRequest
            {
                CurrentCompany = new AuthenticationBaseRequest
                {
                    CompanyReference = Guid.Parse("42C9D148-70D0-43C2-BC58-D6A36052999C"),
                    ContactReference = Guid.Parse("EF2EA103-0DD6-4183-B0C4-08A7C37F21A2")
                },
                CompanyToSwitch = new AuthenticationBaseRequest
                {
                    CompanyReference = Guid.Parse("7B5CE794-BE63-467F-9280-36B8149BACE0"),
                    ContactReference = Guid.Parse("54843BA4-3429-4525-9550-1C695BF0BA3C")
                }
            };
        }
    }
}
