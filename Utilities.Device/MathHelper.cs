using System;
using System.Threading;

namespace Utilities.Device
{
    /// <summary>
    /// Extension class containing math helper extension methods.
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// Returns a prime number from either this number if it is one, or the amount of time allocated exhausted (default is 1 second)
        /// </summary>
        /// <param name="number">The number.</param>
        /// <param name="maximumTimeAlloted">The maximum time allocated.</param>
        /// <returns>The prime number found.</returns>
        public static int FindNextPrimeNumber(int number, TimeSpan maximumTimeAlloted = default(TimeSpan))
        {
            if (maximumTimeAlloted == default(TimeSpan))
            {
                maximumTimeAlloted = TimeSpan.FromSeconds(1);
            }

            if (!SpinWait.SpinUntil(
                () =>
                {
                    if (IsPrime(number))
                    {
                        return true;
                    }

                    // The lambda captures number, so each unsuccessful check advances the value
                    // that is finally returned.
                    number++;
                    return false;
                },
                maximumTimeAlloted))
            {
                throw new TimeoutException(string.Format("The timeout of {0} has been reached and the prime number has not been found.", maximumTimeAlloted));
            }

            return number;
        }

        private static bool IsPrime(int nb)
        {
            if (nb < 2)
            {
                return false;
            }

            if (nb == 2)
            {
                return true;
            }

            if (nb % 2 == 0)
            {
                return false;
            }

            // Only odd divisors up to the square root are needed, because even numbers were
            // already rejected.
            for (int i = 3; i <= Math.Sqrt(nb); i++)
            {
                if (nb % i == 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
