/*
 * Marks a field or property with a language code string, as Area does with "EN" and "AR".
 */
using System;

namespace Miretra.Models
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class LanguageAttribute : Attribute
    {
        public string Lang { get; set; }

        public LanguageAttribute(string lang = null)
        {
            Lang = lang;
        }

        /// <summary>
        /// Because both constructors exist, [Language] with no arguments binds to this one and
        /// leaves Lang null; Lang can still be set as a named argument.
        /// </summary>
        public LanguageAttribute()
        {
        }
    }
}
