/*
 * Ordinal, case-insensitive wrappers for equality, containment and prefix and suffix checks. Each
 * one calls a method on content, so a null content throws NullReferenceException.
 */
using System;

namespace ZalteLin.Extensions
{
    public static class StringExtension
    {
        public static bool ExtEqualsIgnoreCare(this string content, string value)
        {
            return content.Equals(value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ExtContainsIgnoreCase(this string content, string value)
        {
            // IndexOf returns 0 for an empty value, so an empty value always counts as contained.
            return content.IndexOf(value, StringComparison.OrdinalIgnoreCase) != -1;
        }

        public static bool ExtStartsWithIgnoreCase(this string content, string value)
        {
            return content.StartsWith(value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ExtEndWithIgnoreCase(this string content, string value)
        {
            return content.EndsWith(value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
