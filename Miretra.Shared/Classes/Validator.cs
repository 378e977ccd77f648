/*
 * Validates text input with simple rules. Each check returns false for null or empty input before
 * any regex runs.
 */
using System.Text.RegularExpressions;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Classes
{
    public class Validator : IValidator
    {
        public bool IsNotEmptyDigit(string input)
        {
            if(string.IsNullOrEmpty(input))
            {
                return false;
            }

            // In .NET, \d matches any Unicode decimal digit, so Arabic-Indic digits also pass.
            var regex = Regex.Match(input, @"^\d+$");

            return regex.Success;
        }

        public bool IsNotEmpty(string input)
        {
            return !string.IsNullOrEmpty(input);
        }

        public bool IsNotEmptyPhoneNumber(string phone)
        {
            if (string.IsNullOrEmpty(phone))
            {
                return false;
            }

            // Accepts an optional leading '+' and 8 to 12 ASCII digits. "+96512345678" passes,
            // while spaces or dashes fail.
            var regex = Regex.Match(phone, @"^\+?([0-9]{8,12})$");

            return regex.Success;
        }

        public bool IsNotEmptyEmail(string email)
        {
            if(string.IsNullOrEmpty(email))
            {
                return false;
            }

            // Only checks for non-space text on both sides of one '@', so "a@b" passes.
            var regex = Regex.Match(email, @"^\S+@\S+$");

            return regex.Success;
        }
    }
}
