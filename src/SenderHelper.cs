/*
 * Builds the names of the three side files written next to the output file. It also provides
 * extension getters that read typed values from a configuration dictionary with lowercased keys.
 * Each getter lowercases the requested key to match ConfigurationFileReader's keys. It returns the
 * caller's default when the key is missing or the text does not parse, except the string getter,
 * which returns null for a missing key. Strings are trimmed and lose one pair of surrounding
 * single quotes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace WelreNex.EET.Sender
{
    internal static class SenderHelper
    {
        public static string BuildExceptionDocumentFileName(string outputFileName)
        {
            // Path.GetDirectoryName gives null for a null path, which falls back to ".". A bare
            // file name gives an empty string, so "resp.ini" yields just "EXCEPT.MSG" in the
            // current directory.
            var directory = Path.GetDirectoryName(outputFileName) ?? ".";
            return Path.Combine(directory, Const.EXCEPTION_MESSAGE_FILE_NAME);
        }

        public static string BuildShortDetailsFileName(string outputFileName)
        {
            var directory = Path.GetDirectoryName(outputFileName) ?? ".";
            return Path.Combine(directory, Const.FILE_DETAIL_SHORT);
        }

        public static string BuildFullDetailsFileName(string outputFileName)
        {
            var directory = Path.GetDirectoryName(outputFileName) ?? ".";
            return Path.Combine(directory, Const.FILE_DETAIL_FULL);
        }

        public static string GetStringValue(this IDictionary<string, string> configuration, string key)
        {
            if (configuration.TryGetValue(key.ToLowerInvariant(), out var value))
            {
                return TrimConfigurationValue(value);
            }
            return null;
        }

        public static int GetIntValue(this IDictionary<string, string> configuration, string key, int defaultValue)
        {
            if (configuration.TryGetValue(key.ToLowerInvariant(), out var value))
            {
                // Parsed with the current culture, so "2.5" is not a whole number and yields the
                // default.
                if (int.TryParse(value, out var intValue))
                {
                    return intValue;
                }
            }

            return defaultValue;
        }

        public static decimal GetDecimalValue(this IDictionary<string, string> configuration, string key, decimal defaultValue)
        {
            // file input parameters are in default culture US.
            // The decimal delimiter used in file input parameters is '.'.
            var culture = new CultureInfo("en-US");

            if (configuration.TryGetValue(key.ToLowerInvariant(), out var value))
            {
                // NumberStyles.Number with en-US accepts "1,234.50" as 1234.50, and a comma is
                // taken as a group separator, never as the decimal point.
                if (decimal.TryParse(value, NumberStyles.Number, culture, out var decimalValue))
                {
                    return decimalValue;
                }
            }
            return defaultValue;
        }

        public static bool GetBoolValue(this IDictionary<string, string> configuration, string key, bool defaultValue)
        {
            if (configuration.TryGetValue(key.ToLowerInvariant(), out var value))
            {
                // bool.TryParse accepts only true or false, in any letter case, so "1" or "yes"
                // gives the default.
                if (bool.TryParse(value, out var boolValue))
                {
                    return boolValue;
                }
            }
            return defaultValue;
        }

        public static DateTime GetDateTimeValue(this IDictionary<string, string> configuration, string key, DateTime defaultValue)
        {
            if (configuration.TryGetValue(key.ToLowerInvariant(), out var value))
            {
                // Parsed with the current culture, then rebuilt without fractions of a second and
                // marked as local time, so 12:30:45.678 becomes 12:30:45.
                if (DateTime.TryParse(value, out var datetimeValue))
                {
                    return new DateTime(datetimeValue.Year, datetimeValue.Month, datetimeValue.Day, datetimeValue.Hour, datetimeValue.Minute, datetimeValue.Second, DateTimeKind.Local);
                }
            }

            return defaultValue;
        }

        private static string TrimConfigurationValue(string value)
        {
            value = value.Trim();
            // Quotes are removed only when a single quote stands at both ends of the trimmed
            // value. "'abc'" gives "abc", while "'abc" and a lone "'" are kept as they are.
            if (value.Length > 1 && value.StartsWith("'") && value.EndsWith("'"))
            {
                // Both removals use the length from before the first one, and after it that length
                // minus 2 is the last index. So "'abc'" (length 5) becomes "abc'" and then "abc".
                value = value.Remove(0, 1).Remove(value.Length - 2, 1);
            }
            return value;
        }
    }
}
