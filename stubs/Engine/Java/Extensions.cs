// Stand-in for the Java-runtime extension methods on .NET types, as this library calls them.
using System;

namespace ikvm.extensions
{
    /// <summary>Java's String and Object methods on .NET strings and objects, with Java semantics.</summary>
    public static partial class ExtensionMethods
    {
        public static int length(this string s) => s.Length;

        /// <summary>Java substring(begin): the text from begin to the end.</summary>
        public static string substring(this string s, int begin) => s.Substring(begin);

        /// <summary>Java substring(begin, end): end is exclusive (not a length).</summary>
        public static string substring(this string s, int begin, int end) => s.Substring(begin, end - begin);

        public static char charAt(this string s, int index) => s[index];

        public static bool startsWith(this string s, string prefix) => s.StartsWith(prefix, StringComparison.Ordinal);

        public static bool endsWith(this string s, string suffix) => s.EndsWith(suffix, StringComparison.Ordinal);

        public static string toString(this object o) => o.ToString();

        public static bool equals(this object o, object other) => o.Equals(other);

        public static int hashCode(this object o) => o.GetHashCode();

        public static Type getClass(this object o) => o.GetType();

        public static string getMessage(this Exception e) => e.Message;
    }
}
