/*
 * Holds the sender, subject, body and format of an email, together with a list of string
 * arguments.
 */
namespace Authentication.BusinessObjects.Implementation
{
    using Interface;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public class EmailTemplate : IEmailTemplate
    {
        public string FromAddress { get; set; }
        public string Body { get; set; }
        public string Subject { get; set; }
        public string Format { get; set; }
        /// <summary>
        /// Ordered argument strings kept with the template. Nothing in this class applies them to
        /// Body or Subject.
        /// </summary>
        public IList<string> EmailArguments { get; set; }
    }
}
