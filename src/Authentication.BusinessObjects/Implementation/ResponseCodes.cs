/*
 * A string-to-string dictionary that adds no members, so it behaves exactly like
 * Dictionary<string, string>.
 */
namespace Authentication.BusinessObjects.Implementation
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public class ResponseCodes : Dictionary<string, string>
    {
    }
}
