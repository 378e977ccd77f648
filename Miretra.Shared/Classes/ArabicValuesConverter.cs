/*
 * Turns a number typed with Arabic-Indic digits or Arabic separators into a decimal. Each
 * character is mapped to its ASCII form and the rebuilt string is parsed, with null for null or
 * unparsable input.
 */
using System.Collections.Generic;
using Miretra.Shared.Interfaces;

namespace Miretra.Shared.Classes
{
    public class ArabicValuesConverter : IArabicValuesConverter
    {
        /// <summary>
        /// Both the Arabic decimal separator and the ASCII comma map to '.', so "١,٥" becomes
        /// "1.5"; characters not in the table pass through unchanged.
        /// </summary>
        private Dictionary<char, char> _digists = new Dictionary<char, char>
        {
            {'٠', '0'},
            {'١', '1'},
            {'٢', '2'},
            {'٣', '3'},
            {'٤', '4'},
            {'٥', '5'},
            {'٦', '6'},
            {'٧', '7'},
            {'٨', '8'},
            {'٩', '9'},
            {'٫', '.'},
            {',', '.'}
        };

        public decimal? ConvertToDecimal(string input)
        {
            if(input == null)
            {
                return null;
            }

            string normalStringInput = string.Empty;
            foreach(char item in input)
            {
                var c = _digists.ContainsKey(item) ? _digists[item] : item;
                normalStringInput += c.ToString();
            }

            decimal result;
            // decimal.TryParse uses the current culture, so whether '.' reads as the decimal point
            // depends on it. An empty or all-text input fails here and gives null.
            if(!decimal.TryParse(normalStringInput, out result))
            {
                return null;
            }

            return result;
        }
    }
}
