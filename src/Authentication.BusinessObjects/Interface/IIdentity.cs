/*
 * Internal contract for an int Id plus the same three activity fields that IActivity declares.
 * User satisfies both with one set of properties.
 */
namespace Authentication.BusinessObjects.Interface
{
    using System;

    internal interface IIdentity
    {
        int Id { get; set; }
        string ActivityBy { get; set; }
        DateTime ActivityOn { get; set; }
        string ActivityFrom { get; set; }
    }
}
