/*
 * Contract for reading the current Language and changing it.
 */
using Miretra.Models.Enums;

namespace Miretra.IAdapters
{
    public interface ILanguageAdapter
    {
        Language CurrentLanguage { get; }

        void ChangeLanguage(Language language);
    }
}
