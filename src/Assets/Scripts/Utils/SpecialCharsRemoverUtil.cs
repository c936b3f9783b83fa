/*
 * Two passes over a document's lines; each returns a new array of the same length and leaves the
 * input as it is. ReplacePolishChars must run first, as RemoveStrangeChars drops the Polish
 * letters.
 */
using System.Text;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// The watch shows printable ASCII only: Polish letters become plain letters, the rest goes.
    /// </summary>
    public static class SpecialCharsRemoverUtil
    {
        /// <summary>
        /// Letter c maps to PlainChars[c], so both strings must keep the same length and order; ż
        /// and ź both give z.
        /// </summary>
        private const string PolishChars = "ąćęłńóśźżĄĆĘŁŃÓŚŹŻ";
        private const string PlainChars = "acelnoszzACELNOSZZ";

        public static string[] ReplacePolishChars(string[] lines)
        {
            var result = new string[lines.Length];
            for (int i = 0; i < lines.Length; i++)
            {
                var builder = new StringBuilder(lines[i]);
                for (int c = 0; c < PolishChars.Length; c++)
                {
                    builder.Replace(PolishChars[c], PlainChars[c]);
                }

                result[i] = builder.ToString();
            }

            return result;
        }

        public static string[] RemoveStrangeChars(string[] lines)
        {
            var result = new string[lines.Length];
            for (int i = 0; i < lines.Length; i++)
            {
                var builder = new StringBuilder(lines[i].Length);
                foreach (char c in lines[i])
                {
                    // Space to tilde only: "a\tb" becomes "ab", and a line with nothing left stays
                    // in the array as an empty string.
                    if (c >= ' ' && c <= '~')
                    {
                        builder.Append(c);
                    }
                }

                result[i] = builder.ToString();
            }

            return result;
        }
    }
}
