/*
 * Contract for EmailTemplate: sender, body, subject, format string and an ordered list of argument
 * strings.
 */
namespace Authentication.BusinessObjects.Interface
{
    using System.Collections.Generic;

    public interface IEmailTemplate
    {
        string FromAddress { get; set; }
        string Body { get; set; }
        string Subject { get; set; }
        string Format { get; set; }
        IList<string> EmailArguments { get; set; }
    }
}
