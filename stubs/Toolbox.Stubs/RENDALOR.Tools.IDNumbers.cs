// Stand-in for the RENDALOR.Tools.IDNumbers library: CAS registry numbers and their check digit.
using System.Linq;
using System.Text.RegularExpressions;

namespace RENDALOR.Tools.IDNumbers
{
    public static class CasNumber
    {
        private static readonly Regex CasPattern = new Regex(@"^(\d{2,7})-(\d{2})-(\d)$");

        /// <summary>
        /// True for "NNNNNNN-NN-N" whose last digit is the sum of the other digits, each times its
        /// position counted from the right, modulo 10 (e.g. 7732-18-5).
        /// </summary>
        public static bool IsValidCas(string cas)
        {
            if (cas == null)
                return false;
            Match match = CasPattern.Match(cas.Trim());
            if (!match.Success)
                return false;
            string digits = match.Groups[1].Value + match.Groups[2].Value;
            int sum = digits.Reverse().Select((c, i) => (c - '0') * (i + 1)).Sum();
            return sum % 10 == match.Groups[3].Value[0] - '0';
        }

        /// <summary>
        /// Gives the number without dashes (7732-18-5 becomes 7732185) when the text is a valid
        /// CAS number; otherwise returns false and leaves number as it was.
        /// </summary>
        public static bool TryParse(string cas, ref long number)
        {
            if (!IsValidCas(cas))
                return false;
            number = long.Parse(cas.Trim().Replace("-", ""));
            return true;
        }
    }
}
