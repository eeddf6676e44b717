// Stand-in for the Java runtime's string escaping (commons-lang), as this library calls it.
using System.Text;

namespace org.apache.commons.lang
{
    public partial class StringEscapeUtils
    {
        /// <summary>Escapes a string for use inside a Java string literal: quotes, backslashes and control
        /// characters become escape sequences, every character above 0x7F a \uXXXX escape. Null stays null.</summary>
        public static string escapeJava(string str)
        {
            if (str == null)
                return null;
            StringBuilder sb = new StringBuilder(str.Length + 8);
            foreach (char ch in str)
            {
                switch (ch)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\r': sb.Append("\\r"); break;
                    default:
                        if (ch > 0x7f || ch < 32)
                            sb.Append("\\u").Append(((int)ch).ToString("X4"));
                        else
                            sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
