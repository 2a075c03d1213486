using System;

namespace AutoStoredProcCreator
{
    class Pluralizer
    {
        /// <summary>
        /// Needs at least two characters, or the second-to-last lookup throws. Checks run in order,
        /// so the first matching ending decides the suffix.
        /// </summary>
        public static string Pluralize(string Enlgish_Noun)
        {
            string vowels = "aeiou";
            char ch = Enlgish_Noun[Enlgish_Noun.Length - 1];
            char chp = Enlgish_Noun[Enlgish_Noun.Length - 2];

            // A trailing "s" is taken as already plural and returned unchanged.
            if (ch == Convert.ToChar("s"))
            {
                return Enlgish_Noun;
            }
            if (ch == Convert.ToChar("y"))
            {
                // A vowel before "y" just adds "s" ("boy" to "boys"); otherwise "ies" takes the
                // place of the "y" ("city" to "cities").
                if (vowels.IndexOf(Convert.ToString(chp)) >= 0)
                    return Enlgish_Noun + "s";
                else
                    return Enlgish_Noun.Substring(0, Enlgish_Noun.Length - 1) + "ies";
            }
            if (ch == Convert.ToChar("x") || ch == Convert.ToChar("z"))
            {
                return Enlgish_Noun + "es";
            }
            if ((ch == Convert.ToChar("h") && chp == Convert.ToChar("s")) || (ch == Convert.ToChar("h") && chp == Convert.ToChar("c")))
            {
                return Enlgish_Noun + "es";
            }
            // Drops "fe" or "f" before adding "ves": "knife" to "knives", "leaf" to "leaves".
            if ((ch == Convert.ToChar("e") && chp == Convert.ToChar("f")) || ch == Convert.ToChar("f"))
            {
                return Enlgish_Noun.Substring(0, Enlgish_Noun.Length - (ch == Convert.ToChar("e") ? 2 : 1)) + "ves";
            }

            return Enlgish_Noun + "s";
        }
    }
}
