/*
 * Contract for parsing numbers written with Arabic digits into nullable decimals.
 */
namespace Miretra.Shared.Interfaces
{
    public interface IArabicValuesConverter
    {
        decimal? ConvertToDecimal(string input);
    }
}
