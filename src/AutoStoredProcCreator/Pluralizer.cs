/*
 * Builds a rough English plural from the last one or two letters of a noun, checking suffix rules
 * in order and appending "s" by default.
 */
using System;

namespace AutoStoredProcCreator
{
    class Pluralizer
    {
        public static string Pluralize(string English_Noun)
        {
            string vowels = "aeiou";
            // The noun needs at least two characters; shorter input makes these index reads throw.
            char ch = English_Noun[English_Noun.Length - 1];
            char chp = English_Noun[English_Noun.Length - 2];

            // Nouns already ending in "s" come back unchanged.
            if (ch == Convert.ToChar("s"))
            {
                return English_Noun;
            }
            if (ch == Convert.ToChar("y"))
            {
                // A vowel before "y" just adds "s" ("boy" to "boys"); otherwise "ies" takes the
                // place of the "y" ("city" to "cities").
                if (vowels.IndexOf(Convert.ToString(chp)) >= 0)
                    return English_Noun + "s";
                else
                    return English_Noun.Substring(0, English_Noun.Length - 1) + "ies";
            }
            if (ch == Convert.ToChar("x") || ch == Convert.ToChar("z"))
            {
                return English_Noun + "es";
            }
            // Endings "sh" and "ch" add "es", as "match" to "matches".
            if ((ch == Convert.ToChar("h") && chp == Convert.ToChar("s")) || (ch == Convert.ToChar("h") && chp == Convert.ToChar("c")))
            {
                return English_Noun + "es";
            }
            // "fe" drops two letters and "f" drops one before "ves" is added: "knife" to "knives",
            // "leaf" to "leaves".
            if ((ch == Convert.ToChar("e") && chp == Convert.ToChar("f")) || ch == Convert.ToChar("f"))
            {
                return English_Noun.Substring(0, English_Noun.Length - (ch == Convert.ToChar("e") ? 2 : 1)) + "ves";
            }

            return English_Noun + "s";
        }
    }
}
