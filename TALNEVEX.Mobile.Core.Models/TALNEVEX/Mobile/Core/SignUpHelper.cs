/*
 * Builds and checks time-based access codes of the form prefix|XYZ. The three characters encode
 * the last three digits of the current UTC minute count plus a sum derived from the salt.
 * Validation recomputes that number from the clock, so a code passes only with the same salt and
 * shortly after it was made.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TALNEVEX.Mobile.Core
{
    public static class SignUpHelper
    {
        private const string Spliter = "|";

        private static readonly IList<char> Chars = new[] { 'A', '1', 'B', '3', 'D', 'C', '5', 'E', '7', 'F', '9', '4', 'G', 'I', 'H', 'K', '6', '8', '0', '2', 'J', 'N', 'L', 'M', 'Q', 'P', 'O', 'S', 'R', 'T', 'V', 'U', 'W', 'Y', 'X', 'Z' };

        public static string GenerateAccessCode(string prefix, string salt)
        {
            return prefix + Spliter + GenerateAccessCodeLastPart(salt);
        }

        public static bool ValidateAccessCode(string accessCode, string salt)
        {
            if (string.IsNullOrEmpty(accessCode) || string.IsNullOrEmpty(salt))
            {
                return false;
            }

            // Only the segment after the last separator is checked; a code with no separator is
            // treated whole as that segment.
            var accessCodeLast = accessCode.Split(new[] { Spliter }, StringSplitOptions.RemoveEmptyEntries).Last();

            if (accessCodeLast.Length != 3)
            {
                return false;
            }

            var firstDigit = Chars.IndexOf(accessCodeLast[0]);
            // Undoes the window offsets. For example, 1GM gives indexes 1, 12 and 23, hence digits
            // 1, 2 and 3 and an inputNumber of 123.
            var secondDigit = Chars.IndexOf(accessCodeLast[1]) - 1 * 10;
            var thirdDigit = Chars.IndexOf(accessCodeLast[2]) - 2 * 10;

            var saltNumber = CalculateLast3Numbers(salt);
            var realNumber = Convert.ToInt32(string.Join("", saltNumber)) % 999;
            var inputNumber = (firstDigit * 100 + secondDigit * 10 + thirdDigit) % 999;

            // Allows a difference of one either way, so a code made at a value ending 123 still
            // passes at 122 or 124.
            return Math.Abs(realNumber - inputNumber) <= 1;
        }

        private static string GenerateAccessCodeLastPart(string salt)
        {
            var z = string.Empty;
            var femapProductionSaltNumber = CalculateLast3Numbers(salt);

            // Each digit picks from its own ten-entry window of Chars, so digits 1, 2, 3 become
            // Chars[1], Chars[12], Chars[23], which is 1GM.
            return z + Chars[femapProductionSaltNumber[0]] + Chars[femapProductionSaltNumber[1] + 10] + Chars[femapProductionSaltNumber[2] + 20];
        }

        private static IList<int> CalculateLast3Numbers(string salt)
        {
            var femapProduction = CalculateMinutes();
            var femapProductionSalt = CalculateSaltNumber(salt);

            var number = (femapProduction + femapProductionSalt).ToString();

            // Keeps only the last three decimal digits, each as a separate int from 0 to 9.
            return number.Substring(number.Length - 3).ToCharArray().Select(x => Convert.ToInt32(x.ToString())).ToList();
        }

        private static long CalculateMinutes()
        {
            // Convert.ToInt64 rounds the double to the nearest whole number, so the count changes
            // at each half-minute mark rather than on the minute.
            return Convert.ToInt64((1D * DateTime.UtcNow.Ticks / TicksPerMinute));
        }

        private const int TicksPerMinute = 600000000;

        private static int CalculateSaltNumber(string salt)
        {
            int calculateSaltNumber = 0;

            foreach (var ch in salt)
            {
                // Characters absent from Chars, such as lowercase letters, add -1 each because
                // IndexOf returns -1.
                calculateSaltNumber += Chars.IndexOf(ch);
            }

            return calculateSaltNumber;
        }
    }
}
