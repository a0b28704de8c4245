/*
 * Records who performed an action, when, and from where, as two strings and a DateTime.
 */
namespace Authentication.BusinessObjects.Interface
{
    using System;

    public interface IActivity
    {
        string ActivityBy { get; set; }
        DateTime ActivityOn { get; set; }
        string ActivityFrom { get; set; }
    }
}
