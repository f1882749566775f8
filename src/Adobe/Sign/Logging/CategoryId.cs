/*
 * Defines the two log categories, informational and error, whose numbers are set explicitly rather
 * than by position.
 */
using Microsoft.SharePoint.Administration;

namespace Adobe.Sign.Logging
{
    /// <summary>
    ///     http://msdn.microsoft.com/en-us/library/office/aad250f3-18fc-4a88-acfa-cf129334f3fd(v=office.15)#Logging
    /// </summary>
    public enum CategoryId
    {
        INFO = 0,
        ERROR = 100
    }
}
