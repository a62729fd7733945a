/*
 * Typed accessors over Xamarin.Forms Application.Current.Properties for the default language ID,
 * the enabled languages and a resource manager path. A missing key gives an empty string, or a
 * fresh list that is not stored, so additions to that list are lost unless the list is assigned
 * back. A stored value of another type makes the cast throw.
 */
using ZalteLin.Models;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZalteLin.Helpers
{
    public static class PropertiesHelper
    {
        private const string defaultLanguageIdKey = "defaultLanguageId";
        private const string enableLanguagesKey = "enableLanguages";
        private const string resourceManagerPathKey = "resourceManagerPath";

        public static string DefaultLanguageId
        {
            get
            {
                if (!Application.Current.Properties.ContainsKey(defaultLanguageIdKey))
                {
                    return string.Empty;
                }

                return (string)Application.Current.Properties[defaultLanguageIdKey];
            }
            // Assigning null stores a null entry, and the getter then returns null instead of the
            // empty default.
            set => Application.Current.Properties[defaultLanguageIdKey] = value;
        }

        public static List<LanguageSetting> EnableLanguages
        {
            get
            {
                if (!Application.Current.Properties.ContainsKey(enableLanguagesKey))
                {
                    return new List<LanguageSetting>();
                }

                return (List<LanguageSetting>)Application.Current.Properties[enableLanguagesKey];
            }
            set => Application.Current.Properties[enableLanguagesKey] = value;
        }

        public static string ResourceManagerPath
        {
            get
            {
                if (!Application.Current.Properties.ContainsKey(resourceManagerPathKey))
                {
                    return string.Empty;
                }

                return (string)Application.Current.Properties[resourceManagerPathKey];
            }
            set => Application.Current.Properties[resourceManagerPathKey] = value;
        }
    }
}
