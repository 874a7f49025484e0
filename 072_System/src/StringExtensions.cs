using System.IO;
using System.Text;

namespace System
{
    public static class StringExtensions
    {
        /// <summary>
        /// Ordinal comparison ignores culture, so the result does not change with the current
        /// thread's culture. A null source throws NullReferenceException, because the call is made
        /// on the instance.
        /// </summary>
        public static bool CaseInsensitiveContains(this string source, string value)
        {
            return source.IndexOf(value, StringComparison.OrdinalIgnoreCase) > -1;
        }

        public static bool CaseInsensitiveEquals(this string source, string value)
        {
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
        /// The stream wraps the whole encoded byte array and starts at position zero.
        /// </summary>
        public static Stream ToMemoryStream(this string value, Encoding encoding)
        {
            return new MemoryStream(encoding.GetBytes(value));
        }
    }
}
