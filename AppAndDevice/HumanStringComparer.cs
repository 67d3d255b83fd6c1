/*
 * Compares two strings in natural order, so that runs of digits compare by numeric value and
 * "file2" sorts before "file10". Null sorts before any string. Content that compares equal falls
 * back to length.
 */
using System;

namespace AppAndDevice
{
    public static class HumanStringComparer
    {
        public static int Compare(string string1, string string2)
        {
            if (string1 == null && string2 == null)
            {
                return 0;
            }

            if (string1 == null)
            {
                return -1;
            }

            if (string2 == null)
            {
                return 1;
            }

            var i = 0;
            var j = 0;
            var result = 0;

            while (i < string1.Length && j < string2.Length)
            {
                var a = string1[i];
                var b = string2[j];

                if (char.IsDigit(a) && char.IsDigit(b))
                {
                    // read the digits as a number in one big chunk
                    var number1 = ReadNumber(string1, ref i);
                    // ReadNumber has already moved i and j past both digit runs, so continue
                    // resumes scanning after the numbers.
                    var number2 = ReadNumber(string2, ref j);

                    // The shorter run is left-padded with zeros so that text comparison matches
                    // numeric order: "9" against "10" becomes "09" against "10". Leading zeros
                    // make "007" and "7" equal at this step.
                    var maxLength = Math.Max(number1.Length, number2.Length);
                    if (maxLength != number1.Length)
                    {
                        number1 = new string('0', maxLength - number1.Length) + number1;
                    }
                    else
                    {
                        number2 = new string('0', maxLength - number2.Length) + number2;
                    }

                    result = number1.CompareTo(number2);
                    if (result != 0)
                    {
                        // these are different numbers -- so compare them that way
                        break;
                    }

                    // otherwise identical then step past, and continue the string
                    continue;
                }

                // Outside digit runs, characters compare by char code, so case matters and 'B'
                // sorts before 'a'.
                result = a.CompareTo(b);
                if (result != 0)
                {
                    break;
                }

                i++;
                j++;
            }

            // Length breaks ties, so for "a07" against "a7" the numbers match and the shorter "a7"
            // comes first.
            if (result == 0)
            {
                // we have exhausted the shorter string so bring shortest first
                // covers identical prefix strings
                result = string1.Length.CompareTo(string2.Length);
            }

            return result;
        }

        /// <summary>
        /// Returns the digit run that starts at position and leaves position just after it.
        /// </summary>
        private static string ReadNumber(string refString, ref int position)
        {
            var startOfSequence = position;
            while (position < refString.Length && char.IsDigit(refString[position]))
            {
                position++;
            }

            return refString.Substring(startOfSequence, position - startOfSequence);
        }
    }
}
