using System;

namespace AutoCodeCreator
{
    public class Encrypt_Query_String
    {
        /// <summary>
        /// Encrypts the query and escapes the result for use as a URL query value.
        /// </summary>
        public static string QueryStringEncode(string Query)
        {
            Encryption e = new Encryption("QUERY_STRING_KEY_PLACEHOLDER");
            return Uri.EscapeDataString(e.Encrypt(Query));
        }
    }
}
