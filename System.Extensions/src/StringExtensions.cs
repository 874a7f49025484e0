/*
 * Adds ordinal, case-ignoring variants of the common string tests, a replace that ignores case,
 * and a conversion of a string into an in-memory stream of its encoded bytes.
 */
using System.IO;
using System.Text;

namespace System
{
    public static class StringExtensions
    {
        public static bool CaseInsensitiveContains(this string source, string value)
        {
            return source.IndexOf(value, StringComparison.OrdinalIgnoreCase) > -1;
        }

        public static bool CaseInsensitiveEquals(this string source, string value)
        {
            // Unlike the instance calls used above, string.Compare accepts nulls, so two null
            // strings count as equal.
            return string.Compare(source, value, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static bool CaseInsensitiveStartsWith(this string source, string value)
        {
            return source.StartsWith(value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool CaseInsensitiveEndsWith(this string source, string value)
        {
            return source.EndsWith(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Replaces every occurrence of oldValue, compared ordinally without case.
        /// </summary>
        public static string CaseInsensitiveReplace(this string source, string oldValue, string newValue)
        {
            var builder = new StringBuilder();
            var start = 0;
            int index;
            // Each pass copies the text before the match and then newValue. For example, "aXbxc"
            // with oldValue "x" and newValue "-" matches at 1 and then 3, which gives "a-b-c".
            while ((index = source.IndexOf(oldValue, start, StringComparison.OrdinalIgnoreCase)) > -1)
            {
                builder.Append(source, start, index - start).Append(newValue);
                // The search resumes after the matched text, so a newValue that contains oldValue
                // is never replaced again.
                start = index + oldValue.Length;
            }

            // Appends the tail after the last match. When nothing matches, this copies the whole
            // source.
            return builder.Append(source, start, source.Length - start).ToString();
        }

        public static Stream ToMemoryStream(this string value, Encoding encoding)
        {
            // The stream wraps the encoded bytes at position 0 and cannot grow beyond them.
            return new MemoryStream(encoding.GetBytes(value));
        }
    }
}
