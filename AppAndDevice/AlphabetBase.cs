/*
 * Converts between positive integers and bijective base-26 letter strings, where A is 1, Z is 26
 * and AA is 27, with no zero digit. FromInt builds the letters right to left, Parse folds them
 * left to right, and TryParse turns Parse's overflow, null and format errors into false.
 */
using System;
using System.Linq;
using System.Text;

namespace AppAndDevice
{
    public static class AlphabetBase
    {
        private const int AlphabeticBase = 26;
        private const int MaxAlphaCharsCount = 7;
        private const string Digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Outputs Number as a string in Alphabet-26 format
        /// </summary>
        public static string FromInt(int number)
        {
            if (number <= 0)
            {
                throw new ArgumentOutOfRangeException("number", "parameter must be a positive number");
            }

            // Single letters need no buffer, so 26 maps straight to Digits[25], which is 'Z'.
            if (number <= AlphabeticBase)
            {
                return Digits[number - 1].ToString();
            }

            // Seven slots hold any int, since seven letters reach past 8 billion; the letters fill
            // from the end.
            var builder = new StringBuilder().Append(' ', MaxAlphaCharsCount);
            var i = number;
            var charPos = MaxAlphaCharsCount;

            while (i > 0)
            {
                // Decrementing first removes the missing zero digit. For 28, 27 % 26 gives 'B',
                // then 1 becomes 0 and gives 'A', producing "AB".
                i--;
                builder[--charPos] = Digits[i % AlphabeticBase];
                i /= AlphabeticBase;
            }

            return builder.ToString(charPos, MaxAlphaCharsCount - charPos);
        }

        /// <summary>
        /// Takes a string in Alphabet-26 format and parses it to an Int
        /// </summary>
        public static int Parse(string alphabetBaseNumber)
        {
            if (alphabetBaseNumber == null)
            {
                throw new ArgumentNullException("alphabetBaseNumber");
            }

            if (alphabetBaseNumber.Any(c => Digits.IndexOf(c) == -1))
            {
                throw new FormatException($"'{alphabetBaseNumber}' contains characters outside the 26 uppercase letters");
            }

            // An empty string passes the check and returns 0, and checked makes values beyond int
            // range throw OverflowException.
            var value = 0;
            foreach (var c in alphabetBaseNumber)
            {
                checked
                {
                    value *= AlphabeticBase;
                    var index = Digits.IndexOf(c);
                    value += index + 1;
                }
            }

            return value;
        }

        public static bool TryParse(string alphabetBaseNumber, out int number)
        {
            try
            {
                number = Parse(alphabetBaseNumber);
            }
            catch (Exception e) when (e is OverflowException || e is ArgumentNullException || e is FormatException)
            {
                number = 0;
                return false;
            }

            return true;
        }
    }
}
