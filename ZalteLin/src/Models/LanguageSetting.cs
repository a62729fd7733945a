/*
 * One Language.json entry read by ConfigHelper.LanguageConfig: an ID, its text, default countries,
 * and matching .NET language IDs.
 */
using System.Collections.Generic;

namespace ZalteLin.Models
{
    public class LanguageSetting
    {
        public string LanguageID { get; set; }

        public string LanguageText { get; set; }

        public IEnumerable<string> DefaultCountries { get; set; }

        public IEnumerable<string> LanguageIDOnDotNet { get; set; }
    }
}
