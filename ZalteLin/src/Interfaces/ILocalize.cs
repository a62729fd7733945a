/*
 * Reads the current culture and sets the locale to a given culture.
 */
using System.Globalization;

namespace ZalteLin.Interfaces
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }
}
