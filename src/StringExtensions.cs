/*
 * Capitalises only the first character, so "apple" becomes "Apple". Null or empty input is
 * returned unchanged.
 */
using System;

public static class StringExtensions
{
    public static string UppercaseFirst(this string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        return char.ToUpper(value[0]) + value.Substring(1);
    }
}
