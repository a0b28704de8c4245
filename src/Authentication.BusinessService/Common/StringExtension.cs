/*
 * Substitutes each placeholder key in the text with its value's string form, in dictionary
 * enumeration order; each key runs on the previous result, so a value containing a later key is
 * replaced too. Null or empty text comes back unchanged.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Authentication.BusinessService.Common
{
    [ExcludeFromCodeCoverage]
    public static class StringExtension
    {
        // ReSharper disable once InconsistentNaming
        public static string FindandReplace(this string inputText, IDictionary<string, object> placeHolderValues)
        {
            return string.IsNullOrEmpty(inputText)
                ? inputText
                : placeHolderValues.Keys.Aggregate(inputText,
                    (current, key) => current.Replace(key, placeHolderValues[key].ToString()));
        }
    }
}
